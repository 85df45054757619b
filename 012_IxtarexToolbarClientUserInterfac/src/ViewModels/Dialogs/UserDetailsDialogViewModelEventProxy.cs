/*
 * Lets MediatR deliver login and logout notifications to a UserDetailsDialogViewModel and awaits
 * its internal Handle methods in turn, so the popup's details are filled on login and cleared on
 * logout.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using MediatR;
using Ixtarex.Toolbar.Client.Events;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs;

/// <summary>
/// Simple-minded proxy allowing for use of MediatR package
/// to distribute events to a ViewModel.
/// </summary>
public class UserDetailsDialogViewModelEventProxy
    : INotificationHandler<UserLoginEvent>,
        INotificationHandler<UserLogoutEvent>
{
    private readonly UserDetailsDialogViewModel _viewModel;

    public UserDetailsDialogViewModelEventProxy(UserDetailsDialogViewModel viewModel)
    {
        // The proxy must wrap the same view model instance that the popup binds to; otherwise the
        // updates land on an object that nothing displays.
        _viewModel = Guard.Against.Null(viewModel);
    }

    public async Task Handle(UserLoginEvent notification, CancellationToken cancellationToken)
    {
        await _viewModel.Handle(notification, cancellationToken);
    }

    public async Task Handle(UserLogoutEvent notification, CancellationToken cancellationToken)
    {
        await _viewModel.Handle(notification, cancellationToken);
    }
}
