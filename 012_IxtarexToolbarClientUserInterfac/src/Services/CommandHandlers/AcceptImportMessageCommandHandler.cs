/*
 * Handles the command that accepts an incoming message for import into a local patient record. It
 * looks the message up in the shared MessageStore by id, falls back to the copy carried on the
 * request, and stops with a user-facing failure when there is no message or no attachment.
 * Otherwise it maps the message, its attachments and its coded data into an import request and
 * runs the import use case. On a successful outcome it publishes a DownloadLatestMessagesCommand
 * through the mediator so the message list is refreshed. The use case's outcome is always wrapped
 * and returned as is.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Ixtarex.Toolbar.Client.UserInterface.Commands;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.Services.Messages;
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.CommandHandlers;

public class AcceptImportMessageCommandHandler
    : IRequestHandler<AcceptImportMessageCommand, AcceptImportMessageCommandResponse>
{
    public AcceptImportMessageCommandHandler(
        ImportDocumentUseCase useCase,
        IMediator mediator,
        MessageStore messageStore,
        UserMessages userMessages,
        ILogger<AcceptImportMessageCommandHandler> logger
        )
    {
        _useCase = Guard.Against.Null(useCase);
        _mediator = Guard.Against.Null(mediator);
        _messageStore = Guard.Against.Null(messageStore);
        _userMessages = Guard.Against.Null(userMessages);
        // A missing logger falls back to a no-op logger, while every other dependency throws on
        // null.
        _logger = logger ?? new NullLogger<AcceptImportMessageCommandHandler>();
    }
    
    public async Task<AcceptImportMessageCommandResponse> Handle(AcceptImportMessageCommand request,
        CancellationToken cancellationToken)
    {
        // The store returns a Maybe, so an unknown or expired id yields no value rather than
        // throwing.
        Maybe<AvailableMessage> message = _messageStore.GetById(request.MessageId);
        if (message.HasNoValue)
        {
            _logger.LogInformation("No message found for request {Request}, it may have expired. Using the original message instead.", request.MessageId);
            // Maybe.From on a null reference yields an empty Maybe, so a request without an
            // original message still reaches the not-found check below.
            message = Maybe<AvailableMessage>.From(request.OriginalMessage);
        }
        
        if (message.HasNoValue)
        {
            return new AcceptImportMessageCommandResponse(ImportDocumentOutcome.Failure(
                    _userMessages.GetMessage(AcceptMessageImportErrorReason.MessageNotFound)));
        }

        // An empty attachment collection ends the command with AttachmentNotFound, and the use
        // case is never called.
        ICollection<AvailableAttachment> attachments = message.Value.Attachments;
        if (!attachments.Any())
        {
            return new AcceptImportMessageCommandResponse(ImportDocumentOutcome.Failure(
                _userMessages.GetMessage(AcceptMessageImportErrorReason.AttachmentNotFound)));
        }
        
        // Coded data items are not checked: an empty collection is passed on and produces an empty
        // detail list.
        ICollection<AvailableCodedDataItem> codedDataItems = message.Value.CodedDataItems;
        
        // The patient identifier comes from the request, not from the message, so the caller
        // decides which local record receives the document.
        ImportDocumentRequest import = CreateImportModel(message.Value, attachments, codedDataItems, request.PatientIdentifier);
        ImportDocumentOutcome importResult = await _useCase.ExecuteAsync(import, cancellationToken);

        // Only the two success statuses (Success, and UserActionRequired, which the use case also
        // counts as success) trigger a refresh; any other status returns the outcome without
        // republishing.
        switch (importResult.Status)
        {
            case ImportDocumentStatus.Success:
            case ImportDocumentStatus.UserActionRequired:
                await _mediator.Publish(new DownloadLatestMessagesCommand(), cancellationToken);
                break;
        }

        return new AcceptImportMessageCommandResponse(importResult);
    }

    /// <summary>
    /// Builds the import request from a message. Metadata copies the message's date, id, sender,
    /// topic and summary and adds the given patient identifier. Each attachment and each coded item
    /// becomes one detail record in the original order, and ToList materialises both lists once so
    /// the use case gets fixed collections.
    /// </summary>
    private static ImportDocumentRequest CreateImportModel(AvailableMessage message, IEnumerable<AvailableAttachment> attachments, IEnumerable<AvailableCodedDataItem> codedDataItems, LocalPatientInstanceId patientIdentifier)
    {
        ImportDocumentMetaData metaData = new ImportDocumentMetaData(message.EffectiveDateTime
            , message.Id
            , patientIdentifier
            , new Sender(message.SenderName, message.SenderId)
            , message.Topic
            , message.SummaryText);
        
        var attachmentsModel = attachments.Select(attachment => new AttachmentDetails(attachment.Id
                        , attachment.MimeType
                        , attachment.FileName
                        , attachment.DownloadLocation))
            .ToList();

        List<CodedDataItemDetail> codedDataItemModel = codedDataItems.Select(c => new CodedDataItemDetail(c.Code, c.Value, c.Units, c.AdditionalText)).ToList();
        
        
        ImportDocumentRequest import = new ImportDocumentRequest(metaData
            , attachmentsModel
            , codedDataItemModel
            );
        return import;
    }

    private readonly ImportDocumentUseCase _useCase;
    private readonly IMediator _mediator;
    private readonly MessageStore _messageStore;
    private readonly ILogger<AcceptImportMessageCommandHandler> _logger;
    private readonly UserMessages _userMessages;
}
