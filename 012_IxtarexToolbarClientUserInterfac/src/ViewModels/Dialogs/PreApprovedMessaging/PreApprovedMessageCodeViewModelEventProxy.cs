/*
 * Receives MediatR login and logout notifications and passes each one, with its cancellation
 * token, to the PreApprovedMessageCodeViewModel it was constructed with; that view model has the
 * matching Handle methods but doesn't implement INotificationHandler itself.
 */
using MediatR;
using Ixtarex.Toolbar.Client.Events;
using static Ardalis.GuardClauses.Guard;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs.PreApprovedMessaging;

public class PreApprovedMessageCodeViewModelEventProxy
    : INotificationHandler<UserLoginEvent>,
    INotificationHandler<UserLogoutEvent>
{
    #region Private members

    private readonly PreApprovedMessageCodeViewModel _viewModel;

    #endregion

    #region Constructors & Destructors

    /// <summary>
    /// Against.Null rejects a null view model at construction.
    /// </summary>
    public PreApprovedMessageCodeViewModelEventProxy(PreApprovedMessageCodeViewModel viewModel)
        => _viewModel = Against.Null(viewModel);

    #endregion

    #region Event Handlers

    public Task Handle(UserLoginEvent notification, CancellationToken cancellationToken)
    {
        return _viewModel.Handle(notification, cancellationToken);
    }

    public Task Handle(UserLogoutEvent notification, CancellationToken cancellationToken)
    {
        return _viewModel.Handle(notification, cancellationToken);
    }

    #endregion
}
