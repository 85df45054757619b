/*
 * Exposes the local system to the toolbar through one object that implements every capability
 * interface. Each member forwards its arguments unchanged to a single injected helper. Patient
 * search goes to the patient finder, both document imports go to the document importer, and user
 * and subject lookups go to their own readers. Supplier checks go to the credentials service and
 * both connection checks to the connection checker. Only the local user lookup departs from pure
 * forwarding, by substituting a fixed third-party context. The static IntegrationSystem value is
 * also read by the connection checker and the document importer for their credential lookups.
 */
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.AccessCredentials;
using Ixtarex.Toolbar.Client.Integration.Authentication;
using Ixtarex.Toolbar.Client.UseCases.FindLocalPatient;
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;
using Ixtarex.Toolbar.Client.UseCases.SelectWidget;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;

namespace Ixtarex.Toolbar.Client.Integration.Altatec
{
    /// <summary>
    /// The single ALTATEC entry point for the toolbar. Every capability interface delegates to a
    /// dedicated helper, so behaviour lives in those classes.
    /// </summary>
    public class AltatecLocalSystemConnection : ILocalSystemConnection, IGetCurrentLocalSystemUser, IFindPatients, IExecuteDocumentImport, IGetCurrentSubjectData, IExecuteAutomaticDocumentImport, IVerifySupportedSystemSupplier, IDefineLocalSystemConnectionMetadata, IVerifyLocalSystemConnection
    {
        /// <summary>
        /// The integration system key used for every ALTATEC credential lookup in this assembly.
        /// </summary>
        internal static IntegrationSystem IntegrationSystem { get; } = new IntegrationSystem("ALTATEC");
        /// <summary>
        /// Fixed context passed to the local user lookup in place of any caller-supplied context;
        /// being static, a single instance is shared by every connection object.
        /// </summary>
        internal static ThirdPartyContext DalrirelToolbarContext { get; } = new ThirdPartyContext("Dalrirel");

        /// <summary>
        /// Each helper is stored exactly as given; the constructor does no null checks, so a
        /// missing dependency only shows up when the member that uses it is called.
        /// </summary>
        private readonly PatientFinder _patientFinder;
        private readonly DocumentImporter _documentImporter;
        private readonly GetCurrentLocalUserData _getCurrentLocalUserData;
        private readonly GetCurrentSubjectData _getCurrentSubjectData;
        private readonly AltatecConnectionChecker _connectionChecker;
        private readonly AltatecSystemAccessCredentialsService _systemAccessCredentialsService;

        public AltatecLocalSystemConnection(PatientFinder patientFinder,
                                         DocumentImporter documentImporter,
                                         GetCurrentLocalUserData getCurrentLocalUserData,
                                         GetCurrentSubjectData getCurrentSubjectData,
                                         AltatecSystemAccessCredentialsService systemAccessCredentialsService,
                                         AltatecConnectionChecker connectionChecker)
        {
            _patientFinder = patientFinder;
            _documentImporter = documentImporter;
            _getCurrentLocalUserData = getCurrentLocalUserData;
            _getCurrentSubjectData = getCurrentSubjectData;
            _systemAccessCredentialsService = systemAccessCredentialsService;
            _connectionChecker = connectionChecker;
        }

        /// <summary>
        /// Results and exceptions from the finder reach the caller directly; nothing is caught or
        /// wrapped here.
        /// </summary>
        public Task<FaultableQueryResult<LocalPatientInstance>> FindDemographicsAsync(ToolbarUserPrincipal user, ThirdPartyContext thirdPartyContext, FindDemographicsQuery query, CancellationToken cancellationToken = default)
            => _patientFinder.FindDemographicsAsync(user, thirdPartyContext, query, cancellationToken);

        /// <summary>
        /// Manual import; it is picked over the automatic overload by the static type of the
        /// metadata argument, and both overloads reach the same DocumentImporter instance.
        /// </summary>
        public Task<ImportDocumentOutcome> ExecuteAsync(ToolbarUserPrincipal user,
                                                        ThirdPartyContext thirdPartyContext,
                                                        ImportDocumentMetaData requestMetaData,
                                                        ICollection<ImportAttachment> attachmentFiles,
                                                        ICollection<CodedDataItemDetail> codedDataItems,
                                                        CancellationToken cancellationToken)
            => _documentImporter.ExecuteAsync(user, thirdPartyContext, requestMetaData, attachmentFiles, codedDataItems, cancellationToken);

        /// <summary>
        /// Unlike the other members, this ignores any per-call third-party context and always uses
        /// DalrirelToolbarContext.
        /// </summary>
        public Task<FaultableQueryResult<LocalSystemUserIdentity>> GetLocalSystemUserAsync(CancellationToken cancellationToken)
        {
            return _getCurrentLocalUserData.GetLocalSystemUserAsync(DalrirelToolbarContext, cancellationToken);
        }

        /// <summary>
        /// The caller's third-party context is passed through here, unlike the local user lookup
        /// above.
        /// </summary>
        public Task<FaultableQueryResult<LocalPatientInstance>> GetCurrentSubjectAsync(ToolbarUserPrincipal principalUser, ThirdPartyContext thirdPartyContext, CancellationToken cancellationToken)
            => _getCurrentSubjectData.GetCurrentSubjectAsync(principalUser, thirdPartyContext, cancellationToken);

        /// <summary>
        /// Automatic import for incoming messages; its outcome carries an
        /// AutomatedImportFailureReason instead of a message text.
        /// </summary>
        public Task<AutomaticImportDocumentOutcome> ExecuteAsync(ToolbarUserPrincipal user,
                                                                 ThirdPartyContext thirdPartyContext,
                                                                 AutomaticImportDocumentMetaData requestMetaData,
                                                                 ICollection<ImportAttachment> attachmentFiles,
                                                                 ICollection<CodedDataItemDetail> codedDataItems,
                                                                 CancellationToken cancellationToken)
            => _documentImporter.ExecuteAsync(user, thirdPartyContext, requestMetaData, attachmentFiles, codedDataItems, cancellationToken);

        /// <summary>
        /// Delegates to the credentials service rather than the connection checker, so this check
        /// never looks at the process list or the pipe.
        /// </summary>
        public Task<bool> VerifySupportedSystemSupplierAsync(ThirdPartyContext thirdPartyContext, CancellationToken cancellationToken)
            => _systemAccessCredentialsService.VerifySupportedSystemSupplierAsync(thirdPartyContext, cancellationToken);

        /// <summary>
        /// The display name shown to users, which is not the same as the IntegrationSystem key
        /// "ALTATEC".
        /// </summary>
        public string GetLocalSystemStringName() => "ALTATEC Web";

        /// <summary>
        /// Machine-local check only: process count and pipe presence, with no credentials involved.
        /// </summary>
        public Task<Result> VerifyConnectionAsync(CancellationToken cancellationToken)
            => _connectionChecker.VerifyConnectionAsync(cancellationToken);

        /// <summary>
        /// Full check that requires registration and partner credentials before a test call through
        /// the desktop client.
        /// </summary>
        public Task<Result> VerifyConnectionAsync(ToolbarUserPrincipal user, ThirdPartyContext thirdPartyContext, CancellationToken cancellationToken)
            => _connectionChecker.VerifyConnectionAsync(user, thirdPartyContext, cancellationToken);
    }
}
