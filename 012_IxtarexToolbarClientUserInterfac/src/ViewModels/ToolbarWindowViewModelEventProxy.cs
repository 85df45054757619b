using MediatR;
using Ixtarex.Toolbar.Client.Events;
using Ixtarex.Toolbar.Client.Services.Widgets;
using Ixtarex.Toolbar.Client.UserInterface.Events;
using Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels;

/// <summary>
/// Encapsulates the event handling logic for toolbar window viewmodel.
/// Example purpose: Simplification of the <see cref="ToolbarWindowViewModel"/> class
/// </summary>
/// <param name="viewModel">The toolbar window view model</param>
public class ToolbarWindowViewModelEventProxy(ToolbarWindowViewModel viewModel) : INotificationHandler<ToolbarWidgetSelectedEvent>
  , INotificationHandler<MessageListChangedEvent>, INotificationHandler<WidgetsRefreshedEvent>
{
  /// <summary>
  /// Fails at construction on a null view model rather than on the first notification.
  /// </summary>
  private readonly ToolbarWindowViewModel _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

  /// <summary>
  ///  The action to process an <see cref="ToolbarWidgetSelectedEvent"/> instance
  /// </summary>
  /// <param name="notification">The event instance</param>
  /// <param name="cancellationToken">The cancellation token</param>
  /// <returns>A task to represent the execution of the action</returns>
  public Task Handle(ToolbarWidgetSelectedEvent notification, CancellationToken cancellationToken)
  {
    // Selection is received here but changes nothing in the view model.
    return Task.CompletedTask;
  }

  /// <summary>
  ///  The action to process an <see cref="MessageListChangedEvent"/> instance
  /// </summary>
  /// <param name="notification">The event instance</param>
  /// <param name="cancellationToken">The cancellation token</param>
  /// <returns>A task to represent the execution of the action</returns>
  public Task Handle(MessageListChangedEvent notification, CancellationToken cancellationToken)
  {
    // Forwards to the view model, so the view model itself need not be registered with MediatR as
    // a handler.
    return _viewModel.Handle(notification, cancellationToken);
  }

  public Task Handle(WidgetsRefreshedEvent notification, CancellationToken cancellationToken)
  {
    // Logout is not forwarded from here, so UserLogoutEvent reaches the view model's handler only
    // through some other route.
    return _viewModel.Handle(notification, cancellationToken);
  }
}
