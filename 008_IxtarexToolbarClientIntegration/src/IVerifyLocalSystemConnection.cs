using CSharpFunctionalExtensions;

using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.Integration;

/// <summary>
/// Allows verifying connectivity/establishing a connection to the 3rd party service/system.
/// </summary>
public interface IVerifyLocalSystemConnection
{
    /// <summary>
    /// Establish whether the connection parameters (host, port, credentials etc) are valid or not
    /// </summary>
    Task<Result> VerifyConnectionAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Checks the connection as a particular user and third party, where per-user credentials or
    /// context affect access.
    /// </summary>
    Task<Result> VerifyConnectionAsync(ToolbarUserPrincipal user, ThirdPartyContext thirdPartyContext, CancellationToken cancellationToken);
}
