using Ardalis.GuardClauses;
using AsyncAwaitBestPractices.MVVM;
using MediatR;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Events;
using Ixtarex.Toolbar.Client.Services.Widgets;
using Ixtarex.Toolbar.Client.UserInterface.Events;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.Services.Messages;
using Ixtarex.Toolbar.Client.Widgets;
using System.Collections.ObjectModel;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels;

/// <summary>
/// Holds the toolbar's widget buttons, message and alert markers, and the commands behind its menu
/// entries, and is fed by mediator notifications through its event proxy.
/// </summary>
public class ToolbarWindowViewModel : IViewModel, INotifyPropertyChanged
{
  private readonly IMediator _mediator;

  private readonly ILoggedInUserStore _userStore;
  private readonly UserInterfaceHelper _userInterfaceHelper;
  private readonly ILogger<ToolbarWindowViewModel> _logger;

  private bool _isExpanded = true;

  private bool _displayMessagesNotification;

  private bool _canPreApprovedMessagesVisibility;

  public ToolbarWindowViewModel(
    IMediator mediator,
    ILoggedInUserStore userStore,
    UserInterfaceHelper userInterfaceHelper,
    ILogger<ToolbarWindowViewModel> logger)
  {
    _mediator = Guard.Against.Null(mediator, nameof(mediator));
    _userStore = Guard.Against.Null(userStore, nameof(userStore));
    _userInterfaceHelper = Guard.Against.Null(userInterfaceHelper, nameof(userInterfaceHelper));
    _logger = Guard.Against.Null(logger, nameof(logger));

    LogoutCommand = new AsyncCommand(LogoutAsync);
    ShowMessagesCommand = new AsyncCommand(ShowMessagesAsync);
    ShowPreApprovedMessagesCommand = new AsyncCommand(ShowPreApprovedMessagesAsync);
    ToggleExpandedCommand = new AsyncCommand(ToggleExpandedAsync);
    WidgetSelectedCommand = new AsyncCommand<WidgetViewModel>(WidgetSelectedAsync);
    UserDetailsCommand = new AsyncCommand(ShowUserDetailsAsync);
    ShowOrganisationPreferencesCommand = new AsyncCommand(ShowOrganisationPreferencesAsync);

    ShowAboutCommand = new AsyncCommand(ShowAboutAsync);
    ShowDiagnosticsCommand = new AsyncCommand(ShowDiagnosticsAsync);

    // Starts visible; no member of this class ever sets it back to false.
    CanPreApprovedMessagesVisibility = true;
  }

  public event PropertyChangedEventHandler? PropertyChanged;

  public IAsyncCommand LogoutCommand { get; }
  public IAsyncCommand ShowMessagesCommand { get; }
  public IAsyncCommand ShowPreApprovedMessagesCommand { get; }
  public IAsyncCommand ToggleExpandedCommand { get; }
  public IAsyncCommand<WidgetViewModel> WidgetSelectedCommand { get; }

  /// <summary>
  /// User details command
  /// </summary>
  public IAsyncCommand UserDetailsCommand { get; }

  /// <summary>
  /// Organisation preferences command
  /// </summary>
  public IAsyncCommand ShowOrganisationPreferencesCommand { get; }

  /// <summary>
  /// Show Diagnostics Command
  /// </summary>
  public IAsyncCommand ShowDiagnosticsCommand { get; }

  /// <summary>
  /// Show About Command
  /// </summary>
  public IAsyncCommand ShowAboutCommand { get; }


  public bool IsExpanded
  {
    get => _isExpanded;
    private set
    {
      if (value == _isExpanded)
        return;

      _isExpanded = value;
      OnPropertyChanged(nameof(IsExpanded));
    }
  }

  /// <summary>
  /// Changed only inside ExecuteOnUserInterfaceThread in RecreateWidgets, because WPF bindings to
  /// an ObservableCollection expect changes on the dispatcher thread.
  /// </summary>
  public ObservableCollection<WidgetViewModel> Widgets { get; } = new();

  public bool DisplayMessagesNotification
  {
    get => _displayMessagesNotification;
    private set
    {
      if (value == _displayMessagesNotification)
        return;

      _displayMessagesNotification = value;
      OnPropertyChanged(nameof(DisplayMessagesNotification));
    }
  }

  public bool CanPreApprovedMessagesVisibility
  {
    get => _canPreApprovedMessagesVisibility;
    private set
    {
      if (value == _canPreApprovedMessagesVisibility)
        return;

      _canPreApprovedMessagesVisibility = value;
      OnPropertyChanged(nameof(CanPreApprovedMessagesVisibility));
    }
  }



