/*
 * Contract for producing an API access token for a user, possibly returning no token at all.
 */
using CSharpFunctionalExtensions;

using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.Integration.Authentication;

public interface ICreateApiAccessTokens
{
    Task<Maybe<ApiAccessToken>> CreateAccessTokenAsync(
        ToolbarUserPrincipal user,
        CancellationToken cancellationToken);
}
