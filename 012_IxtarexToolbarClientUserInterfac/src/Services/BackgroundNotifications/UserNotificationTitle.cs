/*
 * Wraps a notification's title so it cannot be swapped with the body text.
 */
namespace Ixtarex.Toolbar.Client.UserInterface.Services.BackgroundNotifications;

public record UserNotificationTitle(string Value);
