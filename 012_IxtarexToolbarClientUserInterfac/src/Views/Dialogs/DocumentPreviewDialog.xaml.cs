/*
 * Shows one message in a WebView2 control, which is set up when the window initializes. When the
 * browser core is ready, every request under the server base URL gets the view model's
 * access-token headers. Navigation is held to the view model's attachment address, and each start
 * and finish is reported through NavigationChangeCommand. The back and forward buttons are also
 * disabled. On close, the window marks the view model as closing and disposes the web view. A late
 * initialization callback checks that flag and registers nothing.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Ardalis.GuardClauses;
using MahApps.Metro.Controls;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Web.WebView2.Core;
using Ixtarex.Toolbar.Client.Services.Server;
using Ixtarex.Toolbar.Client.UserInterface.Services.Messages;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs;

namespace Ixtarex.Toolbar.Client.UserInterface.Views.Dialogs;

public partial class DocumentPreviewDialog : MetroWindow
{
    private readonly IOptions<ServerConfiguration> _options;
    private readonly ILogger<DocumentPreviewDialog> _logger;
    
    public AvailableMessage Message
    {
        get => (AvailableMessage)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }
    /// <summary>
    /// Registered with empty metadata, so the default is null, but the constructor rejects a null
    /// message.
    /// </summary>
    public static readonly DependencyProperty MessageProperty =
        DependencyProperty.Register(nameof(Message), typeof(AvailableMessage),
            typeof(DocumentPreviewDialog), new PropertyMetadata());

    public DocumentPreviewDialog(AvailableMessage message)
    {
        InitializeComponent();
        
        Message = Guard.Against.Null(message);

        // The view model, options and logger all come from the application-wide service provider,
        // not from constructor parameters.
        DataContext = App.ServiceProvider.GetRequiredService<DocumentPreviewDialogViewModel>(); 
        _options = App.ServiceProvider.GetRequiredService<IOptions<ServerConfiguration>>();
        _logger = App.ServiceProvider.GetRequiredService<ILogger<DocumentPreviewDialog>>();
    }

    protected override async void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);

        try
        {
            // ConfigureAwait(true) resumes on the UI thread, which owns the WebView2 control.
            await WebView2Helper.InitializeAsync(DocumentWebView, nameof(DocumentPreviewDialog)).ConfigureAwait(true);
        }
        catch (COMException exception)
        {
            // The COM failure is logged and not rethrown, so the dialog stays up without a working
            // browser core.
            _logger.LogError(exception, "Failed to initialize custom Core Web View 2 environment");
        }
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        
        // Setting IsClosing lets an initialization callback that arrives after close skip
        // registering handlers on a disposed control.
        var viewModel = (DocumentPreviewDialogViewModel)DataContext;
        viewModel.IsClosing = true;
        
        DocumentWebView.Dispose();
    }

    private void DocumentWebViewOnCoreWebView2InitializationCompleted(object sender,
        CoreWebView2InitializationCompletedEventArgs e)
    {
        var serverUrl = _options.Value.BaseUrl;
        var baseUrl = serverUrl.ToString();
        if (!baseUrl.EndsWith('/'))
            baseUrl += "/";
        baseUrl += "*";

        var viewModel = (DocumentPreviewDialogViewModel)DataContext;
        // These guards follow the filter string, so a closed window or a missing core leaves the
        // web view untouched.
        if (viewModel.IsClosing) return;
        if (DocumentWebView?.CoreWebView2 is null) return;
        
        DocumentWebView.CoreWebView2.WebResourceRequested += CoreWebView2OnWebResourceRequested;
        DocumentWebView.CoreWebView2.AddWebResourceRequestedFilter(baseUrl, CoreWebView2WebResourceContext.All);
    }

    private void CoreWebView2OnWebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
    {
        var viewModel = (DocumentPreviewDialogViewModel)DataContext;
        
        // Adds access token to the header.
        viewModel.ServerAccessTokens.ToList().ForEach(
            accessToken => e.Request.Headers.SetHeader(accessToken.Key.Value, accessToken.Value.Value));
    }

    private void DocumentWebView_OnNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
    {
        var viewModel = (DocumentPreviewDialogViewModel)DataContext;
        
        // With no attachment address known, navigation is neither redirected nor reported.
        if (viewModel.AttachmentContentLocation is null) return;
        
        // The event URI is unescaped before the comparison. A request for "a%20b" therefore
        // matches an attachment address of "a b" and is not redirected.
        if (Uri.UnescapeDataString(e.Uri).Equals(viewModel.AttachmentContentLocation.ToString()) == false)
        {
            // Any other target is cancelled and replaced by a navigation to the attachment. That
            // navigation passes this check on its next start event.
            e.Cancel = true;
            DocumentWebView.CoreWebView2.Navigate(viewModel.AttachmentContentLocation.ToString());
            return;
        }
        
        viewModel.NavigationChangeCommand.Execute(
            new NavigationEvent(LoadingStatus.Loading, 
                new NavigationEventMessage("Request {id}: made to \"{uri}\"", e.NavigationId, e.Uri))
        );
    }

    private void DocumentWebView_OnNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
    {
        var viewModel = (DocumentPreviewDialogViewModel)DataContext;
        // A failed navigation is reported with Error status, a successful one with Success.
        viewModel.NavigationChangeCommand.Execute(
            new NavigationEvent(
                e.IsSuccess ? LoadingStatus.Success : LoadingStatus.Error, 
                new NavigationEventMessage(
                    "Request {id}: Was success? \"{IsSuccess}\"", e.NavigationId, e.IsSuccess)));

        // Pushes a duplicate history entry and pushes it again on every popstate, so going back
        // stays on the current page. Forward is replaced with a no-op.
        DocumentWebView.CoreWebView2.ExecuteScriptAsync(
            """
            window.history.pushState(null, null, window.location.href);
            
            window.addEventListener('popstate', function (event) {
                window.history.pushState(null, null, window.location.href); });
            window.history.forward = function () { };
            """);
    }
}
