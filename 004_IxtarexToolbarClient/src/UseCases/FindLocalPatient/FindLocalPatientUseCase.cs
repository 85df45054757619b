/*
 * Looks up a local patient for the logged-in user. It fetches the current principal and, if none
 * is available, returns that error as a failed query result. Otherwise it passes the principal, a
 * ThirdPartyContext built from the query's third-party identifier, and the query to the patient
 * finder.
 */
using System.Diagnostics;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.UseCases.FindLocalPatient;

public class FindLocalPatientUseCase
{
    private readonly ILoggedInUserStore _userPrincipalProvider;
    private readonly IFindPatients _patientFinder;

    public FindLocalPatientUseCase(ILoggedInUserStore userPrincipalProvider, IFindPatients patientFinder)
    {
        // Guard throws ArgumentNullException at construction if either dependency is null.
        _userPrincipalProvider = Guard.Against.Null(userPrincipalProvider);
        _patientFinder = Guard.Against.Null(patientFinder);
    }

    public virtual async Task<FaultableQueryResult<LocalPatientInstance>> ExecuteAsync(FindDemographicsQuery query, CancellationToken cancellationToken)
    {
        using Activity? activity = CoreTelemetry.ActivitySource.StartActivity(nameof(FindLocalPatientUseCase), ActivityKind.Internal).WithAuditCorrelationId();

        Result<ToolbarUserPrincipal> userResult = _userPrincipalProvider.GetUserPrincipal();

        // The finder is never called without a logged-in user.
        if (!userResult.IsSuccess)
        {
            return FaultableQueryResult<LocalPatientInstance>.Failure(userResult.Error);
        }

        FaultableQueryResult<LocalPatientInstance> result = await _patientFinder.FindDemographicsAsync(userResult.Value, new ThirdPartyContext(query.ThirdPartyIdentifier.Value), query, cancellationToken).ConfigureAwait(false);

        return result;
    }
}
