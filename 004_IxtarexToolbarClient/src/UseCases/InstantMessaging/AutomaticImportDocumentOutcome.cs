using MediatR;

namespace Ixtarex.Toolbar.Client.UseCases.InstantMessaging;

/// <summary>
/// Represents the result of an operation that determines whether an
/// import document could be processed automatically, requires user
/// action, or failed. Used to communicate success,
/// user action requirements, or failure reasons to the caller.
/// </summary>
public class AutomaticImportDocumentOutcome
{
    /// <summary>
    /// Gets the status of the automatic import document operation.
    /// Indicates whether the operation was successful, requires user
    /// action, or failed.
    /// </summary>
    public AutomaticImportDocumentStatus Status { get; private init; }

    /// <summary>
    /// Gets the reason why the automatic import process failed.
    /// Indicates the specific failure scenario.
    /// </summary>
    public AutomatedImportFailureReason? AutomatedImportFailureReason { get; private init; }

    /// <summary>
    /// Gets a message intended to be displayed to the user, providing context or
    /// instructions about the automatic import document operation.
    /// </summary>
    public string UserFacingMessage { get; private init; }

    /// <summary>
    /// Represents the outcome of an automatic import document operation.
    /// Encapsulates the status, optional failure reason, and a user-facing message
    /// to communicate the result in a structured way.
    /// </summary>
    private AutomaticImportDocumentOutcome()
    {
    }

    /// <summary>
    /// Creates a successful outcome for the automatic import document operation.
    /// </summary>
    /// <returns>
    /// A successful outcome instance indicating the import operation completed
    /// without any errors.
    /// </returns>
    public static AutomaticImportDocumentOutcome Success() =>
        new ()
        {
            Status = AutomaticImportDocumentStatus.Success,
            AutomatedImportFailureReason = null
        };

    /// <summary>
    /// Creates an outcome indicating that user action is required to proceed with processing.
    /// </summary>
    /// <param name="userFacingMessage">
    /// A message intended to be displayed to the user, typically explaining the
    /// required manual steps.
    /// </param>
    /// <returns>
    /// An <see cref="AutomaticImportDocumentOutcome"/> representing the user action required status.
    /// </returns>
    public static AutomaticImportDocumentOutcome UserActionRequired(string userFacingMessage) =>
        new ()
        {
            Status = AutomaticImportDocumentStatus.UserActionRequired,
            UserFacingMessage = userFacingMessage
        };

    /// <summary>
    /// Creates a failed outcome for the automatic import document operation.
    /// </summary>
    /// <param name="reason">
    /// The specific reason why the automated import failed.
    /// </param>
    /// <returns>
    /// An outcome instance representing the failure, including the failure reason.
    /// </returns>
    public static AutomaticImportDocumentOutcome Failure(AutomatedImportFailureReason reason) =>
        new()
        {
            Status = AutomaticImportDocumentStatus.Failure,
            AutomatedImportFailureReason = reason
        };
}
