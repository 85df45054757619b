/*
 * Asks the injected service for a new instant-messaging authorization code for the current user,
 * inside a telemetry activity. It logs the code's expiry on success or the error on failure and
 * hands the service's Result back untouched.
 */
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.UseCases.InstantMessaging;

public class RequestCodeUseCase
{
    private readonly ICreateCodeForPreApprovedMessaging _toolbarAccessService;
    private readonly ILogger<RequestCodeUseCase> _logger;

    public RequestCodeUseCase(ICreateCodeForPreApprovedMessaging toolbarAccessService, ILogger<RequestCodeUseCase> logger)
    {
        // Null dependencies are rejected in the constructor by Guard.Against.Null, which throws.
        _toolbarAccessService = Guard.Against.Null(toolbarAccessService);
        _logger = Guard.Against.Null(logger);
    }

    public virtual async Task<Result<InstantMessagingUserCode>> GenerateCodeAsync(ToolbarUserPrincipal currentUser, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Starting request for new instant messaging authorization code");
        using (var activity = CoreTelemetry.ActivitySource.StartActivity(nameof(RequestCodeUseCase)).WithAuditCorrelationId())
        {
            var toolbarCode = await _toolbarAccessService.GenerateCodeAsync(currentUser, cancellationToken).ConfigureAwait(false);
            // ExpiresAt is logged only on success, since the Value of a failed Result cannot be
            // read. The code itself is never written to the log.
            if (toolbarCode.IsSuccess)
            {
                _logger.LogInformation(
                    "Data access to create new authorization code completed with successful call {IsSuccess} and code expiring at {ExpiryTime}",
                    toolbarCode.IsSuccess, toolbarCode.Value.ExpiresAt);
            }
            else
            {
                _logger.LogError("Data access to create new authorization code completed with error {Error}",
                    toolbarCode.Error);
            }

            // The same Result is returned, so a failure reaches the caller as a failed Result
            // rather than an exception.
            return toolbarCode;
        }
    }
}
