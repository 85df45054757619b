/*
 * Registration window bound to the model that ViewModelLocator returns for it. Closing this window
 * ends the whole application.
 */
using System.Windows;
using MahApps.Metro.Controls;
using Microsoft.Extensions.DependencyInjection;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;

namespace Ixtarex.Toolbar.Client.UserInterface.Views;

[ViewModel(typeof(RegistrationViewModel))]
public partial class RegistrationWindow : MetroWindow
{
    public RegistrationWindow()
    {
        InitializeComponent();
        
        DataContext = ViewModelLocator.GetModelFor<RegistrationWindow>();
    }
    
    /// <summary>
    /// Shutdown ends the application even when other windows are still open.
    /// </summary>
    private void Window_Closed(object sender, EventArgs e)
    {
        Application.Current.Shutdown();
    }
}
