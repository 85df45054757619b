/*
 * Asks the injected service for the third-party applications the user has approved for
 * pre-approved messaging, inside a telemetry activity. It logs the application count on success or
 * the error on failure, and returns the service's Result unchanged, so callers handle failures
 * themselves.
 */
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.UseCases.InstantMessaging;

public class QueryThirdPartyApplicationsUseCase
{
    private readonly IQueryForApplicationsPermittedToUsePreApprovedMessaging _service;
    private readonly ILogger<QueryThirdPartyApplicationsUseCase> _logger;

    public QueryThirdPartyApplicationsUseCase(IQueryForApplicationsPermittedToUsePreApprovedMessaging service,
        ILogger<QueryThirdPartyApplicationsUseCase> logger)
    {
        // Guard.Against.Null throws at construction, so a missing dependency shows up immediately
        // instead of on the first query.
        _service = Guard.Against.Null(service);
        _logger = Guard.Against.Null(logger);
    }

    public virtual async Task<Result<ICollection<ApprovedThirdPartyApplication>>> QueryAsync(ToolbarUserPrincipal user, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Starting request for list of approved third-party applications linked to current user");
        using (var activity = CoreTelemetry.ActivitySource.StartActivity(nameof(QueryThirdPartyApplicationsUseCase)).WithAuditCorrelationId())
        {
            var data = await _service.GetApprovedApplicationsAsync(user, cancellationToken).ConfigureAwait(false);
            // Count is read only on success, because reading Value from a failed
            // CSharpFunctionalExtensions Result throws.
            if (data.IsSuccess)
            {
                _logger.LogInformation(
                    "Data access to query third-party applications for instant messaging completed with successful call {IsSuccess} and count of {Count} applications",
                    data.IsSuccess, data.Value.Count);
            }
            else
            {
                _logger.LogError("Data access to query third-party applications for instant messaging completed with error {Error}", data.Error);
            }

            return data;
        }
    }
}
