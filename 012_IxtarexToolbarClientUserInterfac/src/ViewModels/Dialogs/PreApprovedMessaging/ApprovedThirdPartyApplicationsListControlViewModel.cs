using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Ardalis.GuardClauses;
using AsyncAwaitBestPractices.MVVM;
using MediatR;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Events;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.Properties;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs.PreApprovedMessaging;
/// <summary>
/// ViewModel for the control to allow an uer to view and revoke
/// permissions for third-party applications.
/// </summary>
public class ApprovedThirdPartyApplicationsListControlViewModel
    : IViewModel,
    INotifyPropertyChanged
{
    /// <summary>
    /// Default message used when the retrieval of approved applications
    /// tells errors.
    /// </summary>
    private const string ApplicationQueryErrorMessage = "Unable to retrieve approved applications at this time.";

    /// <summary>
    /// Default message used when the revocation of an application
    /// permission tells errors.
    /// </summary>
    private const string ApplicationRevocationErrorMessage = "Unable to revoke application at this time.";
    
    
    #region fields
    public event PropertyChangedEventHandler? PropertyChanged;
    private readonly QueryThirdPartyApplicationsUseCase _queryUseCase;
    private readonly RevokePermissionUseCase _revocationUseCase;
    private readonly MessageBoxWrapper _messageBoxWrapper;
    private readonly ILogger<ApprovedThirdPartyApplicationsListControlViewModel> _logger;
    /// <summary>
    /// Cache of the most recent logged-in user in place.
    /// </summary>
    /// <remarks>
    /// The ViewModel doesn't know what the logged in user Id is, and its key
    /// operations depend on the pre-approved messaging module having an
    /// authenticated user user, retrieving this would be more work than
    /// necessary for a simple operation.  Instead, we register for user
    /// login events when our ViewModel is created, and it takes care of
    /// updating the logged in user details.
    /// </remarks>
    private ToolbarUserPrincipal? _currentUser;
    #endregion
    //*************************************************************************
    #region properties
    // XAML can't register for model changes directly.
    public ObservableCollection<ApprovedThirdPartyApplicationModel> ApprovedThirdPartyApplications { get; } = new();

    public IAsyncCommand GetApplicationsCommand { get; }

    public IAsyncCommand ClearStateCommand { get; }

    /// <summary>
    /// Only this command has a can-execute check; it is blocked while another call is running.
    /// </summary>
    public IAsyncCommand<ApprovedThirdPartyApplicationModel> RevokeApplicationCommand { get; }

    private bool _isCarryingOutUserAction;
    /// <summary>
    /// True iff we are in the middle of calling an asynchronous operation
    /// and hence shouldn't allow user interaction.
    /// </summary>
    public bool IsCarryingOutUserAction
    {
        get => _isCarryingOutUserAction;
        private set
        {
            if (_isCarryingOutUserAction == value)
            {
                return;
            }

            _isCarryingOutUserAction = value;
            OnPropertyChanged(nameof(IsCarryingOutUserAction));
        }
    }

    private string? _errorMessage;
    /// <summary>
    /// Simple message indicating whether the last action taken completed
    /// without error, or tells told a problem.
    /// </summary>
    public string? ErrorMessage
    {
        get => _errorMessage;
        private set
        {
            if (_errorMessage == value)
            {
                return;
            }

            _errorMessage = value;
            OnPropertyChanged(nameof(ErrorMessage));
        }
    }
    #endregion
    //*************************************************************************
    #region constructors
    public ApprovedThirdPartyApplicationsListControlViewModel(QueryThirdPartyApplicationsUseCase queryUseCase,
        RevokePermissionUseCase revocationUseCase, MessageBoxWrapper messageBoxWrapper,
        ILogger<ApprovedThirdPartyApplicationsListControlViewModel> logger)
    {
        _queryUseCase = Guard.Against.Null(queryUseCase);
        _revocationUseCase = Guard.Against.Null(revocationUseCase);
        _messageBoxWrapper = Guard.Against.Null(messageBoxWrapper);
        _logger = Guard.Against.Null(logger);
        
        GetApplicationsCommand = new AsyncCommand(GetApplicationsAsync);
        ClearStateCommand = new AsyncCommand(ClearStateAsync);
        RevokeApplicationCommand = new AsyncCommand<ApprovedThirdPartyApplicationModel>(RevokeTokenAsync,
            _ => !IsCarryingOutUserAction);
    }
    #endregion
    //*************************************************************************
    #region handlers
    public Task Handle(UserLoginEvent notification, CancellationToken cancellationToken)
    {
        // Only the reference is stored. The list already shown is not refreshed or cleared on
        // login or logout.
        _currentUser = notification.User;
        return Task.CompletedTask;
    }
    
    public Task Handle(UserLogoutEvent notification, CancellationToken cancellationToken)
    {
        _currentUser = null;
        return Task.CompletedTask;
    }
    #endregion
    //*************************************************************************
    #region methods
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        // The can-execute predicate reads IsCarryingOutUserAction, so WPF has to be told to
        // re-query it each time that flag flips.
        if (propertyName == nameof(IsCarryingOutUserAction))
        {
            // Otherwise the buttons do not enable or disable themselves.
            RevokeApplicationCommand.RaiseCanExecuteChanged();
        }
    }
    
    /// <summary>
    /// Triggered when the user taps the button to query approved applications.
    /// </summary>
    private async Task GetApplicationsAsync()
    {
        // Read once into a local so that a logout arriving during the await cannot swap the user
        // mid-operation.
        var user = _currentUser;
        
        ErrorMessage = null;
        
        // With no signed-in user the query is not attempted and only the generic error is shown.
        if (user == null)
        {
            ErrorMessage = ApplicationQueryErrorMessage;
            return;
        }
        
        try
        {
            IsCarryingOutUserAction = true;
            
            // Not cancellable. The busy flag is the only guard against running it again while it
            // is in progress.
            var queryResult = await _queryUseCase.QueryAsync(user, CancellationToken.None);

            // On failure the previously listed applications stay in the collection; only the error
            // message changes.
            if (queryResult.IsFailure)
            {
                _logger.LogWarning("Unable to retrieve approved applications from server due to error {Error}", queryResult.Error);
                ErrorMessage = ApplicationQueryErrorMessage;
                return;
            }
            
            var approved =
                from app in queryResult.Value
                select new ApprovedThirdPartyApplicationModel(app);
                
            // ApprovedThirdPartyApplications resists binding to a collection
            // directly.  But it is not IReadOnlyList, just the implementation
            // of IList.  Hence, this copying nonsense!
            ApprovedThirdPartyApplications.Clear();
            // The list is displayed ordered by application name.
            foreach (var application in approved.OrderBy(x => x.ApplicationName))
            {
                ApprovedThirdPartyApplications.Add(application);
            }
        }
        finally
        {
            OnPropertyChanged(nameof(ApprovedThirdPartyApplications));
            IsCarryingOutUserAction = false;
        }
    }
    
    /// <summary>
    /// Clear the state of the control and its view.
    /// </summary>
    private Task ClearStateAsync()
    {
        ErrorMessage = null;
        
        ApprovedThirdPartyApplications.Clear();
        // Also forces the busy flag off, even if a call is still in flight. That call's finally
        // block will then set it again.
        IsCarryingOutUserAction = false;
        
        OnPropertyChanged(nameof(ApprovedThirdPartyApplications));
        return Task.CompletedTask;
    }
    
    private async Task RevokeTokenAsync(ApprovedThirdPartyApplicationModel? applicationDetails)
    {
        var user = _currentUser;
        
        ErrorMessage = null;
        
        // A null item from the binding, or having no signed-in user, gives the same generic
        // revocation error.
        if (applicationDetails == null)
        {
            ErrorMessage = ApplicationRevocationErrorMessage;
            return;
        }
        
        if (user == null)
        {
            ErrorMessage = ApplicationRevocationErrorMessage;
            return;
        }

        if (_messageBoxWrapper.ShowConfirmationDialog(new ShowConfirmationMessageBoxOptions(
                    PreApprovedMessages.RevocationConfirmationMessageBoxTitle,
                    string.Format(PreApprovedMessages.RevocationConfirmationMessageBoxText, applicationDetails.ApplicationName),
                    PreApprovedMessages.RevocationConfirmationMessageBoxConfirmButtonText,
                    PreApprovedMessages.RevocationConfirmationMessageBoxCancelButtonText
                    ), null
            )
            != ConfirmationActionMessageBoxResponse.Confirmed)
        {
            return;
        }

        try
        {
            IsCarryingOutUserAction = true;
            
            var revocationResult = await _revocationUseCase.ExecuteAsync(user, applicationDetails.DomainModel, CancellationToken.None);
                
            if (revocationResult.IsFailure)
            {
                _logger.LogWarning("Unable to revoke application due to error {Error}", revocationResult.Error);
                ErrorMessage = ApplicationRevocationErrorMessage;
                return;
            }
            
            // Matched by reference, since this model does not override equality. An item from a
            // list that has since been refreshed is not removed.
            if (ApprovedThirdPartyApplications.Contains(applicationDetails))
            {
                ApprovedThirdPartyApplications.Remove(applicationDetails);
            }
        }
        finally
        {
            OnPropertyChanged(nameof(ApprovedThirdPartyApplications));
            IsCarryingOutUserAction = false;
        }
    }
    #endregion
    //*************************************************************************
}
