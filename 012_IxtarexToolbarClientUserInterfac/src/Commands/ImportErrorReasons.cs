namespace Ixtarex.Toolbar.Client.UserInterface.Commands;

/// <summary>
/// Why accepting a message for import failed; each value has its text (resource
/// AcceptMessageImportErrorReason.*).
/// </summary>
public enum AcceptMessageImportErrorReason
{
    Unknown,
    MessageNotFound,
    AttachmentNotFound,
    ServerCommunicationError,
    LocalSystemIntegrationError,
}

/// <summary>
/// Why rejecting a message failed; each value has its text (resource RejectMessageImportErrorReason.*).
/// </summary>
public enum RejectMessageImportErrorReason
{
    Unknown,
    ServerCommunicationError,
}
