/*
 * Builds the XAML content, then sets DataContext from ViewModelLocator by asking for the model of
 * this control type with the string argument "Dialogs.PreApprovedMessaging".
 */
using System.Windows.Controls;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

namespace Ixtarex.Toolbar.Client.UserInterface.UserControls;

/// <summary>
/// Interaction logic for ApprovedThirdPartyApplicationsListControl.xaml
/// </summary>
public partial class ApprovedThirdPartyApplicationsListControl : UserControl
{
    public ApprovedThirdPartyApplicationsListControl()
    {
        InitializeComponent();
        DataContext = ViewModelLocator.GetModelForUserControl<ApprovedThirdPartyApplicationsListControl>("Dialogs.PreApprovedMessaging");
    }
}
