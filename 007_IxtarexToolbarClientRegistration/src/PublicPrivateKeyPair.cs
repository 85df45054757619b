using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;

namespace Ixtarex.Toolbar.Client.Registration;

/// <summary>
/// A "value holding" wrapper around a public / private key pair to aid
/// with anti corruption and to avoid accidentally serializing the private key.
/// </summary>
public class PublicPrivateKeyPair
{
    /// <summary>
    /// The key size in bits to use when creating a new instance, given its value.
    /// 
    /// This value is hard coded to match with SRS requirements.
    /// </summary>
    private const int KeySize = 2048;

    /// <summary>
    /// Holds the private key as well as the public one; it is exposed only through the narrow
    /// methods below so the raw key never leaves this type.
    /// </summary>
    private readonly RSA _value;

    /// <summary>
    /// Internal CTOR to prevent instances of this type being created from outside
    /// of this assembly due to the sensitive nature of the underlying data it is wrapping.
    /// </summary>
    internal PublicPrivateKeyPair(RSA value)
    {
        this._value = value;
    }

    /// <summary>
    /// Creates a new instance with a randomly generated key pair.
    /// </summary>
    public static PublicPrivateKeyPair CreateNew()
    {
        // KeySize of 2048 gives a 2048-bit modulus; changing it changes every newly registered key
        // and the public key the server receives.
        var value = RSA.Create(KeySize);

        // Ensures the private key is available
        _ = value.ExportParameters(true);

        return new PublicPrivateKeyPair(value);
    }

    /// <summary>
    /// Constructs a new instance from the specified XML string, such as
    /// one resulting from a call to <see cref="ToSerializableString"/>.
    /// </summary>
    /// <param name="value">The input string to be processed and interpreted.</param>
    internal static PublicPrivateKeyPair FromSerializedString(string value)
    {
        var key = RSA.Create(KeySize);
        // The XML replaces the freshly generated parameters entirely, so the size passed to Create
        // has no effect on the loaded key. Malformed XML throws here.
        key.FromXmlString(value);

        return new PublicPrivateKeyPair(key);
    }

    /// <summary>
    /// Gets the public key in a format syutable for registration, as required by the SRS.
    /// </summary>
    internal string ToRegistrationPublicKey()
    {
        // New format supported by APPGW is RSA public key
        var publicKey = this._value.ExportRSAPublicKey();
        // Emits the PKCS#1 RSAPublicKey structure as plain Base64, with no PEM header and no line
        // breaks, matching what the request model documents.
        var publicKeyString = Convert.ToBase64String(publicKey);

        return publicKeyString;
    }

    /// <summary>
    /// Gets the public key in a format that can be used during the registration process
    /// for machine initiated authentication.
    /// </summary>
    public string GetMachineInitiatedAuthenticationToken() => ToRegistrationPublicKey();

    /// <summary>
    /// Same value is used as the signing key id and as the LocalIdentifier sent at registration, so
    /// both must stay computed the same way for the server to match them.
    /// </summary>
    public string GetThumbprint()
    {
        var thumbprint = new RsaSecurityKey(this._value).ComputeJwkThumbprint();

        // Renders the thumbprint bytes as uppercase hex pairs joined by dashes, for example
        // "0A-1B-2C".
        return BitConverter.ToString(thumbprint);
    }

    /// <summary>
    /// Gets the value of this instance in a format that can be easily serialized all the way
    /// to disk.
    /// 
    /// The contents of the file remains just as protected as they were before serialization.
    /// </summary>
    internal string ToSerializableString() => this._value.ToXmlString(true);

    /// <summary>
    /// Makes the key available for signing tokens.
    /// </summary>
    internal SecurityKey GetKeyUsedForSigning()
    {
        // KeyId must equal GetThumbprint output so tokens signed here can be tied back to the
        // registered key.
        var key = new RsaSecurityKey(this._value)
        {
            KeyId = BitConverter.ToString(new RsaSecurityKey(this._value).ComputeJwkThumbprint())
        };

        return key;
    }
}
