/*
 * Hosts a WebView2 pointed at one given URI and adds access-token headers to document requests
 * that match the toolbar server. The constructor pulls its logger and BrowserHostViewModel from
 * App.ServiceProvider. On Loaded the shared environment is set up and Source is assigned. Once the
 * core is ready, the handlers and the request filter are attached. Navigation events are only
 * logged.
 */
using System.Runtime.InteropServices;
using System.Windows;
using Ardalis.GuardClauses;
using MahApps.Metro.Controls;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;

namespace Ixtarex.Toolbar.Client.UserInterface.Views;

/// <summary>
/// Interaction logic for BrowserHostWindow.xaml
/// </summary>
public partial class BrowserHostWindow : MetroWindow
{
    private readonly ILogger<BrowserHostWindow> _logger;
    private readonly Uri _requestPath;

    /// <summary>
    /// Guard throws when requestPath is null. The URI is kept both as the navigation target and as
    /// the first part of each token request.
    /// </summary>
    public BrowserHostWindow(Uri requestPath)
    {
        _requestPath = Guard.Against.Null(requestPath);
        _logger = App.ServiceProvider.GetRequiredService<ILogger<BrowserHostWindow>>();

        DataContext = App.ServiceProvider.GetRequiredService<BrowserHostViewModel>();
        InitializeComponent();
        Loaded += MainWindow_Loaded;
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);

        // Runs after base.OnClosed and releases the browser control along with the window.
        WebView.Dispose();
    }
    
    /// <summary>
    /// Passes the WidgetHostWindow component name, so ConfigureCoreSettings also turns default
    /// script dialogs on here. Only a COMException is caught and logged, and the window then stays
    /// without content.
    /// </summary>
    private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            await WebView2Helper.InitializeAsync(WebView, componentName: "WidgetHostWindow").ConfigureAwait(true);

            WebView.Source = _requestPath;
        }
        catch (COMException ex)
        {
            _logger.LogError(ex, "Failed to initialize custom Core Web View 2 environment");
        }
    }

    private void WebView2_OnCoreWebView2InitializationCompleted(object? sender, CoreWebView2InitializationCompletedEventArgs e)
    {
        var browserHostViewModel = (BrowserHostViewModel)DataContext;
        var toolbarServerBaseUrlAsMatchString = browserHostViewModel.ToolbarServerBaseUrlAsMatchString;

        _logger.LogDebug("Match URL for WebResourceRequested callback invocation calculated as {MatchUrl}", toolbarServerBaseUrlAsMatchString);

        WebView.CoreWebView2.NavigationStarting += CoreWebView2OnNavigationStarting;
        WebView.CoreWebView2.NavigationCompleted += CoreWebView2OnNavigationCompleted;
        WebView.CoreWebView2.WebResourceRequested += CoreWebView2OnWebResourceRequested;

        // The Document context limits the callback to top-level page loads whose URL matches the
        // view model's pattern, so scripts and images do not raise it.
        WebView.CoreWebView2.AddWebResourceRequestedFilter(toolbarServerBaseUrlAsMatchString, CoreWebView2WebResourceContext.Document);
    }

    private void CoreWebView2OnNavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
    {
        _logger.LogDebug("Starting navigation to {Url}", e.Uri);
    }

    private void CoreWebView2OnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
    {
        if (sender is not CoreWebView2 webView2)
        {
            return;
        }

        if (e.IsSuccess)
        {
            _logger.LogDebug("Successfully completed navigation to {Url}", webView2.Source);
        }
        else
        {
            _logger.LogWarning("Failed navigation to {Url} with error status {WebErrorStatus}", webView2.Source, e.WebErrorStatus);
        }
    }

    private void CoreWebView2OnWebResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs e)
    {
        var browserHostViewModel = (BrowserHostViewModel)DataContext;

        // Blocks until the tokens arrive so the headers are on the request before the handler
        // returns and WebView2 sends it. Each key/value pair becomes one header, and SetHeader
        // replaces any header with the same name.
        var tokens = browserHostViewModel.GetServerAccessTokensAsync(new(_requestPath, new(e.Request.Uri)), CancellationToken.None).GetAwaiter().GetResult();

        foreach (var token in tokens)
        {
            _logger.LogTrace("Adding access token as HTTP Header {HeaderName}", token.Key.Value);
            e.Request.Headers.SetHeader(token.Key.Value, token.Value.Value);
        }
    }
}
