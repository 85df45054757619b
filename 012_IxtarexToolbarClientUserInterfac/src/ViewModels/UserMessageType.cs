namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels;

/// <summary>
/// The kind of a message shown to the user; it picks the message's icon and colours.
/// </summary>
public enum UserMessageType
{
    Information,
    Success,
    Warning,
    Error,
}
