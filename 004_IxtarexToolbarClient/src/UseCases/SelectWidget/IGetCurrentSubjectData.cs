/*
 * Looks up the current local patient for a user within a third-party context, wrapped in a
 * FaultableQueryResult.
 */
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.UseCases.SelectWidget;

public interface IGetCurrentSubjectData
{
    Task<FaultableQueryResult<LocalPatientInstance>> GetCurrentSubjectAsync(ToolbarUserPrincipal principalUser, ThirdPartyContext thirdPartyContext, CancellationToken cancellationToken);
}
