/*
 * Immutable sender details, organisation name and summary text, carried as Metadata by encounter
 * requests.
 */
namespace Ixtarex.Toolbar.Client.Web.Models.Altatec;

public record DocumentMetadata(
	string SenderOrganisationName,
	string SenderSummaryText);
