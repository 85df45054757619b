namespace Ixtarex.Toolbar.Client.Integration.Altatec.Domain;

/// <summary>
/// A location within an ALTATEC organisation, identified by several ids.
/// </summary>
public class AltatecLocation
{
    public string DatabaseId { get; set; }

    public string RefId { get; set; }

    public string Guid { get; set; }

    public string LocationName { get; set; }
}
