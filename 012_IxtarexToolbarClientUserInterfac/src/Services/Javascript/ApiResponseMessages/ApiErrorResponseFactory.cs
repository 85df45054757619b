/*
 * Builds the error replies sent back to widgets when a request fails. Each reply copies the
 * request's id so the widget can match it to what it sent. Each method fixes one error code. The
 * message text is either fixed, taken from a failed Result, or chosen by import failure reason.
 */
#region

using System;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiRequestMessages;

#endregion

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiResponseMessages;

internal static class ApiErrorResponseFactory {
    /// <summary>
    /// Both import handlers call this when the message cannot be fetched from the server. The
    /// server's own error text is not passed on; the widget only gets this generic internal error.
    /// </summary>
    internal static ApiErrorResponse CreateDownloadDocumentFailure(ApiRequestMessageBase request) {
        return new ApiErrorResponse {
            RequestId = request.RequestId,
            ErrorCode = "internal-error",
            ErrorMessage = "An internal error has occurred within the conneQt Toolbar",
        };
    }

    /// <summary>
    /// Fixed code and wording for requests that need a logged-in toolbar user when none is found.
    /// </summary>
    internal static ApiErrorResponse CreateNoLoggedInUserError(ApiRequestMessageBase request) {
        return new ApiErrorResponse {
            RequestId = request.RequestId,
            ErrorCode = "no-logged-in-user",
            ErrorMessage =
                "The requested operation requires a user to be logged in to the conneQt Toolbar, but no logged in user was found. It is possible the user has logged out of the conneQt Toolbar, or the underlying PAS, since your widget was launched.",
        };
    }

    /// <summary>
    /// The Result's failure text becomes the reply message word for word, so the widget sees
    /// exactly what the connection check reported.
    /// </summary>
    internal static ApiErrorResponse CreateLocalSystemConnectionError(ApiRequestMessageBase request,
                                                                      Result errorResult) {
        // The guard throws when the Result is a success, before Error is read. A success has no
        // error text to report, so callers must pass only failed Results.
        Guard.Against.InvalidInput(errorResult, nameof(errorResult), x => x.IsFailure);

        return new ApiErrorResponse {
            RequestId = request.RequestId,
            ErrorCode = "local-system-connection-error",
            ErrorMessage = errorResult.Error,
        };
    }

    /// <summary>
    /// Maps each import failure reason to its own user-readable message, while every reason shares
    /// one error code.
    /// </summary>
    internal static ApiErrorResponse CreateAutomaticImportFailureResponse(ApiRequestMessageBase request,
                                                                          AutomatedImportFailureReason failureReason) {
        // Every reason has its own branch; one added to the enum without a branch throws
        // ArgumentOutOfRangeException at runtime.
        var message = failureReason switch {
            AutomatedImportFailureReason.AttachmentNotFound =>
                "One or more documents could not be found. Please check if the document still exists or try again later.",
            AutomatedImportFailureReason.CurrentPatientRecordStatusError =>
                "The state of the current open patient record could not be determined, please try again.",
            AutomatedImportFailureReason.CurrentUserNotFound =>
                "The current user could not be identified. Please ensure you are logged in and try again.",
            AutomatedImportFailureReason.PatientNotFound =>
                "The specified patient could not be found. Please check the patient details and try again.",
            AutomatedImportFailureReason.MessageNotFound =>
                "The message associated with the import request could not be found.",
            AutomatedImportFailureReason.DocumentPreparationFailed =>
                "One or more documents could not be prepared for saving. Please try again or contact support if the problem persists.",
            AutomatedImportFailureReason.Error =>
                "An unexpected error occurred while saving the document. Please try again or contact support.",
            AutomatedImportFailureReason.UserPromptRequired =>
                "The document cannot be imported without the user's confirmation. Please import it from the toolbar's message list.",
            AutomatedImportFailureReason.Unregistered =>
                "This toolbar is not registered, so documents cannot be imported. Please contact support.",
            AutomatedImportFailureReason.ExternalSystemProcessingError =>
                "The clinical system could not process the document. Please try again or contact support if the problem persists.",
            AutomatedImportFailureReason.InternalSystemProcessingError =>
                "The toolbar could not process the document. Please try again or contact support if the problem persists.",
            _ => throw new ArgumentOutOfRangeException(nameof(failureReason), failureReason, null)
        };

        // Every reason gets the same error code, so a widget can tell reasons apart only by the
        // message text.
        return new ApiErrorResponse {
            RequestId = request.RequestId,
            ErrorCode = "automatic-document-import-error",
            ErrorMessage = message,
        };
    }
}
