/*
 * Response type with no fields of its own; only the common header fields parsed by
 * TppResponseMessage are available.
 */
using Ixtarex.Toolbar.Client.Integration.Tpp;

namespace Ixtarex.Toolbar.Client.Integration.Tpp.Messages
{
    public class GetFunctionsResponseMessage : TppResponseMessage
    {
        public GetFunctionsResponseMessage(TppXmlReader xmlReader) : base(xmlReader)
        {
        }
    }
}
