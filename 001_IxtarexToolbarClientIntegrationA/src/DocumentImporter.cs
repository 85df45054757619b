/*
 * Files attachments and coded data into a patient record through the desktop client proxy, along
 * two paths of the same shape. Each public ExecuteAsync validates its arguments and the token
 * eagerly, then hands off to a private async ExecuteImplAsync of the matching kind. That method
 * fetches stored machine credentials, then partner API credentials for the shared integration
 * system, and only then calls FileRecordAsync. The manual path reports failures as resource
 * messages. The automatic path first rejects metadata without an NhsNumber patient identifier and
 * reports every failure as an AutomatedImportFailureReason.
 */
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.AccessCredentials;
using Ixtarex.Toolbar.Client.Integration.Altatec.Resources;
using Ixtarex.Toolbar.Client.Registration;
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AutomatedImportFailureReason = Ixtarex.Toolbar.Client.UseCases.InstantMessaging.AutomatedImportFailureReason;

namespace Ixtarex.Toolbar.Client.Integration.Altatec
{
    /// <summary>
    /// Files documents and coded data into an ALTATEC patient record, either on a user's request or
    /// automatically from an incoming message. Both paths need registered machine credentials and
    /// partner API credentials before anything is sent to the desktop client.
    /// </summary>
    public class DocumentImporter : IExecuteDocumentImport, IExecuteAutomaticDocumentImport
    {
        private readonly ISystemAccessCredentialsService _credentialsService;
        private readonly DesktopClientProxy _desktopClientProxy;
        private readonly ILogger<DocumentImporter> _logger;
        private readonly IRegistrationService _registrationService;

        public DocumentImporter(DesktopClientProxy desktopClientProxy,
                         IRegistrationService registrationService,
                         ISystemAccessCredentialsService credentialsService,
                         ILogger<DocumentImporter> logger)
        {
            // Guard.Against.Null throws ArgumentNullException for a null dependency and otherwise
            // returns it, so construction fails at once.
            _credentialsService = Guard.Against.Null(credentialsService);
            _desktopClientProxy = Guard.Against.Null(desktopClientProxy);
            _registrationService = Guard.Against.Null(registrationService);
            // The logger alone is optional: a null one is replaced by a no-op logger, so the
            // logging calls below need no null checks.
            _logger = logger ?? new NullLogger<DocumentImporter>();
        }

        /// <summary>
        /// Because this method is not async, the guard and cancellation exceptions below are thrown
        /// straight to the caller instead of being stored in the returned task.
        /// </summary>
        public Task<ImportDocumentOutcome> ExecuteAsync(ToolbarUserPrincipal user,
                                                        ThirdPartyContext thirdPartyContext,
                                                        ImportDocumentMetaData requestMetaData,
                                                        ICollection<ImportAttachment> documentFiles,
                                                        ICollection<CodedDataItemDetail> codedDataItems,
                                                        CancellationToken cancellationToken)
        {
            // Only the metadata and the file collection are guarded here; user, context and coded
            // data items pass through unchecked, while the automatic overload also guards user and
            // context.
            _ = Guard.Against.Null(requestMetaData);
            _ = Guard.Against.Null(documentFiles);

            // A token that is already cancelled stops the import before any credential lookup
            // starts.
            cancellationToken.ThrowIfCancellationRequested();

            return ExecuteImplAsync(user, thirdPartyContext, requestMetaData, documentFiles, codedDataItems, cancellationToken);
        }

        /// <summary>
        /// Automatic imports guard user and third-party context as well as metadata and files,
        /// ahead of the same cancellation check.
        /// </summary>
        public Task<AutomaticImportDocumentOutcome> ExecuteAsync(ToolbarUserPrincipal user,
                                                                 ThirdPartyContext thirdPartyContext,
                                                                 AutomaticImportDocumentMetaData requestMetaData,
                                                                 ICollection<ImportAttachment> documentFiles,
                                                                 ICollection<CodedDataItemDetail> codedDataItems,
                                                                 CancellationToken cancellationToken)
        {
            _ = Guard.Against.Null(user);
            _ = Guard.Against.Null(thirdPartyContext);
            _ = Guard.Against.Null(requestMetaData);
            _ = Guard.Against.Null(documentFiles);

            cancellationToken.ThrowIfCancellationRequested();

            // Resolves to the automatic ExecuteImplAsync overload because the metadata's static
            // type is AutomaticImportDocumentMetaData.
            return ExecuteImplAsync(user, thirdPartyContext, requestMetaData, documentFiles, codedDataItems, cancellationToken);
        }

