/*
 * A ClaimsPrincipal whose primary identity is a LocalSystemUserIdentity. The shared Empty instance
 * has no identity, so IsLoggedIn is false and the identity property returns null.
 */
using System.Security.Claims;

namespace Ixtarex.Toolbar.Client.Authentication;

public class ToolbarUserPrincipal : ClaimsPrincipal
{
    public static ToolbarUserPrincipal Empty { get; } = new();
    public bool IsLoggedIn => LocalSystemUserIdentity != null;
    public LocalSystemUserIdentity? LocalSystemUserIdentity => (LocalSystemUserIdentity?)Identity;

    private ToolbarUserPrincipal()
    {
    }

    public ToolbarUserPrincipal(LocalSystemUserIdentity coreIdentity) : base(coreIdentity)
    {
    }
}
