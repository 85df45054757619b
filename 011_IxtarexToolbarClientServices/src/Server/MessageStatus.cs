/*
 * Statuses that a server message can hold, from pending through its end states.
 */
namespace Ixtarex.Toolbar.Client.Services.Server;

public enum MessageStatus
{
    Pending,
    Completed,
    Rejected,
    Failed,
    Expired
}
