// Stand-in for the backend toolbar server (an ASP.NET Core minimal API): every route the toolbar calls,
// answered from the request and an in-memory state seeded from toolbar-server.json.
// Start: dotnet run --project stubs/ToolbarServer -- --urls http://127.0.0.1:5080
// In a test: var app = ToolbarServerApp.Build("http://127.0.0.1:0"); await app.StartAsync(); app.Urls.First()
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

namespace ToolbarServer;

public static class ToolbarServerApp
{
    private const string WidgetBlockedType = "https://docs.vendor.example/toolbar/articles/error-types/api/v1/widget-blocked-error.html";
    private static readonly string[] MessageStatuses = ["PENDING", "COMPLETED", "REJECTED", "FAILED", "EXPIRED"];

    public static Task Main(string[] args) => Build(args: args).RunAsync();

    /// <summary>
    /// Builds the server on the given URL (port 0 picks a free one; read app.Urls after StartAsync),
    /// seeded from the DataFile setting, by default toolbar-server.json beside the program.
    /// </summary>
    public static WebApplication Build(string? urls = null, string[]? args = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args ?? [],
            ContentRootPath = AppContext.BaseDirectory,
        });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        if (urls is not null)
        {
            builder.WebHost.UseUrls(urls);
        }

        var state = ServerState.Load(builder.Configuration["DataFile"] ?? Path.Combine(AppContext.BaseDirectory, "toolbar-server.json"));
        builder.Services.AddSingleton(state);
        var app = builder.Build();
        MapPublicRoutes(app, state);
        MapAuthenticatedRoutes(app.MapGroup("").AddEndpointFilter(async (context, next) =>
        {
            var caller = state.Authenticate(context.HttpContext.Request.Headers.Authorization.ToString());
            if (caller is null)
            {
                return Results.Unauthorized();
            }

            context.HttpContext.Items[nameof(Caller)] = caller;
            return await next(context);
        }), state);
        return app;
    }

    private static Caller Who(HttpContext context) => (Caller)context.Items[nameof(Caller)]!;

    private static string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}/";

    private static void MapPublicRoutes(WebApplication app, ServerState state)
    {
        app.MapPost("client/registration", (JsonElement body) =>
        {
            string? Field(string name) => body.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
            var (clientId, localIdentifier, publicKey) = (Field("clientId"), Field("localIdentifier"), Field("publicKey"));
            var organisation = state.FindOrganisation(Field("organisationIdentifier") ?? "");
            if (string.IsNullOrWhiteSpace(clientId) || string.IsNullOrWhiteSpace(localIdentifier) || string.IsNullOrWhiteSpace(publicKey))
            {
                return Results.Problem("clientId, localIdentifier and publicKey are required", statusCode: 400);
            }

            if (organisation is null || organisation.Key1 != Field("key1") || organisation.Key2 != Field("key2"))
            {
                return Results.Problem("The registration keys are not valid for this organisation", statusCode: 403);
            }

            byte[] keyBytes;
            try
            {
                keyBytes = Convert.FromBase64String(publicKey);
                using var rsa = RSA.Create();
                rsa.ImportRSAPublicKey(keyBytes, out _);
                if (ServerState.Thumbprint(rsa) != localIdentifier)
                {
                    return Results.Problem("localIdentifier is not the thumbprint of the public key", statusCode: 400);
                }
            }
            catch (Exception ex) when (ex is FormatException or CryptographicException)
            {
                return Results.Problem("publicKey is not a base64 PKCS#1 RSA public key", statusCode: 400);
            }

            state.Register(new Registration(clientId, organisation.Id, localIdentifier, keyBytes));
            return Results.Created($"client/registration/{clientId}", new { clientId, organisationId = organisation.Id });
        });

        app.MapGet("platform/v1/system/ping", () => Results.Ok(new { status = "available", time = DateTimeOffset.UtcNow }));

        app.MapGet("api/v1/public-keys", () => Results.Ok(new { keys = new[] { state.PublicJwk() } }));

        app.MapGet("legal/eula/document/{id:guid}", (Guid id) => id == state.Seed.Eula.Id
            ? Results.Content($"<html><body><h1>End user licence agreement {state.Seed.Eula.Version}</h1><p>{System.Net.WebUtility.HtmlEncode(state.Seed.Eula.Text)}</p></body></html>", "text/html")
            : Results.NotFound());

        app.MapGet("organisationpreferencesui/login", () =>
            Results.Content("<html><body><h1>Organisation preferences</h1><ul>" +
                            string.Concat(state.Seed.Widgets.Select(w => $"<li>{System.Net.WebUtility.HtmlEncode(w.DisplayName)}</li>")) +
                            "</ul></body></html>", "text/html"));

        app.MapGet("update", (string? version, HttpRequest request) =>
        {
            if (!Version.TryParse(version, out var current))
            {
                return Results.Problem("version must be a version number such as 1.2.3.4", statusCode: 400);
            }

            var update = state.Seed.Update;
            if (update is null || current >= update.Version)
            {
                return Results.Text("null", "application/json");
            }

            return Results.Ok(new
            {
                updateRequired = update.Required,
                version = update.Version.ToString(),
                location = new Uri(new Uri(BaseUrl(request)), $"updates/{update.FileName}"),
                sha256Hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(update.Content))),
            });
        });

        app.MapGet("updates/{fileName}", (string fileName) => state.Seed.Update is { } update && update.FileName == fileName
            ? Results.Bytes(Encoding.UTF8.GetBytes(update.Content), "application/octet-stream", fileName)
            : Results.NotFound());
    }

    private static void MapAuthenticatedRoutes(RouteGroupBuilder api, ServerState state)
    {
        api.MapGet("toolbar/v1/client/auth-check", (HttpContext context) =>
        {
            var caller = Who(context);
            return Results.Ok(new { clientId = caller.Machine.ClientId, organisationId = caller.OrganisationId, userName = caller.UserName });
        });

        api.MapPost("api/v1/get-credentials", (JsonElement body, HttpContext context) =>
        {
            var clientId = body.TryGetProperty("clientId", out var c) ? c.GetString() : null;
            var system = body.TryGetProperty("systemIdentifier", out var s) ? s.GetString() : null;
            var credentials = state.FindOrganisation(Who(context).Machine.OrganisationId)?.Credentials.FirstOrDefault(x =>
                x.ClientId == clientId && string.Equals(x.SystemIdentifier, system, StringComparison.OrdinalIgnoreCase));
            return credentials is null
                ? Results.NotFound()
                : Results.Ok(new { apiKey = credentials.ApiKey, credentialsUniqueIdentifier = credentials.CredentialsUniqueIdentifier });
        });

        api.MapPost("api/v1/audit-event", (JsonElement body) =>
        {
            var name = body.TryGetProperty("eventName", out var n) ? n.GetString() : null;
            if (string.IsNullOrWhiteSpace(name))
            {
                return Results.Problem("eventName is required", statusCode: 400);
            }

            lock (state.AuditEvents)
            {
                state.AuditEvents.Add(name);
            }

            return Results.Accepted();
        });

        MapWidgetRoutes(api, state);
        MapMessageRoutes(api, state);
        MapLegalRoutes(api, state);
        MapEncounterRoutes(api, state);
    }

    private static void MapWidgetRoutes(RouteGroupBuilder api, ServerState state)
    {
        api.MapGet("api/v1/widgets", () => Results.Ok(new
        {
            widgets = state.Seed.Widgets.Select(w => new
            {
                w.Id, w.DisplayName, w.Icon, w.RequiresUserData, w.RequiresPatientData, w.RequiresWebMessaging, w.CallbackRegisteredEvents, w.CustomIcon,
            }),
        }));

        api.MapPost("api/v1/widgets/get-launch-url", (JsonElement body, HttpContext context) =>
        {
            var widget = FindWidget(state, body);
            if (widget is null)
            {
                return Results.Problem("Unknown widget", statusCode: 404);
            }

            if (state.FindOrganisation(Who(context).OrganisationId)?.BlockedWidgets.Contains(widget.Id) == true)
            {
                return Results.Problem(type: WidgetBlockedType, title: "Widget Blocked Error", statusCode: 400,
                    detail: $"The organisation has blocked the widget {widget.Id}");
            }

            var user = Member(body, "user");
            var patient = Member(body, "patient");
            if ((widget.RequiresUserData && user is null) || (widget.RequiresPatientData && patient is null))
            {
                return Results.Problem("The widget needs user and patient data that the request does not carry", statusCode: 400);
            }

            var token = state.CreateWidgetToken(widget, user is { } u ? Text(u, "sub") : null, TimeSpan.FromMinutes(5));
            var query = "token=" + Uri.EscapeDataString(token);
            if (patient is { } p && Text(p, "sub") is { } nhsNumber)
            {
                query += "&patient=" + Uri.EscapeDataString(nhsNumber);
            }

            return Results.Ok(new { launchUrl = new UriBuilder(widget.LaunchUrl) { Query = query }.Uri });
        });

        api.MapPost("api/v1/widgets/events", (JsonElement body) =>
        {
            var widget = FindWidget(state, body);
            var eventType = Text(body, "eventType");
            if (widget is null || eventType is null || !widget.CallbackRegisteredEvents.Contains(eventType))
            {
                return Results.Problem("The widget is unknown or not subscribed to this event", statusCode: 400);
            }

            var nhsNumber = Member(body, "patient") is { } patient ? Text(patient, "sub") : null;
            var alert = nhsNumber is not null && widget.AlertForPatients.Contains(nhsNumber);
            return Results.Ok(new
            {
                alert,
                level = alert ? "High" : null,
                message = alert ? $"{widget.DisplayName} has information about this patient" : null,
            });
        });
    }

    private static void MapMessageRoutes(RouteGroupBuilder api, ServerState state)
    {
        IEnumerable<MessageSeed> Pending(HttpContext context, bool instant) => state.Seed.Messages.Where(m =>
            m.Instant == instant && m.Status == "PENDING" && string.Equals(m.OrganisationId, Who(context).OrganisationId, StringComparison.OrdinalIgnoreCase));

        MessageSeed? Find(HttpContext context, string id) => state.Seed.Messages.FirstOrDefault(m =>
            m.MessageId == id && string.Equals(m.OrganisationId, Who(context).OrganisationId, StringComparison.OrdinalIgnoreCase));

        api.MapGet("api/v1/messages/all-pending", (HttpContext context) =>
            Results.Ok(new { pendingMessages = Pending(context, false).OrderBy(m => m.EffectiveTime).Select(ToWire) }));

        api.MapGet("api/v1/messages/instant", (HttpContext context) =>
        {
            var size = context.Request.Query.TryGetValue("max-list-size", out var value) && int.TryParse(value, out var n) ? n : 50;
            return size < 1
                ? Results.Problem("max-list-size must be positive", statusCode: 400)
                : Results.Ok(new { pendingMessages = Pending(context, true).OrderBy(m => m.EffectiveTime).Take(size).Select(ToWire) });
        });

        api.MapGet("api/v1/messages/{messageId}", (string messageId, HttpContext context) =>
            Find(context, messageId) is { } message ? Results.Ok(ToWire(message)) : Results.NotFound());

        api.MapGet("api/v1/messages/{messageId}/attachments/{attachmentId}", (string messageId, string attachmentId, HttpContext context) =>
            Find(context, messageId)?.Attachments.FirstOrDefault(a => a.Id == attachmentId) is { } attachment
                ? Results.Bytes(Encoding.UTF8.GetBytes(attachment.Content), attachment.MimeType, attachment.FileName)
                : Results.NotFound());

        api.MapPost("api/v1/messages/{messageId}/status", (string messageId, JsonElement body, HttpContext context) =>
        {
            var message = Find(context, messageId);
            if (message is null)
            {
                return Results.NotFound();
            }

            var status = Text(body, "status")?.ToUpperInvariant();
            var subStatus = Text(body, "subStatus");
            if (status is null || !MessageStatuses.Contains(status) || (subStatus is not null && subStatus != "AutoImport"))
            {
                return Results.Problem($"Unknown status {status}/{subStatus}", statusCode: 400);
            }

            (message.Status, message.Comment, message.SubStatus) = (status, Text(body, "comment"), subStatus);
            return Results.NoContent();
        });

        api.MapGet("api/v1/messages/instant/access/code", (HttpContext context) =>
        {
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ";
            var code = new string(Enumerable.Range(0, 4).Select(_ => letters[RandomNumberGenerator.GetInt32(letters.Length)]).ToArray())
                       + "-" + RandomNumberGenerator.GetInt32(10000).ToString("D4");
            return Results.Ok(new { code, expiryTime = DateTime.UtcNow.Add(state.Seed.AccessCodeLifetime) });
        });

        api.MapGet("api/v1/messages/instant/access", (HttpContext context) => Results.Ok(new
        {
            applications = state.Seed.Applications
                .Where(a => string.Equals(a.OrganisationId, Who(context).OrganisationId, StringComparison.OrdinalIgnoreCase))
                .Select(a => new { a.Id, a.SystemName, a.ProviderName, a.UpdatedTimestamp, a.LatestMessageTimestamp }),
        }));

        api.MapDelete("api/v1/messages/instant/access/{applicationId}", (string applicationId, HttpContext context) =>
        {
            lock (state.Seed.Applications)
            {
                var removed = state.Seed.Applications.RemoveAll(a => a.Id == applicationId
                    && string.Equals(a.OrganisationId, Who(context).OrganisationId, StringComparison.OrdinalIgnoreCase));
                return removed > 0 ? Results.NoContent() : Results.NotFound();
            }
        });
    }

    private static void MapLegalRoutes(RouteGroupBuilder api, ServerState state)
    {
        IResult Answer(HttpRequest request, string organisationId, string userName) => Results.Ok(new
        {
            id = state.Seed.Eula.Id,
            location = new Uri(new Uri(BaseUrl(request)), $"legal/eula/document/{state.Seed.Eula.Id}"),
            status = state.EulaStatus(organisationId, userName),
        });

        bool IsCaller(HttpContext context, string organisationId, string userName) =>
            string.Equals(Who(context).OrganisationId, organisationId, StringComparison.OrdinalIgnoreCase)
            && string.Equals(Who(context).UserName, userName, StringComparison.OrdinalIgnoreCase);

        api.MapGet("legal/eula/{organisationId}/{userName}", (string organisationId, string userName, HttpContext context) =>
            IsCaller(context, organisationId, userName) ? Answer(context.Request, organisationId, userName) : Results.StatusCode(403));

        api.MapPost("legal/eula/{organisationId}/{userName}/{licence:guid}", (string organisationId, string userName, Guid licence, HttpContext context) =>
        {
            if (!IsCaller(context, organisationId, userName))
            {
                return Results.StatusCode(403);
            }

            if (licence != state.Seed.Eula.Id)
            {
                return Results.Problem("Only the current licence agreement can be accepted", statusCode: 409);
            }

            state.AcceptEula(organisationId, userName, licence);
            return Answer(context.Request, organisationId, userName);
        });
    }

    private static void MapEncounterRoutes(RouteGroupBuilder api, ServerState state)
    {
        api.MapGet("altatec/configuration", () => Results.Ok(new
        {
            cacheLifetime = TimeSpan.Parse(Text(state.Seed.Altatec, "cacheLifetime") ?? "1.00:00:00"),
            hostIpAddress = Text(state.Seed.Altatec, "hostIpAddress"),
            applicationType = state.Seed.Altatec.GetProperty("applicationType").GetInt32(),
            uci = Text(state.Seed.Altatec, "uci"),
            volumeGroup = Text(state.Seed.Altatec, "volumeGroup"),
            transactionApiSettings = new { applicationId = Text(state.Seed.Altatec, "applicationId") },
        }));

        api.MapPost("altatec/v3/encounter", (JsonElement body) =>
        {
            var patient = Text(body, "localPatientId");
            if (string.IsNullOrWhiteSpace(patient) || string.IsNullOrWhiteSpace(Text(body, "topic")))
            {
                return Results.Problem("topic and localPatientId are required", statusCode: 400);
            }

            var user = Member(body, "user");
            var organisation = Member(body, "organisation");
            var metadata = Member(body, "metadata");
            var xml = new XElement("Encounter",
                new XAttribute("topic", Text(body, "topic")!),
                new XAttribute("dateTime", Text(body, "encounterDateTime") ?? ""),
                new XElement("Patient", new XAttribute("localId", patient)),
                new XElement("User", Attributes(user, "dbId", "refId", "guid", "title", "firstNames", "lastName")),
                new XElement("Organisation", Attributes(organisation, "dbId", "refId", "guid", "nationalCode", "locationName")),
                new XElement("Sender", Attributes(metadata, "senderOrganisationName"), metadata is { } m ? Text(m, "senderSummaryText") : null),
                Items(body, "fileNames").Select(f => new XElement("Document", new XAttribute("fileName", f.GetString()!))),
                Items(body, "altatecConsultationComments").Select(c => new XElement("Comment", c.GetString())),
                Items(body, "codedDataItems").Select(CodedEntry("additionalText")));
            return Results.Text(xml.ToString(), "application/xml");
        });

        api.MapPost("tpp/v2/encounter", (JsonElement body) =>
        {
            var nhsNumber = Text(body, "patientNhsNumber");
            var pseudoNumber = Text(body, "patientPseudoNumber");
            if (string.IsNullOrWhiteSpace(Text(body, "apiKey")) || (string.IsNullOrWhiteSpace(nhsNumber) && string.IsNullOrWhiteSpace(pseudoNumber)))
            {
                return Results.Problem("apiKey and a patient number are required", statusCode: 400);
            }

            var xml = new XElement("ClientIntegrationRequest",
                new XElement("APIKey", Text(body, "apiKey")),
                new XElement("DeviceID", Text(body, "deviceId")),
                new XElement("DeviceVersion", Text(body, "deviceVersion")),
                new XElement("RequestUID", Guid.NewGuid()),
                new XElement("Function", "UpdatePatientRecord"),
                new XElement("FunctionVersion", "1.0"),
                new XElement("FunctionParameters",
                    new XElement("Patient", new XElement("NHSNumber", nhsNumber), new XElement("PseudoNumber", pseudoNumber)),
                    new XElement("Encounter",
                        new XAttribute("topic", Text(body, "topic") ?? ""),
                        new XAttribute("leaveRecordOpen", body.TryGetProperty("leaveRecordOpen", out var open) && open.ValueKind == JsonValueKind.True),
                        Items(body, "documents").Select(d => new XElement("Document",
                            new XAttribute("path", Text(d, "documentPath") ?? ""),
                            Attributes(Member(d, "metadata"), "senderOrganisationName"),
                            Member(d, "metadata") is { } m ? Text(m, "senderSummaryText") : null)),
                        Items(body, "notes").Select(n => new XElement("Note", n.GetString())),
                        Items(body, "codedDataItems").Select(CodedEntry("freeText")))));
            return Results.Text(xml.ToString(), "application/xml");
        });
    }

    private static WidgetSeed? FindWidget(ServerState state, JsonElement body) =>
        Text(body, "widgetId") is { } id ? state.Seed.Widgets.FirstOrDefault(w => w.Id == id) : null;

    private static object ToWire(MessageSeed m) => new
    {
        m.MessageId, m.EffectiveTime, m.Topic, m.Sender, m.Subject, m.Body,
        attachments = m.Attachments.Select(a => new
        {
            a.Id, a.MimeType, a.FileName,
            _links = new { self = new { href = $"api/v1/messages/{m.MessageId}/attachments/{a.Id}" } },
        }),
        m.CodedDataItems, m.Status,
    };

    private static Func<JsonElement, XElement> CodedEntry(string textMember) => item => new XElement("CodedEntry",
        Attributes(item, "code", "units"),
        item.TryGetProperty("value", out var value) && value.ValueKind == JsonValueKind.Number ? new XAttribute("value", value.GetDecimal()) : null,
        item.TryGetProperty("codingSystem", out var system) ? new XAttribute("codingSystem", system.ToString()) : null,
        Text(item, textMember));

    private static JsonElement? Member(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.Object ? value : null;

    private static string? Text(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

    private static IEnumerable<JsonElement> Items(JsonElement element, string name) =>
        element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.Array ? value.EnumerateArray() : [];

    private static IEnumerable<XAttribute> Attributes(JsonElement? element, params string[] names) =>
        element is { } e ? names.Where(n => Text(e, n) is not null).Select(n => new XAttribute(n, Text(e, n)!)) : [];
}
