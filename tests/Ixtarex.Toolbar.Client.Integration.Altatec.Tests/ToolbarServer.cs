using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Ixtarex.Toolbar.Client.Integration.Altatec.Tests;

/// <summary>
/// A minimal local listener for the toolbar server routes the ALTATEC jobs call (the server stand-in
/// had not landed): registration, ALTATEC credentials, configuration, audit and encounter XML.
/// </summary>
public static class ToolbarServer
{
    private static readonly Lazy<Uri> BaseAddress = new(Start);

    public static void AddClient(IServiceCollection services) =>
        services.AddHttpClient(Options.DefaultName, client => client.BaseAddress = BaseAddress.Value);

    private static Uri Start()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (true) _ = Task.Run(Answer(await listener.GetContextAsync()));
        });
        return new Uri($"http://127.0.0.1:{port}/");
    }

    private static Func<Task> Answer(HttpListenerContext context) => async () =>
    {
        var body = context.Request.HasEntityBody ? await JsonDocument.ParseAsync(context.Request.InputStream) : null;
        object? answer = context.Request.Url!.AbsolutePath switch
        {
            "/client/registration" or "/api/v1/audit-event" => "",
            "/altatec/configuration" => new { applicationType = 2, hostIpAddress = "127.0.0.1", uci = "LV", volumeGroup = "LV", transactionApiSettings = new { applicationId = "toolbar-transaction-app" } },
            "/api/v1/get-credentials" => Credentials(body!.RootElement.GetProperty("clientId").GetString()),
            "/altatec/v3/encounter" => new XElement("Encounter",
                new XElement("Topic", body!.RootElement.GetProperty("topic").GetString()),
                new XElement("PatientId", body.RootElement.GetProperty("localPatientId").GetString())).ToString(),
            _ => null
        };
        context.Response.StatusCode = answer is null ? 404 : 200;
        await using (var writer = new StreamWriter(context.Response.OutputStream))
        {
            await writer.WriteAsync(answer as string ?? (answer is null ? "" : JsonSerializer.Serialize(answer)));
        }
        context.Response.Close();
    };

    private static object? Credentials(string? clientId) => clientId switch
    {
        "Dalrirel" => new { credentialsUniqueIdentifier = "dalrirel-altatec-uid", apiKey = "dalrirel-altatec-key" },
        "acme" => new { credentialsUniqueIdentifier = "acme-altatec-uid", apiKey = "acme-altatec-key" },
        _ => null
    };
}
