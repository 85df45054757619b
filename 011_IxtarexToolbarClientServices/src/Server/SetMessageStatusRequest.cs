/*
 * Carries a message's new status, with an optional sub-status and comment.
 */
namespace Ixtarex.Toolbar.Client.Services.Server;

public record SetMessageStatusRequest(MessageId MessageId, MessageStatus Status, MessageSubStatus? SubStatus = null, string? Comment = null);
