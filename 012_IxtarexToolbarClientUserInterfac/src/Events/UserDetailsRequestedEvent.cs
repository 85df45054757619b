/*
 * Notification with no data, published to request the user details.
 */
using MediatR;

namespace Ixtarex.Toolbar.Client.UserInterface.Events;

public record UserDetailsRequestedEvent : INotification;
