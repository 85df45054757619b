using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Options;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.Integration.Tpp;

/// <summary>
/// A service for verifying a connection to a SystmOne API.
/// </summary>
public class SystmOneConnectionChecker : IVerifyLocalSystemConnection
{
    private readonly DesktopClientProxy _desktopClient;
    private readonly SystmOneConnectionDataFactory _connectionDataFactory;
    private readonly TppConnection _connection;
    private readonly IOptions<TppConfiguration> _options;

    /// <summary>
    /// Initializes a new instance of the <see cref="SystmOneConnectionChecker" /> class.
    /// </summary>
    /// <param name="desktopClient">The SystmOne client-side API proxy.</param>
    /// <param name="connectionDataFactory">A factory for connection data.</param>
    /// <param name="connection">A connection to invoke a local endpoint.</param>
    /// <param name="options">A service to supply <see cref="TppConfiguration"/>.</param>
    public SystmOneConnectionChecker(
        DesktopClientProxy desktopClient,
        SystmOneConnectionDataFactory connectionDataFactory,
        TppConnection connection,
        IOptions<TppConfiguration> options)
    {
        _desktopClient = desktopClient;
        _connectionDataFactory = connectionDataFactory;
        _connection = connection;
        _options = options;
    }

    /// <summary>
    /// Verifies the connection to SystmOne.
    /// </summary>
    /// <param name="cancellationToken">A token to cancel the operation.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public async Task<Result> VerifyConnectionAsync(CancellationToken cancellationToken)
    {
        // This overload checks only that the local port answers and needs no user or credentials.
        var localPortNumber = _options.Value.ClientPort;
        var result = await _connection.VerifyConnectionAsync(localPortNumber, cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <inheritdoc />
    public async Task<Result> VerifyConnectionAsync(ToolbarUserPrincipal user, ThirdPartyContext thirdPartyContext, CancellationToken cancellationToken)
    {
        // Unlike the parameterless check, this one uses the caller's third-party context when
        // requesting credentials.
        _ = Guard.Against.Null(user);
        _ = Guard.Against.Null(thirdPartyContext);

        var connectionDataResult = await _connectionDataFactory.GetConnectionDataAsync(thirdPartyContext, cancellationToken)
            .ConfigureAwait(false);
        if (connectionDataResult.IsFailure)
        {
            // A missing registration or missing credentials is returned as is, before any call to
            // the desktop client.
            return connectionDataResult;
        }

        // A successful organisation metadata call is taken as proof that the client accepts the
        // issued credentials for this user.
        var result = await _desktopClient.GetOrganisationMetaDataAsync(user, connectionDataResult.Value, cancellationToken)
            .ConfigureAwait(false);
        return result;
    }
}
