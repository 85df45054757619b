#nullable enable
using System.Security.Claims;

namespace Ixtarex.Toolbar.Client.Integration.Authentication;

/// <summary>
/// <see cref="IList&lt;Claim>"/> extensions.
/// </summary>
public static class ClaimsListExtensions
{
    /// <summary>
    /// Adds the specified <paramref name="claim"/> to the <paramref name="claims"/>
    /// if it does not exist.
    /// </summary>
    public static IList<Claim> AddIfMissing(
        this IList<Claim> claims,
        Claim claim)
    {
        // Matching is by claim type only, so an existing claim of that type keeps its value even
        // if the new one differs.
        if (!claims.Any(c => c.Type == claim.Type))
        {
            claims.Add(claim);
        }

        return claims;
    }
}
