/*
 * Turns the pending messages carried by a retrieval event into available messages and hands the
 * whole list to the message store. The store replaces its contents and publishes a change event
 * only if the set differs.
 */
using Ardalis.GuardClauses;
using MediatR;
using Ixtarex.Toolbar.Client.Services.Server;
using System.Linq;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

public record MessagesRetrievedEvent(ICollection<PendingMessage> Messages) : INotification;

public class MessagesRetrievedEventHandler : INotificationHandler<MessagesRetrievedEvent>
{
    private readonly MessageStore _messageStore;

    public MessagesRetrievedEventHandler(MessageStore messageStore)
    {
        _messageStore = Guard.Against.Null(messageStore);
    }

    public async Task Handle(MessagesRetrievedEvent notification, CancellationToken cancellationToken)
    {
        var messages = notification.Messages.Select(x => new AvailableMessage(x)).ToList();
        await _messageStore.ReceiveAsync(messages, cancellationToken);
    }
}
