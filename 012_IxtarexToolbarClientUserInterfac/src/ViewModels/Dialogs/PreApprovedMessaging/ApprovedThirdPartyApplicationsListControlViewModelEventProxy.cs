/*
 * Relays MediatR login and logout notifications to one
 * ApprovedThirdPartyApplicationsListControlViewModel, which is not itself a notification handler.
 * On login the view model caches the event's user and on logout clears it; its query and revoke
 * commands read that cache.
 */
using System.Threading;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using MediatR;
using Ixtarex.Toolbar.Client.Events;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs.PreApprovedMessaging;
/// <summary>
/// Simple-minded proxy allowing for use of MediatR package
/// to distribute events to a ViewModel.
/// </summary>
public class ApprovedThirdPartyApplicationsListControlViewModelEventProxy
    : INotificationHandler<UserLoginEvent>,
        INotificationHandler<UserLogoutEvent>
{
    private readonly ApprovedThirdPartyApplicationsListControlViewModel _viewModel;

    public ApprovedThirdPartyApplicationsListControlViewModelEventProxy(ApprovedThirdPartyApplicationsListControlViewModel viewModel)
    {
        _viewModel = Guard.Against.Null(viewModel);
    }
    
    /// <summary>
    /// The view model's task is returned unchanged rather than awaited here.
    /// </summary>
    public Task Handle(UserLoginEvent notification, CancellationToken cancellationToken)
    {
        return _viewModel.Handle(notification, cancellationToken);
    }
    
    public Task Handle(UserLogoutEvent notification, CancellationToken cancellationToken)
    {
        return _viewModel.Handle(notification, cancellationToken);
    }
}
