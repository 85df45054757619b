/*
 * Collects an organisation code and two keys and enables RegisterCommand only when all three are
 * non-blank and no registration is running. It sends the trimmed values to RegisterUseCase;
 * success publishes ToolbarRegisteredEvent and failure sets DisplayErrorMessage. Every input
 * setter goes through OnPropertyChanged, which refreshes RegisterCommand's can-execute state
 * before notifying listeners.
 */
using AsyncAwaitBestPractices.MVVM;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Registration;
using Ixtarex.Toolbar.Client.UseCases.Registration;
using Ixtarex.Toolbar.Client.UserInterface.Events;
using System.Threading;
using System.ComponentModel;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using MediatR;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels;

public class RegistrationViewModel : IViewModel
{
    private readonly RegisterUseCase _registerUseCase;
    private readonly IMediator _mediator;
    private readonly ILogger<RegistrationViewModel> _logger;
    private bool _registerInProgress;
    private bool _displayErrorMessage;
    private string? _organisationCode;
    private string? _key1;
    private string? _key2;

    public event PropertyChangedEventHandler? PropertyChanged;

    public IAsyncCommand RegisterCommand { get; init; }

    public IAsyncCommand LaunchDiagnosticsCommand { get; init; }

    /// <summary>
    /// Leaves the use case, mediator, logger and both commands unassigned.
    /// </summary>
    public RegistrationViewModel()
    {
    }

    public RegistrationViewModel(RegisterUseCase registerUseCase, IMediator mediator, ILogger<RegistrationViewModel> logger)
    {
        _registerUseCase = Guard.Against.Null(registerUseCase, nameof(registerUseCase));
        _mediator = Guard.Against.Null(mediator, nameof(mediator));
        _logger = Guard.Against.Null(logger, nameof(logger));

        // For example, OrganisationCode "ABC", Key1 "k1" and Key2 "  " keep the command disabled,
        // because Key2 is whitespace only.
        RegisterCommand = new AsyncCommand(RegisterAsync, _ => !RegisterInProgress
                                                               && OrganisationCode.IsNotNullOrWhiteSpace()
                                                               && Key1.IsNotNullOrWhiteSpace()
                                                               && Key2.IsNotNullOrWhiteSpace());
        LaunchDiagnosticsCommand =
            new AsyncCommand(async () => await _mediator.Publish(new DiagnosticsRequestedEvent()));
    }

    private async Task RegisterAsync()
    {
        // The error flag is cleared first, so a message from an earlier failure does not stay
        // visible during this attempt.
        DisplayErrorMessage = false;
        RegisterInProgress = true;

        try
        {
            // Repeats the predicate's blank check. If it fails, the warning logs the organisation
            // code and only whether each key is present, never the key values, and then shows the
            // error.
            if (StringUtilities.IsAnyNullOrWhiteSpace(OrganisationCode, Key1, Key2))
            {
                _logger.LogWarning("RegisterAsync was invoked with a null or whitespace entry: {@Model}",
                    new {OrganisationCode, HasKey1 = Key1.IsNotNullOrWhiteSpace(), HasKey2 = Key2.IsNotNullOrWhiteSpace()});
                DisplayErrorMessage = true;
                return;
            }
            
            // Whitespace around each value is removed, so " ABC " is sent as "ABC".
            var registrationRequest = new RegistrationRequest
            {
                Key1 = Key1.Trim(), Key2 = Key2.Trim(), OrganisationCode = OrganisationCode.Trim()
            };

            _logger.LogDebug("Starting authentication request with provided parameters {@Model}",
                new {registrationRequest.OrganisationCode});

            // CancellationToken.None means no timeout bounds this call, unlike the one-minute
            // limit on login.
            var result = await _registerUseCase.RegisterAsync(registrationRequest, CancellationToken.None);

            // A failed result shows the error; a successful one hides it and announces the
            // registration through the mediator.
            DisplayErrorMessage = result.IsFailure;

            if (result.IsSuccess)
            {
                await _mediator.Publish(new ToolbarRegisteredEvent());
            }
        }
        finally
        {
            // Clears the in-progress flag whatever happened above, so the command can run again
            // once the inputs allow it.
            RegisterInProgress = false;
        }
    }

    public bool RegisterInProgress
    {
        get => _registerInProgress;
        private set
        {
            if (_registerInProgress == value) return;

            _registerInProgress = value;
            OnPropertyChanged();
        }
    }

    public bool DisplayErrorMessage
    {
        get => _displayErrorMessage;
        private set
        {
            if (_displayErrorMessage == value) return;

            _displayErrorMessage = value;
            OnPropertyChanged();
        }
    }

    public string? OrganisationCode
    {
        get => _organisationCode;
        // Writable from outside. An unchanged value returns early without notification; otherwise
        // RegisterCommand is re-evaluated.
        set
        {
            if (_organisationCode == value) return;

            _organisationCode = value;
            OnPropertyChanged();
        }
    }

    public string? Key1
    {
        get => _key1;
        set
        {
            if (_key1 == value) return;

            _key1 = value;
            OnPropertyChanged();
        }
    }

    public string? Key2
    {
        get => _key2;
        set
        {
            if (_key2 == value) return;

            _key2 = value;
            OnPropertyChanged();
        }
    }

    protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        // update can execute cache for register button on any change that affects can execute
        if (propertyName == nameof(RegisterInProgress)
            || propertyName == nameof(OrganisationCode)
            || propertyName == nameof(Key1)
            || propertyName == nameof(Key2))
        {
            RegisterCommand.RaiseCanExecuteChanged();
        }

        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
