/*
 * Drives the login screen. LoginAsync resolves the user identity and queries the license status.
 * If the license is already accepted it completes login directly; otherwise it publishes
 * LicenseAgreementRequiredEvent, and the answer comes back as LicenseAcceptedEvent or
 * LicenseRejectedEvent through the Handle methods, which finish the login or reject the license
 * and log out. LoginInProgress and two flags read from the user options gate both commands, and
 * OnPropertyChanged raises CanExecuteChanged whenever one of them changes. Notifications about
 * option updates and connection changes re-read those flags.
 */
using AsyncAwaitBestPractices.MVVM;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.Events;
using Ixtarex.Toolbar.Client.UseCases;
using Ixtarex.Toolbar.Client.UseCases.Login;
using Ixtarex.Toolbar.Client.UserInterface.Events;
using Ixtarex.Toolbar.Client.UserInterface.Properties;
using Ixtarex.Toolbar.Client.UserInterface.Services.UserOptions;
using System.Threading;
using System.ComponentModel;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using MediatR;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels;

public class LogInUserControlViewModel : IViewModel
{
    private readonly ILoggedInUserStore _userStore;
    private readonly IMediator _mediator;
    private readonly IQueryUserOptions _userOptions;
    private readonly LoginUseCase _loginUseCase;
    private readonly ILogger<LogInUserControlViewModel> _logger;
    /// <summary>
    /// True from the first line of LoginAsync until its finally block, and both commands refuse to
    /// run while it is set.
    /// </summary>
    private bool _loginInProgress;
    private string _errorMessage;
    private readonly string _headerMessage;
    private bool _isUserOptionsConfigurationVisible;
    private bool _isUserOptionsMissingMandatoryValues;

    public event PropertyChangedEventHandler? PropertyChanged;

    public LogInUserControlViewModel(IMediator mediator, IQueryUserOptions userOptions, LoginUseCase loginUseCase, ILoggedInUserStore userStore, ILogger<LogInUserControlViewModel> logger)
    {
        _mediator = Guard.Against.Null(mediator, nameof(mediator));
        _userOptions = Guard.Against.Null(userOptions, nameof(userOptions));
        _loginUseCase = Guard.Against.Null(loginUseCase, nameof(loginUseCase));
        _userStore = Guard.Against.Null(userStore, nameof(userStore));
        _logger = Guard.Against.Null(logger, nameof(logger));

        HeaderMessage = Resources.Login_HeaderText;

        // The commands must exist before the two flags below are assigned, because changing
        // IsUserOptionsConfigurationVisible or IsUserOptionsMissingMandatoryValues reaches
        // OnPropertyChanged, which calls RaiseCanExecuteChanged on the commands. Login needs no
        // login running and no missing mandatory option. Configuration needs no login running and
        // options to show.
        LoginCommand = new AsyncCommand(LoginAsync, _ => !LoginInProgress && !IsUserOptionsMissingMandatoryValues);
        ConfigureUserSettingsCommand =
            new AsyncCommand(ConfigureUserSettingsAsync, _ => !LoginInProgress && IsUserOptionsConfigurationVisible);

        // The setters skip unchanged values, so when HasOptions returns false the default false
        // stays and no notification is raised.
        IsUserOptionsConfigurationVisible = _userOptions.HasOptions();
        IsUserOptionsMissingMandatoryValues = _userOptions.IsMissingMandatoryValues();
    }

    public bool LoginInProgress
    {
        get => _loginInProgress;
        private set
        {
            if (_loginInProgress == value) return;

            _loginInProgress = value;
            OnPropertyChanged();
        }
    }

    public string? ErrorMessage
    {
        get => _errorMessage;
        // Unlike the other setters there is no equality check, so assigning null again still
        // raises PropertyChanged each time.
        private set
        {
            _errorMessage = value;
            OnPropertyChanged();
        }
    }

    public string HeaderMessage
    {
        get => _headerMessage;
        // Init-only and set once in the constructor. HeaderMessage is not one of the names
        // OnPropertyChanged checks, so no command is touched before the commands are created.
        private init
        {
            _headerMessage = value;
            OnPropertyChanged();
        }
    }

    public bool IsUserOptionsConfigurationVisible
    {
        get => _isUserOptionsConfigurationVisible;
        private set
        {
            if (_isUserOptionsConfigurationVisible == value) return;

            _isUserOptionsConfigurationVisible = value;
            OnPropertyChanged();
        }
    }

    public bool IsUserOptionsMissingMandatoryValues
    {
        get => _isUserOptionsMissingMandatoryValues;
        private set
        {
            if (_isUserOptionsMissingMandatoryValues == value) return;

            _isUserOptionsMissingMandatoryValues = value;
            OnPropertyChanged();
        }
    }

    public IAsyncCommand LoginCommand { get; }

    public IAsyncCommand ConfigureUserSettingsCommand { get; }

    /// <summary>
    /// Reached through the event proxy after the license agreement that LoginAsync asked for is
    /// accepted. It clears any earlier error and finishes login with the identity and license the
    /// event carries.
    /// </summary>
    public async Task Handle(LicenseAcceptedEvent notification, CancellationToken cancellationToken)
    {
        ErrorMessage = null;

        await CompleteLoginAsync(notification.Identity, notification.License, cancellationToken).ConfigureAwait(false);
    }

