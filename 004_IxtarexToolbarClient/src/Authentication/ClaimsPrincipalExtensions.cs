/*
 * Extension helpers that pick identities of a given ClaimsIdentity subtype out of a principal,
 * either one as a Maybe or all of them as a list.
 */
using CSharpFunctionalExtensions;
using JetBrains.Annotations;
using System.Security.Claims;

namespace Ixtarex.Toolbar.Client.Authentication;

public static class ClaimsPrincipalExtensions
{
    public static Maybe<T> GetIdentity<T>(this ClaimsPrincipal principal) where T : ClaimsIdentity
    {
        // SingleOrDefault throws if two or more identities are of type T. If there are none, the
        // result is Maybe.None.
        T? identity = principal.Identities.SingleOrDefault(x => x is T) as T;
        return identity ?? Maybe<T>.None;
    }

    public static ICollection<T> GetIdentities<T>(this ClaimsPrincipal principal) where T : ClaimsIdentity
    {
        IEnumerable<T> identities = principal.Identities.Where(x => x is T).Cast<T>();
        return identities.ToList();
    }
}
