/*
 * Controls what the pre-approved messaging dialog shows: CurrentUserControl holds one of three
 * child view models, starting with the selection view model and returning to it. The display
 * notifications, forwarded by the event proxy, switch to the code or applications view model and
 * clear IsDisplayingDefaultContent. The close and reset commands switch back; closing also sets
 * ShouldClose, so a reopened dialog starts on the selection.
 */
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using AsyncAwaitBestPractices.MVVM;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

using static Ardalis.GuardClauses.Guard;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs.PreApprovedMessaging;

public class PreApprovedMessagesDialogViewModel : IViewModel
{
    #region Private members

    private readonly PreApprovedMessageSelectionViewModel _preApprovedMessageSelectionViewModel;
    private readonly ApprovedThirdPartyApplicationsListControlViewModel _approvedThirdPartyApplicationsListControlViewModel;
    private readonly PreApprovedMessageCodeViewModel _preApprovedMessageCodeViewModel;
    private readonly ILogger<PreApprovedMessagesDialogViewModel> _logger;

    #endregion

    #region Observable properties

    public event PropertyChangedEventHandler? PropertyChanged;

    public IAsyncCommand CloseWindowCommand { get; }
    
    public IAsyncCommand ResetContentCommand { get; }
    
    private IViewModel? _currentUserControl;

    /// <summary>
    /// Compared by reference, so assigning the view model already shown raises no PropertyChanged.
    /// </summary>
    public IViewModel? CurrentUserControl
    {
        get { return _currentUserControl; }
        private set
        {
            if (_currentUserControl == value)
            {
                return;
            }

            _currentUserControl = value;
            OnPropertyChanged();
        }
    }

    private bool _shouldClose;

    /// <summary>
    /// Notifies only on change: once the value is true, a second close raises nothing unless
    /// something sets it back to false.
    /// </summary>
    public bool ShouldClose
    {
        get => _shouldClose;
        set
        {
            if (_shouldClose == value)
            {
                return;
            }

            _shouldClose = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// True only while the selection view model is shown.
    /// </summary>
    private bool _isDisplayingDefaultContent;

    public bool IsDisplayingDefaultContent
    {
        get => _isDisplayingDefaultContent;
        set
        {
            if (_isDisplayingDefaultContent == value)
            {
                return;
            }

            _isDisplayingDefaultContent = value;
            OnPropertyChanged();
        }
    }

    #endregion

    #region Constructors & Destructors

    public PreApprovedMessagesDialogViewModel(
        PreApprovedMessageSelectionViewModel preApprovedMessageSelectionViewModel,
        PreApprovedMessageCodeViewModel preApprovedMessageCodeViewModel,
        ApprovedThirdPartyApplicationsListControlViewModel approvedThirdPartyApplicationsListControlViewModel,
        ILogger<PreApprovedMessagesDialogViewModel> logger)
    {
        _preApprovedMessageSelectionViewModel = Against.Null(preApprovedMessageSelectionViewModel);
        _approvedThirdPartyApplicationsListControlViewModel = Against.Null(approvedThirdPartyApplicationsListControlViewModel);
        _preApprovedMessageCodeViewModel = Against.Null(preApprovedMessageCodeViewModel);
        _logger = logger;
        
        CloseWindowCommand = new AsyncCommand(CloseDialogAsync);
        ResetContentCommand = new AsyncCommand(ResetContentAsync);

        // Runs before anything can subscribe to PropertyChanged, so these assignments notify no
        // one and only set the starting state.
        SetDefaultUserContentControl();
    }

    #endregion

    #region Private methods

    protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    #region Public Event Handlers

    /// <summary>
    /// Marked async without any await, so it runs synchronously and returns a completed task; the
    /// code view model is shown but not started, which its StartCommand does.
    /// </summary>
    public async Task Handle(DisplayPreApprovedMessageCodeEvent notification, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Displaying dialog content for Pre-approved applications");

        CurrentUserControl = _preApprovedMessageCodeViewModel;
        IsDisplayingDefaultContent = false;
    }

    /// <summary>
    /// Works the same as the code display but shows the applications list view model.
    /// </summary>
    public async Task Handle(DisplayPreApprovedApplicationsListEvent notification, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Displaying dialog content with the list of Pre-approved applications");

        CurrentUserControl = _approvedThirdPartyApplicationsListControlViewModel;
        IsDisplayingDefaultContent = false;
    }

    public void SetDefaultUserContentControl()
    {
        CurrentUserControl = _preApprovedMessageSelectionViewModel;
        IsDisplayingDefaultContent = true;
    }

    #endregion

    #region Commands

    private Task CloseDialogAsync()
    {
        // ShouldClose is set before the content is reset, so observers see the close request first
        // and then the switch back to the selection.
        ShouldClose = true;
        SetDefaultUserContentControl();

        return Task.CompletedTask;
    }

    private Task ResetContentAsync()
    {
        // Leaves ShouldClose untouched; only the content returns to the selection.
        SetDefaultUserContentControl();
        
        return Task.CompletedTask;
    }

    #endregion
}
