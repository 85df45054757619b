/*
 * Serves loopback HTTP for tests. It binds a TCP socket to port 0 to find a free port, then starts
 * an HttpListener there and runs a background loop. The loop reads each request, records its
 * method, path and body, and answers with Respond's status and bytes. Dispose closes the listener,
 * which ends the loop.
 */
using System.Net;
using System.Net.Sockets;

namespace Ixtarex.Tests.Shared;

/// <summary>
/// An HTTP server on 127.0.0.1 and a free port for the tests: records each request and answers
/// with what <see cref="Respond"/> gives.
/// </summary>
public sealed class LocalServer : IDisposable
{
    private readonly HttpListener _listener = new();

    public LocalServer()
    {
        // Port 0 lets the OS choose a free port. The probe is stopped so that HttpListener can
        // take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        BaseUrl = new Uri($"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/");
        probe.Stop();
        _listener.Prefixes.Add(BaseUrl.ToString());
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public Uri BaseUrl { get; }

    public List<(string Method, string Path, string Body)> Requests { get; } = [];

    public Func<Uri, (HttpStatusCode Status, byte[] Body)> Respond { get; set; } = _ => (HttpStatusCode.OK, []);

    private async Task ServeAsync()
    {
        while (true)
        {
            HttpListenerContext context;
            // Once the listener is closed, this wait throws, and the loop returns.
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }

            using var reader = new StreamReader(context.Request.InputStream);
            var body = await reader.ReadToEndAsync();
            // The list is filled from the background task, so adding to it is locked.
            lock (Requests) Requests.Add((context.Request.HttpMethod, context.Request.Url!.PathAndQuery, body));

            var (status, content) = Respond(context.Request.Url);
            context.Response.StatusCode = (int)status;
            await context.Response.OutputStream.WriteAsync(content);
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
