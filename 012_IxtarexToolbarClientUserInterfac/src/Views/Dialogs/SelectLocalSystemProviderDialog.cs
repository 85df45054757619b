/*
 * Window for choosing a local system provider. The attribute ties it to its view model type, and
 * the constructor loads the layout before the locator-supplied view model becomes its data
 * context.
 */
namespace Ixtarex.Toolbar.Client.UserInterface.Views.Dialogs;

using System.Windows;
using MahApps.Metro.Controls;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs;
using ViewModel = Ixtarex.Toolbar.Client.UserInterface.Infrastructure.ViewModelAttribute;
using ViewModelLocator = Ixtarex.Toolbar.Client.UserInterface.Infrastructure.ViewModelLocator;

/// <summary>
/// Allows a user to manually configure a client system.
/// </summary>
[ViewModel(typeof(SelectLocalSystemProviderDialogViewModel))]
public partial class SelectLocalSystemProviderDialog : MetroWindow
{
    public SelectLocalSystemProviderDialog()
    {
        this.InitializeComponent();
        this.DataContext = ViewModelLocator.GetModelFor<SelectLocalSystemProviderDialog>();
    }
}
