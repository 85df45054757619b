/*
 * Runs one automatic document import for the logged-in user. It first checks that a current user
 * exists, then prepares attachments from the request and imports them with the sender's toolbar
 * identifier as third-party context. On success it reports the import; otherwise it sends a
 * rejection. Failures from preparation or import become rejections through RecordFailureAsync,
 * while a thrown exception is logged and mapped to a generic Error failure without sending a
 * rejection. Attachments produced by preparation are cleaned up in the finally block whatever the
 * outcome. Errors from the success report, the rejection or the cleanup are only logged and never
 * change the returned outcome.
 */
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.UseCases.RejectDocument;

namespace Ixtarex.Toolbar.Client.UseCases.InstantMessaging;

public class AutomaticImportDocumentUseCase
{
    private readonly ILogger<AutomaticImportDocumentUseCase> _logger;
    private readonly ILoggedInUserStore _userPrincipalProvider;
    private readonly IPrepareDocumentForAutomaticImport _prepareDocumentForAutomaticImport;
    private readonly IExecuteAutomaticDocumentImport _executeDocumentImport;
    private readonly IReportDocumentAutomaticImportSuccess _reportDocumentAutomaticImportSuccess;
    private readonly IReportAutomaticDocumentImportRejection _reportAutomaticImportRejection;

    public AutomaticImportDocumentUseCase(ILoggedInUserStore userPrincipalProvider,
        IPrepareDocumentForAutomaticImport prepareDocumentForAutomaticImport,
        IExecuteAutomaticDocumentImport executeDocumentImport,
        IReportDocumentAutomaticImportSuccess reportDocumentAutomaticImportSuccess,
        IReportAutomaticDocumentImportRejection reportAutomaticImportRejection,
        ILogger<AutomaticImportDocumentUseCase> logger)
    {
        _userPrincipalProvider = userPrincipalProvider;
        _prepareDocumentForAutomaticImport = prepareDocumentForAutomaticImport;
        _executeDocumentImport = executeDocumentImport;
        _reportDocumentAutomaticImportSuccess = reportDocumentAutomaticImportSuccess;
        _reportAutomaticImportRejection = reportAutomaticImportRejection;
        _logger = logger;
    }

    /// <summary>
    /// Handled problems come back as a Failure outcome rather than an exception. The telemetry
    /// activity spans the whole run, including cleanup.
    /// </summary>
    public virtual async Task<AutomaticImportDocumentOutcome> ExecuteAsync(AutomaticImportDocumentRequest request,
        CancellationToken cancellationToken = default)
    {
        using (var activity = CoreTelemetry.ActivitySource.StartActivity(nameof(AutomaticImportDocumentUseCase)).WithAuditCorrelationId())
        {
            var userResult = _userPrincipalProvider.GetUserPrincipal();
            // Without a user, the method returns CurrentUserNotFound before anything is prepared,
            // so no rejection is sent and there is nothing to clean up.
            if (userResult.IsFailure)
            {
                _logger.LogInformation("Aborting download of import document as no current user is present");
                return AutomaticImportDocumentOutcome.Failure(AutomatedImportFailureReason.CurrentUserNotFound);
            }

            // Declared outside the try so the finally block can see it. It stays null when
            // preparation fails or throws, and then cleanup is skipped.
            ICollection<ImportAttachment>? attachments = null;
            var currentUser = userResult.Value;
            Exception? exceptionDuringHandling = null;

            try
            {
                var preparedDocResult = await _prepareDocumentForAutomaticImport.ExecuteAsync(currentUser, request, cancellationToken)
                    .ConfigureAwait(false);

                AutomaticImportDocumentOutcome outcome;
                if (preparedDocResult.IsFailure)
                {
                    _logger.LogError(preparedDocResult.Error);
                    // A preparation failure is logged, and a rejection with reason
                    // DocumentPreparationFailed is sent for the request's message id.
                    outcome = await RecordFailureAsync(currentUser, AutomatedImportFailureReason.DocumentPreparationFailed, request.MetaData.MessageId,
                        cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    // Assigned before the import runs, so the attachments are still cleaned up if
                    // the import throws.
                    attachments = preparedDocResult.Value;
                    var importDocumentResult = await _executeDocumentImport
                        .ExecuteAsync(currentUser, new ThirdPartyContext(request.MetaData.Sender.ToolbarIdentifier), request.MetaData,
                            attachments, request.CodedDataItems, cancellationToken).ConfigureAwait(false);
                    // Any status other than Failure counts as success. The success report is sent,
                    // any error it returns is only logged, and the import's own outcome is
                    // returned unchanged.
                    if (importDocumentResult.Status == AutomaticImportDocumentStatus.Failure)
                    {
                        // When the import reports Failure without a reason, the rejection falls
                        // back to the generic Error reason.
                        outcome = await RecordFailureAsync(currentUser,
                            importDocumentResult.AutomatedImportFailureReason ?? AutomatedImportFailureReason.Error, request.MetaData.MessageId,
                            cancellationToken).ConfigureAwait(false);
                    }
                    else
                    {
                        (await _reportDocumentAutomaticImportSuccess.ExecuteAsync(currentUser, request.MetaData, cancellationToken)
                                .ConfigureAwait(false))
                            .TapError(error => _logger.LogError(error));
                        outcome = importDocumentResult;
                    }
                }

                return outcome;
            }
            catch (Exception ex)
            {
                // This path also catches exceptions thrown while sending a rejection or a success
                // report. The caller always gets Failure(Error) here, and no rejection is
                // attempted.
                exceptionDuringHandling = ex;
                _logger.LogError(exceptionDuringHandling, "unable to process instant message");
                return AutomaticImportDocumentOutcome.Failure(AutomatedImportFailureReason.Error);
            }
            finally
            {
                // Runs after the outcome has been chosen, on both the normal and the
                // caught-exception paths. A cleanup error is logged and does not alter the value
                // already being returned.
                if (attachments != null)
                {
                    (await _prepareDocumentForAutomaticImport
                            .CleanUpDocumentResourcesAsync(request.MetaData, attachments, cancellationToken).ConfigureAwait(false))
                        .TapError(error => _logger.LogError(error));
                }
            }
        }
    }

    /// <summary>
    /// Sends the rejection and logs a warning if it could not be delivered. Either way it returns
    /// Failure with the given reason, so the caller's outcome does not depend on whether the
    /// rejection reached the server.
    /// </summary>
    private async Task<AutomaticImportDocumentOutcome> RecordFailureAsync(ToolbarUserPrincipal currentUser,
        AutomatedImportFailureReason failureReason, MessageId messageId, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Sending rejection due to automatic import failure for message having id of `{MessageId}`, with reason of `{FailureReason}`",
            messageId, failureReason);
        var rejectRequest = new RejectAutomaticDocumentRequest(messageId, failureReason);
        var sendRejectionResult = await _reportAutomaticImportRejection.ExecuteAsync(currentUser, rejectRequest, cancellationToken)
            .ConfigureAwait(false);
        if (sendRejectionResult.IsFailure)
        {
            _logger.LogWarning("Unable to successfully send rejection for message having Id of `{MessageId}` due to error `{Error}`", messageId,
                sendRejectionResult.Error);
        }

        return AutomaticImportDocumentOutcome.Failure(failureReason);
    }
}
