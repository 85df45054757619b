/*
 * Identifies an encounter's responsible person by a Guid alone.
 */
namespace Ixtarex.Toolbar.Client.Web.Models.Altatec
{
    public record AltatecEncounterResponsiblePerson(Guid Id);
}
