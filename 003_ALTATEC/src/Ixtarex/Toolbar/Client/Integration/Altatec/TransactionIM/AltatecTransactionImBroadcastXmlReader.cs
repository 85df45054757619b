/*
 * Classifies a decrypted swap-patient broadcast as having a patient selected or not. It parses the
 * XML and checks whether a PatientIdentifiers element under BroadcastArgs has any children.
 * Malformed XML is logged and treated as no patient selected.
 */
using Ardalis.GuardClauses;
using Microsoft.Extensions.Logging;
using System.Xml;
using System.Xml.XPath;

namespace Ixtarex.Toolbar.Client.Integration.Altatec.TransactionIM
{
    public class AltatecTransactionImBroadcastXmlReader
    {
        private readonly ILogger<AltatecTransactionImBroadcastXmlReader> _logger;

        public AltatecTransactionImBroadcastXmlReader(ILogger<AltatecTransactionImBroadcastXmlReader> logger)
        {
            _logger = Guard.Against.Null(logger);
        }

        public SwapPatientNotificationChangeType GetSwapPatientType(string decryptedXmlContent)
        {
            var alreadyIdentifiedToServer = false;

            try
            {
                var (readerXmlDocument, namespaceManager) = ReadXml(decryptedXmlContent);
                alreadyIdentifiedToServer = HasPatientIdentifiers(readerXmlDocument, namespaceManager);
            }
            catch (XmlException e)
            {
                _logger.LogError(e, "Failed to read the XML content from the ALTATEC Swap Patient notification");
            }

            // Stays false when parsing fails, so a bad document maps to NoPatientRecordSelected
            // instead of throwing.
            var swapType = alreadyIdentifiedToServer
                ? SwapPatientNotificationChangeType.PatientRecordSelected
                : SwapPatientNotificationChangeType.NoPatientRecordSelected;
            _logger.LogDebug("Returning SwapPatient type {swapType}", swapType);
            return swapType;
        }

        private (XPathNavigator readerXmlDocument, XmlNamespaceManager namespaceManager) ReadXml(string value)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(value);
            XPathNavigator readerXmlDocument = xmlDocument.CreateNavigator();
            // No prefixes are registered, so unprefixed names in the XPath match only elements
            // with no namespace; a document that puts BroadcastArgs in a default namespace finds
            // nothing.
            var namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
            return (readerXmlDocument, namespaceManager);
        }

        private static bool HasPatientIdentifiers(XPathNavigator xpath, XmlNamespaceManager namespaceManager)
        {
            var patientIdentifiers = xpath.SelectSingleNode("//BroadcastArgs/PatientIdentifiers", namespaceManager);
            // A missing PatientIdentifiers element and an empty one both return false.
            return patientIdentifiers is not null && patientIdentifiers.HasChildren;
        }
    }
}
