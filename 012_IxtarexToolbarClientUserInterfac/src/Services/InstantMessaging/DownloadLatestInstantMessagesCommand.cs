/*
 * Fetches pending instant messages for the logged-in user and tries to import each one
 * automatically into a patient record. Handle gets the user principal and downloads up to
 * MaximumListSize messages through IServerCommunications. It passes a successful, non-empty result
 * on to ProcessDownloads. For each message, the sender's id is checked as a supported system
 * supplier: unsupported senders are rejected, and the others are turned into an
 * AutomaticImportDocumentRequest and run through AutomaticImportDocumentUseCase. The outcome is
 * reported by publishing a success or failure event through the mediator, but only when the
 * message's subject carries a patient identifier.
 */
namespace Ixtarex.Toolbar.Client.UserInterface.Services.InstantMessaging;

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;

using Ardalis.GuardClauses;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CSharpFunctionalExtensions;

using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Services.Server;
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;
using Ixtarex.Toolbar.Client.UserInterface.Events;
using Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

/// <summary>
/// A mediatr notification command to request a retrieval of the latest instant messages from the communications server.
/// </summary>
public record DownloadLatestInstantMessagesCommand : INotification
{ }

/// <summary>
/// A mediatr notification command handler that supports the request of instant messages to retrieve, and begin processing and importing
/// of the retrieved messages following a request received from whichever mediator is publishing DownloadLatestInstantMessagesCommand requests.
/// When sent this command will cause the download of the latest instant messages from the cloud and if the supplier credentials
/// exist for the sender of the instant message, it will attempt to import each of the instant messages into the users open patient instance as an incoming document.
/// </summary>
public class InstantMessageDownloadService : INotificationHandler<DownloadLatestInstantMessagesCommand>
{
    private readonly ILoggedInUserStore _userPrincipalProvider;
    private readonly IServerCommunications _serverCommunications;
    private readonly IOptions<InstantMessagingConfiguration> _options;
    private readonly IVerifySupportedSystemSupplier _credentialsChecker;
    private readonly AutomaticImportDocumentUseCase _useCase;
    private readonly IMediator _mediator;
    private readonly ILogger<InstantMessageDownloadService> _logger;
    /// <summary>
    /// Each of the seven dependencies goes through Guard.Against.Null, which throws if it is null,
    /// so construction fails early rather than at the first use.
    /// </summary>
    public InstantMessageDownloadService(
        ILoggedInUserStore userPrincipalProvider,
        IServerCommunications serverCommunications,
        AutomaticImportDocumentUseCase useCase,
        IOptions<InstantMessagingConfiguration> options,
        IVerifySupportedSystemSupplier credentialsChecker,
        IMediator mediator,
        ILogger<InstantMessageDownloadService> logger)
    {
        _userPrincipalProvider = Guard.Against.Null(userPrincipalProvider);
        _serverCommunications = Guard.Against.Null(serverCommunications);
        _options = Guard.Against.Null(options);
        _credentialsChecker = Guard.Against.Null(credentialsChecker);
        _useCase = Guard.Against.Null(useCase);
        _mediator = Guard.Against.Null(mediator);
        _logger = Guard.Against.Null(logger);
    }
    /// <summary>
    /// A missing user or a failed download is logged and ends the call quietly. Exceptions from the
    /// server call, the credential check, the import or an event publish are not caught here and
    /// reach whoever awaited Publish.
    /// </summary>
    public async Task Handle(DownloadLatestInstantMessagesCommand notification, CancellationToken cancellationToken)
    {
        this._logger.LogInformation("Starting download of instant messages from the remote server");

        // The user is read again here, so if the user logs out between the polling loop's check
        // and this call, the handler returns without contacting the server.
        var userPrincipalResult = this._userPrincipalProvider.GetUserPrincipal();
        if (userPrincipalResult.IsFailure)
        {
            this._logger.LogInformation("Aborting download of instant messages as no current user is present");
            return;
        }

        var messages = await this.DownloadInstantMessagesFromServerAsync(userPrincipalResult.Value, cancellationToken).ConfigureAwait(false);

        await this.ProcessDownloadResult(messages, cancellationToken).ConfigureAwait(false);

        this._logger.LogInformation("Completed download of instant messages from the remote server");
    }

    /// <summary>
    /// This method is not async. Both early exits return a completed task, and the non-empty case
    /// returns the ProcessDownloads task directly, so its exceptions surface when Handle awaits it.
    /// </summary>
    private Task ProcessDownloadResult(Result<PendingMessageResponse> messages, CancellationToken cancellationToken)
    {
        if (messages.IsFailure)
        {
            this._logger.LogWarning("Failed to download messages from server, reason is {error}", messages.Error);
            return Task.CompletedTask;
        }

        // The sequence is materialised once so that the Count check and the later foreach do not
        // enumerate PendingMessages twice.
        var pendingMessages = messages.Value.PendingMessages.ToList();

        if (pendingMessages.Count == 0)
        {
            this._logger.LogDebug("No instant messages were retrieved from server, so there is nothing to be automatically imported at this time");
            return Task.CompletedTask;
        }

        return this.ProcessDownloads(pendingMessages, cancellationToken);
    }

