/*
 * Result of accepting an import message, holding the import document outcome.
 */
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;

namespace Ixtarex.Toolbar.Client.UserInterface.Commands;

public record AcceptImportMessageCommandResponse(ImportDocumentOutcome Outcome);
