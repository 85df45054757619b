/*
 * Carries one notification for the user: severity level, title, body text and an optional
 * action-required message.
 */
using CSharpFunctionalExtensions;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.BackgroundNotifications;

public record UserNotification(  UserNotificationLevel Level
                              , UserNotificationTitle Title
                              , Maybe<string> UserActionRequiredMessage
                              , UserNotificationText Text);
