namespace Ixtarex.Toolbar.Client.Integration.Altatec.Domain;

/// <summary>
/// Represent the organisation the user is working for, and the types of locations in that
/// organisation.
/// </summary>
public class AltatecOrganisation
{
    public string DatabaseId { get; init; }

    public string RefId { get; init; }

    public string Guid { get; init; }

    public string LocationName { get; init; }

    public string NationalCode { get; init; }

    public AltatecOrganisationLocationTypeId LocationTypeId { get; init; }

    /// <summary>
    /// Both lists start empty rather than null, so callers can enumerate them without checks.
    /// </summary>
    public List<AltatecLocationType> LocationTypes { get; init; } = new();

    public List<AltatecLocation> Locations { get; init; } = new();
}