    /// <summary>
    /// Messages are handled one at a time, in the order the server returned them. An exception at
    /// any step stops the loop, and the remaining messages in this batch are not processed.
    /// </summary>
    private async Task ProcessDownloads(List<PendingMessage> messages, CancellationToken cancellationToken)
    {
        foreach (var message in messages)
        {
            var thirdPartyContext = new ThirdPartyContext(message.Sender.Id.Value);

            var credentialsExist = await this._credentialsChecker.VerifySupportedSystemSupplierAsync(thirdPartyContext, cancellationToken).ConfigureAwait(false);
            if (!credentialsExist)
            {
                this._logger.LogWarning("Rejecting message {MessageId} as no credentials exist for sender {SenderId}", message.MessageId, message.Sender.Id.Value);
                // A sender without credentials is reported through the same failure event as a
                // failed import. The continue then skips the import entirely.
                await this.SendAutomaticImportFailureNotification(message).ConfigureAwait(false);
                continue;
            }

            var attachmentIds = message.Attachments.Select(a => a.Id);
            this._logger.LogDebug("User credentials exist, about to process instant message having id {messageId} for attachment with ids of {attachmentIds}", message.MessageId, string.Join(", ", attachmentIds));
            var importModel = CreateImportModel(message);
            var importResult = await this._useCase.ExecuteAsync(importModel, cancellationToken).ConfigureAwait(false);
            this._logger.LogDebug("Automatic import process finished with result of {result}", importResult.Status);
            // Each import status maps to exactly one notification, and the notification is awaited
            // before the next message is started.
            switch (importResult.Status)
            {
                case AutomaticImportDocumentStatus.Success:
                    await this.SendAutomaticImportSuccessNotification(message).ConfigureAwait(false);
                    break;
                case AutomaticImportDocumentStatus.Failure:
                    await this.SendAutomaticImportFailureNotification(message).ConfigureAwait(false);
                    break;
                // UserActionRequired is reported through the success event, with the use case's
                // UserFacingMessage attached to it.
                case AutomaticImportDocumentStatus.UserActionRequired:
                    await this.SendAutomaticImportSuccessNotification(message, importResult.UserFacingMessage).ConfigureAwait(false);
                    break;
                // Any status not listed above throws, which also abandons the rest of the batch.
                default:
                    throw new ArgumentOutOfRangeException($"Unknown {nameof(AutomaticImportDocumentStatus)} `{importResult.Status}`");
            }
        }
    }

    /// <summary>
    /// Copies a downloaded message into the use case's request shape: metadata, one
    /// AttachmentDetails per attachment using its self link href, and any coded data items. The
    /// subject id goes through MapPatientIdentifier, so a missing subject id becomes None rather
    /// than an error.
    /// </summary>
    internal static AutomaticImportDocumentRequest CreateImportModel(PendingMessage pendingMessage)
    {
        var effectiveDate = pendingMessage.EffectiveTime;
        var messageId = new MessageId(pendingMessage.MessageId);
        var subjectId = MapPatientIdentifier(pendingMessage.Subject.Id);
        var sender = new Ixtarex.Toolbar.Client.UseCases.ImportDocument.Sender(pendingMessage.Sender.Name, pendingMessage.Sender.Id.Value);
        var topic = new MessageTopic(pendingMessage.Topic);
        // If the body or its content is missing, the ?? below turns it into Maybe<string>.None.
        // Otherwise the string converts implicitly into a Maybe that holds a value.
        var body = pendingMessage.Body?.Content;

        var model = new AutomaticImportDocumentMetaData(effectiveDate, messageId, subjectId, sender, topic, body ?? Maybe<string>.None);

        var attachments = pendingMessage.Attachments.Select((Attachment attachment) =>
            new AttachmentDetails(
                new AttachmentId(attachment.Id),
                attachment.MimeType,
                attachment.FileName,
                attachment._links.Self.Href)
        ).ToList();

        // A null CodedDataItems and an empty one both produce an empty list, so the request
        // receives a list rather than null.
        var codedDataItems = pendingMessage.CodedDataItems is not null && pendingMessage.CodedDataItems.Any()
            ? pendingMessage.CodedDataItems.Select(c =>
                new CodedDataItemDetail(
                    c.Code,
                    c.Value,
                    c.Units,
                    c.AdditionalText)).ToList()
            : [];

        var result = new AutomaticImportDocumentRequest(model, attachments, codedDataItems);
        return result;
    }

