using MediatR;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

/// <summary> An event raised when an updated list of messages are available from the server.
/// </summary>
/// <param name="Messages">The messages which have been retrieved from the API.</param>
public record MessageListChangedEvent(ICollection<AvailableMessage> Messages) : INotification;
