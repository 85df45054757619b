using System.Collections.Concurrent;
using System.Net;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Ixtarex.Toolbar.Client.Integration.Tpp.Tests;

/// <summary>
/// A minimal local listener for the three toolbar server routes a TPP job calls: get-credentials (an API key
/// for TPP), audit-event, and tpp/v2/encounter (the UpdatePatientRecord request built from the posted JSON).
/// </summary>
internal sealed class ToolbarServerListener : IAsyncDisposable
{
    private readonly WebApplication _app;

    private ToolbarServerListener(WebApplication app) => _app = app;

    public ConcurrentQueue<string> AuditEvents { get; } = new();

    public Uri BaseUrl => new(_app.Urls.First() + "/");

    public static async Task<ToolbarServerListener> StartAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Logging.ClearProviders();
        var app = builder.Build();
        var listener = new ToolbarServerListener(app);

        app.MapPost("api/v1/get-credentials", async (HttpRequest request) =>
        {
            var body = (await JsonNode.ParseAsync(request.Body))!;
            return (string?)body["systemIdentifier"] == "TPP"
                ? Results.Json(new { apiKey = $"tpp-key-{body["clientId"]}" })
                : Results.NotFound();
        });
        app.MapPost("api/v1/audit-event", async (HttpRequest request) =>
        {
            listener.AuditEvents.Enqueue((string)(await JsonNode.ParseAsync(request.Body))!["eventName"]!);
            return Results.Ok();
        });
        app.MapPost("tpp/v2/encounter", async (HttpRequest request) =>
        {
            var body = (await JsonNode.ParseAsync(request.Body))!;
            var xml = new XElement("ClientIntegrationRequest",
                new XElement("APIKey", (string?)body["apiKey"]),
                new XElement("DeviceID", (string?)body["deviceId"]),
                new XElement("DeviceVersion", (string?)body["deviceVersion"]),
                new XElement("RequestUID", Guid.NewGuid()),
                new XElement("Function", "UpdatePatientRecord"),
                new XElement("FunctionVersion", "1.0"),
                new XElement("FunctionParameters",
                    new XElement("Patient", new XElement("NHSNumber", (string?)body["patientNhsNumber"]), new XElement("PseudoNumber", (string?)body["patientPseudoNumber"])),
                    new XElement("Encounter",
                        new XAttribute("topic", (string?)body["topic"] ?? ""),
                        new XAttribute("leaveRecordOpen", (bool?)body["leaveRecordOpen"] == true),
                        body["documents"]!.AsArray().Select(d => new XElement("Document", new XAttribute("path", (string?)d!["documentPath"] ?? ""))),
                        body["notes"]!.AsArray().Select(n => new XElement("Note", (string?)n)))));
            return Results.Text(xml.ToString(), "application/xml");
        });

        await app.StartAsync();
        return listener;
    }

    public ValueTask DisposeAsync() => _app.DisposeAsync();
}
