/*
 * Toolbar window whose data context comes from ViewModelLocator. Closing it shuts down the
 * application, and holding the left mouse button on it lets the user drag it around.
 */
using System.Windows;
using System.Windows.Input;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;

namespace Ixtarex.Toolbar.Client.UserInterface.Views;

[ViewModel(typeof(ToolbarWindowViewModel))]
public partial class ToolbarWindow
{
    public ToolbarWindow()
    {
        InitializeComponent();
        DataContext = ViewModelLocator.GetModelFor<ToolbarWindow>();
    }
    
    private void ToolbarWindow_OnClosed(object sender, EventArgs e)
    {
        Application.Current.Shutdown();
    }
    
    private void ToolbarWindow_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        DragMove();
    }
}
