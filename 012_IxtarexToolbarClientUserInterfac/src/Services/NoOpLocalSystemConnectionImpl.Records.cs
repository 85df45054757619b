using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.UseCases.FindLocalPatient;
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;

namespace Ixtarex.Toolbar.Client.UserInterface.Services;

/// <summary>
/// The patient record members of the no-op connection: each one fails, with the class's Error text
/// where the outcome carries one.
/// </summary>
partial class NoOpLocalSystemConnectionImpl
{
    /// <inheritdoc cref="IFindPatients.FindDemographicsAsync" />
    public Task<FaultableQueryResult<LocalPatientInstance>> FindDemographicsAsync(ToolbarUserPrincipal user, ThirdPartyContext thirdPartyContext, FindDemographicsQuery query, CancellationToken cancellationToken = default) =>
        Task.FromResult(FaultableQueryResult<LocalPatientInstance>.Failure(Error));

    /// <inheritdoc cref="IGetCurrentSubjectData.GetCurrentSubjectAsync" />
    public Task<FaultableQueryResult<LocalPatientInstance>> GetCurrentSubjectAsync(ToolbarUserPrincipal principalUser, ThirdPartyContext thirdPartyContext, CancellationToken cancellationToken) =>
        Task.FromResult(FaultableQueryResult<LocalPatientInstance>.Failure(Error));

    /// <inheritdoc cref="IExecuteDocumentImport.ExecuteAsync" />
    public Task<ImportDocumentOutcome> ExecuteAsync(ToolbarUserPrincipal user, ThirdPartyContext thirdPartyContext, ImportDocumentMetaData requestMetaData, ICollection<ImportAttachment> documentFiles, ICollection<CodedDataItemDetail> codedDataItems, CancellationToken cancellationToken) =>
        Task.FromResult(ImportDocumentOutcome.Failure(Error));

    /// <inheritdoc cref="IExecuteAutomaticDocumentImport.ExecuteAsync" />
    public Task<AutomaticImportDocumentOutcome> ExecuteAsync(ToolbarUserPrincipal user, ThirdPartyContext thirdPartyContext, AutomaticImportDocumentMetaData requestMetaData, ICollection<ImportAttachment> documentFiles, ICollection<CodedDataItemDetail> codedDataItems, CancellationToken cancellationToken) =>
        Task.FromResult(AutomaticImportDocumentOutcome.Failure(AutomatedImportFailureReason.Error));
}
