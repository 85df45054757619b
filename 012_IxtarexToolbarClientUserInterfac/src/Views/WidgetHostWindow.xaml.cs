/*
 * Hosts a widget page in WebView2 and, when the interop service allows it, relays web messages
 * between the page and WidgetMessagingInteropService. The view model and the service arrive
 * through the constructor, while the logger comes from App.ServiceProvider. On Loaded the shared
 * environment is created and the optional message, script-request and navigation hooks are wired.
 * Only then is LaunchUrl assigned, so the first navigation already reaches those hooks. Replies
 * from the service are posted back to the page as JSON.
 */
using System.Runtime.InteropServices;
using System.Windows;
using MahApps.Metro.Controls;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;

namespace Ixtarex.Toolbar.Client.UserInterface.Views;

/// <summary>
/// Interaction logic for WidgetHostWindow.xaml
/// </summary>
public partial class WidgetHostWindow : MetroWindow
{
    private readonly ILogger<WidgetHostWindow> _logger;
    private readonly WidgetHostWindowViewModel _viewModel;
    private readonly WidgetMessagingInteropService _widgetMessagingInteropService;

    public WidgetHostWindow(WidgetHostWindowViewModel viewModel, WidgetMessagingInteropService widgetMessagingInteropService)
    {
        _logger = App.ServiceProvider.GetRequiredService<ILogger<WidgetHostWindow>>();
        _widgetMessagingInteropService = widgetMessagingInteropService;
        _viewModel = viewModel;
        DataContext = viewModel;

        InitializeComponent();
        Loaded += MainWindow_Loaded;
    }

    private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // The helper turns web messages off, and they are switched back on below only when the
            // service can send them.
            await WebView2Helper.InitializeAsync(WebView, componentName: "WidgetHostWindow").ConfigureAwait(true);

            if (_widgetMessagingInteropService.GetCanSendWebMessages())
            {
                WebView.CoreWebView2.Settings.IsWebMessageEnabled = true;
                // The "*" pattern with the Script context reports every script the page loads to
                // the service, whatever its host.
                WebView.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.Script);
                WebView.CoreWebView2.WebMessageReceived += WebView_WebMessageReceived;
                WebView.CoreWebView2.WebResourceRequested += WebView_WebResourceRequested;
                WebView.CoreWebView2.NavigationStarting += WebView_NavigationStarting;
            }

            WebView.CoreWebView2.NavigationCompleted += CoreWebView2OnNavigationCompleted;
            // Assigned last so every handler above is subscribed before navigation begins.
            WebView.Source = _viewModel.LaunchUrl;
        }
        catch (COMException ex)
        {
            _logger.LogError(ex, "Failed to initialize custom Core Web View 2 environment");
        }
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);

        // Frees the browser control once the window has closed.
        WebView.Dispose();
    }

    private void WebView_WebResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs e)
    {
        _widgetMessagingInteropService.HandleWebScriptResourceRequested(e.Request.Uri);
    }
    
    private void WebView_NavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
    {
        _widgetMessagingInteropService.HandleWebPageNavigation(e.Uri);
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

    /// <summary>
    /// Stays on the UI context after the await because PostWebMessageAsJson must run on the
    /// WebView2 thread. Nothing is posted for a null or blank reply, or when sending is no longer
    /// allowed. Any exception is logged with the widget URL, since an exception leaving an async
    /// void handler would reach the dispatcher.
    /// </summary>
    private async void WebView_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        try
        {
            var response = await _widgetMessagingInteropService.HandleWebMessageReceivedAsync(e.Source, e.WebMessageAsJson).ConfigureAwait(true);

            if (response.IsNotNullOrWhiteSpace() && _widgetMessagingInteropService.GetCanSendWebMessages())
            {
                WebView.CoreWebView2.PostWebMessageAsJson(response);
            }
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error handling web message received from widget at URL `{WidgetUrl}`", e.Source);
        }
    }
}
