/*
 * Response whose reader stays public, letting callers read any part of the reply beyond the common
 * header fields.
 */
using Ixtarex.Toolbar.Client.Integration.Tpp;

namespace Ixtarex.Toolbar.Client.Integration.Tpp.Messages.Responses
{
    public class UpdatePatientRecordResponseMessage : TppResponseMessage
    {
        public UpdatePatientRecordResponseMessage(TppXmlReader xmlReader) : base(xmlReader) 
        {
            XmlReader = xmlReader;
        }

        public TppXmlReader XmlReader { get; }
    }
}
