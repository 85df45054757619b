// Stand-in for System.Security.Cryptography.ProtectedData (Windows DPAPI) on machines without Windows:
// AES-GCM with a random key kept in a file readable only by the current user. The entropy and the
// scope are bound to the data, so either one differing makes Unprotect fail as DPAPI does.
namespace System.Security.Cryptography;

public static class ProtectedData
{
    private const int NonceSize = 12;
    private const int TagSize = 16;

    private static readonly string KeyFile = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
        "ProtectedData", "protected-data.key");

    public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        ArgumentNullException.ThrowIfNull(userData);

        var output = new byte[NonceSize + TagSize + userData.Length];
        var nonce = output.AsSpan(0, NonceSize);
        RandomNumberGenerator.Fill(nonce);

        using var aes = new AesGcm(GetOrCreateKey(), TagSize);
        aes.Encrypt(nonce, userData, output.AsSpan(NonceSize + TagSize), output.AsSpan(NonceSize, TagSize),
            AssociatedData(optionalEntropy, scope));

        return output;
    }

    public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        ArgumentNullException.ThrowIfNull(encryptedData);
        if (encryptedData.Length < NonceSize + TagSize)
        {
            throw new CryptographicException("The data is not protected data.");
        }

        var output = new byte[encryptedData.Length - NonceSize - TagSize];

        using var aes = new AesGcm(GetOrCreateKey(), TagSize);
        aes.Decrypt(encryptedData.AsSpan(0, NonceSize), encryptedData.AsSpan(NonceSize + TagSize),
            encryptedData.AsSpan(NonceSize, TagSize), output, AssociatedData(optionalEntropy, scope));

        return output;
    }

    /// <summary>
    /// Both scopes use the same key file in the current user's local data folder, so the scope only
    /// has to match between Protect and Unprotect. As a result, data protected with LocalMachine
    /// cannot be unprotected by another user, unlike DPAPI, which lets any user of the machine do
    /// so.
    /// </summary>
    private static byte[] AssociatedData(byte[]? entropy, DataProtectionScope scope)
        => [(byte)scope, .. entropy ?? []];

    private static byte[] GetOrCreateKey()
    {
        if (File.Exists(KeyFile))
        {
            return File.ReadAllBytes(KeyFile);
        }

        Directory.CreateDirectory(Path.GetDirectoryName(KeyFile)!);
        var key = RandomNumberGenerator.GetBytes(32);
        try
        {
            var options = new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write };
            if (!OperatingSystem.IsWindows())
            {
                options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
            }

            using var stream = new FileStream(KeyFile, options);
            stream.Write(key);
            return key;
        }
        catch (IOException) when (File.Exists(KeyFile))
        {
            // Another process created the key first.
            return File.ReadAllBytes(KeyFile);
        }
    }
}
