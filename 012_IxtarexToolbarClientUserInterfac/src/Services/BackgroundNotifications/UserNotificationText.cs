/*
 * Wraps a notification's body text so it cannot be swapped with the title.
 */
namespace Ixtarex.Toolbar.Client.UserInterface.Services.BackgroundNotifications;

public record UserNotificationText(string Value);
