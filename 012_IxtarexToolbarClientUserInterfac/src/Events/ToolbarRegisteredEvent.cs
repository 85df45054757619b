/*
 * Notification with no data, published when the toolbar has been registered.
 */
using MediatR;

namespace Ixtarex.Toolbar.Client.UserInterface.Events;

public class ToolbarRegisteredEvent : INotification
{
    public ToolbarRegisteredEvent() { }
}
