/*
 * Asynchronously decides, as a bool, whether a user may send a subject's data to a widget.
 */
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.UseCases.SelectWidget;

public interface IConfirmTransferOfSubjectData
{
    Task<bool> ConfirmSubjectDataTransferAsync(ToolbarUserPrincipal user, LocalPatientInstance subject, Widget widget, CancellationToken cancellationToken);
}
