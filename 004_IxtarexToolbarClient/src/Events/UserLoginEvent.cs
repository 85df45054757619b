/*
 * MediatR notification carrying the principal of a user who has just logged in.
 */
using MediatR;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.Events;

public class UserLoginEvent : INotification
{
    public UserLoginEvent(ToolbarUserPrincipal user)
    {
        User = user;
    }

    public ToolbarUserPrincipal User { get; }
}
