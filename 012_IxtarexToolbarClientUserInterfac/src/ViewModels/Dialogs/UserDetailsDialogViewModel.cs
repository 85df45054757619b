/*
 * Holds the user name, full name, organisation and role shown in the popup under the login button,
 * and keeps them in step with the login state. A login notification arrives through the event
 * proxy and makes UpdateUserDetailsAsync read the principal from the logged-in user store and fill
 * the four properties. A logout notification clears them. Each property setter raises
 * PropertyChanged only when its value changes, so bindings refresh once per real change.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Events;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs;

/// <summary>
/// ViewModel for the simple user details popup under the login button.
/// </summary>
public class UserDetailsDialogViewModel : IViewModel, INotifyPropertyChanged
{
    #region fields
    private readonly ILogger<UserDetailsDialogViewModel> _logger;
    private readonly ILoggedInUserStore _userStore;
    private string? _userName;
    private string? _fullName;
    private string? _role;
    private string? _organisation;
    #endregion
    //*************************************************************************
    #region events
    public event PropertyChangedEventHandler? PropertyChanged;
    #endregion
    //*************************************************************************
    #region constructors
    public UserDetailsDialogViewModel()
    {}

    /// <summary>
    /// The store is required, and the guard throws ArgumentNullException when it is null; a null
    /// logger is replaced by NullLogger, which discards messages.
    /// </summary>
    public UserDetailsDialogViewModel(ILoggedInUserStore userStore,
        ILogger<UserDetailsDialogViewModel>? logger)
    {
        _userStore = Guard.Against.Null(userStore, nameof(userStore));
        _logger = logger ?? new NullLogger<UserDetailsDialogViewModel>();
    }
    #endregion
    //*************************************************************************
    #region properties
    public string? UserName
    {
        get => _userName;
        set
        {
            // String equality is by value, so assigning the same text again raises no event; the
            // other three setters follow the same rule.
            if (_userName == value)
            {
                return;
            }

            _userName = value;
            OnPropertyChanged(nameof(UserName));
        }
    }
    
    public string? FullName
    {
        get => _fullName;
        set
        {
            if (_fullName == value)
            {
                return;
            }

            _fullName = value;
            OnPropertyChanged(nameof(FullName));
        }
    }

    public string? Role
    {
        get => _role;
        set
        {
            if (_role == value)
            {
                return;
            }

            _role = value;
            OnPropertyChanged(nameof(Role));
        }
    }

    public string? Organisation
    {
        get => _organisation;
        set
        {
            if (_organisation == value)
            {
                return;
            }

            _organisation = value;
            OnPropertyChanged(nameof(Organisation));
        }
    }
    #endregion
    //*************************************************************************
    //*************************************************************************
    #region methods
    private Task UpdateUserDetailsAsync(ToolbarUserPrincipal user, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Updating user details for the logged in user");

        // The details come from the store, not from the principal carried by the login event.
        Result<ToolbarUserPrincipal> getUserResult = _userStore.GetUserPrincipal();

        // On a failed lookup, or a principal that is not logged in, the error is logged and the
        // four properties keep whatever values they already had.
        if (!getUserResult.IsSuccess || !getUserResult.Value.IsLoggedIn)
        {
            _logger.LogError("Could not get a local system user for the logged in user");
            return Task.CompletedTask;
        }

        var localUser = getUserResult.Value.LocalSystemUserIdentity;
        UserName = localUser.UserName.ToString();

        // A last name of smith gives SMITH, and when a first name exists it follows after a comma
        // and a space. With no last name, FullName is null even if a first name is present.
        if (localUser.LastName.HasValue)
        {
            var fullName = localUser.LastName.Value.Value.ToUpper();
            if (localUser.FirstName.HasValue)
            {
                fullName += ", " + localUser.FirstName.Value;
            }

            FullName = fullName;
        }
        else
        {
            FullName = null;
        }
        
        // Role is not read from the user; after a successful lookup it is set to the fixed text
        // unknown.
        Organisation = localUser.Organisation.Name.Value;
        Role = "unknown";

        return Task.CompletedTask;
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

#endregion
//*************************************************************************
    #region handlers
    internal async Task Handle(UserLoginEvent notification, CancellationToken cancellationToken)
    {
        // The class implements no notification interface, so login events reach this method
        // through UserDetailsDialogViewModelEventProxy.
        await UpdateUserDetailsAsync(notification.User, cancellationToken);
    }

    internal Task Handle(UserLogoutEvent notification, CancellationToken cancellationToken)
    {
        // Logout clears all four fields, raising PropertyChanged only for those that held a value.
        UserName = null;
        FullName = null;
        Organisation = null;
        Role = null;
        return Task.CompletedTask;
    }
    #endregion
    //*************************************************************************
}
