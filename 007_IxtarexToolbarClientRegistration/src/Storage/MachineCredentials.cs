using System.Xml.Linq;

namespace Ixtarex.Toolbar.Client.Registration.Storage;

public record MachineCredentials(PublicPrivateKeyPair KeyPair, string ClientId, string OrganisationId)
{
    /// <summary>
    /// Converts the content of this instance in a string format that can easily be
    /// serialized and later used through <see cref="FromSerializedString(string)"/> to deserialize it.
    ///
    /// The content of this method are placed into a temporary <see cref="XDocument"/> that
    /// simply serializes member variables to XML that can easily be deserialized later to the format
    /// provided by this function without requiring an official serializer.
    /// </summary>
    public string ToSerializableString()
    {
        var savedContent = this.KeyPair.ToSerializableString();

        // The key pair XML is stored as escaped text inside the KeyPair element, so reading back
        // uses Element.Value to unescape it.
        var xml = new XDocument(new XElement("MachineCredentials", new XElement("KeyPair", savedContent), new XElement("ClientId", this.ClientId), new XElement("OrganisationId", this.OrganisationId)));
        return xml.ToString();
    }

    /// <summary>
    /// De-serializes the input that is assumed to be in the same format as <see cref="ToSerializableString"/>
    /// outputs and converts that into a concrete instance.
    ///
    /// This function will throw exceptions if the content is invalid.
    /// </summary>
    public static MachineCredentials FromSerializedString(string value)
    {
        var document = XDocument.Parse(value);
        // A missing root or element throws a NullReferenceException rather than returning a value;
        // EncryptingKeyStore catches it.
        var publicPrivateKey = document.Root!.Element("KeyPair")!;

        var key = PublicPrivateKeyPair.FromSerializedString(publicPrivateKey.Value);

        var clientId = document.Root!.Element("ClientId")!.Value!;
        var organisationId = document.Root!.Element("OrganisationId")!.Value!;

        return new MachineCredentials(key, clientId, organisationId);
    }

    /// <summary>
    /// Makes the key available for signing tokens.
    /// </summary>
    public Microsoft.IdentityModel.Tokens.SecurityKey GetKeyUsedForSigning() => KeyPair.GetKeyUsedForSigning();
}
