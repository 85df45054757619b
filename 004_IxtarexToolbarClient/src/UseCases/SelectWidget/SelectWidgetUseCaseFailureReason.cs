/*
 * Reasons the select-widget use case can fail, with Unknown as zero.
 */
namespace Ixtarex.Toolbar.Client.UseCases.SelectWidget;

public enum SelectWidgetUseCaseFailureReason
{
    Unknown = 0,
    NoCurrentUser,
    LocalSystemAccessFailed,
    NoSubjectRecordFound,
    UserDeclinedDataTransfer,
    /// <summary>
    /// These three names also exist in DisplayWidgetFailureReason but at different numbers, so
    /// convert by name, not by cast.
    /// </summary>
    LaunchUrlCreationFailed,
    ThirdPartySystemDisplayFailed,
    PasCredentialsFailed,
    ProviderDisabled,
    WidgetBlockedByOrganisationPreference
}
