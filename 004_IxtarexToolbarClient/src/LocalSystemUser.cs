/*
 * Describes a local system user by name and organisation, with optional contact details and extra
 * claims.
 */
using System.Security.Claims;
using CSharpFunctionalExtensions;

namespace Ixtarex.Toolbar.Client;

public record LocalSystemUser(UserName UserName, Organisation Organisation)
{
    public Maybe<FirstName> FirstName { get; init; } = Maybe<FirstName>.None;
    public Maybe<LastName> LastName { get; init; } = Maybe<LastName>.None;
    public Maybe<EmailAddress> Email { get; init; } = Maybe.None;
    public Maybe<TelephoneNumber> Phone { get; init; } = Maybe.None;

    /// <summary>
    /// The list is created per instance, but with-expressions copy it shallowly, so copies share
    /// it.
    /// </summary>
    public List<Claim> AdditionalClaims { get; } = [];
}
