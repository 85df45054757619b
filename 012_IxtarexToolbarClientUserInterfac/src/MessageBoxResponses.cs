namespace Ixtarex.Toolbar.Client.UserInterface;

/// <summary>
/// The answer to a confirmation dialog; a closed or cancelled dialog is Rejected.
/// </summary>
public enum ConfirmationActionMessageBoxResponse
{
    Confirmed,
    Rejected,
}

/// <summary>
/// The answer to a yes/no dialog.
/// </summary>
public enum YesNoMessageBoxResponse
{
    Yes,
    No,
}
