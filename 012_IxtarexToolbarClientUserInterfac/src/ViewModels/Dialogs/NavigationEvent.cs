using Ardalis.GuardClauses;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs;

/// <summary>
/// Message saying that a loading status has changed, together with the
/// accompanying navigation message.
/// </summary>
public record NavigationEvent
{
    /// <summary>
    /// Written out by hand rather than as a positional record, but it keeps the same shape: both
    /// properties are init-only and Deconstruct yields them in constructor order.
    /// </summary>
    public NavigationEvent(LoadingStatus Status, NavigationEventMessage MessageToNavigationEvent)
    {
        this.Status = Status;
        this.MessageToNavigationEvent = MessageToNavigationEvent;
    }
    public LoadingStatus Status { get; init; }
    public NavigationEventMessage MessageToNavigationEvent { get; init; }

    public void Deconstruct(out LoadingStatus Status, out NavigationEventMessage MessageToNavigationEvent)
    {
        Status = this.Status;
        MessageToNavigationEvent = this.MessageToNavigationEvent;
    }
}
