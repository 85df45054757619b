/*
 * Named reasons why a request for a widget launch URL can fail.
 */
namespace Ixtarex.Toolbar.Client.Services.Server;

public enum GetWidgetLaunchUrlFailureReason
{
    WidgetBlockedByOrganisationPreference,
    TimedOut,
    NullResponse,
    FailureStatusCode,
    ExceptionEncountered,
    UnknownWidget,
    RequirementsNotMet
}
