/*
 * Notification with no data, published when registration is required.
 */
using MediatR;

namespace Ixtarex.Toolbar.Client.UserInterface.Events;

public class RegistrationRequiredEvent : INotification
{
	public RegistrationRequiredEvent()
	{
	}
}
