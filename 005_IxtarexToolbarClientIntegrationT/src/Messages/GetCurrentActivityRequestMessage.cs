/*
 * Requests the current activity as a TppRequestMessage named GetCurrentActivity at version 1.0; it
 * writes no function parameters and builds a GetCurrentActivityResponseMessage from the reply
 * reader.
 */
using System.Xml;

namespace Ixtarex.Toolbar.Client.Integration.Tpp.Messages;

public class GetCurrentActivityRequestMessage : TppRequestMessage<GetCurrentActivityResponseMessage>
{
    public GetCurrentActivityRequestMessage(string apiKey, string deviceVersion, string deviceId)
        : base("GetCurrentActivity", "1.0", apiKey, deviceVersion, deviceId)
    {}

    protected override void WriteFunctionParameters(XmlWriter xmlWriter)
    {
        // no parameters
    }

    protected internal override GetCurrentActivityResponseMessage CreateResponse(TppXmlReader xmlReader) => new(xmlReader);
}
