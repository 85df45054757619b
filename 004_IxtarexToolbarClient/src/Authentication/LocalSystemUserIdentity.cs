/*
 * Wraps a LocalSystemUser as a ClaimsIdentity whose authentication type is "LocalSystemUser".
 * ParseClaims runs inside the base constructor call, so the claims are built from the user's
 * fields and additional claims before the body stores the model. The stored model then backs the
 * user-detail properties. Name is overridden to return a display name computed once in the
 * constructor.
 */
using CSharpFunctionalExtensions;
using System.Diagnostics.CodeAnalysis;
using System.Security.Claims;

namespace Ixtarex.Toolbar.Client.Authentication;

public class LocalSystemUserIdentity : ClaimsIdentity
{
    private readonly LocalSystemUser _userModel;
    private readonly string? _username;
    /// <summary>
    /// Returns the precomputed display name instead of the base class's lookup of the name claim.
    /// </summary>
    public override string? Name => _username;
    public UserName UserName => _userModel.UserName;
    public Organisation Organisation => _userModel.Organisation;
    public Maybe<EmailAddress> Email => _userModel.Email;
    public Maybe<FirstName> FirstName => _userModel.FirstName;
    public Maybe<LastName> LastName => _userModel.LastName;
    public Maybe<TelephoneNumber> Phone => _userModel.Phone;

    public LocalSystemUserIdentity(LocalSystemUser localSystemUser) : base(ParseClaims(localSystemUser), "LocalSystemUser")
    {
        _userModel = localSystemUser;
        // A missing first or last name interpolates as empty and Trim removes the leftover space.
        // If both are missing, the string is empty and UserName.Value becomes the name instead.
        var potentialUserName = $"{localSystemUser.FirstName.GetValueOrDefault()} {localSystemUser.LastName.GetValueOrDefault()}".Trim();
        _username = StringExtensions.IsNotNullOrWhiteSpace(potentialUserName) ? potentialUserName : localSystemUser.UserName.Value;
    }

    /// <summary>
    /// Constructs the unique set of claims to allow updates to the Toolbar user without requiring synchronous Windows profile updates
    /// </summary>
    private static IEnumerable<Claim> ParseClaims(LocalSystemUser user)
    {
        if (user == null) return Enumerable.Empty<Claim>();
        {
            var accumulator = new List<Claim>();
            // Additional claims are added first and same-type claims are not merged, so a lookup
            // of the first claim of a type finds an additional claim ahead of a derived one.
            accumulator.AddRange(user.AdditionalClaims);

            var username = user.UserName.Value;
            // Missing optional values become empty strings, which AddIfPresent skips, so an absent
            // field produces no claim at all.
            var firstName = user.FirstName.GetValueOrDefault()?.Value ?? string.Empty;
            var lastName = user.LastName.GetValueOrDefault()?.Value ?? string.Empty;
            var email = user.Email.GetValueOrDefault()?.Value ?? string.Empty;
            var phone = user.Phone.GetValueOrDefault()?.Value ?? string.Empty;

            var organisationIdentifier = user.Organisation.Identifier.Value;
            var organisationIdentifierType = user.Organisation.Identifier.IdentifierType.Value;
            var organisationName = user.Organisation.Name.Value;

            // The client_id claim carries the same value as org_id.
            string clientId = organisationIdentifier;

            // With only a last name "Smith", the claim value " Smith" trims to "Smith". With
            // neither name, no name claim is added, unlike the Name property, which falls back to
            // the username.
            AddIfPresent(accumulator, "name", $"{firstName} {lastName}".Trim());
            AddIfPresent(accumulator, "given_name", firstName);
            AddIfPresent(accumulator, "family_name", lastName);
            AddIfPresent(accumulator, "email", email);
            AddIfPresent(accumulator, "phone_number", phone);
            AddIfPresent(accumulator, "https://dalrirel.io/client_id", clientId);
            AddIfPresent(accumulator, "https://dalrirel.io/org_name", organisationName);
            AddIfPresent(accumulator, "https://dalrirel.io/org_id", organisationIdentifier);
            AddIfPresent(accumulator, "https://dalrirel.io/org_id_type", organisationIdentifierType);
            AddIfPresent(accumulator, "https://dalrirel.io/username", username);

            return accumulator;
        }
    }

    private static void AddIfPresent(List<Claim> accumulator, string claimName, [AllowNull] string value)
    {
        // Whitespace-only values are skipped along with null and empty ones.
        if (!string.IsNullOrWhiteSpace(value))
        {
            accumulator.Add(new Claim(claimName, value));
        }
    }
}
