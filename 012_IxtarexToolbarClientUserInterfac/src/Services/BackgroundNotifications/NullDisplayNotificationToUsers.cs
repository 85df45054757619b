/*
 * Implements the user-notification display contract without showing anything: each request is
 * written to the log and the returned task is already complete.
 */
using System.Threading;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using Microsoft.Extensions.Logging;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.BackgroundNotifications;

public class NullDisplayNotificationToUsers : IDisplayNotificationsToUsers
{
    public NullDisplayNotificationToUsers(ILogger<NullDisplayNotificationToUsers> logger)
    {
        _logger = Guard.Against.Null(logger);
    }

    public Task DisplayNotificationAsync(UserNotification notification, CancellationToken cancellationToken)
    {
        // The @ prefix in the template asks structured-logging providers that support it to record
        // the notification's properties, not just its string form.
        _logger.LogInformation("Display notification request received {@Notification}", notification);
        
        // A completed task lets awaiting callers continue at once, and the cancellation token is
        // never looked at.
        return Task.CompletedTask;
    }

    private readonly ILogger<NullDisplayNotificationToUsers> _logger;
}
