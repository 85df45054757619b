/*
 * Forwards four MediatR notifications (license accepted, license rejected, user options updated
 * and connection changed) to the LogInUserControlViewModel instance given to its constructor. Each
 * handler returns that instance's task unchanged, so the publisher awaits the view model's own
 * work.
 */
using Ardalis.GuardClauses;
using MediatR;
using Ixtarex.Toolbar.Client.Integration.Events;
using Ixtarex.Toolbar.Client.UserInterface.Events;
using System.Threading;


namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels;

public class LogInUserControlViewModelEventProxy : INotificationHandler<LicenseAcceptedEvent>,
    INotificationHandler<LicenseRejectedEvent>,
    INotificationHandler<UserOptionsConfigurationUpdatedEvent>,
    INotificationHandler<LocalSystemConnectionChangedEvent>
{
    /// <summary>
    /// The single view model instance that every handler targets; a null argument throws in the
    /// constructor.
    /// </summary>
    private readonly LogInUserControlViewModel _viewModel;

    public LogInUserControlViewModelEventProxy(LogInUserControlViewModel viewModel)
    {
        _viewModel = Guard.Against.Null(viewModel, nameof(viewModel));;
    }

    public Task Handle(LicenseAcceptedEvent notification, CancellationToken cancellationToken)
    {
        return _viewModel.Handle(notification, cancellationToken);
    }

    public Task Handle(LicenseRejectedEvent notification, CancellationToken cancellationToken)
    {
        return _viewModel.Handle(notification, cancellationToken);
    }

    public Task Handle(UserOptionsConfigurationUpdatedEvent notification, CancellationToken cancellationToken)
    {
        return _viewModel.Handle(notification, cancellationToken);
    }
    public Task Handle(LocalSystemConnectionChangedEvent notification, CancellationToken cancellationToken)
    {
        return _viewModel.Handle(notification, cancellationToken);
    }
}
