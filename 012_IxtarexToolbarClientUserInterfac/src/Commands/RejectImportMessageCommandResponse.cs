/*
 * Result of a rejection, where a null Error means no error reason was reported.
 */
namespace Ixtarex.Toolbar.Client.UserInterface.Commands;

public record RejectImportMessageCommandResponse(RejectMessageImportErrorReason? Error = null);
