/*
 * Holds the three ids naming an organisation's own location type.
 */
namespace Ixtarex.Toolbar.Client.Integration.Altatec.Domain;

public class AltatecOrganisationLocationTypeId
{
    public string DatabaseId { get; set; }

    public string RefId { get; set; }

    public string Guid { get; set; }
}
