/*
 * Modal yes/no prompt showing the title and text from the given options; it binds to itself, and
 * clicking Yes sets DialogResult to true.
 */
namespace Ixtarex.Toolbar.Client.UserInterface.Views.Dialogs;

using System.Windows;
using MahApps.Metro.Controls;
using Ixtarex.Toolbar.Client.UserInterface;

/// <summary>
/// Interaction logic for YesNoDialog.xaml
/// </summary>
public partial class YesNoDialog : MetroWindow
{
    public YesNoDialog(ShowMessageBoxOptions options)
    {
        if (options is null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        InitializeComponent();

        this.Title = options.Title;
        this.DisplayText = options.Text;
        // Set after DisplayText is assigned, because DisplayText raises no change notification.
        this.DataContext = this;
    }

    public string DisplayText { get; set; }

    private void BtnDialogYes_OnClick(object sender, RoutedEventArgs e)
        => this.DialogResult = true;
}
