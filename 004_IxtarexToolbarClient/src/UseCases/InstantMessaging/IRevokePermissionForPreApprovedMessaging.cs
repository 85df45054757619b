/*
 * Contract that withdraws an approved application's pre-approved messaging access for a user,
 * reporting success or failure.
 */
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.UseCases.InstantMessaging;

public interface IRevokePermissionForPreApprovedMessaging
{
    Task<Result> RevokeAccessAsync(ToolbarUserPrincipal user, ApprovedThirdPartyApplication application, CancellationToken cancellationToken);
}
