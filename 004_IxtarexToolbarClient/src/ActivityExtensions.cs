/*
 * Extension helpers on System.Diagnostics Activity that accept a null activity. They walk the
 * parent chain to find the root or an inherited audit correlation id tag, stamp that tag, report
 * duration and set or clear tags. Each helper that returns an Activity returns it for chaining.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Ixtarex.Toolbar.Client;

public static class ActivityExtensions
{
    private const string AuditCorrelationIdTag = "audit.correlationId";

    /// <summary>
    /// Follows Parent links until one has no parent; a null input comes back as null.
    /// </summary>
    public static Activity? GetRootActivity(this Activity? activity)
    {
        while (activity?.Parent is not null) activity = activity.Parent;

        return activity;
    }

    public static Activity? WithAuditCorrelationId(this Activity? activity, Guid? value = null)
    {
        if (activity == null) return null;
        var correlationId = value ?? Guid.NewGuid();
        // SetTag replaces an existing value for the key, while AddTag appends another entry even
        // if the key is already present.
        if (activity.IsAllDataRequested)
            activity.SetTag(AuditCorrelationIdTag, correlationId.ToString());
        else
            activity.AddTag(AuditCorrelationIdTag, correlationId.ToString());

        return activity;
    }

    public static string? GetAuditCorrelationId(this Activity? activity)
    {
        var currentActivity = activity;
        var found = currentActivity?.GetTagItem(AuditCorrelationIdTag);

        // Stops at the nearest activity that carries the tag, so a child's own id wins over an
        // ancestor's.
        while (found == null && currentActivity?.Parent != null)
        {
            currentActivity = currentActivity.Parent;
            found = currentActivity.GetTagItem(AuditCorrelationIdTag);
        }

        return found?.ToString();
    }

    public static double GetDurationMilliseconds(this Activity? activity)
    {
        // Returns -1 when there is no activity, which is distinct from a real zero duration.
        if (activity is null) return -1;

        return activity.Duration.TotalMilliseconds;
    }

    public static Activity? AddTags(this Activity? activity, Dictionary<string, object?> tags)
    {
        if (activity == null || tags.Count == 0) return activity;

        foreach (var (key, value) in tags) activity.SetTag(key, value);

        return activity;
    }

    public static Activity? RemoveTags(this Activity? activity, string key, params string[] others)
    {
        if (activity == null) return null;

        // SetTag with a null value removes the tag from the activity.
        activity.SetTag(key, null);
        foreach (var other in others) activity.SetTag(other, null);

        return activity;
    }
}
