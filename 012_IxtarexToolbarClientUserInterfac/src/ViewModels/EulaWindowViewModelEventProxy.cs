namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels;

using MediatR;
using Ardalis.GuardClauses;
using Events;

/// <summary>
/// Proxies notifications raised on the main event bus to the view model so that the view model can use the
/// async command pattern.
/// </summary>
public class EulaWindowViewModelEventProxy : INotificationHandler<LicenseAgreementRequiredEvent>
{
    /// <summary>
    /// The proxy and the window must share one view model instance, or the displayed window never
    /// sees the event.
    /// </summary>
    private readonly EulaWindowViewModel _viewModel;

    public EulaWindowViewModelEventProxy(EulaWindowViewModel viewModel)
    {
        this._viewModel = Guard.Against.Null(viewModel);
    }

    public async Task Handle(LicenseAgreementRequiredEvent notification, CancellationToken cancellationToken)
    {
        await this._viewModel.Handle(notification, cancellationToken);
    }
}
