/*
 * On each user logout event, asks the widget service to clear its widgets; the event's contents
 * are not read, and the service's task is returned as it is.
 */
namespace Ixtarex.Toolbar.Client.Services.Widgets;

using MediatR;
using Toolbar.Client.Events;

public class UserLogoutEventHandler : INotificationHandler<UserLogoutEvent>
{
    private readonly IWidgetService _widgetService;

    public UserLogoutEventHandler(IWidgetService widgetService)
    {
        _widgetService = Guard.Against.Null(widgetService, nameof(widgetService));
    }

    public Task Handle(UserLogoutEvent notification, CancellationToken cancellationToken) =>
        _widgetService.ClearWidgetsAsync(cancellationToken);
}
