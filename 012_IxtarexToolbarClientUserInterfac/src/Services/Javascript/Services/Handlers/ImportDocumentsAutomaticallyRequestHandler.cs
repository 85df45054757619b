/*
 * Runs an automatic document import for a message named by a widget. It fetches that message from
 * the server for the current user, turns it into an import model, and runs the automatic import
 * use case. If the fetch fails, the reply is a generic internal error. If the import fails, the
 * error message depends on the failure reason. Any other outcome gets a success reply carrying the
 * use case's optional user-facing message.
 */
#region

using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Services.Server;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;
using Ixtarex.Toolbar.Client.UserInterface.Services.InstantMessaging;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiRequestMessages;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiResponseMessages;

#endregion

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Handlers;

public class ImportDocumentsAutomaticallyRequestHandler : IHandleAuthenticatedApiRequestMessages {
    private IServerCommunications          _serverCommunications;
    private AutomaticImportDocumentUseCase _useCase;

    public ImportDocumentsAutomaticallyRequestHandler(IServerCommunications             serverCommunications,
                                                      AutomaticImportDocumentUseCase    useCase) {
        _serverCommunications = serverCommunications;
        _useCase              = useCase;
    }

    public bool Accepts(ApiRequestMessageBase requestMessage) {
        return requestMessage is ApiImportDocumentsAutomaticallyRequest;
    }

    public async Task<ApiResponseMessageBase?> HandleAsync(
        ApiRequestMessageBase             request,
        ApiMessageContext                 context,
        ToolbarUserPrincipal              user,
        CancellationToken                 cancellationToken) {
        // Relies on Accepts having matched ApiImportDocumentsAutomaticallyRequest first, which is
        // how RequestHandlerFactory selects this handler.
        var importSpecificRequest = request.As<ApiImportDocumentsAutomaticallyRequest>();

        var pendingMessageResult
            = await _serverCommunications.GetMessageByIdAsync(user,
                                                              importSpecificRequest.MessageId,
                                                              cancellationToken)
                                         .ConfigureAwait(false);

        // The server's error text is dropped here; the widget sees only the generic internal-error
        // reply.
        if (pendingMessageResult.IsFailure) {
            return ApiErrorResponseFactory.CreateDownloadDocumentFailure(request);
        }

        var model = InstantMessageDownloadService.CreateImportModel(pendingMessageResult.Value);

        var importResult = await _useCase.ExecuteAsync(model, cancellationToken).ConfigureAwait(false);

        if (importResult.Status == AutomaticImportDocumentStatus.Failure) {
            // Any status other than Failure counts as success. On Failure the code assumes the use
            // case set a reason, because the ! and .Value both expect one to be present.
            return ApiErrorResponseFactory.CreateAutomaticImportFailureResponse(request,
                                                                                importResult.AutomatedImportFailureReason!
                                                                                             .Value);
        }

        // UserFacingMessage may be null; it is passed on as is.
        return new ApiImportDocumentsAutomaticallyResponse
               {
                   RequestId = request.RequestId,
                   UserFacingMessage = importResult.UserFacingMessage,
               };
    }
}
