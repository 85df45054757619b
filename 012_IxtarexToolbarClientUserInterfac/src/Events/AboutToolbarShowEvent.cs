/*
 * A MediatR notification with no data, so its type alone signals handlers.
 */
using MediatR;




namespace Ixtarex.Toolbar.Client.UserInterface.Events;





public record AboutToolbarShowEvent: INotification;
