/*
 * Holds a generated instant-messaging code together with the time it stops being valid.
 */
namespace Ixtarex.Toolbar.Client.UseCases.InstantMessaging;

public record InstantMessagingUserCode(string Code, DateTime ExpiresAt);
