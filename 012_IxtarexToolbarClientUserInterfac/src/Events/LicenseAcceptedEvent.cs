using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.UseCases.Login;
using MediatR;




namespace Ixtarex.Toolbar.Client.UserInterface.Events;







/// <summary>
/// Published once the user has accepted the licence agreement.
/// </summary>
public class LicenseAcceptedEvent : INotification
{



    /// <summary>
    /// Initialise this LicenseAcceptedEvent instance
    /// </summary>
    /// 
    public LicenseAcceptedEvent(LocalSystemUserIdentity identity, LicenseAgreementStatus licenseStatus)
    {
        Identity = identity;
        License = licenseStatus;
    }


    /// <summary>
    /// The identity of the caller
    /// </summary>
    /// 
    public LocalSystemUserIdentity Identity { get; }
    /// <summary>
    /// The licence status passed in with the acceptance.
    /// </summary>
    public LicenseAgreementStatus License { get; }
}
