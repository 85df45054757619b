/*
 * Resolves the view model for a WPF window or user control from the application's service
 * provider. An explicit ViewModelAttribute on the view class wins; otherwise a type name is
 * derived by swapping a namespace segment and appending "ViewModel".
 */
using Ardalis.GuardClauses;
using Microsoft.Extensions.DependencyInjection;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;


namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;


/// <summary>
/// Single use and not inherited, so a subclass of an attributed view falls back to the naming
/// convention.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class ViewModelAttribute: Attribute
{
    public Type ViewModelType { get; }

    public ViewModelAttribute(Type viewModelType)
    {
        ViewModelType = Guard.Against.Null(viewModelType, nameof(viewModelType));
    }
}

public static class ViewModelLocator
{
    public static object GetModelFor<T>() where T : Window
    {
        var provider = App.ServiceProvider;
        var componentType = typeof(T);

        // Convention example: X.Views.MainWindow becomes X.ViewModels.MainWindowViewModel. A name
        // without an assembly qualifier is found only in the calling assembly or the core library.
        var viewModelType = componentType.GetCustomAttribute<ViewModelAttribute>()?.ViewModelType ??
                            Type.GetType(componentType.FullName?.Replace(".Views.",".ViewModels.") + "ViewModel");
        // An unfound or unregistered type makes resolution throw rather than return null.
        return provider.GetRequiredService(viewModelType!);
    }
    public static object GetModelForUserControl<T>(string viewModelSubFolder = "") where T:UserControl
    {
        var provider = App.ServiceProvider;
        var componentType = typeof(T);
        // With subfolder "Settings", X.UserControls.Panel becomes
        // X.ViewModels.Settings.PanelViewModel; an empty subfolder gives
        // X.ViewModels.PanelViewModel.
        var folder = !string.IsNullOrEmpty(viewModelSubFolder)
                        ? viewModelSubFolder + "."
                        : "";
        var viewModelType = componentType.GetCustomAttribute<ViewModelAttribute>()?.ViewModelType ??
                            Type.GetType(componentType.FullName?.Replace(".UserControls.", ".ViewModels."+folder) + "ViewModel");
        return provider.GetRequiredService(viewModelType!);
    }
}
