using System.Windows;
using Ardalis.GuardClauses;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Ixtarex.Toolbar.Client.Events;
using Ixtarex.Toolbar.Client.Services.Server;
using Ixtarex.Toolbar.Client.UserInterface.Events;
using Ixtarex.Toolbar.Client.UserInterface.Properties;
using Ixtarex.Toolbar.Client.UserInterface.Views;
using Ixtarex.Toolbar.Client.UserInterface.Views.Dialogs;
using Ixtarex.Toolbar.Client.UserInterface.Views.Dialogs.PreApprovedMessaging;

namespace Ixtarex.Toolbar.Client.UserInterface.Services;

/// <summary>
/// Defines a service that listens to notifications from the user interface and then controls what
/// the user is able to see and interact with as appropriate based on those notifications.
/// </summary>
/// <remarks>
/// This is a kind of <a href="https://en.wikipedia.org/wiki/Facade_pattern">Facade</a> pattern. The idea
/// is that the various notification handlers throughout the development code space are able to make a
/// simple request to show or hide a dialog/window without having to know or care about the underlying
/// implementation of that dialog/window. In other words, it allows the dialogs to have different constructors
/// and dependencies and still be displayable by any notification handler.
/// <para>
/// In addition, this class ensures solo instances of dialogs, so if a user is in one dialog workflow and
/// switches to another workflow, any "in flight" dialog won't confuse the user, it will be closed with
/// the new workflow taking focus.
/// </para>
/// </remarks>
public class WindowNavigationManager : INotificationHandler<UserLoginEvent>, INotificationHandler<UserLogoutEvent>,
    INotificationHandler<LicenseAgreementRequiredEvent>, INotificationHandler<MessageListRequestedEvent>, 
    INotificationHandler<ToolbarWidgetSelectedEvent>, INotificationHandler<MessageSelectedForPreviewEvent>,
    INotificationHandler<PreApprovedMessagesShowEvent>, INotificationHandler<RegistrationRequiredEvent>,
    INotificationHandler<ToolbarRegisteredEvent>, INotificationHandler<UserDetailsRequestedEvent>,
    INotificationHandler<UserOptionsConfigurationSelectedEvent>, INotificationHandler<OrganisationPreferencesShowEvent>,
    INotificationHandler<AboutToolbarShowEvent>, INotificationHandler<DiagnosticsRequestedEvent>,
    INotificationHandler<LocalSystemSelectionRequestedEvent>
{
    private readonly IOptions<UserInterfaceSettings> _userInterfaceConfiguration;
    private readonly IOptions<ServerConfiguration> _serverConfiguration;
    private readonly IServiceProvider _serviceProvider;
    private readonly Application _application;
    private readonly ILogger _logger;

    /// <summary>
    /// Initialises a new instance of the <see cref="WindowNavigationManager"/> class.
    /// </summary>
    /// <param name="serviceProvider">Service provider for obtaining instances of services</param>
    /// <param name="application">The Toolbar WPF Application reference</param>
    /// <param name="serverConfiguration">Configuration associated with locating the Toolbar IPC Web Server</param>
    /// <param name="userInterfaceConfiguration">User Interface configuration for the Toolbar</param>
    /// <param name="logger">Diagnostic logging</param>
    public WindowNavigationManager(IServiceProvider serviceProvider, Application application, IOptions<ServerConfiguration> serverConfiguration,
        IOptions<UserInterfaceSettings> userInterfaceConfiguration, ILogger<WindowNavigationManager> logger)
    {
        // Each dependency is checked here, so a missing registration fails at construction time
        // rather than on the first event.
        _serviceProvider = Guard.Against.Null(serviceProvider, nameof(serviceProvider));
        _application = Guard.Against.Null(application, nameof(application));
        _serverConfiguration = Guard.Against.Null(serverConfiguration, nameof(serverConfiguration));
        _userInterfaceConfiguration = Guard.Against.Null(userInterfaceConfiguration, nameof(userInterfaceConfiguration));
        _logger = Guard.Against.Null(logger, nameof(logger));
    }

    /// <summary>
    /// Handles the login events and ensures that the <see cref="ToolbarWindow"/> is visible to the user.
    /// </summary>
    /// <param name="notification">Notification event</param>
    /// <param name="cancellationToken">Cancellation support</param>
    /// <returns>An awaitable task.</returns>
    public Task Handle(UserLoginEvent notification, CancellationToken cancellationToken)
    {
        // Logout and login can be published from non-UI threads, and WPF windows may only be
        // touched on the dispatcher thread. Invoke blocks until the work finishes, so the handler
        // completes only after the windows have changed.
        DoOnUserInterfaceThread(() =>
        {
            // hide the MainWindow or any other application window seen as a result of the toolbar registration
            foreach (var window in _application.Windows.OfType<Window>().Where(x => x.IsLoaded))
                window.Hide();

            // The toolbar window is resolved from the container and shown after every loaded
            // window has been hidden, so it ends up as the only visible window.
            Display(_serviceProvider.GetRequiredService<ToolbarWindow>());
        });
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handlers the logout events and ensures anything the user should not be seeing post logout is hidden.
    /// </summary>
    /// <param name="notification">Notification event</param>
    /// <param name="cancellationToken">Cancellation support</param>
    /// <returns>An awaitable task.</returns>
    public Task Handle(UserLogoutEvent notification, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Logout received, closing application windows.");
        DoOnUserInterfaceThread(() =>
        {
            // close several dialogs
            CloseAllByType<OkDialog>();
            // The pre-approved messaging and yes/no dialogs may be modal. Closing them here
            // releases their ShowDialog calls before the remaining windows are hidden.
            CloseAllByType<PreApprovedMessagesDialog>();
            CloseAllByType<YesNoDialog>();

            // close view dialogs
            CloseAllByType<DocumentPreviewDialog>();
            // The list dialog is closed after the preview dialog, because the list can own the
            // preview.
            CloseAllByType<DocumentListDialog>();

            // close widget
            CloseAllByType<WidgetHostWindow>();

            // hide any others
            foreach (var window in _application.Windows.OfType<Window>().Where(x => x.IsLoaded))
                window.Hide();

            // show the toolbar registration window instead
            var primaryWindow = _application.MainWindow;
            // MainWindow can be null during startup or shutdown, so it is displayed only when it
            // exists.
            if(primaryWindow is not null)
                Display(primaryWindow);
        });
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handlers the notification event to display the <see cref="DocumentListDialog"/> (opening it if it doesn't
    /// currently exist, or showing/focusing it if it is open).
    /// </summary>
    /// <param name="notification">Notification event</param>
    /// <param name="cancellationToken">Cancellation support</param>
    /// <returns>An awaitable task.</returns>
    public Task Handle(MessageListRequestedEvent notification, CancellationToken cancellationToken)
    {
        // Unlike the login and logout handlers, this one and the handlers below touch windows
        // directly, so they must be invoked on the UI thread.
        var listWindow = _application.FindWindowByType<DocumentListDialog>();
        if (listWindow is null)
            OpenEnsuringOnlyOneInstance<DocumentListDialog>();
        else
            Display(listWindow);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handler for moving away from the widget.
    /// </summary>
    /// <param name="notification">Notification event</param>
    /// <param name="cancellationToken">Cancellation support</param>
    /// <returns>An awaitable task.</returns>
    /// <remarks>Does nothing.</remarks>
    public Task Handle(ToolbarWidgetSelectedEvent notification, CancellationToken cancellationToken) => 
        Task.CompletedTask;

    /// <summary>
    /// Handlers the registration required notification event.
    /// </summary>
    /// <param name="notification">Notification event</param>
    /// <param name="cancellationToken">Cancellation support</param>
    /// <returns>An awaitable task.</returns>
    public Task Handle(RegistrationRequiredEvent notification, CancellationToken cancellationToken)
    {
        // hide the MainWindow before showing the registration window
        _application.MainWindow?.Hide();
        // The registration window comes from the container, so the same instance is hidden again
        // when registration completes.
        Display(_serviceProvider.GetRequiredService<RegistrationWindow>());
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handlers the notification event to display the <see cref="DocumentPreviewDialog"/>, opening it at the given
    /// message for preview (closing any existing instance if one is currently open).
    /// </summary>
    /// <param name="notification">Notification event</param>
    /// <param name="cancellationToken">Cancellation support</param>
    /// <returns>An awaitable task.</returns>
    public Task Handle(MessageSelectedForPreviewEvent notification, CancellationToken cancellationToken)
    {
        // Any earlier preview is closed first, so at most one preview window is open at a time.
        CloseAllByType<DocumentPreviewDialog>();
        var dialog = new DocumentPreviewDialog(notification.Message);
        // When no document list is open, the preview has no owner and is shown free-standing.
        SetOwnerByType<DocumentListDialog>(dialog);
        dialog.Show();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handlers the notification event to display the <see cref="UserDetailsDialog"/> as a modal dialog.
    /// </summary>
    /// <param name="notification">Notification event</param>
    /// <param name="cancellationToken">Cancellation support</param>
    /// <returns>An awaitable task.</returns>
    public Task Handle(UserDetailsRequestedEvent notification, CancellationToken cancellationToken)
    {
        // ShowDialog blocks this handler until the user closes the dialog, so the returned task
        // completes only after the dialog has closed.
        var detailsDialog = new UserDetailsDialog();
        SetOwnerByType<ToolbarWindow>(detailsDialog);
        detailsDialog.ShowDialog();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handlers the notification event for the Toolbar being fully registered by swapping to the Main Window.
    /// </summary>
    /// <param name="notification">Notification event</param>
    /// <param name="cancellationToken">Cancellation support</param>
    /// <returns>An awaitable task.</returns>
    public Task Handle(ToolbarRegisteredEvent notification, CancellationToken cancellationToken)
    {
        var primaryWindow = _application.MainWindow;
        if (primaryWindow is not null)
            Display(primaryWindow);
        
        // The main window is shown before the registration window is hidden, so there is always a
        // visible window during the swap.
        _serviceProvider.GetRequiredService<RegistrationWindow>().Hide();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handler for when the EULA window should be displayed.
    /// </summary>
    /// <param name="notification">Notification event</param>
    /// <param name="cancellationToken">Cancellation support</param>
    /// <returns>An awaitable task.</returns>
    public Task Handle(LicenseAgreementRequiredEvent notification, CancellationToken cancellationToken)
    {
        // The EULA window is owned by the main window, so it minimises and closes along with that
        // window.
        OpenEnsuringOnlyOneInstance<EulaWindow, MainWindow>();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handler for when the Options configuration window should be displayed.
    /// </summary>
    /// <param name="notification">Notification event</param>
    /// <param name="cancellationToken">Cancellation support</param>
    /// <returns>An awaitable task.</returns>
    public Task Handle(UserOptionsConfigurationSelectedEvent notification, CancellationToken cancellationToken)
    {
        // ShowDialog can be called only once per window instance. Showing this again after it
        // closes therefore depends on the container handing out a new instance.
        var optionsWindow = _serviceProvider.GetRequiredService<UserOptionsWindow>();
        SetOwnerByType<MainWindow>(optionsWindow);
        optionsWindow.ShowDialog();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handler for when we should show the Pre-Approved Messaging Dialog.
    /// </summary>
    /// <param name="notification">Notification event</param>
    /// <param name="cancellationToken">Cancellation support</param>
    /// <returns>An awaitable task.</returns>
    public Task Handle(PreApprovedMessagesShowEvent notification, CancellationToken cancellationToken)
    {
        var prapWindow = _serviceProvider.GetRequiredService<PreApprovedMessagesDialog>();
        SetOwnerByType<ToolbarWindow>(prapWindow);
        prapWindow.ShowDialog();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handler for when the Toolbar Web Interface has requested we load a website to configuring the Organisation preferences.
    /// </summary>
    /// <param name="notification">Notification event</param>
    /// <param name="cancellationToken">Cancellation support</param>
    /// <returns>An awaitable task.</returns>
    public Task Handle(OrganisationPreferencesShowEvent notification, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Processing event received to display the organisation preferences site");
        var tag = new WindowTag("organisation-preferences");
        // The tag limits the close to the preferences browser window, so other browser host
        // windows stay open.
        CloseAllByType<BrowserHostWindow>(tag);

        // Display a web window for the organisation preferences website
        var winUrlBuilder = new UriBuilder(_serverConfiguration.Value.BaseUrl) { Path = _userInterfaceConfiguration.Value.OrganisationPreferencesSite };
        _logger.LogDebug("Organisation preferences launch URL calculated as {Url}", winUrlBuilder.Uri.AbsoluteUri);
        Display(new BrowserHostWindow(winUrlBuilder.Uri)
        {
            Tag = tag,
            Title = Resources.OrganisationPreferencesWindow_Title
        });
        _logger.LogDebug("Completed event received to display the organisation preferences site");

        return Task.CompletedTask;
    }

    /// <summary>
    /// Handler for when we should show the Toolbar About dialog.
    /// </summary>
    /// <param name="notification">Notification event</param>
    /// <param name="cancellationToken">Cancellation support</param>
    /// <returns>An awaitable task.</returns>
    public Task Handle(AboutToolbarShowEvent notification, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Processing event received to display the Toolbar About dialog");
        var aboutWin = _serviceProvider.GetRequiredService<AboutDialog>();
        SetOwnerByType<ToolbarWindow>(aboutWin);
        aboutWin.ShowDialog();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handler for when we should show the Diagnostics dialog.
    /// </summary>
    /// <param name="notification">Notification event</param>
    /// <param name="cancellationToken">Cancellation support</param>
    /// <returns>An awaitable task.</returns>
    public Task Handle(DiagnosticsRequestedEvent notification, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Processing event received to display the Diagnostics dialog");
        // No owner is set here, so this dialog is modal without being parented to any toolbar
        // window.
        _serviceProvider.GetRequiredService<DiagnosticsDialog>().ShowDialog();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handler for when we should show the Local System Selection dialog.
    /// </summary>
    /// <param name="notification">Notification event</param>
    /// <param name="cancellationToken">Cancellation support</param>
    /// <returns>An awaitable task.</returns>
    public Task Handle(LocalSystemSelectionRequestedEvent notification, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Processing event received to display the Local System Selection dialog");
        var selectionWin = _serviceProvider.GetRequiredService<SelectLocalSystemProviderDialog>();
        SetOwnerByType<MainWindow>(selectionWin);
        selectionWin.ShowDialog();
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// Brings the given <paramref name="window"/> into view making sure it is visible/active and it
    /// receives focus.
    /// </summary>
    /// <param name="window">Window to bring into view</param>
    internal static void Display(Window window)
    {
        // Show must come first, because Activate has no effect on a hidden window.
        window.Show();
        window.BringIntoView();
        window.Activate();
    }

    /// <summary>
    /// Ensures that there is only one instance of the given dialog and then opens and brings it to the foreground.
    /// </summary>
    private void OpenEnsuringOnlyOneInstance<T>() where T : Window
    {
        // Existing instances are closed before the container is asked for a new one. If the
        // container returns the same instance every time, Show on a closed window throws.
        CloseAllByType<T>();
        Display(_serviceProvider.GetRequiredService<T>());
    }

    /// <summary>
    /// Ensures that there is only one instance of the given dialog and then opens and brings it to the foreground.
    /// </summary>
    /// <typeparam name="T">The window type to instantiate and display</typeparam>
    /// <typeparam name="TOwner">The owner of the window to be set</typeparam>
    private void OpenEnsuringOnlyOneInstance<T, TOwner>() where T : Window where TOwner : Window
    {
        CloseAllByType<T>();
        var window = _serviceProvider.GetRequiredService<T>();
        SetOwnerByType<TOwner>(window);
        Display(window);
    }

    /// <summary>
    /// Executes the given <paramref name="callback"/> via the user interface thread.
    /// </summary>
    /// <param name="callback">Delegate to execute</param>
    private void DoOnUserInterfaceThread(Action callback)
    {
        // Invoke runs synchronously, and runs the callback inline when it is already on the UI
        // thread.
        _application.Dispatcher.Invoke(callback);
    }

    /// <summary>
    /// If a window of the given type exists then sets the ownership of the <paramref name="target"/> window.
    /// </summary>
    /// <typeparam name="TOwner">The owner of the window to be set</typeparam>
    /// <param name="target">The window to set the owned element on</param>
    /// <remarks>
    /// Uses <see cref="ApplicationExtensionMethods.FindWindowByType{T}"/>, which finds the first window of the given type.
    /// </remarks>
    private void SetOwnerByType<TOwner>(Window target) where TOwner : Window
    {
        // An owner is set only if one is found, so the target is shown unowned when no window of
        // that type is open.
        var owner = _application.FindWindowByType<TOwner>();
        if (owner is not null)
            target.Owner = owner;
    }

    /// <summary>
    /// Closes all open dialogs of the given type.
    /// </summary>
    private void CloseAllByType<T>() where T : Window
    {
        // Although it's unlikely that there will ever be more than one dialog open with this type we're closing all just to make sure
        foreach (var dialog in _application.Windows.OfType<T>().Where(x => x.IsLoaded))
            dialog.Close();
    }

    /// <summary>
    /// Closes all open dialogs of the given type and with the given known tag.
    /// </summary>
    /// <remarks><see cref="WindowTag"/></remarks>
    private void CloseAllByType<T>(WindowTag tag) where T : Window
    {
        // Records compare by value, so a newly constructed tag with the same string matches the
        // tag on an existing window.
        foreach (var dialog in _application.Windows.OfType<T>().Where(x => x.IsLoaded && tag.Equals(x.Tag)))
            dialog.Close();
    }
    
    /// <summary>
    /// Known window tag, as a record for automatic value equality when comparing tags.
    /// </summary>
    private record WindowTag(string Value);
}
