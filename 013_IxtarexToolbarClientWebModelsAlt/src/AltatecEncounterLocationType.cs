/*
 * Immutable location type identified by Guid and name; records compare by value.
 */
namespace Ixtarex.Toolbar.Client.Web.Models.Altatec;

public record AltatecEncounterLocationType(Guid Id, string Name);
