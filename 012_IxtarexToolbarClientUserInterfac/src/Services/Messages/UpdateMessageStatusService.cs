/*
 * Reports the outcome of document imports and rejections to the server by setting the status of
 * the originating message. Manual and automatic imports both mark the message Completed. A user
 * rejection marks it Rejected with the reason as the comment, and an automatic rejection also adds
 * the auto-import sub-status. Each path builds a status request and sends it through one shared
 * method that logs before and after the call and returns the server's result unchanged.
 */
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Services.Server;
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;
using Ixtarex.Toolbar.Client.UseCases.RejectDocument;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

public class UpdateMessageStatusService : IReportDocumentImportSuccess, IReportDocumentRejection, IReportDocumentAutomaticImportSuccess, IReportAutomaticDocumentImportRejection
{
    private readonly ILogger<UpdateMessageStatusService> _logger;
    private readonly IServerCommunications _serverCommunications;

    public UpdateMessageStatusService(IServerCommunications serverCommunications, ILogger<UpdateMessageStatusService> logger)
    {
        _serverCommunications = Ardalis.GuardClauses.Guard.Against.Null(serverCommunications);
        // A null logger is replaced with a no-op logger, so logging calls never need a null check.
        _logger = logger ?? new NullLogger<UpdateMessageStatusService>();
    }

    public async Task<Result> ExecuteAsync(ToolbarUserPrincipal? user, ImportDocumentMetaData requestMetaData, CancellationToken cancellationToken)
    {
        var message = new SetMessageStatusRequest(requestMetaData.MessageId, MessageStatus.Completed);
        return await SetMessageStatusOnServer(user, message, cancellationToken).ConfigureAwait(false);
    }

    public async Task<Result> ExecuteAsync(ToolbarUserPrincipal? user, AutomaticImportDocumentMetaData requestMetaData, CancellationToken cancellationToken)
    {
        var message = new SetMessageStatusRequest(requestMetaData.MessageId, MessageStatus.Completed);
        return await SetMessageStatusOnServer(user, message, cancellationToken).ConfigureAwait(false);
    }

    public async Task<Result> ExecuteAsync(ToolbarUserPrincipal? user, RejectDocumentRequest rejectDocumentRequest, CancellationToken cancellationToken)
    {
        // A missing reason becomes the default value of its type and is sent as the comment.
        var rejectionReason = rejectDocumentRequest.Reason.GetValueOrDefault();

        var message = new SetMessageStatusRequest(rejectDocumentRequest.MessageId, MessageStatus.Rejected, Comment: rejectionReason);
        return await SetMessageStatusOnServer(user, message, cancellationToken).ConfigureAwait(false);
    }

    public async Task<Result> ExecuteAsync(ToolbarUserPrincipal? user, RejectAutomaticDocumentRequest rejectAutomaticDocumentRequest, CancellationToken cancellationToken)
    {
        // The automatic rejection reason is sent as its ToString text.
        var rejectionReason = rejectAutomaticDocumentRequest.Reason.ToString();

        // An automatic rejection is reported as a rejection with the auto-import
        // sub-status, so the server can tell it apart from a user rejection.
        var message = new SetMessageStatusRequest(rejectAutomaticDocumentRequest.MessageId, MessageStatus.Rejected, MessageSubStatus.AutoImport, Comment: rejectionReason);
        return await SetMessageStatusOnServer(user, message, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The user may be null; it is passed to the server call as is.
    /// </summary>
    private async Task<Result> SetMessageStatusOnServer(ToolbarUserPrincipal? user, SetMessageStatusRequest request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Setting status of message with id `{MessageId}` on server to the status of `{MessageStatus}` and sub-status `{MessageSubStatus}`", request.MessageId, request.Status, request.SubStatus);
        // The server's Result is returned to the caller without retry or translation.
        var result = await _serverCommunications.SetMessageStatusAsync(user, request, cancellationToken).ConfigureAwait(false);
        _logger.LogInformation("Set status of message with ID {MessageId} on server completed with status {IsSuccess}", request.MessageId, result.IsSuccess);
        return result;
    }
}
