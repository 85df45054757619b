/*
 * On user logout, empties the message store by passing it an empty list. The store clears itself
 * and publishes a change event if it held messages. The call is not awaited, so the handler
 * completes at once.
 */
using Ardalis.GuardClauses;
using MediatR;
using Ixtarex.Toolbar.Client.Events;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

public class UserLogoutHandlerClearDownloadedMessages : INotificationHandler<UserLogoutEvent>
{
    private readonly MessageStore _messageStore;

    public UserLogoutHandlerClearDownloadedMessages(MessageStore messageStore)
    {
        _messageStore = Guard.Against.Null(messageStore);
    }

    public Task Handle(UserLogoutEvent notification, CancellationToken cancellationToken)
    {
        _messageStore.ReceiveAsync([], cancellationToken);

        return Task.CompletedTask;
    }
}
