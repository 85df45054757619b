/*
 * MediatR notification with no data, signalling that a local system user's session has ended.
 */
using MediatR;

namespace Ixtarex.Toolbar.Client.Events;

public class LocalSystemUserSessionEnded : INotification
{
}
