/*
 * Drives login as steps the caller runs in turn: obtain the local identity, query its licence
 * status, accept or reject the licence, then log in. Most steps pass straight through to injected
 * services. LoginAsync refuses to go on unless the status it is given shows the current licence
 * accepted, then stores the user and publishes a login event.
 */
using Ixtarex.Toolbar.Client.Authentication;
using MediatR;
using Ixtarex.Toolbar.Client.Events;

namespace Ixtarex.Toolbar.Client.UseCases.Login;

public class LoginUseCase
{
    private readonly ILoggedInUserStore _userStore;
    private readonly IMediator _mediator;
    private readonly IEndUserLicenseService _licenseService;
    private readonly ICreateToolbarUserCoreIdentity _identityProvider;

    public LoginUseCase(
        ICreateToolbarUserCoreIdentity identityProvider,
        IEndUserLicenseService licenseService,
        ILoggedInUserStore userStore,
        IMediator mediator
    )
    {
        _identityProvider = Guard.Against.Null(identityProvider);
        _licenseService = Guard.Against.Null(licenseService);
        _userStore = Guard.Against.Null(userStore);
        _mediator = Guard.Against.Null(mediator);
    }

    public virtual Task<CSharpFunctionalExtensions.Result<LocalSystemUserIdentity>> GetUserAsync(
        CancellationToken cancellationToken
    )
    => _identityProvider.CreateToolbarUserIdentityAsync(cancellationToken);

    public virtual Task<CSharpFunctionalExtensions.Result<LicenseAgreementStatus>> QueryLicenseStatusAsync(
        LocalSystemUserIdentity identity,
        CancellationToken cancellationToken
    )
    => _licenseService.QueryStatusAsync(identity, cancellationToken);

    /// <summary>
    /// Only CurrentLicense from the status is sent. Pass the returned status on to LoginAsync,
    /// because a never-accepted or historic status passed there throws.
    /// </summary>
    public virtual Task<CSharpFunctionalExtensions.Result<LicenseAgreementStatus>> AcceptLicenseAsync(
        LocalSystemUserIdentity identity,
        LicenseAgreementStatus license,
        CancellationToken cancellationToken        
    )
    => _licenseService.AcceptAsync(identity, license.CurrentLicense, cancellationToken);

    /// <summary>
    /// Completes at once and records nothing with the licence service.
    /// </summary>
    public virtual Task RejectLicenseAsync(
        LocalSystemUserIdentity identity,
        LicenseAgreementStatus license,
        CancellationToken cancellationToken        
    )
    {
        return Task.CompletedTask;
    }

    public virtual Task LoginAsync(
        LocalSystemUserIdentity identity,
        LicenseAgreementStatus license,
        CancellationToken cancellationToken
    )
    {
        // Throws rather than returning a Result, so NeverAccepted and HistoricVersionAccepted
        // statuses both end here with an exception.
        if (!license.IsCurrentLicenseAccepted)
        { 
            throw new InvalidOperationException("Unable to complete login without an accepted license agreement");
        }

        var user = _userStore.LogInLocalUser(identity);

        // Publishing happens after the store call, so the event carries the user object the store
        // returned.
        return _mediator.Publish(new UserLoginEvent(user), cancellationToken);
    }
}
