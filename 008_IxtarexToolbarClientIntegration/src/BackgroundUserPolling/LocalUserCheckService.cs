/*
 * Checks that the user recorded as logged in is still the user the local system reports. It
 * publishes LocalSystemUserSessionEnded through MediatR when the two differ, when no local user
 * exists, or when lookups keep failing. CheckHasLocalUserDetailsAsync picks one of three handlers
 * by the lookup outcome. Failures in a row are counted in CurrentConsecutiveErrorCount, which both
 * success paths reset, so the count spans calls only while the same instance is reused.
 */
#nullable enable
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Events;
using Ixtarex.Toolbar.Client.Integration.Authentication;

namespace Ixtarex.Toolbar.Client.Integration.BackgroundUserPolling;

public class LocalUserCheckService
{
    private readonly ILoggedInUserStore userStore;
    private readonly IGetCurrentLocalSystemUser localUserAccessor;
    private readonly MediatR.IMediator _mediator;
    private readonly IOptions<UserPollingOptions> settings;
    private readonly ILogger<LocalUserCheckService> _logger;

    public LocalUserCheckService(ILoggedInUserStore userStore,
        IGetCurrentLocalSystemUser localUserAccessor,
        MediatR.IMediator mediator,
        IOptions<UserPollingOptions> settings,
        ILogger<LocalUserCheckService> logger)
    {
        this.userStore = userStore;
        this.localUserAccessor = localUserAccessor;
        this._mediator = mediator;
        this.settings = settings;
        this._logger = logger;
    }

    /// <summary>
    /// Counts lookup failures in a row. It is reset to zero by any successful lookup, with or
    /// without a user, and is not reset after a logout is published.
    /// </summary>
    public int CurrentConsecutiveErrorCount { get; private set; }

    public async Task CheckHasLocalUserDetailsAsync(CancellationToken cancellationToken)
    {
        _logger.LogDebug("Request received to check for local user details, current consecutive error count is at {ConsecutiveErrorCount}",
            CurrentConsecutiveErrorCount);

        // Nothing is looked up unless the store holds a principal that reports being logged in.
        if (this.userStore.TryGetUserPrincipal(out var userFromLogin) && userFromLogin.IsLoggedIn)
        {
            this._logger.LogDebug("Logged in user read from user store, checking user against local system");

            var retrievedPrincipal = await this.localUserAccessor.GetLocalSystemUserAsync(cancellationToken);

            // There are three outcomes: success with a user, success without one, and everything
            // else, which covers failed lookups.
            if (retrievedPrincipal is { IsSuccess: true, Value.HasValue: true })
            {
                await HandleSuccessfulRetrievalOfUserDetailsAsync(
                    retrievedPrincipal.Value.Value, userFromLogin, cancellationToken)
                    .ConfigureAwait(false);
            }
            else if (retrievedPrincipal is { IsSuccess: true, Value.HasValue: false })
            {
                await HandleNoLocalUserFoundAsync(cancellationToken)
                    .ConfigureAwait(false);
            }
            else
            {
                _logger.LogInformation("Toolbar User Principal Provider returned an error result when we tried to retrieve current user, error message `{Error}`",
                    retrievedPrincipal.Error);

                await HandleErrorRetrievalOfUserDetailsAsync(cancellationToken)
                    .ConfigureAwait(false);
            }
        }
        else
        {
            this._logger.LogDebug("User polling skipped as no user is logged in");
        }
    }

    private async Task HandleSuccessfulRetrievalOfUserDetailsAsync(
        LocalSystemUserIdentity retrievedPrincipal,
        ToolbarUserPrincipal userFromLogin,
        CancellationToken cancellationToken)
    {
        // A successful lookup ends the run of errors, even if the user turns out to differ.
        CurrentConsecutiveErrorCount = 0;

        this._logger.LogDebug("Comparing retrieved user data from Toolbar User Principal Provider to record of logged in user");
        var comparer = new LocalSystemUserIdentityEqualityComparer();
        // The identity match uses only user name and organisation; the principal's claims play no
        // part.
        var stillSameUser = comparer.Equals(retrievedPrincipal, userFromLogin.LocalSystemUserIdentity);

        if (stillSameUser)
        {
            _logger.LogInformation("Toolbar User Principal Provider returned a user that matches record of logged in user, taking no action and completing request.");
        }
        else
        {
            _logger.LogWarning("Toolbar User Principal Provider returned a user different LocalSystemUserIdentity instances to logged in user, broadcasting logout event");
            await _mediator.Publish(new LocalSystemUserSessionEnded(), cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task HandleNoLocalUserFoundAsync(CancellationToken cancellationToken)
    {
        CurrentConsecutiveErrorCount = 0;

        this._logger.LogInformation("User polling queried for a local user but found none available, broadcasting logout event");
        // Finding no local user ends the session at once, without using the error tolerance.
        await _mediator.Publish(new LocalSystemUserSessionEnded(), cancellationToken).ConfigureAwait(false);
    }

    private async Task HandleErrorRetrievalOfUserDetailsAsync(CancellationToken cancellationToken)
    {
        CurrentConsecutiveErrorCount++;

        var toleranceLimit = settings.Value.ConsecutiveErrorLimit;
        _logger.LogDebug("Current consecutive error count is at `{ConsecutiveErrorCount}` for checking logged in user, Tolerance limit read from settings as `{Tolerance}`",
            CurrentConsecutiveErrorCount, toleranceLimit);

        // The test is strictly greater than. With the default limit of 1, the first failure only
        // warns (count 1) and the second in a row publishes a logout (count 2); with a limit of 0,
        // the first failure does. Because the count is not reset here, each further failure
        // publishes again.
        if (CurrentConsecutiveErrorCount > toleranceLimit)
        {
            _logger.LogWarning("Current consecutive error count value `{ConsecutiveErrorCount}` breaches tolerance limit of `{Tolerance}`, broadcasting logout event",
                CurrentConsecutiveErrorCount, toleranceLimit);
            await _mediator.Publish(new LocalSystemUserSessionEnded(), cancellationToken).ConfigureAwait(false);
        }
        else
        {
            _logger.LogWarning("Completing check for local user details with no action but in an error state with current consecutive error count `{ConsecutiveErrorCount}` approaching tolerance limit of `{Tolerance}`",
                CurrentConsecutiveErrorCount, toleranceLimit);
        }
    }

    private class LocalSystemUserIdentityEqualityComparer : IEqualityComparer<LocalSystemUserIdentity>
    {
        public bool Equals(LocalSystemUserIdentity? x, LocalSystemUserIdentity? y)
        {
            // Either side being null gives false, even when both are null.
            if(x == null || y == null)
                return false;

            if(ReferenceEquals(x, y))
                return true;

            // Values are compared with ==, so two distinct instances with matching user name and
            // organisation count as the same user.
            return x.UserName == y.UserName &&
                   x.Organisation == y.Organisation;
        }

        public int GetHashCode(LocalSystemUserIdentity obj) => obj.GetHashCode();
    }
}
