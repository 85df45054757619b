/*
 * Turns the local system's current-user lookup into a plain identity result by folding its "no
 * user" case into a failure.
 */
#nullable enable
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.Integration.Authentication;

public class LocalSystemUserIdentityAdapter : ICreateToolbarUserCoreIdentity
{
    private readonly IGetCurrentLocalSystemUser _localSystemLogin;

    public LocalSystemUserIdentityAdapter(IGetCurrentLocalSystemUser localSystemLogin)
    {
        _localSystemLogin = Guard.Against.Null(localSystemLogin);
    }

    public async Task<Result<LocalSystemUserIdentity>> CreateToolbarUserIdentityAsync(CancellationToken cancellationToken)
    {
        var localUserResult = await _localSystemLogin.GetLocalSystemUserAsync(cancellationToken).ConfigureAwait(false);

        if (!localUserResult.IsSuccess)
        {
            // A failed lookup is passed on with its error, only retyped.
            return localUserResult.Result.ConvertFailure<LocalSystemUserIdentity>();
        }

        // A success with no user becomes a failure carrying a message, and a success with a user
        // becomes a successful result through the cast.
        return localUserResult.Value.HasNoValue
            ? Result.Failure<LocalSystemUserIdentity>("No logged in user was found in the local patient administration system.")
            : (Result<LocalSystemUserIdentity>)localUserResult.Value.Value;
    }
}
