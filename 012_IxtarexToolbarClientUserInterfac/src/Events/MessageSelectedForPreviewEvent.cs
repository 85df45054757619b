using MediatR;
using Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

namespace Ixtarex.Toolbar.Client.UserInterface.Events;

/// <summary>
/// Notification carrying the message that was chosen for preview.
/// </summary>
public record MessageSelectedForPreviewEvent(AvailableMessage Message) : INotification;
