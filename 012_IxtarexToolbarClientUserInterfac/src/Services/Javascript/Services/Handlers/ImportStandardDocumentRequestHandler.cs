/*
 * Handles a widget's request to import a standard document without returning an import result. It
 * fetches the named message from the server for the user, wraps it as an AvailableMessage, and
 * publishes a MessageSelectedForPreviewEvent through MediatR. Whatever handles that event takes
 * over from there. Only a fetch failure produces a reply, which is the generic internal error.
 */
#region

using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Services.Server;
using Ixtarex.Toolbar.Client.UserInterface.Events;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiRequestMessages;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiResponseMessages;
using Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

#endregion

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Handlers;

public class ImportStandardDocumentRequestHandler : IHandleAuthenticatedApiRequestMessages {
    private IServerCommunications _serverCommunications;
    private IMediator _mediator;

    public ImportStandardDocumentRequestHandler(IServerCommunications serverCommunications, IMediator mediator) {
        _serverCommunications = serverCommunications;
        _mediator = mediator;
    }

    public bool Accepts(ApiRequestMessageBase requestMessage) {
        return requestMessage is ApiImportStandardDocumentsRequest;
    }

    public async Task<ApiResponseMessageBase?> HandleAsync(ApiRequestMessageBase request,
                                                           ApiMessageContext context,
                                                           ToolbarUserPrincipal user,
                                                           CancellationToken cancellationToken) {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(user);

        // Relies on Accepts having matched ApiImportStandardDocumentsRequest, as
        // RequestHandlerFactory checks before calling.
        var importSpecificRequest = request.As<ApiImportStandardDocumentsRequest>();

        var pendingMessageResult
            = await _serverCommunications.GetMessageByIdAsync(user,
                                                              importSpecificRequest.MessageId,
                                                              cancellationToken)
                                         .ConfigureAwait(false);

        if (pendingMessageResult.IsFailure) {
            return ApiErrorResponseFactory.CreateDownloadDocumentFailure(request);
        }

        var openPreviewModal
            = new MessageSelectedForPreviewEvent(new AvailableMessage(pendingMessageResult.Value));

        // Publish waits for the event's notification handlers, so an exception thrown by one of
        // them comes out of this method.
        await _mediator.Publish(openPreviewModal, cancellationToken)
                       .ConfigureAwait(false);

        // On success no reply object is returned; the work continues through the published event
        // instead of through an answer to this request.
        return null;
    }
}
