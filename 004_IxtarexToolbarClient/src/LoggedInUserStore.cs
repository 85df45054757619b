/*
 * Holds at most one logged-in principal in memory: logging in a local identity replaces it, the
 * two getters only read it, and logout clears it and then publishes a logout event through
 * MediatR.
 */
using CSharpFunctionalExtensions;
using MediatR;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Events;

namespace Ixtarex.Toolbar.Client
{
    public class LoggedInUserStore : ILoggedInUserStore
    {
        private readonly IMediator _mediator;
        private ToolbarUserPrincipal? _capturedUser;

        public LoggedInUserStore(IMediator mediator)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        public ToolbarUserPrincipal LogInLocalUser(LocalSystemUserIdentity identity)
        {
            var principal = new ToolbarUserPrincipal(identity);
            _capturedUser = principal;
            return principal;
        }

        public bool TryGetUserPrincipal(out ToolbarUserPrincipal userPrincipal)
        {
            // The field is read once into a local, so the null check and the returned value refer
            // to the same principal.
            var current = _capturedUser;
            if (current is null)
            {
                userPrincipal = ToolbarUserPrincipal.Empty;
                return false;
            }

            userPrincipal = current;
            return true;
        }

        public Result<ToolbarUserPrincipal> GetUserPrincipal()
        {
            return _capturedUser is not null ? 
                Result.Success(_capturedUser)
                : Result.Failure<ToolbarUserPrincipal>("No user was found within the logged in user store.");
        }

        public async Task LogoutAsync(CancellationToken cancellationToken)
        {
            // The event is built before clearing, so it carries the departing user, or the empty
            // principal if none was stored; clearing comes first, so handlers already find no
            // user.
            var notification = new UserLogoutEvent(_capturedUser ?? ToolbarUserPrincipal.Empty);
            _capturedUser = null;
            await _mediator.Publish(notification, cancellationToken).ConfigureAwait(false);
        }

    }
}
