/*
 * Decides which API access tokens the embedded browser attaches to an outgoing request. Requests
 * outside the configured toolbar server base URL get an empty list. For other requests, the
 * logged-in user store supplies the current user and the access token provider fetches that user's
 * tokens. The server base URL is read from configuration once, at construction, and also feeds a
 * wildcard match string used when configuring the browser.
 */
namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels;

using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.Authentication;
using Ixtarex.Toolbar.Client.Services.Server;

/// <summary>
/// Provides a view model for controlling the browser in browser tab control
/// </summary>
public class BrowserHostViewModel
{
    private readonly ILoggedInUserStore _userPrincipalProvider;
    private readonly ApiAccessTokenProvider _accessTokenProvider;
    private readonly Uri _toolbarServerBaseUrl;
    private readonly ILogger<BrowserHostViewModel> _logger;

    /// <summary>
    /// Gets a match string for the base URL of the toolbar server used when configuring the browser to
    /// send the current authenticated user details to the toolbar server.
    /// </summary>
    /// <remarks>
    /// Match string is in format <see cref="ServerConfiguration.BaseUrl"/> with a '/' appended if no trailing
    /// slash is present and '*' appended to the end.
    /// </remarks>
    public string ToolbarServerBaseUrlAsMatchString
    {
        get
        {
            string url = this._toolbarServerBaseUrl.ToString();

            if (!url.EndsWith('/'))
            {
                url += '/';
            }

            url += '*';

            return url;
        }
    }

    public BrowserHostViewModel(
            ILoggedInUserStore userPrincipalProvider,
            ApiAccessTokenProvider accessTokenProvider,
            IOptions<ServerConfiguration> serverConfiguration,
            ILogger<BrowserHostViewModel> logger)
    {
        _userPrincipalProvider = userPrincipalProvider
                                 ?? throw new ArgumentNullException(nameof(userPrincipalProvider));
        _accessTokenProvider = accessTokenProvider
                               ?? throw new ArgumentNullException(nameof(accessTokenProvider));

        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        
        if (serverConfiguration is null)
        {
            throw new ArgumentNullException(nameof(serverConfiguration));
        }

        this._toolbarServerBaseUrl = serverConfiguration.Value.BaseUrl;
    }

    public async Task<List<ApiAccessToken>> GetServerAccessTokensAsync(
            BrowserServerAccessTokensRequest request,
            CancellationToken cancellationToken)
    {
        this._logger.LogDebug(
                "Calculating server access tokens for request {@Request}",
                request);

        // IsBaseOf checks that the current request URI lies under the server base URL; any other
        // destination returns here, before the user store or the token provider is called, so no
        // tokens are fetched for it.
        if (!this._toolbarServerBaseUrl.IsBaseOf(request.CurrentRequestPath))
        {
            this._logger.LogDebug(
                    "Returning empty access token list as request is not going to our web server");
            return new List<ApiAccessToken>(0);
        }

        this._logger.LogDebug(
                "Requesting current user details from toolbar user principal provider");
        Result<ToolbarUserPrincipal> userResult =
                this._userPrincipalProvider.GetUserPrincipal();

        // A failed user lookup does not throw; it logs a warning and yields an empty list, so the
        // browser carries on without tokens.
        if (userResult.IsFailure)
        {
            this._logger.LogWarning("Request for current user failed with error `{Error}`", userResult.Error);
            return [];
        }

        this._logger.LogDebug(
                "Requesting API access tokens linked to current toolbar user");
        // ConfigureAwait(false) lets the continuation resume off the calling context; the code
        // after it only logs and returns the list.
        List<ApiAccessToken> tokens =
                await this._accessTokenProvider.GetAccessTokensAsync(userResult.Value, cancellationToken)!
                    .ConfigureAwait(false);

        this._logger.LogDebug(
                "Retrieved and returned {Count} API access tokens", tokens.Count);
        return tokens;
    }

    public record BrowserServerAccessTokensRequest(Uri BaseRequestPath, Uri CurrentRequestPath);
}
