/*
 * A MediatR notification that carries the user identity and license status given at construction,
 * exposed through get-only properties, so handlers read the values fixed when it was created.
 */
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.UseCases.Login;
using MediatR;




namespace Ixtarex.Toolbar.Client.UserInterface.Events;






public class LicenseRejectedEvent : INotification
{


    /// <summary>
    /// Initialise this instance
    /// </summary>
    /// 
    public LicenseRejectedEvent(LocalSystemUserIdentity identity, LicenseAgreementStatus licenseStatus)
    {
        Identity = identity;
        LicenseStatus = licenseStatus;
    }






    /// <summary>
    /// The identity of the caller
    /// </summary>
    /// 
    public LocalSystemUserIdentity Identity { get; }
    /// <summary>
    /// Named LicenseStatus here, while the accepted and required events expose the same value as
    /// License.
    /// </summary>
    public LicenseAgreementStatus LicenseStatus { get; }
}
