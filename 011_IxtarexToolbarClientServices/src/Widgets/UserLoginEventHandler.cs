/*
 * On each user login event, refreshes widgets for the user carried by the event, without asking
 * the logged-in user store; the widget service's task is returned as it is.
 */
namespace Ixtarex.Toolbar.Client.Services.Widgets;

using MediatR;
using Toolbar.Client.Events;

public class UserLoginEventHandler: INotificationHandler<UserLoginEvent>
{
    private readonly IWidgetService _widgetService;

    public UserLoginEventHandler(IWidgetService widgetService)
    {
        _widgetService = Guard.Against.Null(widgetService, nameof(widgetService));
    }

    public Task Handle(UserLoginEvent notification, CancellationToken cancellationToken) =>
        _widgetService.RefreshWidgetsAsync(notification.User, cancellationToken);
}
