/*
 * A window whose only logic is taking its data context from ViewModelLocator after the XAML loads.
 */
using MahApps.Metro.Controls;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

namespace Ixtarex.Toolbar.Client.UserInterface.Views.Dialogs;

public partial class AboutDialog : MetroWindow
{
    public AboutDialog()
    {
        InitializeComponent();
        DataContext = ViewModelLocator.GetModelFor<AboutDialog>();
    }
}
