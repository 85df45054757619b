/*
 * Hosts the diagnostics view model, which it gets from the view-model locator. On the first
 * activation only, it runs the model's asynchronous setup.
 */
using System;
using System.Threading;
using System.Windows;
using MahApps.Metro.Controls;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs;

namespace Ixtarex.Toolbar.Client.UserInterface.Views.Dialogs;

[ViewModel(typeof(DiagnosticsViewModel))]
public partial class DiagnosticsDialog : MetroWindow
{
    
    /// <summary>
    /// Activated fires every time the window regains focus, so this flag limits initialization to
    /// the first activation.
    /// </summary>
    private bool initialized;

    public DiagnosticsDialog()
    {
        this.InitializeComponent();
        DataContext = ViewModelLocator.GetModelFor<DiagnosticsDialog>();
    }

    protected override async void OnActivated(EventArgs e)
    {
        base.OnActivated(e);
        if (initialized)
        {
            return;
        }

        // The flag is set before the await, so an activation during the load returns early and
        // starts no second initialization.
        initialized = true;
        
        var viewModel = (DiagnosticsViewModel)DataContext;
        await viewModel.InitializeAsync(CancellationToken.None);
    }
}
