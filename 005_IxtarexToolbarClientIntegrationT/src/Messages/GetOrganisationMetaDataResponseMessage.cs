/*
 * Turns a TPP organisation metadata response into a DesktopUser describing the site and the
 * signed-in user. The constructor reads every field after the base class has parsed the common
 * header, and the audit hook then reports a subset of them. Single values come from
 * ReadElementText. The address uses ReadEachElementText over six paths, and access rights and user
 * groups use ReadAllElementTexts for repeated elements.
 */
using System.Collections.Generic;

using Ixtarex.Toolbar.Client;
using Ixtarex.Toolbar.Client.Integration.Tpp;
using Ixtarex.Toolbar.Client.Integration.Tpp.Models;

namespace Ixtarex.Toolbar.Client.Integration.Tpp.Messages
{
    public class GetOrganisationMetaDataResponseMessage : TppResponseMessage
    {
        /// <summary>
        /// Always set by the constructor, so the audit hook dereferences it without a null check.
        /// </summary>
        internal DesktopUser User { get; init; }

        protected override void AddAdditionalAuditItems(Dictionary<string, object?> auditItems)
        {
            base.AddAdditionalAuditItems(auditItems);

            // Only these ten fields are audited. Site telephone, fax, email, postcode and address,
            // plus middle names, gender and role details, are parsed but left out.
            auditItems.Add("siteName", User.SiteName);
            auditItems.Add("siteId", User.SiteId);
            auditItems.Add("userTitle", User.UserTitle);
            auditItems.Add("userFirstName", User.UserFirstName);
            auditItems.Add("userSurname", User.UserSurname);
            auditItems.Add("userNationalId", User.UserNationalId);
            auditItems.Add("userNationalIdType", User.UserNationalIdType);
            // The GP system user id in the audit is the UserName element, stored as UserUserName.
            auditItems.Add("gpSystemUserId", User.UserUserName);
            auditItems.Add("userAccessRights", User.UserAccessRights);
            auditItems.Add("userGroups", User.UserGroups);
        }

        public GetOrganisationMetaDataResponseMessage(TppXmlReader xmlReader) : base(xmlReader)
        {
            // The address paths run from house name down to county, which sets the order of
            // SiteAddressLines. AccessRights/Access and UserGroups/Group can repeat, so they are
            // read as collections.
            User = new DesktopUser
            {
                SiteName = xmlReader.ReadElementText("//Response/Site/Name"),
                SiteId = xmlReader.ReadElementText("//Response/Site/ID"),
                SiteTelephone = xmlReader.ReadElementText("//Response/Site/Telephone"),
                SiteFax = xmlReader.ReadElementText("//Response/Site/Fax"),
                SiteEmail = xmlReader.ReadElementText("//Response/Site/Email"),
                SitePostCode = xmlReader.ReadElementText("//Response/Site/Address/Postcode"),
                SiteAddressLines = xmlReader.ReadEachElementText(
                    "//Response/Site/Address/HouseName",
                    "//Response/Site/Address/HouseNumber",
                    "//Response/Site/Address/Road",
                    "//Response/Site/Address/Locality",
                    "//Response/Site/Address/Town",
                    "//Response/Site/Address/County"
                ),

                UserTitle = xmlReader.ReadElementText("//Response/User/Title"),
                UserFirstName = xmlReader.ReadElementText("//Response/User/FirstName"),
                UserMiddleNames = xmlReader.ReadElementText("//Response/User/MiddleNames"),
                UserSurname = xmlReader.ReadElementText("//Response/User/Surname"),
                UserUserName = xmlReader.ReadElementText("//Response/User/UserName"),
                UserGender = xmlReader.ReadElementText("//Response/User/Gender"),
                UserRole = xmlReader.ReadElementText("//Response/User/Role"),
                UserRoleCode = xmlReader.ReadElementText("//Response/User/RoleCode"),
                UserNationalId = xmlReader.ReadElementText("//Response/User/NationalID"),
                UserNationalIdType = xmlReader.ReadElementText("//Response/User/NationalIDType"),

                UserAccessRights = xmlReader.ReadAllElementTexts("//Response/User/AccessRights/Access"),
                UserGroups = xmlReader.ReadAllElementTexts("//Response/User/UserGroups/Group"),
            };
        }
    }
}
