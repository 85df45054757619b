/*
 * Maps widget subscription events to and from their server string names.
 */
namespace Ixtarex.Toolbar.Client
{
    public static class WidgetSubscriptionEvents
    {
        private const string SubjectContextSelected = "subject-context-selected";

        public static List<WidgetSubscriptionEvent> FromServerNames(params string[] values)
        {
            // Only an exact, case-sensitive match of the one known name yields an event, and at
            // most once: two copies of "subject-context-selected" give one entry, and any other
            // names are dropped.
            return values.Any(x => string.Equals(SubjectContextSelected, x, StringComparison.Ordinal)) ?
                [WidgetSubscriptionEvent.SubjectContextSelected]
                : [];
        }

        public static string ToServerName(WidgetSubscriptionEvent value)
        {
            return value switch
            {
                WidgetSubscriptionEvent.SubjectContextSelected => SubjectContextSelected,

                _ => "unknown"
            };
        }
    }
}
