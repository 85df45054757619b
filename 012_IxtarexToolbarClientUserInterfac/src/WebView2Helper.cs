/*
 * Creates one WebView2 environment for the whole process and locks down each control that uses it.
 * InitializeAsync waits for the shared environment, binds the control's core to it and then
 * applies the settings, which need the core to exist first.
 */
using System.IO;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Syroot.Windows.IO;

namespace Ixtarex.Toolbar.Client.UserInterface;

internal static class WebView2Helper
{
    /// <summary>
    /// Lazy runs the factory once, so every control shares one browser environment and its user
    /// data folder under local app data. A null browser folder lets WebView2 use the installed
    /// runtime.
    /// </summary>
    private static readonly Lazy<Task<CoreWebView2Environment>> EnvironmentFactory = new(async () =>
    {
        var userDataFolderLocation = Path.Combine(KnownFolders.LocalAppData.ExpandedPath, "Dalrirel", "Toolbar");

        return await CoreWebView2Environment.CreateAsync(null, userDataFolderLocation).ConfigureAwait(false);
    });

    internal static async Task InitializeAsync(WebView2 instance, string? componentName = null)
    {
        var environment = await EnvironmentFactory.Value;

        // Stays on the UI context so CoreWebView2.Settings can be changed right after.
        await instance.EnsureCoreWebView2Async(environment).ConfigureAwait(true);

        ConfigureCoreSettings(instance, componentName);
    }

    private static void ConfigureCoreSettings(WebView2 instance, string? componentName = null)
    {
        instance.CoreWebView2.Settings.AreDevToolsEnabled = false;
        instance.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
        instance.CoreWebView2.Settings.AreHostObjectsAllowed = false;
        instance.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
        instance.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
        instance.CoreWebView2.Settings.IsSwipeNavigationEnabled = false;
        instance.CoreWebView2.Settings.IsWebMessageEnabled = false;
        instance.CoreWebView2.Settings.IsPasswordAutosaveEnabled = false;
        instance.CoreWebView2.Settings.IsZoomControlEnabled = false;
        instance.CoreWebView2.Settings.IsSwipeNavigationEnabled = false;
        instance.CoreWebView2.Settings.IsPinchZoomEnabled = false;

        if (componentName is "WidgetHostWindow")
        {
            // this is needed to allow hands to alert() in their jscript
            instance.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = true;
        }
    }
}
