/*
 * Backs the dialog's selection content. Its two commands publish MediatR notifications that ask
 * the dialog to show either the code generator or the list of approved third-party applications.
 * PreApprovedMessagesDialogViewModelEventProxy handles both notifications and swaps the dialog's
 * CurrentUserControl. The only state it holds is the mediator.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AsyncAwaitBestPractices.MVVM;
using MediatR;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using static Ardalis.GuardClauses.Guard;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs.PreApprovedMessaging;

public class PreApprovedMessageSelectionViewModel : IViewModel
{
    #region Private members

    private readonly IMediator _mediator;

    #endregion
    
    #region Observable properties

    public event PropertyChangedEventHandler? PropertyChanged;

    public IAsyncCommand ShowCodeGeneratorCommand { get; }
    
    public IAsyncCommand ShowApprovedThirdPartyApplicationsCommand { get; }
    
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
    
    #region Constructors & Destructors
    
    public PreApprovedMessageSelectionViewModel(IMediator mediator)
    {
        _mediator = Against.Null(mediator);
        ShowCodeGeneratorCommand = new AsyncCommand(ShowGenerateUcAsync);
        ShowApprovedThirdPartyApplicationsCommand = new AsyncCommand(ShowApprovedThirdPartyApplicationsUcAsync);
    }

    #endregion
    
    #region Private methods

    /// <summary>
    /// Publish awaits the registered handlers, so the command completes after the dialog content
    /// has switched.
    /// </summary>
    private async Task ShowGenerateUcAsync()
    {
        await _mediator.Publish(new DisplayPreApprovedMessageCodeEvent());
    }
    
    private async Task ShowApprovedThirdPartyApplicationsUcAsync()
    {
        await _mediator.Publish(new DisplayPreApprovedApplicationsListEvent());
    }
    
    #endregion
}
