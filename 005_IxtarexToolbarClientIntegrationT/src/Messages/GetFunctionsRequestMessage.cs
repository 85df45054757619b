/*
 * Requests GetFunctions at version 1.0 through the TppRequestMessage base, which is given the API
 * key, device version and device id; it writes no parameters and turns replies into
 * GetFunctionsResponseMessage.
 */
using System.Xml;

namespace Ixtarex.Toolbar.Client.Integration.Tpp.Messages;

public class GetFunctionsRequestMessage : TppRequestMessage<GetFunctionsResponseMessage>
{
    public GetFunctionsRequestMessage(string apiKey, string deviceVersion, string deviceId)
        : base("GetFunctions", "1.0", apiKey, deviceVersion, deviceId)
    {}

    protected override void WriteFunctionParameters(XmlWriter xmlWriter)
    {
        // no parameters
    }

    protected internal override GetFunctionsResponseMessage CreateResponse(TppXmlReader xmlReader) => new(xmlReader);
}
