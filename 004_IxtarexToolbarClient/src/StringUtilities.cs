/*
 * Scans strings for blank entries; a null or empty argument array makes both checks return false,
 * so neither method is the negation of the other.
 */
namespace Ixtarex.Toolbar.Client;

public static class StringUtilities
{
    public static bool IsAnyNullOrWhiteSpace(params string[] values)
    {
        if (values is null || values.Length == 0)
            return false;

        return values.Any(string.IsNullOrWhiteSpace);
    }

    public static bool AnyNotNullOrWhiteSpace(params string[] values)
    {
        if (values is null || values.Length == 0)
            return false;

        return values.Any(value => !string.IsNullOrWhiteSpace(value));
    }
}
