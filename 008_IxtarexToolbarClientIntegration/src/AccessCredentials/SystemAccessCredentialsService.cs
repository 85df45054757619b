/*
 * Fetches credentials for a system and third party from a remote credentials service over HTTP.
 * Each call builds a POST whose JSON body names the client and system, adds an access token
 * through the token provider, and sends it with a new client from the factory. The response is
 * then mapped to a FaultableQueryResult: a 404 becomes success with no value and a deserialized
 * body becomes success. Transport errors, other error statuses, cancellations and a null body all
 * become failures.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

using Microsoft.Extensions.Logging;

using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.Authentication;

namespace Ixtarex.Toolbar.Client.Integration.AccessCredentials;

public class SystemAccessCredentialsService : ISystemAccessCredentialsService
{
    private const string GetCredentialsEndpoint = "api/v1/get-credentials";

    private readonly IHttpClientFactory _clientFactory;
    private readonly ApiAccessTokenProvider _accessTokenProvider;
    private readonly ILogger<SystemAccessCredentialsService> _logger;

    public SystemAccessCredentialsService(
        IHttpClientFactory clientFactory,
        ApiAccessTokenProvider accessTokenProvider,
        ILogger<SystemAccessCredentialsService> logger)
    {
        _clientFactory = clientFactory;
        _accessTokenProvider = accessTokenProvider;
        _logger = logger;
    }

    public async Task<FaultableQueryResult<T>> GetSystemAccessCredentialsAsync<T>(
        IntegrationSystem integrationSystem,
        ThirdPartyContext thirdPartyContext,
        CancellationToken cancellationToken)
        where T : class
    {
        try
        {
            var httpRequest =
                await CreateRequestMessageAsync(integrationSystem, thirdPartyContext, cancellationToken)
                    .ConfigureAwait(false);

            HttpResponseMessage httpResponse = await SendRequestAsync(httpRequest, cancellationToken)
                .ConfigureAwait(false);

            // A 404 means no credentials exist for this pair. Reporting it as success without a
            // value lets callers tell absence from an error, and the caching decorator does not
            // cache it.
            if (httpResponse.StatusCode == HttpStatusCode.NotFound)
            {
                return FaultableQueryResult<T>.SuccessNoValue();
            }

            // Any other non-success status throws HttpRequestException here, which the catch below
            // turns into a failure result.
            httpResponse.EnsureSuccessStatusCode();

            var responseToJson = await ReadResponseAsJsonAsync<T>(httpResponse, cancellationToken)
                .ConfigureAwait(false);

            // Deserialization yields null when the body is the JSON literal null, and that is
            // reported as a failure rather than an empty success.
            return responseToJson != null
                ? FaultableQueryResult<T>.Success(responseToJson)
                : FaultableQueryResult<T>.Failure("Could not process the response from the credentials service");
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Failed to successfully send request to toolbar credentials server");

            return FaultableQueryResult<T>
                .Failure("Failed to successfully send request to toolbar credentials server");
        }
        catch (OperationCanceledException ex)
        {
            // Covers both cancellation through the token and HttpClient timeouts, since
            // TaskCanceledException derives from OperationCanceledException.
            _logger.LogError(ex, "Timeout/Cancellation occurred sending request to toolbar credentials server");

            return FaultableQueryResult<T>
                .Failure("Timeout/Cancellation occurred sending request to toolbar credentials server");
        }
    }

    /// <summary>
    /// Create the inner message to request the credentials (in JSON content) for a 3rd party that wants to make an
    /// API call to a toolbar application/service/system that needs credentials/secrets
    /// </summary>
    private async Task<HttpRequestMessage> CreateRequestMessageAsync(
        IntegrationSystem integrationSystem,
        ThirdPartyContext thirdPartyContext,
        CancellationToken cancellationToken)
    {
        // Serialized with the member names as written, so the body is {"clientId": ...,
        // "systemIdentifier": ...}. A null client identifier is sent as null.
        var requestObject = new
        {
            clientId = thirdPartyContext.ThirdPartyIdentifier,
            systemIdentifier = integrationSystem.Identifier,
        };

        _logger.LogDebug("Getting credentials for clientId {ClientId} and system {SystemIdentifier}",
            requestObject.clientId,
            requestObject.systemIdentifier);

        // Relative path, resolved against the base address of the client created in
        // SendRequestAsync.
        var request = new HttpRequestMessage(HttpMethod.Post, GetCredentialsEndpoint)
        {
            Content = JsonContent.Create(requestObject),
        };

        // Tokens are requested for ToolbarUserPrincipal.Empty, not for a particular user as the
        // audit call does.
        await _accessTokenProvider.EnrichHttpRequestMessageAsync(ToolbarUserPrincipal.Empty, request, cancellationToken)
            .ConfigureAwait(false);

        return request;
    }

    /// <summary>
    /// Send the message (including JSON content) to the remote service
    /// </summary>
    private async Task<HttpResponseMessage> SendRequestAsync(HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        using var client = _clientFactory.CreateClient();

        var result = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);

        return result;
    }

    private static async Task<T?> ReadResponseAsJsonAsync<T>(HttpResponseMessage httpResponse,
        CancellationToken cancellationToken)
        where T : class
    {
        // Case-insensitive matching lets a response property such as "username" bind to a T
        // property named Username.
        var jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
        };

        var responseToJson = await httpResponse.Content.ReadFromJsonAsync<T>(jsonOptions, cancellationToken)
            .ConfigureAwait(false);

        return responseToJson;
    }
}
