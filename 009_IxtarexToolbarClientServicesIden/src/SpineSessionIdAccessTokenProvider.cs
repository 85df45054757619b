using System.Threading;
using System.Threading.Tasks;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.Authentication;

namespace Ixtarex.Toolbar.Client.Services.IdentityAgent;

/// <summary>
///     Implements an ApiAccessTokenProvider, retrieving the appropriate access token for the current user and context.
///     The returned value is examined by API client library implementations to determined what request headers to set on outgoing requests.
/// </summary>
/// <param name="identityAgent">Implementation of IGetSpineSessionId</param>
/// <param name="logger">ILogger&lt;SpineSessionIdAccessTokenProvider&gt; implementation</param>
public class SpineSessionIdAccessTokenProvider(
    IGetSpineSessionId identityAgent,
    ILogger<SpineSessionIdAccessTokenProvider> logger
) : ICreateApiAccessTokens
{
    /// <summary>
    /// Header key under which the session id is sent on outgoing requests.
    /// </summary>
    private readonly ApiAccessTokenKey _accessTokenKey = new("x-ssb-token");

    /// <summary>
    ///     Creates our SSB specific access token using the current users SpineSessionId
    /// </summary>
    /// <param name="user">An instance of ToolbarUserPrincipal</param>
    /// <param name="cancellationToken">CancellationToken implementation</param>
    /// <returns>A Maybe of ApiAccessToken</returns>
    public async Task<Maybe<ApiAccessToken>> CreateAccessTokenAsync(
        ToolbarUserPrincipal user,
        CancellationToken cancellationToken
    )
    {
        // The user argument is not consulted. The id comes from whichever IGetSpineSessionId was
        // registered, so every user resolved by this provider gets the same id.
        Maybe<SpineSessionId> spineSessionId = await identityAgent
                                                    .GetSpineSessionIdAsync(cancellationToken)
                                                    .ConfigureAwait(false);

        logger.LogInformation(
            "SpineSessionIdAccessTokenProvider returning an ApiAccessToken as found IdentityAgentToolbarUserIdentity for the current user"
        );

        logger.LogTrace(
            "Spine Session Id read from IdentityAgentToolbarUserIdentity, found {HasSpineSessionId}",
            spineSessionId.HasValue
        );

        // No session id means no token, so callers must handle None rather than send an empty
        // header.
        if (spineSessionId.HasNoValue)
        {
            logger.LogInformation(
                "SpineSessionIdAccessTokenProvider could not find a Spine Session Id for the current user, returning Maybe.None"
            );

            return Maybe<ApiAccessToken>.None;
        }

        // The token value is the unwrapped session id string, with no further encoding.
        var result = new ApiAccessToken(_accessTokenKey, new ApiAccessTokenValue(spineSessionId.Value.Value));

        logger.LogTrace(
            "SpineSessionIdAccessTokenProvider returning access token"
        );

        return result;
    }
}
