namespace Ixtarex.Toolbar.Client.UseCases.ImportDocument;

/// <summary>
/// Success is zero, so a default status reads as Success.
/// </summary>
public enum ImportDocumentStatus
{
    Success,
    UserActionRequired, // this is where SMS was sent or there was a MessageHandlingRule in place that met the requirements
    Failure
}
