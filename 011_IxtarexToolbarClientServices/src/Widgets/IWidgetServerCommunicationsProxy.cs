/*
 * Widget-focused layer over the server calls: it downloads a user's widgets, requests a launch URL
 * and checks alert status. Unlike the server contract, the alert check returns a plain bool and
 * needs a patient instance rather than a Maybe.
 */
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Services.Server;

namespace Ixtarex.Toolbar.Client.Services.Widgets;

public interface IWidgetServerCommunicationsProxy
{
    Task<Result<IReadOnlyCollection<Widget>>> DownloadAsync(ToolbarUserPrincipal currentUser, CancellationToken cancellationToken);

    Task<GetWidgetLaunchUrlOutcome> GetWidgetLaunchUrlAsync(ToolbarUserPrincipal currentUser, WidgetId widgetId, Maybe<LocalPatientInstance> localSubjectDetails, CancellationToken cancellationToken);
    Task<bool> CheckAlertStatusAsync(ToolbarUserPrincipal currentUser, WidgetId widgetId, WidgetSubscriptionEvent subscriptionEvent, DateTimeOffset effectiveTime, LocalPatientInstance localSubjectDetails, CancellationToken cancellationToken);
}
