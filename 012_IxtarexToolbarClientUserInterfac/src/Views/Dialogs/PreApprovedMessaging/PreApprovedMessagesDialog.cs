/*
 * Window for pre-approved messages that takes its view model from the locator. On close it clears
 * the view model's close request and runs its reset command, so the view model holds no earlier
 * content when it is next used.
 */
namespace Ixtarex.Toolbar.Client.UserInterface.Views.Dialogs.PreApprovedMessaging;

using MahApps.Metro.Controls;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs.PreApprovedMessaging;
using ViewModelLocator = Ixtarex.Toolbar.Client.UserInterface.Infrastructure.ViewModelLocator;

public partial class PreApprovedMessagesDialog : MetroWindow
{
    public PreApprovedMessagesDialog()
    {
        this.InitializeComponent();

        this.DataContext = ViewModelLocator.GetModelFor<PreApprovedMessagesDialog>();
    }

    protected override void OnClosed(EventArgs e)
    {
        PreApprovedMessagesDialogViewModel viewModel = (PreApprovedMessagesDialogViewModel)this.DataContext;
        viewModel.ShouldClose = false;
        viewModel.ResetContentCommand.Execute(null);
        base.OnClosed(e);
    }
}
