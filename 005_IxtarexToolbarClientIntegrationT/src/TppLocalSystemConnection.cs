/*
 * Presents the TPP SystmOne integration as one object that implements the local-system interfaces
 * the toolbar uses. It forwards each call unchanged to an injected collaborator: patient lookup,
 * document import, current user and subject, supplier verification and connection checks. It holds
 * no state of its own beyond the static identifiers, which other TPP classes reuse. For example,
 * the credentials service looks up access credentials under IntegrationSystem.
 */
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.AccessCredentials;
using Ixtarex.Toolbar.Client.Integration.Authentication;
using Ixtarex.Toolbar.Client.UseCases.FindLocalPatient;
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;
using Ixtarex.Toolbar.Client.UseCases.SelectWidget;

namespace Ixtarex.Toolbar.Client.Integration.Tpp;

public class TppLocalSystemConnection(
    PatientFinder patientFinder,
    DocumentImporter documentImporter,
    GetCurrentLocalUserData getCurrentLocalUserData,
    GetCurrentSubjectData getCurrentSubjectData,
    TppSystemAccessCredentialsService accessCredentialsService,
    SystmOneConnectionChecker connectionChecker) :
    ILocalSystemConnection,
    IGetCurrentLocalSystemUser,
    IFindPatients,
    IExecuteDocumentImport,
    IGetCurrentSubjectData,
    IExecuteAutomaticDocumentImport,
    IVerifySupportedSystemSupplier,
    IDefineLocalSystemConnectionMetadata,
    IVerifyLocalSystemConnection
{
    internal static string DisplayName => "TPP SystmOne";

    /// <summary>
    /// The "TPP" key passed to the access credentials lookup when a supplier is verified. Changing
    /// it changes which stored credentials are found.
    /// </summary>
    internal static IntegrationSystem IntegrationSystem { get; } = new IntegrationSystem("TPP");

    /// <summary>
    /// Exposed to other classes in the assembly; nothing in this class reads it.
    /// </summary>
    internal static ThirdPartyContext DalrirelToolbarContext { get; } = new ThirdPartyContext("Dalrirel");

    public Task<FaultableQueryResult<LocalPatientInstance?>> FindDemographicsAsync(
        ToolbarUserPrincipal user,
        ThirdPartyContext thirdPartyContext,
        FindDemographicsQuery query,
        CancellationToken cancellationToken = default) =>
        patientFinder.FindDemographicsAsync(user, thirdPartyContext, query, cancellationToken);

    /// <summary>
    /// The two ExecuteAsync overloads share a name and differ only by metadata type.
    /// ImportDocumentMetaData selects this one, which serves IExecuteDocumentImport, and
    /// AutomaticImportDocumentMetaData selects the automatic one. documentImporter handles both.
    /// </summary>
    public Task<ImportDocumentOutcome> ExecuteAsync(
        ToolbarUserPrincipal user,
        ThirdPartyContext thirdPartyContext,
        ImportDocumentMetaData requestMetaData,
        ICollection<ImportAttachment> documentFile,
        ICollection<CodedDataItemDetail> codedDataItems,
        CancellationToken cancellationToken) =>
        documentImporter.ExecuteAsync(user, thirdPartyContext, requestMetaData, documentFile, codedDataItems, cancellationToken);

    public Task<FaultableQueryResult<LocalSystemUserIdentity>> GetLocalSystemUserAsync(CancellationToken cancellationToken) =>
        getCurrentLocalUserData.GetLocalSystemUserAsync(cancellationToken);

    public Task<FaultableQueryResult<LocalPatientInstance?>> GetCurrentSubjectAsync(
        ToolbarUserPrincipal principalUser,
        ThirdPartyContext thirdPartyContext,
        CancellationToken cancellationToken) =>
        getCurrentSubjectData.GetCurrentSubjectAsync(principalUser, thirdPartyContext, cancellationToken);

    public Task<AutomaticImportDocumentOutcome> ExecuteAsync(
        ToolbarUserPrincipal user,
        ThirdPartyContext thirdPartyContext,
        AutomaticImportDocumentMetaData requestMetaData,
        ICollection<ImportAttachment> documentFile,
        ICollection<CodedDataItemDetail> codedDataItems,
        CancellationToken cancellationToken) =>
        documentImporter.ExecuteAsync(user, thirdPartyContext, requestMetaData, documentFile, codedDataItems, cancellationToken);

    /// <summary>
    /// Returns true only when TPP credentials exist for the given context, as decided by
    /// TppSystemAccessCredentialsService.
    /// </summary>
    public Task<bool> VerifySupportedSystemSupplierAsync(ThirdPartyContext thirdPartyContext,
        CancellationToken cancellationToken) =>
        accessCredentialsService.VerifySupportedSystemSupplierAsync(thirdPartyContext, cancellationToken);

    /// <summary>
    /// Returns the fixed DisplayName, which is the same for every instance.
    /// </summary>
    public string GetLocalSystemStringName() => DisplayName;

    /// <summary>
    /// Checks the connection without user context. The overload below also passes the user and
    /// third-party context to the checker.
    /// </summary>
    public Task<Result> VerifyConnectionAsync(CancellationToken cancellationToken) =>
        connectionChecker.VerifyConnectionAsync(cancellationToken);

    public Task<Result> VerifyConnectionAsync(ToolbarUserPrincipal user, ThirdPartyContext thirdPartyContext, CancellationToken cancellationToken) =>
        connectionChecker.VerifyConnectionAsync(user, thirdPartyContext, cancellationToken);
}
