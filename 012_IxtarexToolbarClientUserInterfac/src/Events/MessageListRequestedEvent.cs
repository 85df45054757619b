using MediatR;

namespace Ixtarex.Toolbar.Client.UserInterface.Events;

/// <summary>
/// Notification with no data, published when the message list is requested.
/// </summary>
public record MessageListRequestedEvent : INotification;
