using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Json;
using CSharpFunctionalExtensions;
using Ardalis.GuardClauses;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.Authentication;
using Ixtarex.Toolbar.Client.Web.Models.Tpp;
using static Ixtarex.Toolbar.Client.ActivityExtensions;

namespace Ixtarex.Toolbar.Client.Integration.Tpp;

/// <summary>
/// Class to make requests to the Central Configuration Service
/// </summary>
[SuppressMessage(
    "Reliability",
    "CA2007:Consider calling ConfigureAwait on the awaited task",
    Justification = "App contexts likely to rely with implicit synchronisation context, e.g. console and MAUI apps")]
public class CentralConfigurationService
{
    /// <summary>
    /// Both services are required at call time; the logger alone may be absent and is replaced by a
    /// no-op logger.
    /// </summary>
    private readonly ApiAccessTokenProvider _accessTokenProvider;
    private readonly IHttpClientFactory _clientFactory;
    private readonly ILogger<CentralConfigurationService> _logger;

    /// <summary>
    /// Initialises a new instance of <see cref="CentralConfigurationService"/>
    /// </summary>
    /// <param name="clientFactory">Http client factory to use for API calls</param>
    /// <param name="accessTokenProvider">Implementation to use to enrich requests with JWT bearer authentication</param>
    /// <param name="logger">Logging implementation</param>
    public CentralConfigurationService(
        IHttpClientFactory clientFactory,
        ApiAccessTokenProvider accessTokenProvider,
        ILogger<CentralConfigurationService> logger)
    {
        _clientFactory = Guard.Against.Null(clientFactory);
        _accessTokenProvider = Guard.Against.Null(accessTokenProvider);
        _logger = logger ?? new Microsoft.Extensions.Logging.Abstractions.NullLogger<CentralConfigurationService>();
    }

    /// <summary>
    /// Async call to request configuration for the import IDs XML document to be used for a subsequent
    /// call to the <see cref="DesktopClientProxy.CreateNewEncounterAsync"/> method
    /// </summary>
    /// <param name="user">Current user</param>
    /// <param name="payload">Payload to use to determine the encounter XML body to send</param>
    /// <param name="cancellationToken">Marker to stop async processing</param>
    /// <returns>Result, will contain the "`ID" XML document required to create an encounter</returns>
    public async Task<Result<string>> GetImportEncounterXmlAsync(
        ToolbarUserPrincipal user,
        TppEncounterRequestV2 payload,
        CancellationToken cancellationToken)
    {
        Guard.Against.Null(user);
        Guard.Against.Null(payload);

        try
        {
            // Relative URI, so the base address must come from the named-client defaults of the
            // factory; the shown client is unnamed.
            var request = new HttpRequestMessage(HttpMethod.Post, "tpp/v2/encounter");
            request.Content = JsonContent.Create(payload);

            // Any transport, non-success status or cancellation failure arrives here as a failed
            // result rather than an exception.
            var httpResult = await SendRequestAsync(user, request, cancellationToken)
                .ConfigureAwait(false);

            if (httpResult.IsFailure)
                return httpResult.ConvertFailure<string>();

            // HACK:
            // Raw content from AspNetCore service can be deserialised into XDocument and not _seem_ to change
            // encoding etc, content sent from the central config service is deserialised and serialised and
            // fails TPP server validation
            var result = await httpResult.Value.Content.ReadAsStringAsync(cancellationToken)
                .ConfigureAwait(false);
            // The body is returned verbatim as a string so its encoding and formatting reach the
            // record system unchanged; parsing and re-serialising it fails validation there.
            return result;
        }
        catch (InvalidOperationException ex)
        {
            // Only InvalidOperationException is mapped to a failure; other exception types still
            // propagate to the caller.
            return Result.Failure<string>(ex.Message);
        }
    }

    private async Task<Result<HttpResponseMessage>> SendRequestAsync(
        ToolbarUserPrincipal user,
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        try
        {
            // Disposing the client from the factory does not dispose the pooled handler, so one
            // client per request is acceptable.
            using var client = _clientFactory.CreateClient();
            // The bearer token is added per request and per user, so the request message must not
            // be reused across users.
            await _accessTokenProvider.EnrichHttpRequestMessageAsync(user, request, cancellationToken)
                .ConfigureAwait(false);

            var result = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);

            // A non-2xx status throws here and is reported by the HttpRequestException handler
            // below, not returned.
            result.EnsureSuccessStatusCode();

            return result;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Failed to successfully send request to central web server");
        }
        catch (OperationCanceledException ex)
        {
            // Both a timeout and a caller-requested cancellation surface as
            // OperationCanceledException and end in the same generic failure.
            _logger.LogError(ex, "Timeout/Cancellation occurred sending request to central web server");
        }

        return Result.Failure<HttpResponseMessage>("Failed to make successful request to central web server");
    }
}
