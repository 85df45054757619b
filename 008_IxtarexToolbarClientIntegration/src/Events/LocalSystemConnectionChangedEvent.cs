/*
 * MediatR notification carrying the name of the newly selected local system connection.
 */
using MediatR;

namespace Ixtarex.Toolbar.Client.Integration.Events
{
    public record LocalSystemConnectionChangedEvent(string LocalSystemConnectionName)
        : INotification;
}
