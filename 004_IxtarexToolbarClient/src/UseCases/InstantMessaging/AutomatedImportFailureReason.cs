/*
 * Reasons an automated document import can fail, ranging from a missing user, patient, message or
 * attachment to registration and processing errors.
 */
namespace Ixtarex.Toolbar.Client.UseCases.InstantMessaging;

public enum AutomatedImportFailureReason
{
    CurrentUserNotFound,
    PatientNotFound,
    CurrentPatientRecordStatusError,
    MessageNotFound,
    AttachmentNotFound,
    DocumentPreparationFailed,
    Error,
    UserPromptRequired,
    Unregistered,
    ExternalSystemProcessingError,
    InternalSystemProcessingError,
}
