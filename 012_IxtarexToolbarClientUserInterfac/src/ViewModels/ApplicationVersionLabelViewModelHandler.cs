/*
 * Receives local system connection changed notifications from MediatR and forwards each one to the
 * view model instance it was given, which then refreshes its version text.
 */
namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels;

using Integration.Events;
using MediatR;

public class ApplicationVersionLabelViewModelHandler : INotificationHandler<LocalSystemConnectionChangedEvent>
{
    private ApplicationVersionLabelViewModel _viewModel;

    public ApplicationVersionLabelViewModelHandler(ApplicationVersionLabelViewModel viewModel)
    {
        this._viewModel = viewModel;
    }

    public Task Handle(LocalSystemConnectionChangedEvent @event, CancellationToken cancellationToken) =>
        this._viewModel.Handle(@event, cancellationToken);
}
