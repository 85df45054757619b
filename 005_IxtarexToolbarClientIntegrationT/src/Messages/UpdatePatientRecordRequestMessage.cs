/*
 * Sends a caller-built UpdatePatientRecord message exactly as given. WriteXml returns the string
 * passed to the constructor, so the base envelope and RequestUid are not written, and replies
 * become UpdatePatientRecordResponseMessage.
 */
using System.Xml;

using Ixtarex.Toolbar.Client.Integration.Tpp.Messages;
using Ixtarex.Toolbar.Client.Integration.Tpp.Messages.Responses;

namespace Ixtarex.Toolbar.Client.Integration.Tpp.Messages
{
    public class UpdatePatientRecordRequestMessage : TppRequestMessage<UpdatePatientRecordResponseMessage>
    {
        private readonly string _message;

        public UpdatePatientRecordRequestMessage(string message, string apiKey, string deviceVersion, string deviceId) 
            : base("UpdatePatientRecord", "1.0", apiKey, deviceVersion, deviceId)
        {
            _message = message;
        }

        /// <summary>
        /// Replaces the base serialisation entirely, so WriteFunctionParameters is never reached
        /// and any envelope fields must already be in the string.
        /// </summary>
        public override string WriteXml() => _message;

        protected override void WriteFunctionParameters(XmlWriter xmlWriter)
        {
            // do nothing
        }

        protected override internal UpdatePatientRecordResponseMessage CreateResponse(TppXmlReader xmlReader)
        {
            return new UpdatePatientRecordResponseMessage(xmlReader);
        }
    }
}
