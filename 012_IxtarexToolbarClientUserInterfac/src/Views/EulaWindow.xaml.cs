/*
 * Shows the licence agreement with a data context from ViewModelLocator and opens clicked
 * hyperlinks outside the window.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using MahApps.Metro.Controls;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

namespace Ixtarex.Toolbar.Client.UserInterface.Views;

public partial class EulaWindow : MetroWindow
{
    public EulaWindow()
    {
        InitializeComponent();
        DataContext = ViewModelLocator.GetModelFor<EulaWindow>();
    }
    
    /// <summary>
    /// UseShellExecute lets the shell choose the handler for the URL. Setting Handled stops the
    /// window from navigating to it itself.
    /// </summary>
    private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true});
        e.Handled = true;    
    }
}
