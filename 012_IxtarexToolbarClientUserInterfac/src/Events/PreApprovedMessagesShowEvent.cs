using MediatR;

namespace Ixtarex.Toolbar.Client.UserInterface.Events;

/// <summary>
/// Notification with no data, published to show the pre-approved messages.
/// </summary>
public record PreApprovedMessagesShowEvent : INotification;