    /// <summary>
    /// MaximumListSize (20 by default) caps how many messages this call asks for. The returned
    /// Result is passed on unchanged, and a failure is logged later by ProcessDownloadResult.
    /// </summary>
    private async Task<Result<PendingMessageResponse>> DownloadInstantMessagesFromServerAsync(ToolbarUserPrincipal user, CancellationToken cancellationToken)
    {
        this._logger.LogInformation("Download of instant messages continuation as user session id is present");
        var downloadResult = await this._serverCommunications.GetInstantMessagesAsync(user, this._options.Value.MaximumListSize, cancellationToken).ConfigureAwait(false);

        this._logger.LogInformation("Download of instant messages from server completed with success status {IsSuccess}", downloadResult.IsSuccess);
        return downloadResult;
    }

    /// <summary>
    /// All three Send methods follow the same pattern. An event is published only when the subject
    /// has a patient identifier; otherwise nothing is sent and the outcome is left unreported.
    /// </summary>
    private async Task SendAutomaticImportSuccessNotification(PendingMessage pendingMessage)
    {
        var maybeLocalPatientInstanceId = GetLocalPatientInstanceFromMessage(pendingMessage);
        if (maybeLocalPatientInstanceId.HasValue)
        {
            var message = new AvailableMessage(pendingMessage);
            var notification = new PreApprovedMessageImportedIntoPatientRecordEvent(message, new LocalPatientInstance(maybeLocalPatientInstanceId.Value));
            await this._mediator.Publish(notification);
        }
    }

    /// <summary>
    /// This overload serves the UserActionRequired case. It publishes the same success event but
    /// adds the text the use case returned for the user.
    /// </summary>
    private async Task SendAutomaticImportSuccessNotification(PendingMessage pendingMessage, string userFacingMessage)
    {
        var maybeLocalPatientInstanceId = GetLocalPatientInstanceFromMessage(pendingMessage);
        if (maybeLocalPatientInstanceId.HasValue)
        {
            var message = new AvailableMessage(pendingMessage);
            var notification = new PreApprovedMessageImportedIntoPatientRecordEvent(message, new LocalPatientInstance(maybeLocalPatientInstanceId.Value), userFacingMessage);
            await this._mediator.Publish(notification);
        }
    }

    /// <summary>
    /// This is used both when the sender has no credentials and when the import reports Failure.
    /// </summary>
    private async Task SendAutomaticImportFailureNotification(PendingMessage pendingMessage)
    {
        var maybeLocalPatientInstanceId = GetLocalPatientInstanceFromMessage(pendingMessage);
        if (maybeLocalPatientInstanceId.HasValue)
        {
            var message = new AvailableMessage(pendingMessage);
            var notification = new PreApprovedMessageImportedIntoPatientRecordFailureEvent(message, new LocalPatientInstance(maybeLocalPatientInstanceId.Value));
            await this._mediator.Publish(notification);
        }
    }

    /// <summary>
    /// For example, a subject id with type "verifiednhsnumber" and value X gives a
    /// LocalPatientInstanceId of (X, "NhsNumber"), and any other type gives (X, "Unknown"). The
    /// second part comes from the enum's ToString, so renaming an enum member changes that string.
    /// </summary>
    private static Maybe<LocalPatientInstanceId> GetLocalPatientInstanceFromMessage(PendingMessage pendingMessage)
    {
        var patientIdentifier = MapPatientIdentifier(pendingMessage.Subject.Id);
        if (!patientIdentifier.HasValue)
        {
            return Maybe<LocalPatientInstanceId>.None;
        }

        var result = new LocalPatientInstanceId(patientIdentifier.Value.Value, patientIdentifier.Value.Type.ToString());
        return result;
    }

    /// <summary>
    /// Both CreateImportModel and GetLocalPatientInstanceFromMessage use this method, so the import
    /// and the notification see the same identifier for a message. A null source means the message
    /// has no subject id.
    /// </summary>
    private static Maybe<ExternalPatientIdentifier> MapPatientIdentifier(Id? source)
    {
        if (source is null)
        {
            return Maybe<ExternalPatientIdentifier>.None;
        }

        // Only the type "VerifiedNhsNumber", in any letter case, maps to NhsNumber; every other type
        // keeps its value but becomes Unknown.
        var type = string.Equals(source.Type, "VerifiedNhsNumber", StringComparison.OrdinalIgnoreCase)
            ? ExternalPatientIdentifierType.NhsNumber
            : ExternalPatientIdentifierType.Unknown;

        var result = new ExternalPatientIdentifier(source.Value, type);
        return result;
    }
}
