/*
 * Forwards each UserLogoutEvent published through MediatR to
 * DesktopClientProxy.HandleUserLogoutAsync, passing the event's user and the cancellation token,
 * and returns that task without awaiting it.
 */
using MediatR;
using Ixtarex.Toolbar.Client.Events;

namespace Ixtarex.Toolbar.Client.Integration.Altatec;

public class UserLogoutEventHandler : INotificationHandler<UserLogoutEvent>
{
    private readonly DesktopClientProxy _proxy;

    public UserLogoutEventHandler(DesktopClientProxy proxy)
    {
        _proxy = proxy;
    }

    public Task Handle(UserLogoutEvent notification, CancellationToken cancellationToken) =>
        _proxy.HandleUserLogoutAsync(notification.User, cancellationToken);
}
