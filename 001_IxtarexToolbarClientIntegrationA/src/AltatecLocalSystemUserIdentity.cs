/*
 * Wraps a desktop user as a generic local system user identity while keeping the original object
 * in AltatecUserDetails. The generic model is built by a static helper before the base constructor
 * runs. UserId becomes the user id, and the organisation gets the national code typed as an ODS
 * organisation id together with the location name. First name, last name and email are copied
 * across.
 */
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.Altatec.Domain;

namespace Ixtarex.Toolbar.Client.Integration.Altatec
{
    /// <summary>
    /// Carries the raw ALTATEC desktop user alongside the generic identity, so ALTATEC-specific code can
    /// reach the fields the generic model drops.
    /// </summary>
    internal class AltatecLocalSystemUserIdentity : LocalSystemUserIdentity
    {
        public DesktopUser AltatecUserDetails { get; }

        internal AltatecLocalSystemUserIdentity(DesktopUser desktopUser) : base(CreateLocalSystemUserModel(desktopUser))
        {
            AltatecUserDetails = desktopUser;
        }

        private static LocalSystemUser CreateLocalSystemUserModel(DesktopUser desktopUser)
        {
            // A null desktop user or a null Organisation throws a NullReferenceException here,
            // before any identity exists.
            var idsForOrganisation = new OrganisationId(desktopUser.Organisation.NationalCode, new OrganisationIdType(OrganisationIdType.OdsOrganisationId));
            var organisationName = new OrganisationName(desktopUser.Organisation.LocationName);
            var organisation = new Organisation(idsForOrganisation, organisationName);

            var localSystemUser = new LocalSystemUser(desktopUser.UserId, organisation)
            {
                FirstName = desktopUser.FirstName,
                LastName = desktopUser.LastName,
                Email = desktopUser.Email
            };

            return localSystemUser;
        }
    }
}
