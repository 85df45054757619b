// Stand-in for the TPP desktop system (SystmOne): its client-integration socket. TCP on 127.0.0.1, one
// connection per request: the request is an XML document (possibly indented over several lines) ending in a
// newline; the answer is the ClientIntegrationResponse envelope on one line. A connection that sends nothing
// (a connection check) is closed without an answer.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace SystmOne;

public sealed class SystmOneServer : IAsyncDisposable
{
    private static readonly string[] Functions =
        ["GetFunctions", "GetOrganisationMetaData", "GetCurrentActivity", "GetPatientRecord", "UpdatePatientRecord"];

    private readonly TcpListener _listener;
    private readonly CancellationTokenSource _stopping = new();
    private readonly Dictionary<string, string> _deviceIds = [];
    private Task _accepting = Task.CompletedTask;

    private SystmOneServer(int port, SystmOneData data)
    {
        Data = data;
        _listener = new TcpListener(IPAddress.Loopback, port);
    }

    public SystmOneData Data { get; }

    /// <summary>The port listened on (the one given, or the one picked when 0 was given).</summary>
    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    /// <summary>Starts listening on 127.0.0.1 at the port (0 picks a free one) with the data given.</summary>
    public static SystmOneServer Start(int port, SystmOneData data)
    {
        var server = new SystmOneServer(port, data);
        server._listener.Start();
        server._accepting = server.AcceptAsync();
        return server;
    }

    public async ValueTask DisposeAsync()
    {
        await _stopping.CancelAsync();
        _listener.Stop();
        await _accepting;
    }

    private async Task AcceptAsync()
    {
        while (!_stopping.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync(_stopping.Token);
            }
            catch (Exception ex) when (ex is OperationCanceledException or SocketException or ObjectDisposedException)
            {
                return;
            }

            _ = AnswerAsync(client);
        }
    }

    private async Task AnswerAsync(TcpClient client)
    {
        using (client)
        {
            try
            {
                var stream = client.GetStream();
                var request = await ReadRequestAsync(new StreamReader(stream, Encoding.UTF8));
                if (request is null)
                {
                    return;
                }

                var answer = request.Root is null ? Envelope(null, Error("The request could not be read as XML")) : Answer(request.Root);
                await stream.WriteAsync(Encoding.UTF8.GetBytes(answer.ToString(SaveOptions.DisableFormatting) + "\n"), _stopping.Token);
            }
            catch (Exception ex) when (ex is IOException or OperationCanceledException)
            {
            }
        }
    }

    /// <summary>
    /// Reads lines until they form a whole XML document. Null when the peer sends nothing; a document with no
    /// root when the peer stops before the document is whole.
    /// </summary>
    private async Task<XDocument?> ReadRequestAsync(StreamReader reader)
    {
        var text = new StringBuilder();
        while (await reader.ReadLineAsync(_stopping.Token) is { } line)
        {
            text.AppendLine(line);
            try
            {
                return XDocument.Parse(text.ToString());
            }
            catch (XmlException)
            {
            }
        }

        return text.Length == 0 ? null : new XDocument();
    }

    private XElement Answer(XElement request)
    {
        var function = (string?)request.Element("Function") ?? string.Empty;
        var apiKey = (string?)request.Element("APIKey") ?? string.Empty;
        var deviceId = (string?)request.Element("DeviceID") ?? string.Empty;
        var parameters = request.Element("FunctionParameters") ?? new XElement("FunctionParameters");

        lock (Data)
        {
            XElement response;
            if (apiKey.Length == 0)
            {
                response = Error("The request carries no API key");
            }
            else if (function == "GetFunctions")
            {
                if (!_deviceIds.TryGetValue(apiKey, out var issued))
                {
                    _deviceIds[apiKey] = issued = $"DEV-{_deviceIds.Count + 1}";
                }

                deviceId = issued;
                response = new XElement("Response", new XElement("Functions", Functions.Select(f => new XElement("Function", f))));
            }
            else if (deviceId.Length == 0)
            {
                response = Error("The request carries no device ID; call GetFunctions first");
            }
            else if (Data.RefusedDevices.Contains(deviceId))
            {
                response = Error($"Device {deviceId} has been refused connection permission by the SystmOne user");
            }
            else
            {
                response = function switch
                {
                    "GetOrganisationMetaData" => new XElement("Response", Data.Site, Data.User),
                    "GetCurrentActivity" => new XElement("Response", Data.FindOpenPatient()?.Identity),
                    "GetPatientRecord" => GetPatientRecord(parameters),
                    "UpdatePatientRecord" => UpdatePatientRecord(parameters),
                    _ => Error($"Function {function} is not supported"),
                };
            }

            Console.WriteLine($"{function} from device '{deviceId}': {(string?)response.Element("ErrorMessage") ?? "ok"}");
            return Envelope(request, response, deviceId);
        }
    }

    private XElement GetPatientRecord(XElement parameters)
    {
        var (patient, error) = FindPatient(parameters);
        if (patient is null)
        {
            return Error(error);
        }

        return new XElement("Response",
            patient.Identity,
            parameters.Element("Filter")?.Element("Demographics") is null ? null : patient.Demographics);
    }

    /// <summary>Files the posted parameters into the patient's record once every document it names (Document/@path) exists.</summary>
    private XElement UpdatePatientRecord(XElement parameters)
    {
        var (patient, error) = FindPatient(parameters);
        if (patient is null)
        {
            return Error(error);
        }

        var missing = parameters.Descendants("Document").Select(x => (string?)x.Attribute("path") ?? string.Empty)
            .FirstOrDefault(path => !File.Exists(path));
        if (missing is not null)
        {
            return Error($"The document {missing} could not be found");
        }

        patient.Record.Add(new XElement(parameters));
        return new XElement("Response");
    }

    /// <summary>Finds the patient named by the first non-empty NhsNumber (or NHSNumber) or PseudoNumber in the parameters.</summary>
    private (SystmOnePatient? Patient, string Error) FindPatient(XElement parameters)
    {
        var identity = parameters.Descendants()
            .FirstOrDefault(x => x.Name.LocalName is "NhsNumber" or "NHSNumber" or "PseudoNumber" && !x.HasElements && x.Value.Trim().Length > 0);
        if (identity is null)
        {
            return (null, "The request names no patient");
        }

        var isPseudo = identity.Name.LocalName == "PseudoNumber";
        var patient = Data.Find(isPseudo ? "PseudoNumber" : "NHSNumber", identity.Value.Trim());
        return (patient, $"No patient was found with {(isPseudo ? "pseudo number" : "NHS number")} {identity.Value.Trim()}");
    }

    private static XElement Error(string message) => new("Response", new XElement("ErrorMessage", message));

    private static XElement Envelope(XElement? request, XElement response, string? deviceId = null) =>
        new("ClientIntegrationResponse",
            new XElement("DeviceID", deviceId ?? string.Empty),
            new XElement("RequestUID", (string?)request?.Element("RequestUID") ?? string.Empty),
            new XElement("Function", (string?)request?.Element("Function") ?? string.Empty),
            new XElement("FunctionVersion", (string?)request?.Element("FunctionVersion") ?? string.Empty),
            new XElement("ResponseUID", Guid.NewGuid()),
            response);
}
