/*
 * Describes one widget event; each instance gets a fresh random EventId unless initialised with
 * another.
 */
namespace Ixtarex.Toolbar.Client.Services.Server;

public class WidgetEventRequest
{
    public Guid EventId { get; init; } = Guid.NewGuid();
    public string EventType { get; init; }

    public DateTimeOffset EventTimestamp { get; init; }
    public string WidgetId { get; init; }

    public User User { get; init; }
    public Patient Patient { get; init; }
}
