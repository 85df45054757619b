/*
 * Acts as a mediator notification handler for MessageListChangedEvent and MessagesRetrievedEvent.
 * It forwards each event, with its token, to the matching Handle method of the one document-list
 * view model it was given, so that instance's list and refresh state follow the notifications.
 */
using Ardalis.GuardClauses;
using MediatR;
using Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs;

public class DocumentListDialogViewModelEventProxy : INotificationHandler<MessageListChangedEvent>, INotificationHandler<MessagesRetrievedEvent>
{
    private readonly DocumentListDialogViewModel _viewModel;

    public DocumentListDialogViewModelEventProxy(DocumentListDialogViewModel viewModel)
    {
        _viewModel = Guard.Against.Null(viewModel);
    }

    public async Task Handle(MessageListChangedEvent notification, CancellationToken cancellationToken)
    {
        await _viewModel.Handle(notification, cancellationToken);
    }

    public Task Handle(MessagesRetrievedEvent notification, CancellationToken cancellationToken)
    {
        return _viewModel.Handle(notification, cancellationToken);
    }
}
