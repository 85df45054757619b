using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client;

public interface ILoggedInUserStore
{
    ToolbarUserPrincipal LogInLocalUser(LocalSystemUserIdentity identity);
    /// <summary>
    /// Two ways to read the principal: a bool with out value, or a Result carrying an Error for
    /// callers to pass on.
    /// </summary>
    bool TryGetUserPrincipal(out ToolbarUserPrincipal userPrincipal);
    Result<ToolbarUserPrincipal> GetUserPrincipal();

    /// <summary>
    /// Performs any necessary work to fully reset the internal state of the login system
    /// </summary>
    Task LogoutAsync(CancellationToken cancellationToken);
}
