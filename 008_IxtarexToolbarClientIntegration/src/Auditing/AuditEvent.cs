#nullable enable
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Ixtarex.Toolbar.Client.Integration.Auditing;

/// <summary>
/// A POCO to house the data of an an audit event
/// </summary>
public class AuditEvent
{
    /// <summary>
    /// Initial capacity only; the dictionary grows beyond it.
    /// </summary>
    private const int DefaultAuditDictionaryCapacity = 15;

    /// <summary>
    /// An event of this machine happening now, correlated with the current activity.
    /// </summary>
    [SetsRequiredMembers]
    public AuditEvent(string eventName, string eventText)
    {
        EventName = eventName;
        EventText = eventText;
        CorrelationId = Activity.Current.GetAuditCorrelationId();
        EventTimestamp = DateTime.UtcNow;
        EventData["machineName"] = LocalMachineName;
    }

    /// <summary>
    /// The name of the audit event.
    /// e.g. Visit Flow, Visit Send
    /// </summary>
    public required string EventName { get; init; }

    /// <summary>
    /// The text of the audit event.
    /// e.g. Successful, Failed
    /// </summary>
    public required string EventText { get; init; }

    /// <summary>
    /// Optional. Local id supplied for the event
    /// e.g. Visit UID
    /// </summary>
    public string? SuppliedId { get; init; }

    /// <summary>
    /// Optional. Correlation id to associate audit events.
    /// </summary>
    public string? CorrelationId { get; init; }

    /// <summary>
    /// The timestamp the event occurred at
    /// </summary>
    public DateTime EventTimestamp { get; init; }

    /// <summary>
    /// Dictionary of event data.
    /// Publisher implementations should perform specific serialisation,
    /// e.g. will System.Text.Json cast/throw/exclude types other than
    /// String, Object, Array, Int64, Number, Boolean, Null, when serialising.
    /// </summary>
    public Dictionary<string, object> EventData { get; init; } = new(DefaultAuditDictionaryCapacity);

    /// <summary>
    /// Add event data to the message.
    /// </summary>
    public void MergeEventData(IDictionary<string, object> eventData)
    {
        // Later keys overwrite earlier ones, so merging never throws on duplicates.
        foreach (var (key, value) in eventData)
        {
            EventData[key] = value;
        }
    }

    /// <summary>
    /// Add event data to the message.
    /// </summary>
    public void AddEventData(string key, object value)
    {
        // The indexer replaces any existing value for the key instead of throwing.
        EventData[key] = value;
    }

    private static readonly string LocalMachineName = Environment.MachineName;
}
