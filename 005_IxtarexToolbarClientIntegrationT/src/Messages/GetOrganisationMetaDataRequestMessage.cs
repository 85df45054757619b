/*
 * Requests organisation metadata (GetOrganisationMetaData, version 1.0) for the logged-on user
 * only, by writing an empty LoggedOnUserOnly element and recording the same flag in the audit
 * items.
 */
using System.Xml;

namespace Ixtarex.Toolbar.Client.Integration.Tpp.Messages;

internal class GetOrganisationMetaDataRequestMessage : TppRequestMessage<GetOrganisationMetaDataResponseMessage>
{
    public GetOrganisationMetaDataRequestMessage(string apiKey, string deviceVersion, string deviceId)
        : base("GetOrganisationMetaData", "1.0", apiKey, deviceVersion, deviceId)
    {}

    protected override void AddAdditionalAuditItems(Dictionary<string, object> auditItems)
    {
        base.AddAdditionalAuditItems(auditItems);
        // Runs after the base items are added; Dictionary.Add throws if the base has already
        // supplied this key.
        auditItems.Add("loggedOnUserOnly", true.ToString());
    }

    protected override void WriteFunctionParameters(XmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement(null, "LoggedOnUserOnly", null);
        xmlWriter.WriteEndElement();
    }

    protected internal override GetOrganisationMetaDataResponseMessage CreateResponse(TppXmlReader xmlReader) => new(xmlReader);
}
