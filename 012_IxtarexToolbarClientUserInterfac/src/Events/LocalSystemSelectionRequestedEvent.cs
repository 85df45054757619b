using MediatR;




namespace Ixtarex.Toolbar.Client.UserInterface.Events;





/// <summary>
/// Emitted when a user would like to configure their system settings
/// </summary>
public class LocalSystemSelectionRequestedEvent: INotification
{

}
