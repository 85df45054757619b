/*
 * Shows a rotating code to the logged-in user, driven by two one-shot timers. The refresh timer
 * prefetches the next code into NextToken once the current code is within the configured buffer of
 * its expiry. The progress timer re-announces CodeLifetime so the view re-reads Current, and it
 * moves NextToken into CurrentCode once the current code has expired. Each tick re-arms its own
 * timer only while _isRunning is set; StartCommand sets the flag, and StopCommand and logout clear
 * it. The login and logout handlers, reached through the event proxy, set or clear the user that
 * every fetch needs.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using AsyncAwaitBestPractices.MVVM;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Events;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.Services.InstantMessaging;
using static Ardalis.GuardClauses.Guard;
using Timer = System.Timers.Timer;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs.PreApprovedMessaging;

public class PreApprovedMessageCodeViewModel : IViewModel, IDisposable
{
    #region Private members

    private readonly IOptions<InstantMessagingConfiguration> _settings;
    private readonly ILogger<PreApprovedMessageCodeViewModel> _logger;
    private readonly RequestCodeUseCase _useCase;

    /// <summary>
    /// Both timers have AutoReset off and are restarted from their handlers' finally blocks, so a
    /// slow fetch can't overlap the next tick; because no SynchronizingObject is set, the handlers
    /// run on thread-pool threads.
    /// </summary>
    private readonly Timer _refreshTimer;
    private readonly Timer _progressTimer;

    /// <summary>
    /// Stays None until a UserLoginEvent arrives, and no codes are fetched while it is None.
    /// </summary>
    private Maybe<ToolbarUserPrincipal> _userMaybe = Maybe<ToolbarUserPrincipal>.None;

    private bool _isRunning = false;

    #endregion

    #region Observable properties

    public event PropertyChangedEventHandler? PropertyChanged;

    public IAsyncCommand StartCommand { get; }

    public IAsyncCommand StopCommand { get; }

    /// <summary>
    /// Holds a prefetched code that waits to replace the current one; its setter raises no
    /// PropertyChanged.
    /// </summary>
    public Maybe<InstantMessagingUserCode> NextToken { get; set; } = Maybe<InstantMessagingUserCode>.None;

    private string _currentCode = string.Empty;
    public string CurrentCode
    {
        get => _currentCode;
        set
        {
            if (value == _currentCode)
            {
                return;
            }

            _currentCode = value;
            OnPropertyChanged();
        }
    }

    private CodeLifetimeModel _codeLifeTimeModel = CodeLifetimeModel.None;
    public CodeLifetimeModel CodeLifetime
    {
        get => _codeLifeTimeModel;
        set
        {
            _codeLifeTimeModel = value;
            OnPropertyChanged();
        }
    }

    private bool _isCodePending = false;
    public bool IsCodePending
    {
        get => _isCodePending;
        set
        {
            if (_isCodePending == value)
            {
                return;
            }

            _isCodePending = value;
            OnPropertyChanged();
        }
    }

    #endregion

    #region Constructors, Destructors

    public PreApprovedMessageCodeViewModel(RequestCodeUseCase useCase, IOptions<InstantMessagingConfiguration> settings, ILogger<PreApprovedMessageCodeViewModel> logger)
    {
        _useCase = Against.Null(useCase);
        _settings = Against.Null(settings);
        _logger = Against.Null(logger);
        
        _refreshTimer = new Timer(_settings.Value.CodeGenerationBackgroundFetchFrequency.TotalMilliseconds)
            {AutoReset = false};
        _refreshTimer.Elapsed += RefreshTokenTick;

        _progressTimer = new Timer(_settings.Value.CodeGenerationUserInterfaceUpdateFrequency.TotalMilliseconds)
            {AutoReset = false};
        _progressTimer.Elapsed += ProgressTick;

        // ResetState runs first so a restart never shows a code left over from an earlier run; the
        // first ticks come one interval after start.
        StartCommand = new AsyncCommand(() =>
        {
            ResetState();

            _isRunning = true;
            _refreshTimer.Start();
            _progressTimer.Start();
            return Task.CompletedTask;
        });

        // Only the flag is cleared and the timers are not stopped, so a tick that is already
        // scheduled still runs once and then doesn't re-arm.
        StopCommand = new AsyncCommand(() =>
        {
            _isRunning = false;
            ResetState();
            return Task.CompletedTask;
        });
    }

    public void Dispose()
    {
        _refreshTimer.Elapsed -= RefreshTokenTick;
        _progressTimer.Elapsed -= ProgressTick;
        
        _refreshTimer.Dispose();
        _progressTimer.Dispose();
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Called by the refresh timer. It fetches only when there is a user, no code is already
    /// waiting, and the current code expires within CodeGenerationPrefetchBuffer. For example, with
    /// a 30-second buffer and 20 seconds left, a fetch starts; with 40 seconds left, nothing
    /// happens.
    /// </summary>
    public async Task CreateNewTokenIfNeededAsync()
    {
        if (_userMaybe.HasNoValue)
        {
            return;
        }

        var buffer = _settings.Value.CodeGenerationPrefetchBuffer;
        if (NextToken.HasNoValue && CodeLifetime.IsExpiring(buffer))
        {
            // The user is captured before the await so the result can be compared with whoever is
            // logged in when the fetch returns.
            var user = _userMaybe.Value;
            var codeResult = await _useCase.GenerateCodeAsync(user, CancellationToken.None);
            if (codeResult.IsSuccess)
            {
                // A code fetched for a user who has logged out meanwhile is not kept.
                if (_userMaybe == user)
                {
                    NextToken = codeResult.Value;
                }

                return;
            }

            // On failure NextToken stays empty, so the next refresh tick tries again.
            _logger.LogWarning("Failed to retrieve pre-approved messages token with error {Error}", codeResult.Error);
        }
    }

    public void RotateNextTokenIfRequired()
    {
        // Raised on every tick because Current is computed from the clock, and the view only sees
        // it move when this notification fires.
        OnPropertyChanged(nameof(CodeLifetime));

        if (CodeLifetime.HasExpired() is false)
        {
            return;
        }

        // The waiting code becomes current and NextToken is cleared, so the refresh timer fetches
        // again once the new code nears its expiry.
        if (NextToken.HasValue)
        {
            var nextCode = NextToken.Value;

            CurrentCode = nextCode.Code;
            CodeLifetime = new CodeLifetimeModel(nextCode.ExpiresAt);
            IsCodePending = false;

            NextToken = Maybe.None;
        }
        else
        {
            // With no code waiting, the code is blanked and marked pending; None counts as
            // expired, so this branch runs on each tick until a fetch lands.
            CurrentCode = string.Empty;
            CodeLifetime = CodeLifetimeModel.None;
            IsCodePending = true;
        }
    }

    /// <summary>
    /// Clears both codes and sets the lifetime to None, which counts as expired, so the next
    /// progress tick rotates in whichever code is fetched first.
    /// </summary>
    public void ResetState()
    {
        NextToken = Maybe<InstantMessagingUserCode>.None;
        CodeLifetime = CodeLifetimeModel.None;

        CurrentCode = string.Empty;
        IsCodePending = true;
    }

    /// <summary>
    /// Only stores the user; the timers are not started here, because StartCommand does that.
    /// </summary>
    public Task Handle(UserLoginEvent notification, CancellationToken cancellationToken)
    {
        _userMaybe = Maybe.From(notification.User);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Clearing the user also makes a fetch that is still in flight drop its result when it
    /// completes.
    /// </summary>
    public Task Handle(UserLogoutEvent notification, CancellationToken cancellationToken)
    {
        ResetState();
        _isRunning = false;
        _userMaybe = Maybe<ToolbarUserPrincipal>.None;

        return Task.CompletedTask;
    }

    #endregion

    #region Private methods

    protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// The finally block re-arms the timer after the fetch finishes, whether the fetch succeeded or
    /// threw.
    /// </summary>
    private async void RefreshTokenTick(object? sender, EventArgs e)
    {
        try
        {
            await CreateNewTokenIfNeededAsync();
        }
        finally
        {
            if (_isRunning)
            {
                _refreshTimer.Start();
            }
        }
    }

    private void ProgressTick(object? sender, EventArgs e)
    {
        try
        {
            RotateNextTokenIfRequired();
        }
        finally
        {
            if (_isRunning)
            {
                _progressTimer.Start();
            }
        }
    }

    #endregion
}
