/*
 * Parses the patient identity out of a TPP current-activity response into a
 * LocalPatientInstanceId. For auditing it reports that value under either the NHS number key or
 * the pseudo number key, never both.
 */
using System.Collections.Generic;

using Ixtarex.Toolbar.Client;
using Ixtarex.Toolbar.Client.Integration.Tpp;

namespace Ixtarex.Toolbar.Client.Integration.Tpp.Messages
{
    public class GetCurrentActivityResponseMessage : TppResponseMessage
    {
        /// <summary>
        /// Records which element supplied LocalPatientInstanceId, so the audit puts the value under
        /// the matching key.
        /// </summary>
        private bool _isPseudoNumber;

        internal LocalPatientInstanceId? LocalPatientInstanceId { get; init; }

        protected override void AddAdditionalAuditItems(Dictionary<string, object?> auditItems)
        {
            base.AddAdditionalAuditItems(auditItems);

            auditItems.Add("nhsNumber", _isPseudoNumber ? null : LocalPatientInstanceId?.Value);
            auditItems.Add("pseudoNumber", _isPseudoNumber ? LocalPatientInstanceId?.Value : null);
        }

        public GetCurrentActivityResponseMessage(TppXmlReader xmlReader) : base(xmlReader)
        {
            if (
                xmlReader.TryReadElementText(
                    "//Response/Identity/NHSNumber",
                out string? nhsNumber) && !string.IsNullOrWhiteSpace(nhsNumber))
            {
                _isPseudoNumber = false;
                LocalPatientInstanceId = new LocalPatientInstanceId(nhsNumber, LocalPatientInstanceIdTypes.NhsNumber);
            }

            // Checked after the NHS number, so when both elements hold non-blank text the pseudo
            // number wins: NHSNumber "A" and PseudoNumber "B" give an id of "B" with type
            // PseudoNumber. If both are blank or absent, the id stays null.
            if (
                xmlReader.TryReadElementText(
                    "//Response/Identity/PseudoNumber",
                out string? pseudoNumber) &&
                !string.IsNullOrWhiteSpace(pseudoNumber))
            {
                _isPseudoNumber = true;
                LocalPatientInstanceId = new LocalPatientInstanceId(pseudoNumber, LocalPatientInstanceIdTypes.PseudoNumber);
            }
        }
    }
}
