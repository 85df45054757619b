/*
 * Answers a widget's connection request once the toolbar user is known. It asks the local system
 * to confirm a connection for that user and for the widget's third party. On success it sends the
 * request's token back with the expiry held in the message context. On failure it replies with a
 * local-system-connection error that carries the check's failure text. RequestHandlerFactory sends
 * ApiConnectionRequest messages here.
 */
#region

using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiRequestMessages;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiResponseMessages;

#endregion

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Handlers;

public class AuthenticatedApiConnectionRequestHandler : IHandleAuthenticatedApiRequestMessages {
    private IVerifyLocalSystemConnection _localSystemConnection;


    public AuthenticatedApiConnectionRequestHandler(IVerifyLocalSystemConnection localSystemConnection) {
        _localSystemConnection = localSystemConnection;
    }

    public bool Accepts(ApiRequestMessageBase requestMessage) {
        return requestMessage is ApiConnectionRequest;
    }

    public async Task<ApiResponseMessageBase?> HandleAsync(
        ApiRequestMessageBase             request,
        ApiMessageContext                 context,
        ToolbarUserPrincipal              user,
        CancellationToken                 cancellationToken) {
        // The third party is taken from the widget in the context, not from anything in the
        // request body.
        var thirdPartyAssociatedWithWidget = new ThirdPartyContext(context.Widget.ThirdParty.Value);

        var connectionVerificationResult
            = await _localSystemConnection.VerifyConnectionAsync(user, thirdPartyAssociatedWithWidget, cancellationToken)
                                          .ConfigureAwait(false);

        ApiResponseMessageBase responseMessage;

        if (connectionVerificationResult.IsSuccess) {
            // The token sent back is the one the widget supplied, not a new one. The expiry comes
            // from the context.
            responseMessage = new ApiConnectionResponse
                              {
                                  RequestId   = request.RequestId,
                                  AccessToken = request.Token,
                                  ExpiresAt   = context.Expiry,
                              };
        }
        else {
            // Only reached on failure, which satisfies the factory's guard that the Result must be
            // a failure.
            responseMessage = ApiErrorResponseFactory.CreateLocalSystemConnectionError(request,
                                                                                       connectionVerificationResult);
        }

        return responseMessage;
    }
}
