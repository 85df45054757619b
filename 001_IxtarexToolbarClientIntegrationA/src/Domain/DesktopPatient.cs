/*
 * Init-only patient demographics keyed by the positional LocalIdentifier; dates and telephone
 * numbers stay plain, unparsed strings.
 */
namespace Ixtarex.Toolbar.Client.Integration.Altatec.Domain;

record DesktopPatient(string LocalIdentifier)
{
    public string NhsNumber { get; init; }

    public string Title { get; init; }

    public string FirstName { get; init; }

    public string FamilyName { get; init; }

    /// <summary>
    /// Defaults to an empty array, so a patient built without address lines has none rather than
    /// null.
    /// </summary>
    public string[] AddressLines { get; init; } = Array.Empty<string>();

    public string Postcode { get; init; }

    public string DateOfBirth { get; init; }

    public string DateOfDeath { get; init; }

    public string Sex { get; init; }

    public string HomeTelephone { get; init; }

    public string WorkTelephone { get; init; }

    public string MobileTelephone { get; init; }

    public string EmailAddress { get; init; }
}
