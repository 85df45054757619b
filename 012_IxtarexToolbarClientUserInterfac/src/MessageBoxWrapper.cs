/*
 * Wraps modal dialogs behind virtual methods, each building a dialog and passing it to Show. Show
 * sets the owner to the given window, or to the main window when none is given. It returns the
 * ShowDialog result, with null counted as false. The attachment dialogs pick the open document
 * preview window as owner when one exists.
 */
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using System.Windows;
using Ixtarex.Toolbar.Client.UserInterface.Views.Dialogs;

namespace Ixtarex.Toolbar.Client.UserInterface;

public class MessageBoxWrapper
{
    public virtual void ShowMessageBox(ShowMessageBoxOptions options, Window owner = null)
    {
        // Only this method guards its options against null before building a dialog.
        Guard.Against.Null(options, nameof(options));
        Show(new OkDialog(options), owner);
    }

    public virtual ConfirmationActionMessageBoxResponse ShowConfirmationDialog(ShowConfirmationMessageBoxOptions options, Window owner = null)
    {
        // A true result maps to Confirmed; false, or a dialog closed without a result, maps to
        // Rejected.
        return Show(new ConfirmActionDialog(options), owner) ? ConfirmationActionMessageBoxResponse.Confirmed : ConfirmationActionMessageBoxResponse.Rejected;
    }

    public virtual YesNoMessageBoxResponse ShowYesNoDialog(ShowMessageBoxOptions options, Window owner = null)
    {
        // Only an explicit true gives Yes. A false result, or null turned into false by Show,
        // gives No.
        return Show(new YesNoDialog(options), owner) == false ? YesNoMessageBoxResponse.No : YesNoMessageBoxResponse.Yes;
    }

    public virtual bool ShowImportDocumentDialog(LocalPatientInstance subject, bool hasMultipleAttachments)
    {
        ImportAttachmentsDialog dialog = new ImportAttachmentsDialog(subject, hasMultipleAttachments);
        // Null when no preview window is open, in which case Show falls back to the main window.
        var owner = Application.Current.FindWindowByType<DocumentPreviewDialog>();
        return Show(dialog, owner);
    }

    public virtual (bool Success, Maybe<string> Reason) ShowRejectAttachmentsDialog(LocalPatientInstance subject, bool hasMultipleAttachments, string defaultReason)
    {
        Maybe<string> reason = Maybe<string>.None;
        RejectAttachmentsDialog dialog = new RejectAttachmentsDialog(subject, hasMultipleAttachments, defaultReason);
        var owner = Application.Current.FindWindowByType<DocumentPreviewDialog>();
        var result = Show(dialog, owner);
        if (result)
        {
            // A reason is read only when the dialog was confirmed; a cancelled dialog returns
            // None. The text is trimmed before being turned into a Maybe.
            reason = StringExtensions.ToMaybe(dialog.Reason?.Trim());
        }

        return (result, reason);
    }

    private static bool Show(Window dialog, Window owner)
    {
        dialog.Owner = owner ?? Application.Current.MainWindow;
        // GetValueOrDefault turns a null dialog result into false.
        return dialog.ShowDialog().GetValueOrDefault();
    }
}
