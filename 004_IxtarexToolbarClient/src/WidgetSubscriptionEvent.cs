/*
 * Events a widget can subscribe to; the only one is selection of a subject context.
 */
namespace Ixtarex.Toolbar.Client;

public enum WidgetSubscriptionEvent
{
    SubjectContextSelected
}
