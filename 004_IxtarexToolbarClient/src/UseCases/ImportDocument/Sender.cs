/*
 * Names the sending organisation; its toolbar identifier becomes the import's third-party context.
 */
namespace Ixtarex.Toolbar.Client.UseCases.ImportDocument;

public record Sender(string OrganisationName, string ToolbarIdentifier);
