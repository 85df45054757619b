/*
 * Adapts raw server calls into the widget model used by the rest of the client. A download
 * converts each server widget into a Widget with a 1-based display order and a decoded custom
 * icon. Launch-URL requests go straight through. An alert-status failure is logged and reported as
 * "no alert", so callers only ever see a plain bool. Server failures on download are passed back
 * as failed Results rather than thrown, and malformed icon data is logged and dropped without
 * failing the widget.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Services.Server;

namespace Ixtarex.Toolbar.Client.Services.Widgets;

public class WidgetServerCommunicationsProxy : IWidgetServerCommunicationsProxy
{
    private readonly ILogger<WidgetServerCommunicationsProxy> _logger;
    private readonly IServerCommunications _serverCommunications;

    public WidgetServerCommunicationsProxy(IServerCommunications serverCommunications, ILogger<WidgetServerCommunicationsProxy> logger)
    {
        _serverCommunications = Guard.Against.Null(serverCommunications);
        _logger = Guard.Against.Null(logger);
    }

    public async Task<Result<IReadOnlyCollection<Widget>>> DownloadAsync(ToolbarUserPrincipal currentUser, CancellationToken cancellationToken)
    {
        var serverResult = await _serverCommunications.GetWidgetsAsync(currentUser, cancellationToken).ConfigureAwait(false);

        if (serverResult.IsFailure)
        {
            // Keeps the server's error text and changes only the Result's value type, so callers
            // can read the original failure reason.
            return serverResult.ConvertFailure<IReadOnlyCollection<Widget>>();
        }

        // The counter is captured by the lambda below and incremented once per widget, so server
        // order becomes display order: three widgets get Order 1, 2 and 3. ToList runs the
        // projection exactly once, so the numbers are not reassigned.
        var index = 1;

        var widgets = serverResult.Value.Widgets.Select(x => MapWidget(index++, x)).ToList();

        return Result.Success(widgets as IReadOnlyCollection<Widget>);
    }

    public Task<GetWidgetLaunchUrlOutcome> GetWidgetLaunchUrlAsync(ToolbarUserPrincipal currentUser, WidgetId widgetId, Maybe<LocalPatientInstance> localSubjectDetails, CancellationToken cancellationToken)
    {
        return _serverCommunications.GetWidgetLaunchUrlAsync(currentUser, widgetId, localSubjectDetails, cancellationToken);
    }

    public async Task<bool> CheckAlertStatusAsync(ToolbarUserPrincipal currentUser, WidgetId widgetId, WidgetSubscriptionEvent subscriptionEvent, System.DateTimeOffset effectiveTime, LocalPatientInstance localSubjectDetails, CancellationToken cancellationToken)
    {
        var checkResult = await _serverCommunications.GetShouldDisplayAlertForWidgetAsync(currentUser, widgetId, subscriptionEvent, effectiveTime, localSubjectDetails, cancellationToken);

        if (checkResult.IsFailure)
        {
            _logger.LogWarning("Failed to query widget alert status for widget {WidgetId} with error {Error}", widgetId, checkResult.Error);
        }

        // A failed query has already been logged above and counts as false, so only a successful
        // query that answers true shows an alert.
        return checkResult.IsSuccess && checkResult.Value;
    }

    private Widget MapWidget(int order, Server.Widget source)
    {
        // A missing event list from the server is treated as empty, so the parse and the length
        // comparison below always get an array.
        var knowSubscriptions = source.CallbackRegisteredEvents ?? [];
        var subscriptionsToPersist = WidgetSubscriptionEvents.FromServerNames(knowSubscriptions);
        // A count difference is only logged; the widget still keeps whichever events were parsed.
        if (knowSubscriptions.Length != subscriptionsToPersist.Count)
        {
            _logger.LogWarning("Widget mapping will produce a different set of known subscription events to those received by server, received [{ServerSubscriptionEvents}] parsed to [{KnownSubscriptionEvents}]", knowSubscriptions, subscriptionsToPersist);
        }

        var customIcon = CreateCustomIcon();
        // ThirdParty is the part of the server id before the first '/': "vendor/chart" gives
        // "vendor", and an id with no '/' gives the whole id.
        var widget = new Widget(Order: order,
                                Id: new(source.Id),
                                Name: new(source.DisplayName),
                                Icon: new(source.Icon),
                                Requirements: new(RequiresUserData: source.RequiresUserData,
                                                  RequiresPatientData: source.RequiresPatientData,
                                                  RequiresWebMessaging: source.RequiresWebMessaging),
                                ThirdParty: new(source.Id.Split('/').First()),
                                SubscribedEvents: subscriptionsToPersist)
                     {
                         CustomIcon = customIcon
                     };
        return widget;

        // Returns null in three cases: no icon, blank content or content type, or content that is
        // not valid base64. None of these stops the widget itself from being mapped.
        WidgetCustomIcon? CreateCustomIcon()
        {
            var sourceCustomIcon = source.CustomIcon;
            if (sourceCustomIcon == null)
            {
                _logger.LogDebug("No custom icon found for widget with id `{WidgetId}`", source.Id);
                return null;
            }

            var contentType = sourceCustomIcon.ContentType;
            var content = sourceCustomIcon.Content;
            if (string.IsNullOrWhiteSpace(contentType) || string.IsNullOrWhiteSpace(content))
            {
                _logger.LogWarning("Custom icon content or content type is missing for widget with id `{WidgetId}`", source.Id);
                return null;
            }

            try
            {
                // FromBase64String throws FormatException on malformed input, which the catch
                // below turns into a warning and no icon.
                var bytes = System.Convert.FromBase64String(content);
                _logger.LogDebug("Returning custom icon with content type `{ContentType}` for widget with id `{WidgetId}`", contentType, source.Id);
                return new(
                    Content: bytes,
                    ContentType: contentType);
            }
            catch (System.FormatException ex)
            {
                _logger.LogWarning(ex, "Failed to decode custom icon content for widget with id `{WidgetId}`", source.Id);
                return null;
            }
        }
    }
}
