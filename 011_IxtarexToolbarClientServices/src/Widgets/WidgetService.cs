/*
 * Coordinates the widget lifecycle between the server proxy, the in-memory WidgetStore and MediatR
 * subscribers. A refresh downloads widgets, filters them, replaces the store's contents and
 * publishes a WidgetsRefreshedEvent. A failed download empties the store and publishes an error
 * event instead. Launch-URL creation is checked against the stored widget's requirements before
 * the server is called. The alert refresh asks the server about subscribed widgets and writes the
 * answers back into the same store.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CSharpFunctionalExtensions;
using MediatR;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Services.Server;

namespace Ixtarex.Toolbar.Client.Services.Widgets;

public class WidgetService : IWidgetService
{
    private readonly IWidgetServerCommunicationsProxy _serverCommunications;
    private readonly WidgetStore                      _widgetStore;
    private readonly IFilterDownloadedWidgets         _widgetFilter;
    private readonly IMediator                        _mediator;
    private readonly ILogger<WidgetService>           _logger;

    public WidgetService(IWidgetServerCommunicationsProxy serverCommunications, WidgetStore widgetStore, IFilterDownloadedWidgets widgetFilter, IMediator mediator, ILogger<WidgetService> logger)
    {
        _serverCommunications = serverCommunications;
        _widgetStore          = widgetStore;
        _widgetFilter         = widgetFilter;
        _mediator             = mediator;
        _logger               = logger;
    }

    /// <summary>
    /// Exactly one WidgetsRefreshedEvent is published per call: the success event carries the
    /// filtered, ordered widgets, and the failure event carries an error and no widgets.
    /// </summary>
    public async Task RefreshWidgetsAsync(ToolbarUserPrincipal user, CancellationToken cancellationToken)
    {
        var downloadedWidgetsResult = await QueryForToolbarWidgetsAsync(user, cancellationToken).ConfigureAwait(false);

        if (downloadedWidgetsResult.IsSuccess)
        {
            await WidgetsSuccessfullyDownloadedAsync(downloadedWidgetsResult.Value, cancellationToken).ConfigureAwait(false);
            return;
        }

        await WidgetsFailedToDownloadAsync(downloadedWidgetsResult.Error, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Reads only the local store, with no server call, so it is empty until a refresh or Apply has
    /// run.
    /// </summary>
    public IReadOnlyCollection<Widget> GetAvailableWidgets() => _widgetStore.Query();

    public Task ClearWidgetsAsync(CancellationToken cancellationToken)
    {
        _logger.LogDebug("Processing empty widget collection to clear widgets from the system");
        Widget[] emptyArray = [];
        // Reuses the success path with no widgets, so subscribers get a successful event with an
        // empty list rather than an error, and the filter still runs.
        return WidgetsSuccessfullyDownloadedAsync(emptyArray, cancellationToken);
    }

    /// <summary>
    /// Checks run in a fixed order: unknown widget, then missing user data, then missing patient
    /// data. The first check that fails returns a completed task without contacting the server. The
    /// local user details are used only for the requirement check and are not forwarded.
    /// </summary>
    public Task<GetWidgetLaunchUrlOutcome> CreateLaunchUrlAsync(ToolbarUserPrincipal currentUser, WidgetId widgetId, Maybe<LocalSystemUser> localUserDetails, Maybe<LocalPatientInstance> localSubjectDetails, CancellationToken cancellationToken)
    {
        var widget = _widgetStore.Find(widgetId);
        if (widget.HasNoValue)
        {
            var reason = "No matching widget found with id " + widgetId.Value;
            var failureOutcome = GetWidgetLaunchUrlOutcome.CreateFailureOutcome(GetWidgetLaunchUrlFailureReason.UnknownWidget, reason);
            return Task.FromResult(failureOutcome);
        }

        var context = widget.Value;
        if (context.Requirements.RequiresUserData && localUserDetails.HasNoValue)
        {
            var reason = "The widget with id " + widgetId.Value + " requires user data, but no local user details were provided";
            var failureOutcome = GetWidgetLaunchUrlOutcome.CreateFailureOutcome(GetWidgetLaunchUrlFailureReason.RequirementsNotMet, reason);
            return Task.FromResult(failureOutcome);
        }

        if (context.Requirements.RequiresPatientData && localSubjectDetails.HasNoValue)
        {
            var reason = "The widget with id " + widgetId.Value + " requires patient data, but no local subject details were provided";
            var failureOutcome = GetWidgetLaunchUrlOutcome.CreateFailureOutcome(GetWidgetLaunchUrlFailureReason.RequirementsNotMet, reason);
            return Task.FromResult(failureOutcome);
        }

        return _serverCommunications.GetWidgetLaunchUrlAsync(currentUser, widgetId, localSubjectDetails, cancellationToken);
    }

    /// <summary>
    /// Alerts are checked only for widgets subscribed to SubjectContextSelected, and only when the user has a
    /// local system identity and a patient is present. Otherwise the alert set is emptied, clearing
    /// every widget's alert.
    /// </summary>
    public async Task RefreshWidgetAlertStatusesAsync(ToolbarUserPrincipal currentUser, Maybe<LocalPatientInstance> patientRecord, CancellationToken cancellationToken)
    {
        // One timestamp is shared by every alert check in this pass, so all widgets are asked
        // about the same moment.
        var now = System.DateTimeOffset.UtcNow;

        var widgetsThatRequireChecking = _widgetStore.Query(WidgetSubscriptionEvent.SubjectContextSelected);
        var widgetsThatRequireAlerts = new List<Widget>(widgetsThatRequireChecking.Count);

        // Alerts are checked only for users who have a LocalSystemUserIdentity.
        var identity = currentUser.GetIdentity<LocalSystemUserIdentity>();
        if (widgetsThatRequireChecking.Any() && identity.HasValue && patientRecord.HasValue)
        {
            // Checks are awaited one after another, so the total time grows with the number of
            // subscribed widgets.
            foreach (var widget in widgetsThatRequireChecking)
            {
                // The proxy turns server failures into false, so a failing check simply leaves
                // that widget out of the alert list.
                var requiresAlert = await _serverCommunications.CheckAlertStatusAsync(currentUser, widget.Id, WidgetSubscriptionEvent.SubjectContextSelected, now, patientRecord.Value, cancellationToken).ConfigureAwait(false);
                if (requiresAlert)
                {
                    widgetsThatRequireAlerts.Add(widget);
                }
            }
        }

        // Replaces the store's alert list and returns every stored widget sorted by Order, not
        // just the checked ones.
        var latestWidgetSet = _widgetStore.SetWidgetsWithAlerts(widgetsThatRequireAlerts);

        var notification = new WidgetsRefreshedEvent(latestWidgetSet);
        _logger.LogDebug("Publishing WidgetsRefreshedEvent notification with {Count} widgets", latestWidgetSet.Count);

        await _mediator.Publish(notification, cancellationToken).ConfigureAwait(false);
    }

    private Task<Result<IReadOnlyCollection<Widget>>> QueryForToolbarWidgetsAsync(ToolbarUserPrincipal user, CancellationToken cancellationToken)
    {
        return _serverCommunications.DownloadAsync(user, cancellationToken);
    }

    private async Task WidgetsSuccessfullyDownloadedAsync(IReadOnlyCollection<Widget> widgets, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Processing {Count} widgets downloaded from the central web server", widgets.Count);
        // The filter may remove widgets, so the stored and published counts can be lower than the
        // downloaded count.
        var widgetsPostFilter = await _widgetFilter.FilterAsync(widgets, cancellationToken).ConfigureAwait(false);
        _logger.LogDebug("Post widget filter there are {Count} widgets remaining", widgetsPostFilter.Count);

        var orderedWidgets = _widgetStore.Apply(widgetsPostFilter);

        var notification = new WidgetsRefreshedEvent(orderedWidgets);
        _logger.LogDebug("Publishing WidgetsRefreshedEvent notification with {Count} widgets", orderedWidgets.Count);
        await _mediator.Publish(notification, cancellationToken).ConfigureAwait(false);
    }

    private Task WidgetsFailedToDownloadAsync(string? errorMessage, CancellationToken cancellationToken)
    {
        // A null error is given default text, so the failure event always carries a message.
        errorMessage ??= "Widgets failed to download";
        _logger.LogDebug("Processing widget download failure with error message {Error}", errorMessage);
        // Empties both the widget list and its alert tracking, so GetAvailableWidgets and Find see
        // nothing after a failed download.
        _widgetStore.Clear();

        var notification = new WidgetsRefreshedEvent(errorMessage);
        _logger.LogDebug("Publishing WidgetsRefreshedEvent notification with no widgets due to download failure");
        return _mediator.Publish(notification, cancellationToken);
    }
}
