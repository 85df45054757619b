/*
 * Reasons a widget display can fail, with Unknown as the zero default.
 */
namespace Ixtarex.Toolbar.Client.UseCases.SelectWidget;

public enum DisplayWidgetFailureReason
{
    Unknown = 0,
    LaunchUrlCreationFailed,
    ThirdPartySystemDisplayFailed,
    WidgetBlockedByOrganisationPreference
}
