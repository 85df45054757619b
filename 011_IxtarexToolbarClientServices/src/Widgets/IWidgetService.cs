/*
 * Widget operations for the client: refresh the widgets for a user, read the available widgets
 * synchronously, clear them, build a launch URL with optional local user and patient details, and
 * refresh alert statuses for an optional patient record.
 */
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Services.Server;

namespace Ixtarex.Toolbar.Client.Services.Widgets;

public interface IWidgetService
{
    Task RefreshWidgetsAsync(ToolbarUserPrincipal user, CancellationToken cancellationToken);

    IReadOnlyCollection<Widget> GetAvailableWidgets();

    Task ClearWidgetsAsync(CancellationToken cancellationToken);

    Task<GetWidgetLaunchUrlOutcome> CreateLaunchUrlAsync(ToolbarUserPrincipal currentUser, WidgetId widgetId, Maybe<LocalSystemUser> localUserDetails, Maybe<LocalPatientInstance> localSubjectDetails,
                                                         CancellationToken cancellationToken);

    Task RefreshWidgetAlertStatusesAsync(ToolbarUserPrincipal currentUser, Maybe<LocalPatientInstance> patientRecord, CancellationToken cancellationToken);
}
