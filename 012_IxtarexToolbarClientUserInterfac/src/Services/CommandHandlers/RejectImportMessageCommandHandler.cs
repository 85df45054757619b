/*
 * Handles the command that rejects an incoming message. It passes the message id and the rejection
 * reason to the reject use case. On success it publishes a DownloadLatestMessagesCommand unless
 * the request is marked silent, and it returns a response with no error reason. On failure it
 * returns a response with the Unknown reason.
 */
using System.Threading;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Ixtarex.Toolbar.Client.UserInterface.Commands;
using Ixtarex.Toolbar.Client.UserInterface.Services.Messages;
using Ixtarex.Toolbar.Client.UseCases.RejectDocument;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.CommandHandlers;

public class RejectImportMessageCommandHandler : IRequestHandler<RejectImportMessageCommand, RejectImportMessageCommandResponse>
{
    public RejectImportMessageCommandHandler(
        RejectDocumentUseCase useCase,
        IMediator mediator,
        MessageStore messageStore,
        ILogger<RejectImportMessageCommandHandler> logger)
    {
        _useCase = Guard.Against.Null(useCase);
        _mediator = Guard.Against.Null(mediator);
        // A missing logger falls back to a no-op logger, while the use case and mediator throw on
        // null.
        _logger = logger ?? new NullLogger<RejectImportMessageCommandHandler>();
    }
    
    public async Task<RejectImportMessageCommandResponse> Handle(RejectImportMessageCommand request, CancellationToken cancellationToken)
    {
        var model = new RejectDocumentRequest(request.MessageId, request.Reason);
        Result outcome = await _useCase.ExecuteAsync(model, cancellationToken);

        if (outcome.IsSuccess)
        {
            // A silent rejection skips the message-list refresh, but the result is still reported
            // as success.
            if (!request.Silent)
            {
                await _mediator.Publish(new DownloadLatestMessagesCommand(), cancellationToken);
            }
            
            // A null error reason means the rejection succeeded.
            return new RejectImportMessageCommandResponse(null);
        }
        
        // Every failure is mapped to Unknown, and the use case's own error text is not passed on.
        return new RejectImportMessageCommandResponse(RejectMessageImportErrorReason.Unknown);
    }

    private readonly RejectDocumentUseCase _useCase;
    private readonly IMediator _mediator;
    private readonly ILogger<RejectImportMessageCommandHandler> _logger;
}
