/*
 * Builds the XAML-defined content, then binds it by setting DataContext to whatever
 * ViewModelLocator returns for this control type.
 */
using System.Windows.Controls;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

namespace Ixtarex.Toolbar.Client.UserInterface.UserControls;

/// <summary>
/// Interaction logic for ApplicationVersionLabel.xaml
/// </summary>
public partial class ApplicationVersionLabel : UserControl
{
    public ApplicationVersionLabel()
    {
        InitializeComponent();
        DataContext = ViewModelLocator.GetModelForUserControl<ApplicationVersionLabel>();
    }
}
