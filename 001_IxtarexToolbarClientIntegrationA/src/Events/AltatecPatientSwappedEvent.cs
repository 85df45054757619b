using MediatR;
using Ixtarex.Toolbar.Client.Integration.Altatec.TransactionIM;

namespace Ixtarex.Toolbar.Client.Integration.Altatec.Events;

/// <summary>
/// Raised by the ALTATEC integration when the selected patient changes or is cleared.
/// </summary>
public record AltatecPatientSwappedEvent(SwapPatientNotificationChangeType SwapPatientNotificationChangeType) : INotification;
