/*
 * Exposes the main window's state: whether the local system connection can be changed, read once
 * at construction, and two commands that each publish a MediatR event asking for diagnostics or
 * for local system selection. Neither command is given a can-execute predicate.
 */
using Ixtarex.Toolbar.Client.Integration;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.Events;
using AsyncAwaitBestPractices.MVVM;
using MediatR;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels;

public class MainWindowViewModel
{
    public MainWindowViewModel(ISupportChangingSelectedLocalSystemConnection localSystemConnectionState,
        IMediator mediator)
    {
        SupportsChangingLocalSystemConnection = localSystemConnectionState.SupportsLocalSystemSelection;

        LaunchDiagnosticsCommand = new AsyncCommand(async () => await mediator.Publish(new DiagnosticsRequestedEvent()));
        LaunchLocalSystemSelectionCommand = new AsyncCommand(async () => await mediator.Publish(new LocalSystemSelectionRequestedEvent()));
    }

    public bool SupportsChangingLocalSystemConnection { get; }

    public IAsyncCommand LaunchDiagnosticsCommand { get; }

    public IAsyncCommand LaunchLocalSystemSelectionCommand { get; }
}
