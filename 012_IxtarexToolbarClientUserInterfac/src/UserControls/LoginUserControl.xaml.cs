/*
 * Code-behind for the login control: it builds its XAML components, then takes its data context
 * from ViewModelLocator for this control type with an empty key.
 */
using System.Windows.Controls;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;

namespace Ixtarex.Toolbar.Client.UserInterface.UserControls;

/// <summary>
/// Interaction logic for LoginUserControl.xaml
/// </summary>
[ViewModel(typeof(LogInUserControlViewModel))]
public partial class LoginUserControl : UserControl
{
    public LoginUserControl()
    {
        this.InitializeComponent();
        DataContext = ViewModelLocator.GetModelForUserControl<LoginUserControl>("");
    }
}
