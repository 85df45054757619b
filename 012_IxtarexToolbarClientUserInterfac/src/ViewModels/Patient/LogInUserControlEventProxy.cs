/*
 * Mediator notification handler for LicenseRejectedEvent that passes each event and its token to
 * the Handle method of the single log-in view model injected at construction, which must not be
 * null.
 */
using Ardalis.GuardClauses;
using MediatR;
using Ixtarex.Toolbar.Client.UserInterface.Events;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Patient;

public class LogInUserControlEventProxy : INotificationHandler<LicenseRejectedEvent>
{
    private readonly LogInUserControlViewModel _viewModel;

    public LogInUserControlEventProxy(LogInUserControlViewModel viewModel)
    {
        _viewModel = Guard.Against.Null(viewModel);
    }

    public async Task Handle(LicenseRejectedEvent notification, CancellationToken cancellationToken)
    {
        await _viewModel.Handle(notification, cancellationToken);
    }
}
