/*
 * Contract that asynchronously creates the local system user identity or returns a failure result.
 */
using CSharpFunctionalExtensions;

namespace Ixtarex.Toolbar.Client.Authentication;

public interface ICreateToolbarUserCoreIdentity
{
    Task<Result<LocalSystemUserIdentity>> CreateToolbarUserIdentityAsync(CancellationToken cancellationToken);
}
