/*
 * Main window that carries a ViewModel attribute naming MainWindowViewModel. The constructor
 * fetches its data context from ViewModelLocator after InitializeComponent.
 */
using System.Windows;
using System.Windows.Media.Animation;
using MahApps.Metro.Controls;
using Microsoft.Extensions.DependencyInjection;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;

namespace Ixtarex.Toolbar.Client.UserInterface.Views;

[ViewModel(typeof(MainWindowViewModel))]
public partial class MainWindow : MetroWindow
{
    public MainWindow()
    {
        InitializeComponent();
        DataContext = ViewModelLocator.GetModelFor<MainWindow>();
    }
}