        private async Task<ImportDocumentOutcome> ExecuteImplAsync(ToolbarUserPrincipal user,
                                                                   ThirdPartyContext thirdPartyContext,
                                                                   ImportDocumentMetaData requestMetaData,
                                                                   ICollection<ImportAttachment> documentFiles,
                                                                   ICollection<CodedDataItemDetail> codedDataItems,
                                                                   CancellationToken cancellationToken)
        {
            _logger.LogDebug("Executing Altatec document import");

            // Registration is checked before credentials, so an unregistered machine never
            // triggers a credentials request.
            Maybe<Registration.Storage.MachineCredentials> machineCredentials = await _registrationService.GetMachineCredentialsAsync(cancellationToken).ConfigureAwait(false);

            if(machineCredentials.HasNoValue)
            {
                // Failures before the proxy call come back as outcomes carrying a resource
                // message, not as exceptions.
                return ImportDocumentOutcome.Failure(Resources.Resources.UnregisteredMachine);
            }

            var credentialsResult = await _credentialsService.GetSystemAccessCredentialsAsync<PartnerApiAccessCredentials>(
                AltatecLocalSystemConnection.IntegrationSystem, thirdPartyContext, cancellationToken).ConfigureAwait(false);
            // The credentials result holds an optional value; Value.Value below is read only after
            // this check proves it present.
            if(credentialsResult.Value.HasNoValue)
            {
                _logger.LogError("Failed to get credentials for third party {@ThirdPartyIdentifier}", thirdPartyContext);
                return ImportDocumentOutcome.Failure(Resources.Resources.GetCredentialsNonSuccessfulCall);
            }

            // Machine credentials, partner credentials and the caller's data all go to the proxy
            // in a single call, and its Result decides the outcome.
            Result fileRecordOutcome = await _desktopClientProxy.FileRecordAsync(user, machineCredentials.Value,
                thirdPartyContext, credentialsResult.Value.Value, requestMetaData, documentFiles, codedDataItems, cancellationToken).ConfigureAwait(false);

            // A failed Result's Error string becomes the outcome's failure message unchanged.
            return fileRecordOutcome.IsSuccess ? ImportDocumentOutcome.Success() : ImportDocumentOutcome.Failure(fileRecordOutcome.Error);
        }

        private async Task<AutomaticImportDocumentOutcome> ExecuteImplAsync(ToolbarUserPrincipal user,
                                                                            ThirdPartyContext thirdPartyContext,
                                                                            AutomaticImportDocumentMetaData requestMetaData,
                                                                            ICollection<ImportAttachment> documentFiles,
                                                                            ICollection<CodedDataItemDetail> codedDataItems,
                                                                            CancellationToken cancellationToken)
        {
            _logger.LogDebug("Executing Altatec automatic document import");

            // A missing identifier and a non-NHS identifier both map to Error, so
            // callers cannot tell them apart. The warning logs only the message id, while the full
            // metadata goes to debug level.
            if(requestMetaData.PatientIdentifier.HasNoValue)
            {
                _logger.LogWarning("Unable to process automated file import as provided import metadata contains no patient identifier for message id `{MessageId}`", requestMetaData.MessageId);
                _logger.LogDebug("Received metadata with missing patient identifier: `{@Metadata}`", requestMetaData);
                return AutomaticImportDocumentOutcome.Failure(AutomatedImportFailureReason.Error);
            }

            // Only the NhsNumber type is accepted; any other identifier type is refused before
            // credentials are fetched, so a rejected message costs no lookup.
            if(requestMetaData.PatientIdentifier.Value.Type != ExternalPatientIdentifierType.NhsNumber)
            {
                _logger.LogWarning("Unable to process automated file import as provided import metadata contains a patient identifier that is not an NHS number for message id `{MessageId}`", requestMetaData.MessageId);
                _logger.LogDebug("Received metadata with patient identifier that is not an NHS number: `{@Metadata}`", requestMetaData);
                return AutomaticImportDocumentOutcome.Failure(AutomatedImportFailureReason.Error);
            }

            // Reached only when an identifier of type NhsNumber is present.
            Maybe<Registration.Storage.MachineCredentials> machineCredentials = await _registrationService.GetMachineCredentialsAsync(cancellationToken).ConfigureAwait(false);

            if(machineCredentials.HasNoValue)
            {
                // A missing registration maps to Unregistered here, where the manual path returns
                // the UnregisteredMachine message instead.
                return AutomaticImportDocumentOutcome.Failure(AutomatedImportFailureReason.Unregistered);
            }

            var credentialsResult = await _credentialsService.GetSystemAccessCredentialsAsync<PartnerApiAccessCredentials>(
                AltatecLocalSystemConnection.IntegrationSystem, thirdPartyContext, cancellationToken).ConfigureAwait(false);
            if(credentialsResult.Value.HasNoValue)
            {
                _logger.LogError("Failed to get credentials for third party {@ThirdParty}", thirdPartyContext);
                // Missing partner credentials also map to Unregistered, so callers see the same
                // reason for missing registration and missing credentials.
                return AutomaticImportDocumentOutcome.Failure(AutomatedImportFailureReason.Unregistered);
            }

            // Only the credentials' unique identifier is logged, at debug level, not the
            // credentials object itself.
            _logger.LogDebug("ALTATEC CredentialsUniqueIdentifier retrieved is {CredentialsUniqueIdentifier}",
                credentialsResult.Value.Value.CredentialsUniqueIdentifier);

            UnitResult<AutomatedImportFailureReason> fileRecordOutcome = await _desktopClientProxy.FileRecordAsync(user, machineCredentials.Value,
                thirdPartyContext, credentialsResult.Value.Value, requestMetaData, documentFiles, codedDataItems, cancellationToken).ConfigureAwait(false);

            // The proxy's failure reason is passed through as is, so any reason other than Error
            // and Unregistered can only have come from the proxy.
            return fileRecordOutcome.IsSuccess ? AutomaticImportDocumentOutcome.Success() : AutomaticImportDocumentOutcome.Failure(fileRecordOutcome.Error);
        }
    }
}
