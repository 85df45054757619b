/*
 * Builds a GetPatientRecord request for one patient, identified by NHS number or pseudo number,
 * that asks for demographics only. The base class writes the envelope and calls
 * WriteFunctionParameters for the body. The identifier type chosen here decides the Identity child
 * element, the audit key and how CreateResponse sets up the reply.
 */
using System.Collections.Generic;
using System.Xml;

using Ardalis.GuardClauses;

using Ixtarex.Toolbar.Client;
using Ixtarex.Toolbar.Client.Integration.Tpp.Messages;

namespace Ixtarex.Toolbar.Client.Integration.Tpp.Messages
{
    public class GetPatientRequestMessage : TppRequestMessage<GetPatientResponseMessage>
    {
        private readonly LocalPatientInstanceId _patientId;

        /// <summary>
        /// When set before WriteXml, an empty LeaveRecordOpen element is written after Identity.
        /// </summary>
        public bool LeaveRecordOpen { get; set; }

        /// <summary>
        /// Shortcut for the common case: a raw NHS number string is wrapped with the NhsNumber
        /// type.
        /// </summary>
        public GetPatientRequestMessage(string nhsNumber, string apiKey, string deviceVersion, string deviceId)
            : this(new LocalPatientInstanceId(nhsNumber, LocalPatientInstanceIdTypes.NhsNumber), apiKey, deviceVersion, deviceId)
        {
        }

        public GetPatientRequestMessage(LocalPatientInstanceId patientIdentifier, string apiKey, string deviceVersion, string deviceId)
            : base("GetPatientRecord", "1.0", apiKey, deviceVersion, deviceId)
        {
            _ = Guard.Against.Null(patientIdentifier);
            // Only the two known types pass this guard, so the later equality checks always write
            // exactly one Identity child; any other type throws here.
            _ = Guard.Against.InvalidInput(
                patientIdentifier.Type, 
                nameof(patientIdentifier), 
                x => string.Equals(x, LocalPatientInstanceIdTypes.NhsNumber) || string.Equals(x, LocalPatientInstanceIdTypes.PseudoNumber),
                $"Unsupported LocalPatientInstanceId Type: {patientIdentifier.Type}");

            _patientId = patientIdentifier;
        }

        protected override void AddAdditionalAuditItems(Dictionary<string, object> auditItems)
        {
            base.AddAdditionalAuditItems(auditItems);

            // Both keys are always present; the one not matching the identifier type holds null.
            auditItems.Add("nhsNumber", _patientId.Type == LocalPatientInstanceIdTypes.NhsNumber ? _patientId.Value : null);
            auditItems.Add("pseudoNumber", _patientId.Type == LocalPatientInstanceIdTypes.PseudoNumber ? _patientId.Value : null);
        }

        protected override void WriteFunctionParameters(XmlWriter xmlWriter)
        {
            // <Identity>
            xmlWriter.WriteStartElement("Identity");

            if (string.Equals(_patientId.Type, LocalPatientInstanceIdTypes.NhsNumber))
            {
                xmlWriter.WriteElementString("NhsNumber", _patientId.Value);
            }

            if (string.Equals(_patientId.Type, LocalPatientInstanceIdTypes.PseudoNumber))
            {
                xmlWriter.WriteElementString("PseudoNumber", _patientId.Value);
            }

            xmlWriter.WriteEndElement();
            // </Identity>
            if (LeaveRecordOpen)
            {
                xmlWriter.WriteStartElement("LeaveRecordOpen");
                xmlWriter.WriteFullEndElement();
            }
            // <Filter>
            xmlWriter.WriteStartElement("Filter");
            // <Demographics>
            xmlWriter.WriteStartElement("Demographics");
            // WriteFullEndElement forces explicit closing tags, giving
            // <Demographics></Demographics> rather than a self-closing element. The full body is
            // Identity, an optional LeaveRecordOpen, then Filter holding Demographics.
            xmlWriter.WriteFullEndElement();
            // </Demographics>
            xmlWriter.WriteEndElement();
            // </Filter>
        }

        protected override internal GetPatientResponseMessage CreateResponse(TppXmlReader xmlReader)
        {
            // Tells the response which identifier was requested so its audit entry goes under the
            // matching key.
            return new GetPatientResponseMessage(xmlReader, _patientId.Type == LocalPatientInstanceIdTypes.PseudoNumber);
        }
    }
}
