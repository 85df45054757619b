namespace Ixtarex.Toolbar.Client;

/// <summary>
/// Detects whether a freshly fetched widget list differs from the current one.
/// </summary>
public static class WidgetCollectionExtensions
{
    public static bool HasChanges(this IReadOnlyCollection<Widget> source, IReadOnlyCollection<Widget> other)
    {
        // Assumes distinctness of widget content imbued by the registration service.
        // Otherwise, really should consider 2-level sort and binary comparison.

        if (ReferenceEquals(source, other))
            return false;

        // Avoid enumeration if the lists are different.

        if (source.Count != other.Count)
            return true;

        // Prefer 2n memory with O (n) complexity (+ loss of distinctness, but okay).

        var otherSet = new HashSet<Widget>(other);

        // Hash-set membership ignores order and duplicates, so [a,a,b] versus [a,b,b] reports no
        // change.
        return source.Any(widget => !(otherSet.Contains(widget)));
    }
}
