/*
 * Contract to query a user's license agreement status and to accept a given current license. Each
 * method returns the resulting status or a failure.
 */
using CSharpFunctionalExtensions;
using JetBrains.Annotations;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.UseCases.Login;

public interface IEndUserLicenseService
{
    Task<Result<LicenseAgreementStatus>> QueryStatusAsync(LocalSystemUserIdentity identity, CancellationToken cancellationToken);
    Task<Result<LicenseAgreementStatus>> AcceptAsync([UsedImplicitly] LocalSystemUserIdentity identity, CurrentLicenseAgreement license, CancellationToken cancellationToken);
}
