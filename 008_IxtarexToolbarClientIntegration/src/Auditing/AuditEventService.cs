/*
 * Posts an audit event as camelCase JSON to the remote audit endpoint, authenticated with a token
 * the provider adds for the given user. Success is only logged. An error status is logged with its
 * response body and raised as AuditEventSaveFailedException, so callers must handle the throw.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

using Microsoft.Extensions.Logging;

using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.Authentication;

namespace Ixtarex.Toolbar.Client.Integration.Auditing;

public class AuditEventService : IAuditEventService
{
    private const string AuditRequestEndpoint = "api/v1/audit-event";

    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    private readonly IHttpClientFactory _clientFactory;
    private readonly ApiAccessTokenProvider _accessTokenProvider;

    private readonly ILogger<AuditEventService> _logger;

    public AuditEventService(
        IHttpClientFactory clientFactory,
        ApiAccessTokenProvider accessTokenProvider,
        ILogger<AuditEventService> logger)
    {
        _clientFactory = clientFactory;
        _accessTokenProvider = accessTokenProvider;
        _logger = logger;
    }

    /// <summary>
    /// Saves a new audit event
    /// </summary>
    public async Task SaveAsync(ToolbarUserPrincipal user, AuditEvent auditEvent, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(auditEvent);

        using var client = _clientFactory.CreateClient();

        var request = new HttpRequestMessage(HttpMethod.Post, AuditRequestEndpoint)
        {
            Content = JsonContent.Create(auditEvent, mediaType: null!, SerializerOptions),
        };

        // Unlike the credentials service, the token here is issued for the calling user.
        await _accessTokenProvider.EnrichHttpRequestMessageAsync(user, request, cancellationToken)
            .ConfigureAwait(false);

        var response = await client.SendAsync(request, cancellationToken)
            .ConfigureAwait(false);

        // The body is read before throwing so its text reaches both the log and the exception.
        if (!response.IsSuccessStatusCode)
        {
            string? content = await response.Content.ReadAsStringAsync(cancellationToken)
                .ConfigureAwait(false);

            _logger.LogError(
                "Failed to send audit request to {ServerBaseUrl}, status code: {StatusCode}, message: {Message}, content: {Content}",
                client.BaseAddress,
                response.StatusCode,
                response.ReasonPhrase,
                content);

            throw new AuditEventSaveFailedException(response.StatusCode, response.ReasonPhrase!, content);
        }

        _logger.LogDebug("Audit message sent successfully");
    }
}
