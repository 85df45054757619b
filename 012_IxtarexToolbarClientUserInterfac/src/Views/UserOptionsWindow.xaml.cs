/*
 * Options window with no logic beyond taking its data context from ViewModelLocator after
 * InitializeComponent.
 */
using MahApps.Metro.Controls;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

namespace Ixtarex.Toolbar.Client.UserInterface.Views;

public partial class UserOptionsWindow : MetroWindow
{
    public UserOptionsWindow()
    {
        InitializeComponent();
        DataContext = ViewModelLocator.GetModelFor<UserOptionsWindow>();
    }
}
