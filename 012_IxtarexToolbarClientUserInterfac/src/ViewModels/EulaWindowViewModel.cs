/*
 * Drives the license agreement window. Handle stores a LicenseAgreementRequiredEvent and updates
 * the bound license location, the prior-acceptance flag and the error flag, and both commands then
 * act on that stored event. Accepting calls the login use case and, on success, publishes
 * LicenseAcceptedEvent. Rejecting asks for confirmation in a yes/no dialog and publishes
 * LicenseRejectedEvent only on Yes. Handle must run before either command executes, or the command
 * throws InvalidOperationException. LicenseCheckInProgress marks the accept command unavailable
 * while an acceptance is running.
 */
namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels;

using AsyncAwaitBestPractices.MVVM;
using CSharpFunctionalExtensions;
using Infrastructure;
using MediatR;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ardalis.GuardClauses;
using Ixtarex.Toolbar.Client.UseCases.Login;
using Events;

public class EulaWindowViewModel
    : IViewModel,
      INotifyPropertyChanged
{
    private readonly IMediator _mediator;
    private readonly LoginUseCase _loginUseCase;
    private readonly MessageBoxWrapper _messageBoxWrapper;
    /// <summary>
    /// Set only by Handle; both commands read the identity and the license from it.
    /// </summary>
    private LicenseAgreementRequiredEvent? _notification;
    private Uri? _license;
    private bool _hasAcceptedLicenseBefore;
    private bool _licenseCheckInProgress;
    private bool _shouldDisplayError;

    /// <summary>
    /// This is required for the designer, should not be used normally.
    /// </summary>
    public EulaWindowViewModel()
    {
    }

    public EulaWindowViewModel(
        IMediator mediator,
        LoginUseCase loginUseCase,
        MessageBoxWrapper messageBoxWrapper)
    {
        this._mediator = Guard.Against.Null(mediator);
        this._loginUseCase = Guard.Against.Null(loginUseCase);
        this._messageBoxWrapper = Guard.Against.Null(messageBoxWrapper);
        
        // The can-execute predicate reports the accept command unavailable while
        // LicenseCheckInProgress is true, which is the case for the whole of each acceptance
        // attempt.
        this.AcceptCommand = new AsyncCommand(
                this.AcceptLicenseAsync, _ => !this.LicenseCheckInProgress);
        this.RejectionCommand = new AsyncCommand(this.ConfirmRejection);
    }

    public IAsyncCommand AcceptCommand { get; }

    public IAsyncCommand RejectionCommand { get; }

    public Uri? LicenseSource
    {
        get => this._license;
        set
        {
            // Each setter returns early on an unchanged value, so PropertyChanged fires only on
            // real changes.
            if (this._license == value)
            {
                return;
            }

            this._license = value;
            this.OnPropertyChanged();
        }
    }

    public bool HasAcceptedLicenseBefore
    {
        get => this._hasAcceptedLicenseBefore;
        set
        {
            if (this._hasAcceptedLicenseBefore == value)
            {
                return;
            }

            this._hasAcceptedLicenseBefore = value;
            this.OnPropertyChanged();
        }
    }

    public bool LicenseCheckInProgress
    {
        get => this._licenseCheckInProgress;
        private set
        {
            if (this._licenseCheckInProgress == value)
            {
                return;
            }

            this._licenseCheckInProgress = value;
            this.OnPropertyChanged();
        }
    }

    public bool ShouldDisplayError
    {
        get => this._shouldDisplayError;
        set
        {
            if (this._shouldDisplayError == value)
            {
                return;
            }

            this._shouldDisplayError = value;
            this.OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private async Task AcceptLicenseAsync()
    {
        if (this._notification == null)
        {
            throw new InvalidOperationException(
                "Unable to accept a license agreement with no notification");
        }

        // Set before the call and cleared in finally, so the flag resets whether acceptance
        // succeeds, fails or throws.
        this.LicenseCheckInProgress = true;
        try
        {
            // The constant is in minutes: the source cancels one minute after creation, and the
            // same token covers both the use case call and the publish.
            const int defaultAcceptLicenseTimeout = 1;
            CancellationTokenSource timeoutSource =
                new CancellationTokenSource(TimeSpan.FromMinutes(defaultAcceptLicenseTimeout));
            CancellationToken cancellationToken = timeoutSource.Token;

            var agreementResult = await this._loginUseCase.AcceptLicenseAsync(
                this._notification.Identity,
                this._notification.License,
                cancellationToken);

            // A failed result only raises the error flag; no event is published and the window
            // stays on the current license.
            if (agreementResult.IsFailure)
            {
                this.ShouldDisplayError = true;
                return;
            }

            await this._mediator.Publish(
                new LicenseAcceptedEvent(
                    this._notification.Identity,
                    agreementResult.Value),
                cancellationToken);
        }
        finally
        {
            this.LicenseCheckInProgress = false;
        }
    }

    private async Task ConfirmRejection()
    {
        if (this._notification == null)
        {
            throw new InvalidOperationException(
                "Unable to reject a license agreement with no notification");
        }

        ShowMessageBoxOptions options = new ShowMessageBoxOptions(
            Properties.Resources.Login_LicenseRejectionDialogText,
            Properties.Resources.Login_LicenseRejectionDialogTitle);

        // Only a Yes answer has an effect; any other response publishes nothing and leaves state
        // unchanged.
        YesNoMessageBoxResponse response = this._messageBoxWrapper.ShowYesNoDialog(options);

        if (response == YesNoMessageBoxResponse.Yes)
        {
            // Published without a cancellation token, unlike the acceptance path.
            await this._mediator.Publish(
                new LicenseRejectedEvent(
                    this._notification.Identity,
                    this._notification.License));
        }
    }

    /// <summary>
    /// Handles a license agreement required event, updating the view model to point at the license agreement
    /// and to reflect whether the user has accepted an earlier version of the license.
    /// </summary>
    public Task Handle(LicenseAgreementRequiredEvent notification, CancellationToken cancellationToken)
    {
        this._notification = notification;
        // Clears any error left by an earlier failed acceptance before the new license is shown.
        this.ShouldDisplayError = false;
        this.LicenseSource = notification.License.CurrentLicense.ContentLocation;
        this.HasAcceptedLicenseBefore = notification.License.HasAcceptedOldLicenseVersion;
        return Task.CompletedTask;
    }
}
