/*
 * Holds the current widget set and the subset flagged for alerts in memory, and hands out
 * snapshots sorted by Order. Apply and SetWidgetsWithAlerts each replace one list whole and then
 * rewrite every stored widget's AlertStatus from the alert list. Returned collections are new
 * lists, but they hold the same Widget instances that later status updates change.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CSharpFunctionalExtensions;

namespace Ixtarex.Toolbar.Client.Services.Widgets;

public class WidgetStore
{
    private const int WidgetDefaultCapacity = 10;

    private readonly List<Widget> _widgetsThatRequireAlerts = new List<Widget>(WidgetDefaultCapacity);
    private readonly List<Widget> _widgets                  = new List<Widget>(WidgetDefaultCapacity);

    /// <summary>
    /// Synchronized locks on this instance, so two marked methods never run at the same time on the
    /// same store.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public IReadOnlyCollection<Widget> Apply(IEnumerable<Widget> widgets)
    {
        _widgets.Clear();
        _widgets.AddRange(widgets);
        // Statuses are set before pruning, so a widget present in the new set and in the old alert
        // list keeps Display. Alert entries for widgets no longer present are then dropped.
        UpdateWidgetAlertStatuses();
        ClearAlertTrackingWhereWidgetNoLongerExists();
        var sortedWidgets = ReadInCorrectOrder();
        return sortedWidgets;
    }

    public IReadOnlyCollection<Widget> Apply(params Widget[] widgets) => Apply(widgets.AsEnumerable());

    /// <summary>
    /// The alert list replaces the previous one whole; widgets not in it are flagged None.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public IReadOnlyCollection<Widget> SetWidgetsWithAlerts(IEnumerable<Widget> values)
    {
        _widgetsThatRequireAlerts.Clear();
        _widgetsThatRequireAlerts.AddRange(values);
        UpdateWidgetAlertStatuses();
        var sortedWidgets = ReadInCorrectOrder();
        return sortedWidgets;
    }

    public IReadOnlyCollection<Widget> SetWidgetsWithAlerts(params Widget[] values) => SetWidgetsWithAlerts(values.AsEnumerable());

    [MethodImpl(MethodImplOptions.Synchronized)]
    public IReadOnlyCollection<Widget> Query() => ReadInCorrectOrder();

    public IReadOnlyCollection<Widget> Query(WidgetSubscriptionEvent criteria)
    {
        return ReadInCorrectOrder().Where(x => x.SubscribedEvents.Contains(criteria)).ToList().AsReadOnly();
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public int Count() => _widgets.Count;

    public void Clear() => Apply(Enumerable.Empty<Widget>());

    [MethodImpl(MethodImplOptions.Synchronized)]
    public Maybe<Widget> Find(WidgetId id)
    {
        var match = _widgets.FirstOrDefault(x => x.Id == id);
        // A Widget match converts implicitly to a Maybe holding it; no match gives None.
        return match is not null ? match : Maybe<Widget>.None;
    }

    private IReadOnlyList<Widget> ReadInCorrectOrder()
    {
        // OrderBy is a stable sort, so widgets with equal Order keep their insertion order.
        var ordered = _widgets.OrderBy(x => x.Order).ToList();
        return ordered.AsReadOnly();
    }

    private void UpdateWidgetAlertStatuses()
    {
        foreach (var widget in _widgets)
        {
            // Membership relies on Widget's equality, so an alert entry must compare equal to the
            // stored widget to flag it.
            var requiresAlert = _widgetsThatRequireAlerts.Contains(widget) ? WidgetAlertStatus.Display : WidgetAlertStatus.None;
            widget.AlertStatus = requiresAlert;
        }
    }

    private void ClearAlertTrackingWhereWidgetNoLongerExists()
    {
        // The copy lets the alert list be cleared and refilled from its own earlier contents.
        var copy = new List<Widget>(_widgetsThatRequireAlerts);
        _widgetsThatRequireAlerts.Clear();
        _widgetsThatRequireAlerts.AddRange(copy.Where(x => _widgets.Contains(x)));
    }
}
