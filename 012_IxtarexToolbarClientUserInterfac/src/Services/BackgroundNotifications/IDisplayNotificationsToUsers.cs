namespace Ixtarex.Toolbar.Client.UserInterface.Services.BackgroundNotifications;

/// <summary>
/// Shows a notification to the user outside the program's windows.
/// </summary>
public interface IDisplayNotificationsToUsers
{
    Task DisplayNotificationAsync(UserNotification notification, CancellationToken cancellationToken);
}
