/*
 * Revokes a third-party application's pre-approved messaging permission for a user through the
 * injected service, inside a telemetry activity. It logs whether the call succeeded or what error
 * it returned, and passes the Result straight back to the caller.
 */
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.UseCases.InstantMessaging;

public class RevokePermissionUseCase
{
    private readonly IRevokePermissionForPreApprovedMessaging _service;
    private readonly ILogger<RevokePermissionUseCase> _logger;

    public RevokePermissionUseCase(IRevokePermissionForPreApprovedMessaging service, ILogger<RevokePermissionUseCase> logger)
    {
        // Guard.Against.Null throws if either dependency is null, so the use case cannot be built
        // half-wired.
        _service = Guard.Against.Null(service);
        _logger = Guard.Against.Null(logger);
    }

    public virtual async Task<Result> ExecuteAsync(ToolbarUserPrincipal user, ApprovedThirdPartyApplication application,
        CancellationToken cancellationToken)
    {
        // The @ prefix asks structured log providers that support it to record the application's
        // properties rather than its ToString text.
        _logger.LogDebug("Starting revocation request for approved third-party application {@ThirdPartyApplication}", application);
        using (var activity = CoreTelemetry.ActivitySource.StartActivity(nameof(RevokePermissionUseCase)).WithAuditCorrelationId())
        {
            var result = await _service.RevokeAccessAsync(user, application, cancellationToken).ConfigureAwait(false);
            // Only success or failure is logged here; the Result carries no value to report.
            if (result.IsSuccess)
            {
                _logger.LogInformation(
                    "Data access to revoke third-party application completed with successful call {IsSuccess}",
                    result.IsSuccess);
            }
            else
            {
                _logger.LogError("Data access to revoke third-party application completed with error {Error}", result.Error);
            }

            return result;
        }
    }
}
