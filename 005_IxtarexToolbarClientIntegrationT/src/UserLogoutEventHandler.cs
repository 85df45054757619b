/*
 * Handles each UserLogoutEvent published through MediatR by passing the event's user and the
 * cancellation token to DesktopClientProxy.HandleUserLogoutAsync and returning its task.
 */
using MediatR;

using Ixtarex.Toolbar.Client.Events;

namespace Ixtarex.Toolbar.Client.Integration.Tpp;

public class UserLogoutEventHandler : INotificationHandler<UserLogoutEvent>
{
    private readonly DesktopClientProxy _proxy;

    public UserLogoutEventHandler(DesktopClientProxy proxy)
    {
        _proxy = proxy;
    }

    public Task Handle(UserLogoutEvent notification, CancellationToken cancellationToken) => _proxy.HandleUserLogoutAsync(notification.User, cancellationToken);
}
