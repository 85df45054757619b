using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using FluentValidation;
using Ixtarex.Toolbar.Client.Registration.Storage;
using Ixtarex.Toolbar.Client.Registration.Web;

namespace Ixtarex.Toolbar.Client.Registration;

/// <summary>
/// A component which can be used to register a new client with a given service plane.
/// </summary>
public class RegistrationService : IRegistrationService
{
    /// <summary>
    /// Credentials are written before the server call so a restart mid-registration still has the
    /// key; they are cleared again if that call fails.
    /// </summary>
    private readonly IStoreMachineCredentials _keyStore;
    private readonly RegistrationWebClient _webServerProxy;
    private readonly IValidator<RegistrationRequest> _validator = new RegistrationRequestValidator();

    public RegistrationService(RegistrationWebClient webServerProxy, IStoreMachineCredentials keyStore)
    {
        this._webServerProxy = Guard.Against.Null(webServerProxy);
        this._keyStore = Guard.Against.Null(keyStore);
    }

    /// <summary>
    /// Starts the registration process using the form validation instance provided.
    /// </summary>
    public async Task<Result> RegisterAsync(RegistrationRequest request, CancellationToken cancellationToken)
    {
        Guard.Against.Null(request);
        // Throws ValidationException for empty Key1, Key2 or OrganisationCode before any key is
        // generated or anything is written to disk.
        Guard.Against.Invalid(request, this._validator);

        // Constructs a new key pair unique to this machine
        // used for machine authentication from now onwards
        var keyPair = PublicPrivateKeyPair.CreateNew();
        // ClientId is generated locally and sent to the server, so the stored id and the server's
        // record agree without a round trip.
        var id = Guid.NewGuid().ToString();

        var machineCredentials = new MachineCredentials(keyPair, id, request.OrganisationCode);

        // Initial request storage to have something to work with after restarts
        // with the caveat that we don't want to keep records if something fails
        await this._keyStore.StoreAsync(machineCredentials, cancellationToken).ConfigureAwait(false);

        // Any exception from building or sending the request, including cancellation, reaches the
        // catch below.
        try
        {
            var registrationRequest = new RegisterClientRequestModel
            {
                Key1 = request.Key1,
                Key2 = request.Key2,
                MachineName = Environment.MachineName,
                OrganisationIdentifier = request.OrganisationCode,
                LocalIdentifier = keyPair.GetThumbprint(),
                PublicKey = keyPair.ToRegistrationPublicKey(),
                ClientId = id,
            };

            await this._webServerProxy.SendAsync(registrationRequest, cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            // There was a failure during registration so remove any stored credentials
            await this._keyStore.ClearAsync(default).ConfigureAwait(false);

            // Failures are rethrown rather than returned as a failed Result, so callers must
            // handle exceptions; the only returned Result is success.
            throw;
        }

        return Result.Success();
    }

    /// <summary>
    /// Gets a value indicating whether this machine has been registered from this component.
    /// </summary>
    public async Task<bool> IsRegisteredAsync(CancellationToken cancellationToken)
    {
        var machineCredentials = await this._keyStore.GetAsync(cancellationToken).ConfigureAwait(false);

        return machineCredentials.HasValue;
    }

    /// <summary>
    /// Clears out any registration tied to this machine.
    /// </summary>
    public async Task RemoveRegistrationAsync(CancellationToken cancellation)
    {
        await this._keyStore.ClearAsync(cancellation).ConfigureAwait(false);
    }

    /// <summary>
    /// Gets the details that have previously been captured for the current machine during the device flow registration journey.
    /// </summary>
    public async Task<Maybe<MachineCredentials>> GetMachineCredentialsAsync(CancellationToken cancellation)
    {
        var machineCredentials = await this._keyStore.GetAsync(cancellation).ConfigureAwait(false);

        return machineCredentials;
    }
}
