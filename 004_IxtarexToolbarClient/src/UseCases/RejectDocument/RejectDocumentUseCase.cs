/*
 * Reports a document rejection for the logged-in user. It opens a telemetry activity, fetches the
 * user principal, and hands the principal and the request to the rejection reporter. It then logs
 * any error and returns the reporter's Result.
 */
using CSharpFunctionalExtensions;

using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace Ixtarex.Toolbar.Client.UseCases.RejectDocument;

public class RejectDocumentUseCase
{
    private readonly ILoggedInUserStore _userPrincipalProvider;
    private readonly IReportDocumentRejection _reportDocumentRejection;
    private readonly ILogger<RejectDocumentUseCase> _logger;

    public RejectDocumentUseCase(
        ILoggedInUserStore userPrincipalProvider,
        IReportDocumentRejection reportDocumentRejection,
        ILogger<RejectDocumentUseCase> logger
    )
    {
        _userPrincipalProvider = Guard.Against.Null(userPrincipalProvider);
        _reportDocumentRejection = Guard.Against.Null(reportDocumentRejection);
        // Unlike the other dependencies, a null logger is accepted and replaced by a no-op logger.
        _logger = logger ?? new Microsoft.Extensions.Logging.Abstractions.NullLogger<RejectDocumentUseCase>();
    }

    public virtual async Task<Result> ExecuteAsync(
        RejectDocumentRequest rejectDocumentRequest,
        CancellationToken cancellationToken 
    )
    {
        Guard.Against.Null(rejectDocumentRequest);

        // The activity is disposed when the method exits, so it spans both the principal lookup
        // and the report.
        using var activity = CoreTelemetry.ActivitySource
                            .StartActivity(nameof(RejectDocumentUseCase))
                            .WithAuditCorrelationId();
        var userResult = _userPrincipalProvider.GetUserPrincipal();
        if(!userResult.IsSuccess)
        {
            // With no principal, nothing is reported and that failure goes back to the caller.
            return userResult;
        }

        var result = await _reportDocumentRejection.ExecuteAsync(
                    userResult.Value,
                    rejectDocumentRequest,
                    cancellationToken
                ).ConfigureAwait(false);

        // TapError only logs; the result is returned the same either way.
        result.TapError(error =>_logger.LogError(error));

        return result;
    }
}
