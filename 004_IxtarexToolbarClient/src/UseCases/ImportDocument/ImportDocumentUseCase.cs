/*
 * Imports a message's documents for the logged-in user in three steps: prepare the attachments
 * locally, run the import, then report success. A failed user lookup or failed preparation ends
 * the run with a failure outcome. Otherwise the import's own outcome is returned to the caller.
 * Prepared attachments are kept in a local collection so that the finally block can ask the
 * preparation service to clean them up whether the import succeeds, fails or throws.
 */
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Ixtarex.Toolbar.Client.UseCases.ImportDocument;

public class ImportDocumentUseCase
{
    private readonly ILoggedInUserStore _userPrincipalProvider;
    private readonly IPrepareDocumentForImport _prepareDocumentForImport;
    private readonly IExecuteDocumentImport _executeDocumentImport;
    private readonly IReportDocumentImportSuccess _reportDocumentImportSuccess;
    private readonly ILogger<ImportDocumentUseCase> _logger;

    public ImportDocumentUseCase(
        ILoggedInUserStore userPrincipalProvider,
        IPrepareDocumentForImport prepareDocumentForImport,
        IExecuteDocumentImport executeDocumentImport,
        IReportDocumentImportSuccess reportDocumentImportSuccess,
        ILogger<ImportDocumentUseCase> logger
    )
    {
        _userPrincipalProvider = Guard.Against.Null(userPrincipalProvider, nameof(userPrincipalProvider));
        _prepareDocumentForImport = Guard.Against.Null(prepareDocumentForImport, nameof(prepareDocumentForImport));
        _executeDocumentImport = Guard.Against.Null(executeDocumentImport, nameof(executeDocumentImport));
        _reportDocumentImportSuccess = Guard.Against.Null(reportDocumentImportSuccess, nameof(reportDocumentImportSuccess));
        _logger = logger ?? new NullLogger<ImportDocumentUseCase>();
    }

    public virtual async Task<ImportDocumentOutcome> ExecuteAsync(ImportDocumentRequest request, CancellationToken cancellationToken = default)
    {
        Guard.Against.Null(request, nameof(request));
        // Cancellation is checked before any work starts, so an already cancelled call throws
        // instead of returning an outcome.
        cancellationToken.ThrowIfCancellationRequested();
        
        using var activity = CoreTelemetry.ActivitySource.StartActivity(nameof(ImportDocumentUseCase)).WithAuditCorrelationId();
        
        // The collection starts empty so that, if preparation fails, the finally block sees a
        // count of zero and skips cleanup.
        ICollection<ImportAttachment> localImportAttachments = Array.Empty<ImportAttachment>();
        var userResult = _userPrincipalProvider.GetUserPrincipal();
        if (userResult.IsFailure)
        {
            _logger.LogInformation("Aborting download of import document as attempt to read current user failed with error `{Error}`", userResult.Error);
            // This return happens before the try block, so no cleanup runs. Nothing has been
            // prepared at this point.
            return ImportDocumentOutcome.Failure(userResult.Error);
        }
        
        try
        {
            var user = userResult.Value;

            var prepareImportAttachmentsResult = await _prepareDocumentForImport
                .ExecuteAsync(user, request, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);

            if (prepareImportAttachmentsResult.IsFailure)
            {
                _logger.LogError("Aborting download of import document as attempt to prepare documents for import failed with error `{Error}`",
                    prepareImportAttachmentsResult.Error);
                return ImportDocumentOutcome.Failure(prepareImportAttachmentsResult.Error);
            }
            
            // A null value is treated as empty, which keeps the count check in the finally block
            // from failing.
            localImportAttachments = prepareImportAttachmentsResult.Value ?? Array.Empty<ImportAttachment>();

            // The third-party context comes from the sender's toolbar identifier, not from a
            // separate argument.
            var importExecutionOutcome = await _executeDocumentImport
                .ExecuteAsync(user, new ThirdPartyContext(request.MetaData.Sender.ToolbarIdentifier), request.MetaData, localImportAttachments, request.CodedDataItems,
                    cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);

            // Both Success and UserActionRequired count as success for reporting; any other status skips
            // the report.
            if (importExecutionOutcome is { Status: ImportDocumentStatus.Success or ImportDocumentStatus.UserActionRequired })
            {
                // The report's result is discarded, so a failed report does not change the import
                // outcome returned.
                _ = await _reportDocumentImportSuccess
                    .ExecuteAsync(user, request.MetaData, cancellationToken)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }

            return importExecutionOutcome;
        }
        finally
        {
            // Cleanup runs only when preparation produced attachments. Because it sits in a
            // finally block, it also runs when the import throws or is cancelled.
            if (localImportAttachments.Count > 0)
            {
                _ = await _prepareDocumentForImport
                    .CleanUpDocumentResourcesAsync(request.MetaData, localImportAttachments, cancellationToken)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
        }
    }
    
}
