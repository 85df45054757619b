/*
 * Describes one kind of location an ALTATEC organisation lists in its LocationTypes.
 */
namespace Ixtarex.Toolbar.Client.Integration.Altatec.Domain;

public class AltatecLocationType
{
    public string DatabaseId { get; set; }

    public string RefId { get; set; }

    public string Guid { get; set; }

    public string Description { get; set; }
}
