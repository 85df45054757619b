/*
 * Encrypts outgoing replies with AES-GCM under a 256-bit key supplied as base64, giving one base64
 * string per message. Each call draws a fresh random 12-byte nonce. The output is laid out as
 * nonce, then the 16-byte tag, then the ciphertext. Decrypt reads back that same layout with the
 * same key.
 */
#region

using System;
using System.Security.Cryptography;
using System.Text;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiResponseMessages;

#endregion

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Encryption;

internal class Aes256GcmEncryption : IEncryptMessagesFromToolbar {
    private readonly byte[] _keyBytes;

    public Aes256GcmEncryption(string base64Key) {
        _keyBytes = Convert.FromBase64String(base64Key);

        // Any key that does not decode to exactly 32 bytes is rejected, so only AES-256 is
        // possible. A string that is not valid base64 throws FormatException one line earlier.
        if (_keyBytes.Length is not 32) {
            throw new ArgumentException("Key must be 256 bits (32 bytes)", nameof(base64Key));
        }
    }

    public string Encrypt(ApiResponseMessageBase message) {
        var json       = message.ToJson();
        var plaintext  = Encoding.UTF8.GetBytes(json);
        var nonce      = new byte[12]; // 96-bit recommended

        using var rng = RandomNumberGenerator.Create();
        rng.GetBytes(nonce);

        // GCM adds no padding, so the ciphertext is exactly as long as the UTF-8 plaintext.
        var ciphertext = new byte[plaintext.Length];
        var tag        = new byte[16]; // 128-bit tag

        // The second argument fixes the tag size at 16 bytes; Decrypt must use the same size.
        using var aesGcm = new AesGcm(_keyBytes, tag.Length);
        aesGcm.Encrypt(nonce, plaintext, ciphertext, tag);

        // Concatenate: nonce + tag + ciphertext
        var combined = new byte[nonce.Length + tag.Length + ciphertext.Length];
        // Offsets are: nonce at bytes 0–11, tag at 12–27, ciphertext from 28. Example: a 100-byte
        // plaintext gives 128 bytes before base64.
        Buffer.BlockCopy(nonce,      0, combined, 0,                         nonce.Length);
        Buffer.BlockCopy(tag,        0, combined, nonce.Length,              tag.Length);
        Buffer.BlockCopy(ciphertext, 0, combined, nonce.Length + tag.Length, ciphertext.Length);

        return Convert.ToBase64String(combined);
    }

    internal string Decrypt(string encryptedData) {
        var combined = Convert.FromBase64String(encryptedData);

        var nonce      = new byte[12];
        var tag        = new byte[16];
        // Input that decodes to fewer than 28 bytes makes this length negative, and the allocation
        // throws.
        var ciphertext = new byte[combined.Length - nonce.Length - tag.Length];

        Buffer.BlockCopy(combined, 0,                         nonce,      0, nonce.Length);
        Buffer.BlockCopy(combined, nonce.Length,              tag,        0, tag.Length);
        Buffer.BlockCopy(combined, nonce.Length + tag.Length, ciphertext, 0, ciphertext.Length);

        var plaintext = new byte[ciphertext.Length];

        using var aesGcm = new AesGcm(_keyBytes, tag.Length);
        // Throws if the tag does not verify, which happens when the data was altered or the key is
        // different. No plaintext is returned in that case.
        aesGcm.Decrypt(nonce, ciphertext, tag, plaintext);

        return Encoding.UTF8.GetString(plaintext);
    }
}
