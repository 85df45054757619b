namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels;

/// <summary>
/// Whether a widget window monitors a patient; each value has its banner text (resource
/// TrackingState.*) except Unknown.
/// </summary>
public enum TrackingState
{
    None,
    Unknown,
    Patient,
    OptedOut,
}
