/*
 * Builds the XAML content and exposes the login compliance text from the resources as the
 * read-only Message property.
 */
using System.Windows.Controls;
using Ixtarex.Toolbar.Client.UserInterface.Properties;

namespace Ixtarex.Toolbar.Client.UserInterface.UserControls;

/// <summary>
/// Interaction logic for ComplianceWarning.xaml
/// </summary>
public partial class ComplianceWarning : UserControl
{
    /// <summary>
    /// Read once, when the instance is created.
    /// </summary>
    public string Message { get; } = UserInterface.Properties.Resources.Login_ComplianceText;

    public ComplianceWarning()
    {
        InitializeComponent();
    }
}
