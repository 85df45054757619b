/*
 * Holds patient details from the desktop system as a record with init-only properties, so
 * instances compare by value and changes go through with-expressions; each scalar field is null
 * when unknown.
 */
namespace Ixtarex.Toolbar.Client.Integration.Tpp.Models;

internal record DesktopPatient
{
    public string? LocalIdentifier { get; init; } = null;
    public string? NhsNumber { get; init; } = null;
    public string? Title { get; init; } = null;
    public string? FirstName { get; init; } = null;
    public string? Surname { get; init; } = null;
    public DateOnly? DateOfBirth { get; init; } = null;
    public string? Gender { get; init; } = null;
    /// <summary>
    /// Starts as an empty array rather than null, so callers can enumerate it without a check;
    /// record equality compares this array by reference, not by contents.
    /// </summary>
    public string[] AddressLines { get; init; } = Array.Empty<string>();
    public string? Postcode { get; init; } = null;
    public string? Telephone { get; init; } = null;
    public string? HomeTelephone { get; init; } = null;
    public string? WorkTelephone { get; init; } = null;
    public string? MobileTelephone { get; init; } = null;
    public string? AlternativeTelephone { get; init; } = null;
    public string? EmailAddress { get; init; } = null;
}
