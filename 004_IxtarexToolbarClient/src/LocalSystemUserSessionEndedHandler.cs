/*
 * Reacts to the local system user session ending by logging the current user out of the injected
 * store, passing the cancellation token through and returning that task unawaited.
 */
using MediatR;
using Ixtarex.Toolbar.Client.Events;

namespace Ixtarex.Toolbar.Client
{
    public class LocalSystemUserSessionEndedHandler: INotificationHandler<LocalSystemUserSessionEnded>
    {
        private readonly ILoggedInUserStore _userStore;

        public LocalSystemUserSessionEndedHandler(ILoggedInUserStore userStore)
        {
            _userStore = userStore;
        }

        public Task Handle(LocalSystemUserSessionEnded notification, CancellationToken cancellationToken)
        {
            return _userStore.LogoutAsync(cancellationToken);
        }
    }
}
