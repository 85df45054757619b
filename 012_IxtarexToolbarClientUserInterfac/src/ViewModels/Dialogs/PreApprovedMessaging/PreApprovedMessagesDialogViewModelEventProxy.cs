/*
 * Receives the two MediatR display notifications, such as those published by
 * PreApprovedMessageSelectionViewModel, and forwards each one with its token to the
 * PreApprovedMessagesDialogViewModel it was constructed with, which swaps the dialog content; that
 * view model has matching Handle methods but isn't a handler itself.
 */
using MediatR;

using static Ardalis.GuardClauses.Guard;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs.PreApprovedMessaging;

public class PreApprovedMessagesDialogViewModelEventProxy : 
    INotificationHandler<DisplayPreApprovedMessageCodeEvent>,
    INotificationHandler<DisplayPreApprovedApplicationsListEvent>
{
    #region Private members

    private readonly PreApprovedMessagesDialogViewModel _viewModel;

    #endregion
    
    #region Constructors & Destructors

    /// <summary>
    /// Against.Null rejects a null view model at construction.
    /// </summary>
    public PreApprovedMessagesDialogViewModelEventProxy(PreApprovedMessagesDialogViewModel viewModel)
        => _viewModel = Against.Null(viewModel);

    #endregion

    #region Event Handlers

    public async Task Handle(DisplayPreApprovedMessageCodeEvent notification, CancellationToken cancellationToken)
    {
        await _viewModel.Handle(notification, cancellationToken);
    }

    public async Task Handle(DisplayPreApprovedApplicationsListEvent notification, CancellationToken cancellationToken)
    {
        await _viewModel.Handle(notification, cancellationToken);
    }

    #endregion
}
