namespace Ixtarex.Toolbar.Client.UseCases.InstantMessaging;

public enum AutomaticImportDocumentStatus
{
    Success,
    UserActionRequired, // this is where SMS was sent or there was a MessageHandlingRule in place that met the requirements
    Failure
}
