/*
 * Contract listing the third-party applications approved for pre-approved messaging for a user, as
 * a collection or a failure.
 */
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.UseCases.InstantMessaging;

public interface IQueryForApplicationsPermittedToUsePreApprovedMessaging
{
    Task<Result<ICollection<ApprovedThirdPartyApplication>>> GetApprovedApplicationsAsync(ToolbarUserPrincipal user, CancellationToken cancellationToken);
}
