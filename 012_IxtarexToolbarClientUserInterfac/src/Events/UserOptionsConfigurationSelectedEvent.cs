/*
 * Notification with no data, published when the user options configuration is selected.
 */
using MediatR;

namespace Ixtarex.Toolbar.Client.UserInterface.Events;

public class UserOptionsConfigurationSelectedEvent : INotification { }
