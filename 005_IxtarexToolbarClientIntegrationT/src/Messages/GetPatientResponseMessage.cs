/*
 * Reads the demographics and identity of a patient from a TPP patient record response into a
 * DesktopPatient. Every field is optional: each lookup's success flag is ignored and the out value
 * is used as is. Address parts are kept only when non-blank, and an unparsable date of birth
 * becomes null. The request passes in whether a pseudo number was asked for, and that decides the
 * audit key.
 */
using System;
using System.Collections.Generic;

using Ixtarex.Toolbar.Client.Integration.Tpp;
using Ixtarex.Toolbar.Client.Integration.Tpp.Models;

namespace Ixtarex.Toolbar.Client.Integration.Tpp.Messages
{
    public class GetPatientResponseMessage : TppResponseMessage
    {
        /// <summary>
        /// Set from the request, not from the XML, so audit keys follow what was asked for even
        /// when the reply contains both identifiers.
        /// </summary>
        private readonly bool _isPseudoNumber;

        internal DesktopPatient? Patient { get; init; }

        public GetPatientResponseMessage(TppXmlReader xmlReader, bool isPseudoNumber) : base(xmlReader)
        {
            // ReadXmlPatient always returns a new object, so Patient is set whenever construction
            // succeeds despite its nullable type.
            Patient = ReadXmlPatient(xmlReader);
            _isPseudoNumber = isPseudoNumber;
        }

        protected override void AddAdditionalAuditItems(Dictionary<string, object?> auditItems)
        {
            base.AddAdditionalAuditItems(auditItems);

            // When a pseudo number was requested, the patient's LocalIdentifier property is logged under
            // the pseudo key.
            auditItems.Add("nhsNumber", _isPseudoNumber ? null : Patient?.NhsNumber);
            auditItems.Add("psuedoNumber", _isPseudoNumber ? Patient?.LocalIdentifier : null);
        }

        /// <summary>
        /// Reads each element once and builds a new DesktopPatient; it does not touch the header
        /// fields parsed by the base class.
        /// </summary>
        private static DesktopPatient ReadXmlPatient(TppXmlReader reader)
        {
            _ = reader.TryReadElementText("//Demographics/Title", out string? title);
            _ = reader.TryReadElementText("//Demographics/FirstName", out string? firstName);
            _ = reader.TryReadElementText("//Demographics/Surname", out string? surname);
            _ = reader.TryReadElementText("//Demographics/Sex", out string? gender);
            DateOnly? dateOfBirth = null;
            // DateOnly.TryParse uses the current culture; text such as "unknown" fails to parse
            // and leaves DateOfBirth null rather than throwing.
            if (reader.TryReadElementText("//Demographics/DateOfBirth", out string? currentDateOfBirth) && DateOnly.TryParse(currentDateOfBirth, out DateOnly parsedDateOfBirth))
            {
                dateOfBirth = parsedDateOfBirth;
            }
            _ = reader.TryReadElementText("//Demographics/EmailAddress", out string? email);
            _ = reader.TryReadElementText("//Demographics/Telephone", out string? telephone);
            _ = reader.TryReadElementText("//Demographics/HomeTelephone", out string? homeTelephone);
            _ = reader.TryReadElementText("//Demographics/WorkTelephone", out string? workTelephone);
            _ = reader.TryReadElementText("//Demographics/MobileTelephone", out string? mobilePhoneNumber);
            _ = reader.TryReadElementText("//Demographics/AlternateTelephone", out string? alternateTelephone);

            // Address parts are appended in house name, house number, road, locality, town, county
            // order, skipping blank or whitespace ones. For example, an empty HouseName,
            // HouseNumber "12" and Road "High Street" give ["12", "High Street"].
            var addressLines = new List<string>();

            if (reader.TryReadElementText("//Demographics/Address/HouseName", out string? houseName))
            {
                if (!string.IsNullOrWhiteSpace(houseName))
                {
                    addressLines.Add(houseName);
                }
            }

            if (reader.TryReadElementText("//Demographics/Address/HouseNumber", out string? houseNumber))
            {
                if (!string.IsNullOrWhiteSpace(houseNumber))
                {
                    addressLines.Add(houseNumber);
                }
            }

            if (reader.TryReadElementText("//Demographics/Address/Road", out string? road))
            {
                if (!string.IsNullOrWhiteSpace(road))
                {
                    addressLines.Add(road);
                }
            }

            if (reader.TryReadElementText("//Demographics/Address/Locality", out string? locality))
            {
                if (!string.IsNullOrWhiteSpace(locality))
                {
                    addressLines.Add(locality);
                }
            }

            if (reader.TryReadElementText("//Demographics/Address/Town", out string? town))
            {
                if (!string.IsNullOrWhiteSpace(town))
                {
                    addressLines.Add(town);
                }
            }

            if (reader.TryReadElementText("//Demographics/Address/County", out string? county))
            {
                if (!string.IsNullOrWhiteSpace(county))
                {
                    addressLines.Add(county);
                }
            }

            // Postcode is kept apart from AddressLines and, unlike the address parts, is not
            // filtered for blank text.
            _ = reader.TryReadElementText("//Demographics/Address/Postcode", out string? postcode);
            _ = reader.TryReadElementText("//Identity/NHSNumber", out string? nhsNumber);
            // Both identifiers are read whichever one was requested; the pseudo number becomes
            // LocalIdentifier.
            _ = reader.TryReadElementText("//Identity/PseudoNumber", out string? pseudoNumber);

            // The collection expression copies the filtered list into the collection type that
            // AddressLines declares.
            return new DesktopPatient
            {
                LocalIdentifier = pseudoNumber,
                NhsNumber = nhsNumber,
                Title = title,
                FirstName = firstName,
                Surname = surname,
                DateOfBirth = dateOfBirth,
                Gender = gender,
                AddressLines = [.. addressLines],
                Postcode = postcode,
                Telephone = telephone,
                HomeTelephone = homeTelephone,
                WorkTelephone = workTelephone,
                MobileTelephone = mobilePhoneNumber,
                AlternativeTelephone = alternateTelephone,
                EmailAddress = email
            };
        }
    }
}
