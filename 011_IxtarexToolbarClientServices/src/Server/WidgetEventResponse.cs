/*
 * Server reply to a widget event; the nested AlertLevel serialises by name, such as "High", not by
 * number.
 */
using System.Text.Json.Serialization;

namespace Ixtarex.Toolbar.Client.Services.Server;

public class WidgetEventResponse
{
    public bool Alert { get; set; }

    public AlertLevel? Level { get; set; }

    public string? Message { get; set; }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum AlertLevel
    {
        High,
        Medium,
        Low
    }
}
