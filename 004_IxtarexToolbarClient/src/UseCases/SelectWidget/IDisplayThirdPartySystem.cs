/*
 * Displays a widget for a user with an optional local subject; the UnitResult holds success or a
 * DisplayWidgetFailureReason.
 */
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.UseCases.SelectWidget;

public interface IDisplayThirdPartySystem
{
    Task<UnitResult<DisplayWidgetFailureReason>> DisplayAsync(ToolbarUserPrincipal user, Widget widget, Maybe<LocalPatientInstance> localSubjectDetails, CancellationToken cancellationToken);
}
