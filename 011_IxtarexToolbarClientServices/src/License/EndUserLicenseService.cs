/*
 * Queries and records a user's acceptance of the end user license agreement on a remote server.
 * Both public methods build a relative path from the user's organisation and user name and send it
 * through SendRequestAsync, which lets the access token provider enrich the request first. A
 * successful JSON reply is turned into a LicenseAgreementStatus by
 * ReadLicenseAgreementStatusAsync, while a non-success status code becomes a failed Result rather
 * than an exception.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.Authentication;
using Ixtarex.Toolbar.Client.UseCases.Login;
using Ixtarex.Toolbar.Client.Web.Models.Legal;

namespace Ixtarex.Toolbar.Client.Services.License;

/// <summary>
/// Holds no mutable state beyond its injected dependencies, so the single instance registered by
/// AddLegal can serve concurrent callers.
/// </summary>
public class EndUserLicenseService : IEndUserLicenseService
{
    /// <summary>
    /// The path is relative, so it resolves against the BaseAddress of the default-name client that
    /// AddToolbarServer configures; that client also supplies the timeout, version handler and
    /// retry policy.
    /// </summary>
    private const string Endpoint = "legal/eula";

    private readonly IHttpClientFactory _clientFactory;

    private readonly ApiAccessTokenProvider _accessTokenProvider;

    private readonly ILogger<EndUserLicenseService> _logger;

    public EndUserLicenseService(
        IHttpClientFactory clientFactory,
        ApiAccessTokenProvider accessTokenProvider,
        ILogger<EndUserLicenseService> logger)
    {
        // Guard.Against.Null throws ArgumentNullException, so a missing dependency fails at
        // construction rather than on first use.
        _clientFactory = Guard.Against.Null(clientFactory);
        _accessTokenProvider = Guard.Against.Null(accessTokenProvider);
        _logger = Guard.Against.Null(logger);
    }

    public async Task<Result<LicenseAgreementStatus>> QueryStatusAsync(LocalSystemUserIdentity identity,
        CancellationToken cancellationToken)
    {
        // The URL is built outside the try so the catch can log it; an exception thrown by
        // CreateUrl itself is not caught here.
        var url = CreateUrl(identity);
        try
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            var response = await SendRequestAsync(request, identity, cancellationToken).ConfigureAwait(false);
            // The status code is already logged at Error level by SendRequestAsync, so only a
            // fixed message goes into the failure.
            if (!response.IsSuccessStatusCode)
            {
                return Result.Failure<LicenseAgreementStatus>("Failed to retrieve current license status from remote server");
            }

            // Read response
            var responseModel = await ReadLicenseAgreementStatusAsync(response, cancellationToken).ConfigureAwait(false);
            return Result.Success(responseModel);
        }
        catch (Exception ex)
        {
            // Any exception from sending, cancellation included, or from reading and mapping the
            // body, such as an unsupported status value, is logged and returned as a failed Result
            // carrying its message.
            _logger.LogError(ex, "The request to {Url} did not provide any JWT tokens", url);
            return Result.Failure<LicenseAgreementStatus>(ex.Message);
        }
    }

    public async Task<Result<LicenseAgreementStatus>> AcceptAsync(LocalSystemUserIdentity identity,
        CurrentLicenseAgreement license, CancellationToken cancellationToken)
    {
        // Passing the license appends its value as a final path segment, so the POST names the
        // agreement being accepted.
        var url = CreateUrl(identity, license);
        var request = new HttpRequestMessage(HttpMethod.Post, url);
        // There is no try/catch here, so exceptions from sending or reading reach the caller; only
        // a non-success status code becomes a failed Result.
        var response = await SendRequestAsync(request, identity, cancellationToken).ConfigureAwait(false);

        if (response.IsSuccessStatusCode)
        {
            var responseModel = await ReadLicenseAgreementStatusAsync(response, cancellationToken)
                .ConfigureAwait(false);

            return Result.Success(responseModel);
        }

        _logger.LogError("Failed to accept license. Status code: {StatusCode}", response.StatusCode);
        return Result.Failure<LicenseAgreementStatus>(
            "Failed to record acceptance of the end user license agreement");
    }

    /// <summary>
    /// Example: provider "org1" and user "jsmith" give "legal/eula/org1/jsmith", and a license
    /// value "v3" makes it "legal/eula/org1/jsmith/v3".
    /// </summary>
    private static string CreateUrl(LocalSystemUserIdentity localUser, CurrentLicenseAgreement license = null)
    {
        var user = localUser.UserName.Value;
        var provider = localUser.Organisation.Identifier.Value;
        var url = $"{Endpoint}/{provider}/{user}";
        if (license != null)
        {
            url += $"/{license.Value}";
        }

        return url;
    }

    private static async Task<LicenseAgreementStatus> ReadLicenseAgreementStatusAsync(HttpResponseMessage response,
        CancellationToken cancellationToken)
    {
        // Property names match regardless of case, and with the string enum converter Status may
        // arrive as its enum name.
        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        options.Converters.Add(new JsonStringEnumConverter());

        var responseModel = await response.Content.ReadFromJsonAsync<EndUserLicenseResponse>(options, cancellationToken).ConfigureAwait(false);
        var currentLicense = new CurrentLicenseAgreement(responseModel.Id, responseModel.Location);
        // RequiresUpdate maps to HistoricVersionAccepted, and any value outside the three known
        // ones throws.
        var status = responseModel.Status switch
        {
            EndUserLicenseStatus.NeverAccepted => LicenseAgreementStatus.NeverAccepted(currentLicense),
            EndUserLicenseStatus.RequiresUpdate => LicenseAgreementStatus.HistoricVersionAccepted(currentLicense),
            EndUserLicenseStatus.Accepted => LicenseAgreementStatus.CurrentVersionAccepted(currentLicense),
            _ => throw new ArgumentOutOfRangeException(
                $"Unsupported {nameof(EndUserLicenseStatus)} value {responseModel.Status}")
        };

        return status;
    }

    private async Task<HttpResponseMessage> SendRequestAsync(HttpRequestMessage requestMessage,
        LocalSystemUserIdentity identity, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Sending {HttpMethod} HTTP request to {Url}", requestMessage.Method,
            requestMessage.RequestUri);
        // The local identity is wrapped as a principal because the token provider works with
        // principals.
        var toolbarUser = new ToolbarUserPrincipal(identity);

        // Disposing a factory-created client leaves its pooled handler alive, so the returned
        // response can still be read after this method ends.
        using var client = _clientFactory.CreateClient();
        await _accessTokenProvider.EnrichHttpRequestMessageAsync(toolbarUser, requestMessage, cancellationToken).ConfigureAwait(false);
        var response = await client.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false);
        // Non-success responses are logged at Error level and successful ones at Debug.
        _logger.Log(response.IsSuccessStatusCode ? LogLevel.Debug : LogLevel.Error,
            "Request to {Url} resulted in response with HTTP status code {StatusCode}", requestMessage.RequestUri,
            response.StatusCode);
        return response;
    }
}
