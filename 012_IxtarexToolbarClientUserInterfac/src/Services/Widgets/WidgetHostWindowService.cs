/*
 * Opens a new widget host window for each display request. It builds a view model for the widget,
 * launch address and optional patient, and wraps it with an interop service carrying three sets of
 * web messaging rules. It then creates and shows the window on the UI thread. The server base URL
 * is read from options on every call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Services.Server;
using Ixtarex.Toolbar.Client.Services.Widgets;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Rules;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;
using Ixtarex.Toolbar.Client.UserInterface.Views;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Options;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Widgets;

/// <summary>
/// Manages creation and display of new <see cref="WidgetHostWindow"/> web content display.
/// </summary>
public class WidgetHostWindowService : IDisplayWebContentForWidgets
{
    private System.Windows.Application _application;
    private UserMessages _userMessages;
    private MessageBoxWrapper _messageBoxWrapper;
    private IWebMessageHandler _webMessageHandler;
    private IOptionsMonitor<ServerConfiguration> _serverConfigurationOptions;

    public WidgetHostWindowService(
        System.Windows.Application application,
        UserMessages userMessages,
        MessageBoxWrapper messageBoxWrapper, 
        IWebMessageHandler webMessageHandler, 
        IOptionsMonitor<ServerConfiguration> serverConfigurationOptions)
    {
        _application = application;
        _userMessages = userMessages;
        _messageBoxWrapper = messageBoxWrapper;
        _webMessageHandler = webMessageHandler;
        _serverConfigurationOptions = serverConfigurationOptions;
    }

    /// <inheritdoc />
    public Task DisplayAsync(ToolbarUserPrincipal user, Uri launchUri, Widget widget, Maybe<LocalPatientInstance> localSubjectDetails,
        CancellationToken cancellationToken)
    {
        // CurrentValue picks up server configuration changes for windows opened later.
        var baseUri = _serverConfigurationOptions.CurrentValue.BaseUrl;

        var viewModel = new WidgetHostWindowViewModel(widget, launchUri, localSubjectDetails, _userMessages, _messageBoxWrapper);

        // Initial load messages must pass the secure-resource rule and a permitted list that holds
        // only the launch address.
        var initialLoadMessages =
            new IDetermineWebMessagingPermitted[]
            {
                    new WebResourceMustBeSecure(),
                    new WebResourceDomainHostMustBeInPermittedList(
                        new[] { launchUri }),
            }
            ;

        // User option messages also permit the server base URL alongside the launch address; this
        // is the only set that includes it.
        var userOptionMessages =
            new IDetermineWebMessagingPermitted[]
            {
                    new WebResourceMustBeSecure(),
                    new WebResourceDomainHostMustBeInPermittedList(
                        new[] { launchUri, baseUri }),
            }
            ;

        // Patient data messages use the same narrow list as initial load.
        var subjectData =
            new IDetermineWebMessagingPermitted[]
            {
                new WebResourceMustBeSecure(),
                new WebResourceDomainHostMustBeInPermittedList(
                    new[] { launchUri })
            }
            ;

        // Rule sets are passed by position: initial load, then user options, then subject data.
        var newWindowInteropService =
            new WidgetMessagingInteropService(
                widget,
                _webMessageHandler,
                initialLoadMessages,
                userOptionMessages,
                subjectData);

        // The window must be created on the UI thread. Invoke blocks this caller until Display
        // returns there.
        _application.Dispatcher.Invoke(
            () =>
            {
                var view =
                    new WidgetHostWindow(viewModel, newWindowInteropService);

                WindowNavigationManager.Display(view);
            });

        // Completed task: the work is synchronous and the cancellation token is never checked.
        return Task.CompletedTask;
    }
}
