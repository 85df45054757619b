/*
 * Persists a device-id dictionary in a single file in the user data directory, encrypted with
 * Windows DPAPI for the current user. StoreAsync serialises the dictionary to JSON, encodes it as
 * UTF-8, protects it and Base64-encodes the result before writing. GetAsync undoes those steps in
 * reverse order. Both methods use the same file name and entropy, so only the same Windows user
 * can read back what was stored.
 */
using Ardalis.GuardClauses;

using CSharpFunctionalExtensions;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

using System.IO.Abstractions;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Ixtarex.Toolbar.Client.Integration.Tpp.Storage;

public class EncryptingKeyStore : IStoreDeviceIds
{
    const string FileName = "tpp-device-id.key";
    
    /// <summary>
    /// Passed to both Protect and Unprotect; changing these bytes makes files written earlier fail
    /// to decrypt.
    /// </summary>
    private static readonly byte[] ProtectedDataEntropy =
    {
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
    };

    private readonly IDirectoryInfo _directory;
    private readonly ILogger<EncryptingKeyStore> _logger;

    public EncryptingKeyStore(UserDataDirectory directory, ILogger<EncryptingKeyStore> logger)
    {
        Guard.Against.Null(directory);

        _directory = directory.DirectoryInfo;
        _logger = logger ?? new NullLogger<EncryptingKeyStore>();
    }

    public async Task StoreAsync(IDictionary<string, string> deviceId, CancellationToken cancellationToken)
    {
        string asString = JsonSerializer.Serialize(deviceId);
        byte[] asBytes = Encoding.UTF8.GetBytes(asString);
        byte[] protectedData = ProtectedData.Protect(asBytes, ProtectedDataEntropy, DataProtectionScope.CurrentUser);
        string valueToStore = Convert.ToBase64String(protectedData);

        // The directory has to exist first, because CreateWritableFileStreamHere rejects a missing
        // directory.
        if (!_directory.Exists)
        {
            _directory.Create();
        }

        // Each store overwrites any earlier key file.
        await using var stream = _directory.CreateWritableFileStreamHere(FileName);
        await using var writer = new StreamWriter(stream);

        await writer.WriteAsync(valueToStore).ConfigureAwait(false);
        await writer.FlushAsync().ConfigureAwait(false);

        _logger.LogDebug("Stored TPP key written to {KeyPairDirectory}", _directory.FullName);
    }

    public async Task<Maybe<Dictionary<string, string>>> GetAsync(CancellationToken cancellationToken)
    {
        var fileInfo = _directory.GetFileByName(FileName);
        if (fileInfo.HasNoValue)
        {
            _logger.LogDebug("No TPP key file was located at {KeyPairDirectory}", _directory.FullName);
            return Maybe.None;
        }
        else
        {
            _logger.LogDebug("Stored TPP key read from to {KeyPairDirectory}", fileInfo.Value.FullName);
        }

        using var reader = fileInfo.Value.OpenText();
        string fileContent = await reader.ReadToEndAsync().ConfigureAwait(false);
        // A corrupt file throws FormatException here, and data protected by another user throws
        // CryptographicException at Unprotect; neither exception is caught.
        var bytes = Convert.FromBase64String(fileContent);
        var unprotectedData = ProtectedData.Unprotect(bytes, ProtectedDataEntropy, DataProtectionScope.CurrentUser);
        string asString = Encoding.UTF8.GetString(unprotectedData);
        var deviceId = JsonSerializer.Deserialize<Dictionary<string, string>>(asString);

        // A file holding the JSON literal null deserialises to null and is reported as None.
        return deviceId != null ? deviceId : Maybe.None;
    }
}
