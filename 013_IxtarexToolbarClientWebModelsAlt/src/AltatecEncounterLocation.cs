/*
 * Immutable location that pairs its Guid and name with a location type record.
 */
namespace Ixtarex.Toolbar.Client.Web.Models.Altatec;

public record AltatecEncounterLocation(Guid Id, string Name, AltatecEncounterLocationType LocationType);
