using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiRequestMessages;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiResponseMessages;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Handlers;

/// <summary>
/// Handles the request messages it accepts, once the request's access token has been validated.
/// </summary>
public interface IHandleAuthenticatedApiRequestMessages
{
    bool Accepts(ApiRequestMessageBase requestMessage);

    Task<ApiResponseMessageBase?> HandleAsync(ApiRequestMessageBase request, ApiMessageContext context, ToolbarUserPrincipal user, CancellationToken cancellationToken);
}
