using MediatR;

namespace Ixtarex.Toolbar.Client.UserInterface.Events;

/// <summary>
/// Notification with no data, published to show the organisation preferences.
/// </summary>
public record OrganisationPreferencesShowEvent : INotification;