  /// <summary>
  ///  The action to process an <see cref="MessageListChangedEvent"/> instance
  /// </summary>
  /// <param name="notification">The event instance</param>
  /// <param name="cancellationToken">The cancellation token</param>
  /// <returns>A task to represent the execution of the routing action</returns>
  /// <remarks>
  /// Changes the visibility of the red circle to indicate messages on widget button
  /// </remarks>
  public Task Handle(MessageListChangedEvent notification, CancellationToken cancellationToken)
  {
    // An empty message list hides the marker; any count above zero shows it.
    DisplayMessagesNotification = notification.Messages.Count > 0;
    return Task.CompletedTask;
  }

  /// <summary>
  ///  The action to process an <see cref="WidgetsRefreshedEvent"/> instance
  /// </summary>
  /// <param name="notification">The event instance</param>
  /// <param name="cancellationToken">The cancellation token</param>
  /// <returns>A task to represent the execution of the action</returns>
  public Task Handle(WidgetsRefreshedEvent notification, CancellationToken cancellationToken)
  {
    RecreateWidgets(notification.Widgets);
    return Task.CompletedTask;
  }

  /// <summary>
  ///  The action to process an <see cref="UserLogoutEvent"/> instance
  /// </summary>
  /// <param name="notification">The event instance</param>
  /// <param name="cancellationToken">The cancellation token</param>
  /// <returns>A task to represent the execution of the action</returns>
  public Task Handle(UserLogoutEvent notification, CancellationToken cancellationToken)
  {
    // An empty list empties the toolbar on logout, provided HasChanges reports a difference from
    // the widgets shown.
    RecreateWidgets([]);
    return Task.CompletedTask;
  }

  protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
  {
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
  }

  private async Task LogoutAsync()
  {
    await _userStore.LogoutAsync(CancellationToken.None);
  }

  private void RecreateWidgets(IReadOnlyCollection<Widget> widgets)
  {
    _logger.LogDebug("Processing widget list received with a total of {WidgetCount} widgets",
      widgets.Count);

    // Snapshot of the widgets shown now, compared with the new set so an unchanged set does not
    // rebuild the buttons.
    var currentWidgets = Widgets.Select(x => x.Value).ToList().AsReadOnly();

    if (widgets.HasChanges(currentWidgets))
    {
      _logger.LogDebug(
        "Clearing and updating displayed widgets collection as widget set post credential check differs from those we are already displaying");

      _userInterfaceHelper.ExecuteOnUserInterfaceThread(() =>
      {
        Widgets.Clear();
        // Buttons are added in ascending Order, so a set arriving in any order shows the same way.
        foreach (var widget in widgets.OrderBy(x => x.Order))
        {
          Widgets.Add(new WidgetViewModel(widget, _mediator));
        }
      });
    }

    // Runs even when the set is unchanged, because alert status can change while the set of
    // widgets stays the same.
    EnsureWidgetStatusDisplays(widgets);
  }

  private async Task ShowUserDetailsAsync()
  {
    await _mediator.Publish(new UserDetailsRequestedEvent());
  }

  private async Task ShowOrganisationPreferencesAsync()
  {
    await _mediator.Publish(new OrganisationPreferencesShowEvent());
  }

  private async Task ShowDiagnosticsAsync()
  {
    await _mediator.Publish(new DiagnosticsRequestedEvent());
  }

  private async Task ShowAboutAsync()
  {
    await _mediator.Publish(new AboutToolbarShowEvent());
  }

  private async Task ShowMessagesAsync()
  {
    await _mediator.Publish(new MessageListRequestedEvent());
  }

  private async Task ShowPreApprovedMessagesAsync()
  {
    await _mediator.Publish(new PreApprovedMessagesShowEvent());
  }

  private Task ToggleExpandedAsync()
  {
    IsExpanded = !IsExpanded;
    return Task.CompletedTask;
  }

  private async Task WidgetSelectedAsync(WidgetViewModel? widget)
  {
    // A null parameter from the binding publishes nothing.
    if (widget == null)
      return;

    await _mediator.Publish(new ToolbarWidgetSelectedEvent(widget.Value));
  }

  /// <summary>
  /// Serialises calls to this method on this instance, because refresh notifications can arrive
  /// from more than one thread.
  /// </summary>
  [MethodImpl(MethodImplOptions.Synchronized)]
  private void EnsureWidgetStatusDisplays(IReadOnlyCollection<Widget> widgets)
  {
    // Copies Widgets first, so the loop does not enumerate the collection while the UI thread may
    // be rebuilding it.
    var currentWidgets = new List<WidgetViewModel>(Widgets);
    var instanceWidgets = widgets.Where(x => x.AlertStatus == WidgetAlertStatus.Display).ToList();

    foreach (var currentWidget in currentWidgets)
    {
      // Uses the Widget type's equality, so a widget whose alert status is not DisplayAlert clears
      // the alert on its button.
      var instanceIncludesCurrentWidget = instanceWidgets.Contains(currentWidget.Value);
      currentWidget.IsAlertRequired = instanceIncludesCurrentWidget;
    }
  }
}
