namespace Ixtarex.Toolbar.Client.UserInterface.Views.Dialogs;

using System.Windows;
using MahApps.Metro.Controls;
using Microsoft.Extensions.DependencyInjection;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

/// <summary>
/// Displays authenticated user details such as display name, login account etc
/// </summary>
public partial class UserDetailsDialog : MetroWindow
{
    private readonly ILoggedInUserStore _userStore;

    /// <summary>
    /// Initializes a new instance of the <see cref="UserDetailsDialog"/> class.
    /// </summary>
    public UserDetailsDialog()
    {
        this.InitializeComponent();
        this.DataContext = ViewModelLocator.GetModelFor<UserDetailsDialog>();

        // The user store comes straight from the application service provider rather than through
        // the view model, so log-out works without the view model's help.
        this._userStore = App.ServiceProvider.GetRequiredService<ILoggedInUserStore>();
    }

    /// <summary>
    /// The handler is async void, so an exception from LogoutAsync reaches the dispatcher instead
    /// of a caller.
    /// </summary>
    private async void BtnDialogLogOut_Click(object sender, RoutedEventArgs e)
    {
        await this._userStore.LogoutAsync(CancellationToken.None);
    }

    private void BtnDialogOk_Click(object sender, RoutedEventArgs e)
        => this.DialogResult = true;
}
