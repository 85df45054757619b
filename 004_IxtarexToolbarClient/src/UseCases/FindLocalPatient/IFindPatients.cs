/*
 * Contract for finding a patient's demographics for a user and third-party context, returning a
 * result that can carry a fault.
 */
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.UseCases.FindLocalPatient;

public interface IFindPatients
{
    Task<FaultableQueryResult<LocalPatientInstance>> FindDemographicsAsync(ToolbarUserPrincipal user, ThirdPartyContext thirdPartyContext, FindDemographicsQuery query, CancellationToken cancellationToken = default);
}
