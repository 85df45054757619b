using CSharpFunctionalExtensions;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Authentication;

/// <summary>
/// Validates the access token a widget's web page sent with a request.
/// </summary>
public interface IValidateApiAccessTokens
{
    Task<Result<ValidatedTokenResult>> ValidateTokenAsync(string token, Widget widget, Uri requestTokenSource, CancellationToken cancellationToken);
}