    public async Task Handle(LicenseRejectedEvent notification, CancellationToken cancellationToken)
    {
        ErrorMessage = null;

        // The rejection is recorded first, and the logout only starts once that call has
        // completed.
        await _loginUseCase.RejectLicenseAsync(notification.Identity, notification.LicenseStatus, cancellationToken).ConfigureAwait(false);

        await _userStore.LogoutAsync(cancellationToken).ConfigureAwait(false);
    }

    public Task Handle(UserOptionsConfigurationUpdatedEvent notification, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Notification handler fired for UserOptionsConfigurationUpdatedEvent");
        // Only the mandatory-values flag is re-read here; the visibility of the configuration
        // command stays as it was, unlike in the connection change handler below.
        IsUserOptionsMissingMandatoryValues = _userOptions.IsMissingMandatoryValues();
        _logger.LogDebug("UserOptions reports is missing mandatory values as {IsMissingMandatoryValues}",
            IsUserOptionsMissingMandatoryValues);

        return Task.CompletedTask;
    }

    public Task Handle(LocalSystemConnectionChangedEvent notification, CancellationToken cancellationToken)
    {
        // After a connection change both option flags are re-read and any earlier error is
        // cleared, and each changed flag refreshes the commands through OnPropertyChanged.
        ErrorMessage = null;
        IsUserOptionsMissingMandatoryValues = _userOptions.IsMissingMandatoryValues();
        IsUserOptionsConfigurationVisible = _userOptions.HasOptions();

        _logger.LogDebug("UserOptions reports is missing mandatory values as {IsMissingMandatoryValues}",
            IsUserOptionsMissingMandatoryValues);

        return Task.CompletedTask;
    }

    protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        // update can execute cache for login command on any change that affects can execute
        if (propertyName == nameof(LoginInProgress)
            || propertyName == nameof(IsUserOptionsConfigurationVisible))
        {
            LoginCommand.RaiseCanExecuteChanged();
            ConfigureUserSettingsCommand.RaiseCanExecuteChanged();
        }

        // The mandatory-values flag appears only in LoginCommand's predicate, so
        // ConfigureUserSettingsCommand is not refreshed for it.
        if (propertyName == nameof(IsUserOptionsMissingMandatoryValues))
        {
            LoginCommand.RaiseCanExecuteChanged();
        }

        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private async Task LoginAsync()
    {
        // Set before any await, so CanExecute refuses a second click while this call runs.
        LoginInProgress = true;
        ErrorMessage = null;

        try
        {
            _logger.LogDebug("Starting authentication request");

            using var activity = UserInterfaceTelemetry.ActivitySource.StartActivity("Login").WithAuditCorrelationId();
            ErrorMessage = null;

            // One token spans every step below. For example, if resolving the identity takes 40
            // seconds, the license query and completing the login share the remaining 20 seconds
            // before the token is cancelled.
            var timeoutSource = new CancellationTokenSource(TimeSpan.FromMinutes(1));
            var cancellationToken = timeoutSource.Token;

            var identityResult = await _loginUseCase.GetUserAsync(cancellationToken);

            // A failure from either step becomes ErrorMessage with a fixed diagnostics hint
            // appended, and the method returns without publishing anything.
            if (identityResult.IsFailure)
            {
                ErrorMessage = identityResult.Error +
                               "\n\nTo check for possible causes, please right-click and select \"Diagnostics\" from the menu.\nIf this issue persists please contact support@vendor.example for assistance.";
                return;
            }

            var license = await _loginUseCase.QueryLicenseStatusAsync(identityResult.Value, cancellationToken);

            if (license.IsFailure)
            {
                ErrorMessage = license.Error +
                               "\n\nTo check for possible causes, please right-click and select \"Diagnostics\" from the menu.\nIf this issue persists please contact support@vendor.example for assistance.";
                return;
            }

            // An accepted license completes login at once. Otherwise LicenseAgreementRequiredEvent
            // hands over the identity and license, and the outcome returns through the Handle
            // methods above.
            if (license.Value.IsCurrentLicenseAccepted)
            {
                await CompleteLoginAsync(identityResult.Value, license.Value, cancellationToken);
                return;
            }

            await _mediator.Publish(new LicenseAgreementRequiredEvent(identityResult.Value, license.Value), cancellationToken);
        }
        finally
        {
            // Runs on success, early return and exception alike, which re-enables the commands.
            LoginInProgress = false;
        }
    }

    private Task ConfigureUserSettingsAsync()
    {
        return _mediator.Publish(new UserOptionsConfigurationSelectedEvent());
    }
    /// <summary>
    /// Shared by LoginAsync and the license-accepted handler, so both finish login through the same
    /// use case call.
    /// </summary>
    private Task CompleteLoginAsync(LocalSystemUserIdentity identity, LicenseAgreementStatus licenseStatus, CancellationToken cancellationToken)
    {
        return _loginUseCase.LoginAsync(identity, licenseStatus, cancellationToken);
    }
}
