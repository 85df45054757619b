using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.UseCases.Login;
using MediatR;




namespace Ixtarex.Toolbar.Client.UserInterface.Events;








/// <summary>
/// Published when the user must be shown the licence agreement before continuing.
/// </summary>
public class LicenseAgreementRequiredEvent : INotification
{
    /// <summary>
    /// Initialise this instance
    /// </summary>
    /// <param name="identity">The identity of the user</param>
    /// <param name="licenseStatus">The status of the license</param>
    /// 
    public LicenseAgreementRequiredEvent(LocalSystemUserIdentity identity, LicenseAgreementStatus licenseStatus)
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
    /// The licence status that made the agreement necessary.
    /// </summary>
    public LicenseAgreementStatus License { get; }
}
