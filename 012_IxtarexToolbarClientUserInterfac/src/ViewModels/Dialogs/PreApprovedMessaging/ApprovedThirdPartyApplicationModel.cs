using System;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs.PreApprovedMessaging;

/// <summary>
/// Presentation model for an approved third-party application.
/// </summary>
public class ApprovedThirdPartyApplicationModel
{
    public ApprovedThirdPartyApplication DomainModel { get; }

    public string Id => DomainModel.Id;
    
    /// <summary>
    /// Display name for the third-party application.
    /// </summary>
    public string ApplicationName => DomainModel.ApplicationName;

    /// <summary>
    /// Name of the supplier of the third-party application.
    /// </summary>
    public string Supplier => DomainModel.SupplierName;

    /// <summary>
    /// Time at which the permission was granted.
    /// </summary>
    public DateTime DateGranted => DomainModel.PermissionGrantedTimestamp;

    /// <summary>
    /// Time at which the application was last used.
    /// Null means it has never been used.
    /// </summary>
    public DateTime? DateOfLastImport =>
        DomainModel.LastUsedTimestamp.HasValue ?
            (DateTime?)DomainModel.LastUsedTimestamp.Value
            : null;
    
    public ApprovedThirdPartyApplicationModel(ApprovedThirdPartyApplication domainModel)
    {
        DomainModel = domainModel;
    }
}
