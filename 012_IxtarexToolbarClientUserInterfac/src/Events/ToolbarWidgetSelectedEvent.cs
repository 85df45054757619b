/*
 * Notification carrying the toolbar widget that was selected.
 */
using MediatR;

namespace Ixtarex.Toolbar.Client.UserInterface.Events;

public record ToolbarWidgetSelectedEvent(Widget Widget) : INotification;
