/*
 * Represents the result of a document import, created only through three factory methods so that
 * each status comes with a matching message: no message on success, and a user-facing text when
 * the user must act or the import failed.
 */
namespace Ixtarex.Toolbar.Client.UseCases.ImportDocument;

public class ImportDocumentOutcome
{
    public ImportDocumentStatus Status { get; private init; }
    public string? UserFacingMessage { get; private init; }

    /// <summary>
    /// The private constructor and the private init setters leave the factories as the only way to
    /// build an outcome.
    /// </summary>
    private ImportDocumentOutcome() { }

    public static ImportDocumentOutcome Success()
    {
        return new ImportDocumentOutcome { Status = ImportDocumentStatus.Success, UserFacingMessage = null };
    }
    public static ImportDocumentOutcome UserActionRequired(string userFacingMessage)
    {
        return new ImportDocumentOutcome { Status = ImportDocumentStatus.UserActionRequired, UserFacingMessage = userFacingMessage };
    }
    public static ImportDocumentOutcome Failure(string userFacingMessage)
    {
        return new ImportDocumentOutcome { Status = ImportDocumentStatus.Failure, UserFacingMessage = userFacingMessage };
    }
}
