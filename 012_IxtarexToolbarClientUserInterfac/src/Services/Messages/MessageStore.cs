/*
 * Keeps the current list of available messages under a lock and replaces it as a whole when a
 * different set arrives. It then publishes a list-changed event through the mediator, outside the
 * lock. Readers get the count or a single message by id.
 */
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using MediatR;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

public class MessageStore
{
    private readonly IMediator _mediator;
    private readonly object _lock = new();
    private readonly List<AvailableMessage> _messages = [];

    public MessageStore(IMediator mediator)
    {
        _mediator = Guard.Against.Null(mediator);
    }

    public int GetCount()
    {
        lock (_lock)
        {
            return _messages.Count;
        }
    }

    public Maybe<AvailableMessage> GetById(MessageId id)
    {
        Guard.Against.Null(id);

        lock (_lock)
        {
            // SingleOrDefault throws if two stored messages share the id.
            var found = _messages.SingleOrDefault(x => id.Equals(x.Id));
            return found is null
                ? Maybe<AvailableMessage>.None
                : found;
        }
    }

    public async Task ReceiveAsync(ICollection<AvailableMessage> messages, CancellationToken cancellationToken)
    {
        bool dataSetHasChanged;

        lock (_lock)
        {
            // The sets differ when either side has an item the other lacks under
            // AvailableMessageComparer. The same items in another order, or with duplicates, count
            // as unchanged, and nothing is published.
            dataSetHasChanged = (
                messages.Except(_messages, new AvailableMessageComparer()).Any()
                ||
                _messages.Except(messages, new AvailableMessageComparer()).Any()
            );

            if (dataSetHasChanged)
            {
                _messages.Clear();

                _messages.AddRange(messages);
            }
        }

        if (dataSetHasChanged)
        {
            var changed = new MessageListChangedEvent(messages);
            await _mediator.Publish(changed, cancellationToken);
        }
    }
}
