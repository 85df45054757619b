/*
 * Notification with no data, published when the user options configuration is updated.
 */
using MediatR;

namespace Ixtarex.Toolbar.Client.UserInterface.Events;

public class UserOptionsConfigurationUpdatedEvent : INotification { }
