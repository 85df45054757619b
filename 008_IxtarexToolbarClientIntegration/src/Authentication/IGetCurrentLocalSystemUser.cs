/*
 * Contract for resolving the local system user's identity as a faultable result.
 */
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.Integration.Authentication;

public interface IGetCurrentLocalSystemUser
{
    Task<FaultableQueryResult<LocalSystemUserIdentity>> GetLocalSystemUserAsync(CancellationToken cancellationToken);
}
