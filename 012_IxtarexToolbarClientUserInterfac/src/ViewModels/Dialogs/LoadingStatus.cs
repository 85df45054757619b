namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs;

/// <summary>
/// The state of loading a document into the preview.
/// </summary>
public enum LoadingStatus
{
    Loading,
    Success,
    Error,
}
