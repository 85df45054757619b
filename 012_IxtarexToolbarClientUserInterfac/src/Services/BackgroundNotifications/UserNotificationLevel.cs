/*
 * Severity of a user notification, which selects the toast type when shown.
 */
namespace Ixtarex.Toolbar.Client.UserInterface.Services.BackgroundNotifications;

public enum UserNotificationLevel
{
    Information,
    Warning,
    Error
}
