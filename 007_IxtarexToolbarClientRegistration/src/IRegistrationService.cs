using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Registration.Storage;
using Ixtarex.Toolbar.Client.Registration.Web;

namespace Ixtarex.Toolbar.Client.Registration;

/// <summary>
/// A component which can be used to register a new client with a given service plane.
/// </summary>
public interface IRegistrationService
{
    /// <summary>
    /// Starts the registration process using the form validation instance provided.
    /// </summary>
    Task<Result> RegisterAsync(RegistrationRequest request, CancellationToken cancellationToken);

    /// <summary>
    /// Gets a value indicating whether this machine has been registered from this component.
    /// </summary>
    Task<bool> IsRegisteredAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Clears out any registration tied to this machine.
    /// </summary>
    Task RemoveRegistrationAsync(CancellationToken cancellation);

    /// <summary>
    /// Gets the details that have previously been captured for the current machine during the device flow registration journey.
    /// </summary>
    Task<Maybe<MachineCredentials>> GetMachineCredentialsAsync(CancellationToken cancellation);
}
