/*
 * Looks up the current patient record for a third-party identifier on behalf of the logged-in
 * user. The user principal is read first, and if that fails its error is returned as a failure
 * without calling data access. Otherwise the user and a ThirdPartyContext built from the
 * identifier go to the subject data access, and its result is returned unchanged after logging. A
 * telemetry activity tagged with an audit correlation id spans the whole call.
 */
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Ixtarex.Toolbar.Client.UseCases.SelectWidget;

namespace Ixtarex.Toolbar.Client.UseCases.GetActivePatientRecord;

public class GetActivePatientRecordUseCase
{
    private readonly ILoggedInUserStore _userPrincipalProvider;
    private readonly IGetCurrentSubjectData _subjectAccess;
    private readonly ILogger<GetActivePatientRecordUseCase> _logger;

    public GetActivePatientRecordUseCase(
        ILoggedInUserStore userPrincipalProvider,
        IGetCurrentSubjectData subjectAccess,
        ILogger<GetActivePatientRecordUseCase> logger
    )
    {
        _userPrincipalProvider = Guard.Against.Null(userPrincipalProvider, nameof(userPrincipalProvider));
        _subjectAccess = Guard.Against.Null(subjectAccess, nameof(subjectAccess));
        // A null logger is replaced by a no-op logger so later logging calls need no null checks,
        // while the other dependencies throw on null.
        _logger = logger ?? new NullLogger<GetActivePatientRecordUseCase>();
    }

    public virtual async Task<FaultableQueryResult<LocalPatientInstance>> ExecuteAsync(string thirdPartyIdentifier, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Delegating to data access to get current subject");
        using var activity = CoreTelemetry.ActivitySource.StartActivity(nameof(GetActivePatientRecordUseCase)).WithAuditCorrelationId();
        var userResult = _userPrincipalProvider.GetUserPrincipal();
        if (!userResult.IsSuccess)
        {
            // The user-lookup failure is returned without logging, and the subject data access is
            // never called.
            return FaultableQueryResult<LocalPatientInstance>.Failure(userResult.Error);
        }

        var result = await _subjectAccess
            .GetCurrentSubjectAsync(userResult.Value, new ThirdPartyContext(thirdPartyIdentifier), cancellationToken)
            .ConfigureAwait(continueOnCapturedContext: false);

        if (result.IsSuccess)
        {
            // A successful call can still hold no subject, so the log records "found" separately
            // from success.
            _logger.LogInformation("Data access to get current subject completed with successful call {IsSuccess} and subject found {SubjectFound}",
                result.IsSuccess,
                result.Value.HasValue
            );
        }
        else
        {
            _logger.LogError("Data access to get current subject completed with error {Error}",
                result.Error
            );
        }
        // The result is passed back as it is, success or error; logging does not change it.
        return result;
    }
}
