using CSharpFunctionalExtensions;

namespace Ixtarex.Toolbar.Client.Registration.Storage;

/// <summary>
/// Defines a component which can be used to store credentials pertaining to the machine, such as key pairs used for authentication.
/// </summary>
public interface IStoreMachineCredentials
{
    /// <summary>
    /// Stores the <paramref name="credentials"/> provided using a component-specific
    /// method, the caller has no knowledge about how this content is stored
    /// and obtained later.
    ///
    /// Calling this function multiple times may or may not overwrite existing stored content,
    /// it depends on how the component chooses to store key pairs.
    ///
    /// The semantics around key pair rotations, length of key use and pretty much anything
    /// to do with significant time passing is not of concern to the caller of this function.
    /// There is no reading of files used to store the key pair outside this component.
    /// </summary>
    Task StoreAsync(MachineCredentials credentials, CancellationToken cancellationToken);

    /// <summary>
    /// Attempts to retrieve an existing stored <see cref="MachineCredentials"/> instance
    /// by calling into an implementation-specific storage mechanism.
    ///
    /// If the operation succeeded, the <see cref="Maybe{T}"/> instance will contain a value.
    ///
    /// The returned key has no traits, by which we mean that the caller cannot know how old the key is,
    /// or how it was generated.
    /// </summary>
    Task<Maybe<MachineCredentials>> GetAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Clears (deletes) any stored content that was previously stored using a call to <see cref="StoreAsync"/>
    /// by calling into an implementation-specific storage mechanism.
    /// </summary>
    Task ClearAsync(CancellationToken cancellationToken);
}
