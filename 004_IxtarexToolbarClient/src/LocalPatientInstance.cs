/*
 * Describes a patient from a local system, keyed by a required identifier, with optional
 * demographic and contact details set through initializers.
 */
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;

namespace Ixtarex.Toolbar.Client;

public class LocalPatientInstance
{
    public LocalPatientInstance(LocalPatientInstanceId identifier)
    {
        // Guard.Against.Null throws ArgumentNullException for a null identifier, so Id is never
        // null after construction.
        Id = Guard.Against.Null(identifier);
    }

    public LocalPatientInstanceId Id { get; }

    /// <summary>
    /// Maybe properties left out of the initializer keep the library's empty value.
    /// </summary>
    public Maybe<Title> Title { get; init; }
    public Maybe<FirstName> FirstName { get; init; }
    public Maybe<LastName> LastName { get; init; }
    /// <summary>
    /// Starts as an empty array, so callers that leave it unset read no identifiers rather than
    /// null.
    /// </summary>
    public ICollection<ExternalPatientIdentifier> ExternalIdentifiers { get; init; } = Array.Empty<ExternalPatientIdentifier>();
    public Maybe<DateOfBirth> DateOfBirth { get; init; }
    public Maybe<DateOfDeath> DateOfDeath { get; init; }
    public AddressLine[] AddressLines { get; init; } = [];
    public Maybe<PostalCode> PostalCode { get; init; }
    public Maybe<AdministrativeGender> Gender { get; init; }
    public Maybe<EmailAddress> Email { get; init; }
    public Maybe<TelephoneNumber> Phone { get; init; }
}
