/*
 * An empty MediatR notification; handlers react to its type alone.
 */
using MediatR;




namespace Ixtarex.Toolbar.Client.UserInterface.Events;






public class DiagnosticsRequestedEvent : INotification
{

}
