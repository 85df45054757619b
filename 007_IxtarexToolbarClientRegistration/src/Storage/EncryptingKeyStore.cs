/*
 * Keeps one set of machine credentials in a single file inside the given directory, encrypted with
 * Windows DPAPI at machine scope. StoreAsync turns the credentials into XML, encodes them as
 * UTF-8, protects them with the fixed entropy, encodes the result as Base64 and writes it,
 * replacing any earlier file. GetAsync runs those steps in reverse. It returns None when the file
 * is missing or any decoding step fails, logging instead of throwing. ClearAsync deletes the file
 * if it exists.
 */
using System.IO.Abstractions;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;

[assembly: InternalsVisibleTo("Ixtarex.ToolbarClient.Registration.Tests")]

namespace Ixtarex.Toolbar.Client.Registration.Storage;

/// <summary>
/// A component responsble for storing an <see cref="MachineCredentials"/> securely.
///
/// The content stored by this type is protected using the OS provided APIs for secure storage. In Windows, this is DPAPI.
/// </summary>
public class EncryptingKeyStore : IStoreMachineCredentials
{
    /// <summary>
    /// The filename used when writing out the keypair to disk.
    /// </summary>
    private const string FileName = "conneqt-toolbar.key";

    /// <summary>
    /// The extra entropy provided by this software, to ensure that the content stored by this component
    /// is unreadable without this software.
    /// </summary>
    private static readonly byte[] ProtectedDataEntropy = Encoding.UTF8.GetBytes("ENTROPY_PLACEHOLDER");

    private readonly IDirectoryInfo _directory;
    private readonly ILogger<EncryptingKeyStore> _logger;

    public EncryptingKeyStore(IDirectoryInfo directory, ILogger<EncryptingKeyStore>? logger)
    {
        _directory = directory ?? throw new ArgumentNullException(nameof(directory));
        // A missing logger becomes a no-op logger, so the methods below can log without null
        // checks.
        this._logger = logger ?? new Microsoft.Extensions.Logging.Abstractions.NullLogger<EncryptingKeyStore>();
    }

    /// <inheritdoc/>
    public async Task StoreAsync(MachineCredentials credentials, CancellationToken cancellationToken)
    {
        var asString = credentials.ToSerializableString();

        var asBytes = Encoding.UTF8.GetBytes(asString);
        // LocalMachine scope ties the ciphertext to this machine rather than to a user. GetAsync
        // must pass the same entropy and scope, or Unprotect fails.
        var protectedData = ProtectedData.Protect(asBytes, ProtectedDataEntropy, DataProtectionScope.LocalMachine);

        // Base64 turns the binary ciphertext into text, so it can go through a StreamWriter and
        // come back through ReadToEndAsync.
        var valueToStore = Convert.ToBase64String(protectedData);

        // This throws if the directory does not exist. FileMode.Create truncates an existing file,
        // so each store overwrites the previous credentials.
        await using var stream = this._directory.CreateWritableFileStreamHere(FileName);
        await using var writer = new StreamWriter(stream);

        await writer.WriteAsync(valueToStore).ConfigureAwait(false);
        await writer.FlushAsync().ConfigureAwait(false);

        this._logger.LogDebug("Stored key pair written to {KeyPairDirectory}", this._directory.FullName);
    }

    /// <inheritdoc/>
    public async Task<Maybe<MachineCredentials>> GetAsync(CancellationToken cancellationToken)
    {
        // The name is matched with a case-sensitive Equals against the files in the directory.
        var fileInfo = _directory.GetFileByName(FileName);
        if (fileInfo.HasNoValue)
        {
            this._logger.LogDebug("No key pair key file was located at {KeyPairDirectory}", this._directory.FullName);

            return Maybe<MachineCredentials>.None;
        }

        this._logger.LogDebug("Stored key pair read from to {KeyPairDirectory}", fileInfo.Value.FullName);

        string fileContent;
        using (var reader = fileInfo.Value.OpenText())
        {
            fileContent = await reader.ReadToEndAsync().ConfigureAwait(false);
        }

        // Bad Base64, a failed Unprotect, malformed XML or a missing element all land in the catch
        // below. Errors while opening or reading the file happen above this block and still
        // propagate.
        try
        {
            var bytes = Convert.FromBase64String(fileContent);
            var unprotectedData = ProtectedData.Unprotect(bytes, ProtectedDataEntropy, DataProtectionScope.LocalMachine);

            var unprotectedString = Encoding.UTF8.GetString(unprotectedData);

            var result = MachineCredentials.FromSerializedString(unprotectedString);

            return result;
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "Unable to deserialize the content read from `{FileName}` as a valid machine credentials instance, if the issue persists this machine may need to be re-registered", fileInfo.Value.FullName);
        }

        return Maybe<MachineCredentials>.None;
    }

    /// <inheritdoc/>
    public Task ClearAsync(CancellationToken cancellationToken)
    {
        // Deleting an absent file is a no-op, so calling this twice is harmless.
        var fileInfo = _directory.GetFileByName(FileName);

        if (fileInfo.HasNoValue)
        {
            return Task.CompletedTask;
        }

        var deletedFile = fileInfo.Value.Name;

        fileInfo.Value.Delete();

        this._logger.LogDebug("Stored key pair removed from {KeyPairDirectory}", deletedFile);

        return Task.CompletedTask;
    }
}
