/*
 * Every call to the desktop system's partner API passes through this proxy, and a single
 * process-wide semaphore lets only one such call run at a time. Each entry method first gets a
 * session from GetDesktopSessionAsync. That method reuses a session cached for the third-party
 * context, or else fetches central configuration, initialises a new session and caches it only
 * when the outcome reports auto-login. The numeric Result and Outcome codes in each reply become
 * Result, FaultableQueryResult or UnitResult values with resource messages, and XML payloads are
 * parsed by the injected readers. Once a user is found, GetCurrentUserAsync also subscribes once
 * to a named-pipe transaction interface, whose events clear the session cache or publish
 * patient-swap and session-ended notifications through the mediator. Logout undoes this by
 * clearing the cache and closing the pipe.
 */
using System.Threading.Tasks;
using Altatec.TransactionIM.Client;
using Altatec.TransactionIM.Client.Common;
using Altatec.TransactionIM.Client.Common.Broadcast;
using Altatec.TransactionIM.Client.Common.Requests;
using Altatec.TransactionIM.Client.Common.Responses;
using ALTATEC.Integration.NamedPipes.Client;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using MediatR;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NodaTime;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Events;
using Ixtarex.Toolbar.Client.Integration.Altatec.Domain;
using Ixtarex.Toolbar.Client.Integration.Altatec.Events;
using Ixtarex.Toolbar.Client.Integration.Altatec.PartnerApi;
using Ixtarex.Toolbar.Client.Integration.Altatec.Resources;
using Ixtarex.Toolbar.Client.Integration.Altatec.Server;
using Ixtarex.Toolbar.Client.Integration.Altatec.TransactionIM;
using Ixtarex.Toolbar.Client.Registration.Storage;
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;
using Ixtarex.Toolbar.Client.Web.Models.Altatec;
using Ixtarex.Toolbar.Client.Web.Models.Altatec.v3;
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Xml;

namespace Ixtarex.Toolbar.Client.Integration.Altatec;

/// <summary>
///     Presents a proxy for all actions performed against the ALTATEC Desktop Application.
/// </summary>
public class DesktopClientProxy : IDisposable
{
    /// <summary>
    /// The semaphore is static with a count of one, so across every instance at most one holder
    /// runs at a time. Each internal entry method waits on it before its try block and releases it
    /// in finally. The private helpers never take it, because they run while their caller already
    /// holds it and SemaphoreSlim is not re-entrant.
    /// </summary>
    private static readonly SemaphoreSlim ClassEntryLock = new(1, 1);
    /// <summary>
    /// Parses patient, user and organisation XML returned by the partner API;
    /// FindPatientByNhsNumberAsync, the automatic FileRecordAsync and the demographics, user and
    /// organisation helpers all use it.
    /// </summary>
    private readonly AltatecXmlReader _xmlReader;
    private readonly AltatecTransactionImBroadcastXmlReader _altatecTransactionImBroadcastXmlReader;
    /// <summary>
    /// The pipe is subscribed to in SubscribeToAltatecTransactionApiEventsAsync, closed on logout
    /// and disposed with this object.
    /// </summary>
    private readonly PipeClient _pipeClient;
    private readonly AuditingPartnerApiFacade _patientAccessAltatec;
    private readonly CentralConfigurationService _centralConfigurationService;
    private readonly IOptionsMonitor<AltatecConfiguration> _desktopConfiguration;
    /// <summary>
    /// Sessions are looked up by third-party context. The cache is cleared on logout, on every
    /// cache miss in GetDesktopSessionAsync, and when a session-status broadcast arrives over the
    /// pipe.
    /// </summary>
    private readonly AltatecSessionCache _sessionCache;
    private readonly IMediator _mediator;
    private readonly ILogger<DesktopClientProxy> _logger;
    private bool _disposedValue;
    /// <summary>
    /// Set to true only in the continuation that runs after SubscribeAsync completes without fault,
    /// and set back to false by logout. GetCurrentUserAsync reads it so that it subscribes only
    /// while it is false.
    /// </summary>
    private bool _subscribedToTransactionInterface;

    public DesktopClientProxy(AuditingPartnerApiFacade patientAccessAltatec, PipeClient pipeClient,
        AltatecXmlReader xmlReader, AltatecTransactionImBroadcastXmlReader altatecTransactionImBroadcastXmlReader,
        AltatecSessionCache sessionCache, IOptionsMonitor<AltatecConfiguration> desktopConfiguration,
        CentralConfigurationService centralConfigurationService, IMediator mediator,
        ILogger<DesktopClientProxy> logger)
    {
        // Guard.Against.Null throws ArgumentNullException for any null dependency, so every field
        // below holds a non-null collaborator after construction.
        _patientAccessAltatec = Guard.Against.Null(patientAccessAltatec);
        _pipeClient = Guard.Against.Null(pipeClient);
        _xmlReader = Guard.Against.Null(xmlReader);
        _altatecTransactionImBroadcastXmlReader = Guard.Against.Null(altatecTransactionImBroadcastXmlReader);
        _sessionCache = Guard.Against.Null(sessionCache);
        _desktopConfiguration = Guard.Against.Null(desktopConfiguration);
        _centralConfigurationService = Guard.Against.Null(centralConfigurationService);
        _mediator = Guard.Against.Null(mediator);
        _logger = Guard.Against.Null(logger);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// This is the standard dispose pattern. _disposedValue turns repeat calls into no-ops, and the
    /// pipe client is the only owned resource released here.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                _pipeClient.Dispose();
                // The lock is static and shared by every instance, so it is not disposed here.
            }

            _disposedValue = true;
        }
    }

    /// <summary>
    /// If no subscription is active, only the session cache is cleared and the lock is never taken.
    /// Otherwise the cache is cleared and the pipe closed while holding the lock.
    /// </summary>
    public async Task HandleUserLogoutAsync(ToolbarUserPrincipal user, CancellationToken cancellationToken)
    {
        if (!_subscribedToTransactionInterface)
        {
            _sessionCache.Clear();
            return;
        }

        _logger.LogDebug("Begin ALTATEC processing logout event for `{User}`", user.Identity?.Name);

        // Taking the lock keeps the cache clear and the pipe close from interleaving with a
        // partner-API call that another caller is running.
        await ClassEntryLock.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            _logger.LogDebug("Clearing cache");
            _sessionCache.Clear();
            
            _logger.LogDebug("Unsubscribing from transaction interface");
            if (_subscribedToTransactionInterface)
            {
                _logger.LogDebug("Marking transaction interface as closed");
                _subscribedToTransactionInterface = false;
                // Any Closed event the pipe raises goes to the handler registered during
                // subscription, which publishes LocalSystemUserSessionEnded.
                _pipeClient.Close();
            }
        }
        finally
        {
            _logger.LogDebug("Marking transaction interface as closed");
            // The flag is reset in finally even if Close throws, so the next GetCurrentUserAsync
            // that finds a user will try to subscribe again.
            _subscribedToTransactionInterface = false;
            ClassEntryLock.Release();
        }

        _logger.LogDebug("End ALTATEC processing logout event for `{User}`", user.Identity?.Name);
    }

    /// <summary>
    /// Success means a session could be taken from the cache or initialised. The
    /// Result&lt;AltatecSession&gt; is returned as a plain Result, and an exception inside the try
    /// becomes a fixed failure message instead of propagating.
    /// </summary>
    internal virtual async Task<Result> TestConnectionAsync(ToolbarUserPrincipal principalUser,
        MachineCredentials machineCredentials,
        ThirdPartyContext thirdPartyContext,
        PartnerApiAccessCredentials credentials,
        CancellationToken cancellationToken)
    {
        _logger.LogDebug("Testing connectivity to ALTATEC Web on behalf of `{ThirdParty}`",
            thirdPartyContext.ThirdPartyIdentifier);

        // The lock is awaited outside the try, so cancelling while waiting throws
        // OperationCanceledException to the caller, and the finally below never releases a lock it
        // did not take.
        await ClassEntryLock.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            Result<AltatecSession> sessionResult =
                await GetDesktopSessionAsync(principalUser, machineCredentials, thirdPartyContext, credentials,
                    cancellationToken).ConfigureAwait(false);

            _logger.LogDebug(
                "Tested connectivity to ALTATEC Web on behalf of `{ThirdParty}` with success `{IsSuccess}`",
                thirdPartyContext.ThirdPartyIdentifier, sessionResult.IsSuccess);
            return sessionResult;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error testing connectivity to ALTATEC Web");
            return Result.Failure("Unable to initialize a session against ALTATEC Web");
        }
        finally
        {
            ClassEntryLock.Release();
        }
    }

    /// <summary>
    /// The method matches a patient by NHS number and returns a value only when the call succeeds,
    /// the outcome is 1 and the match XML names exactly one patient. A call or XML failure is a
    /// Failure, and a non-1 outcome or any other match count is SuccessNoValue.
    /// </summary>
    internal virtual async Task<FaultableQueryResult<DesktopPatient>> FindPatientByNhsNumberAsync(
        ToolbarUserPrincipal principalUser,
        MachineCredentials machineCredentials,
        ThirdPartyContext thirdPartyContext,
        PartnerApiAccessCredentials credentials,
        string nhsNumber,
        CancellationToken cancellationToken)
    {
        _logger.LogDebug("Finding patient on ALTATEC using NHS Number {NhsNumber}", nhsNumber);

        await ClassEntryLock.WaitAsync(cancellationToken).ConfigureAwait(false);

        // callResult is declared outside the try so that the reply can be read after the lock has
        // been released in finally.
        MatchedPatientResult callResult;

        try
        {
            Result<AltatecSession> sessionResult =
                await GetDesktopSessionAsync(principalUser, machineCredentials, thirdPartyContext, credentials,
                    cancellationToken).ConfigureAwait(false);

            if (sessionResult.IsFailure)
            {
                return FaultableQueryResult<DesktopPatient>.Failure(sessionResult.Error);
            }

            try
            {
                // The session taken just above is passed with the NHS number. Any exception from
                // the partner call becomes the generic find-patient failure message.
                callResult = await _patientAccessAltatec
                    .GetMatchedPatientAsync(principalUser, machineCredentials, sessionResult.Value, nhsNumber,
                        cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error finding patient on ALTATEC");

                return FaultableQueryResult<DesktopPatient>.Failure(Resources.Resources
                    .FindPatientNonSuccessfulCall);
            }
        }
        finally
        {
            ClassEntryLock.Release();
        }

        _logger.LogDebug("Find patient call result was {Result}", callResult.Result);

        // Result is an object. The "as int?" test passes only for a boxed int equal to 1, so a
        // null value, another number or a string such as "1" all take this failure branch.
        if (callResult.Result as int? != 1)
        {
            return FaultableQueryResult<DesktopPatient>.Failure(Resources.Resources.FindPatientNonSuccessfulCall);
        }

        _logger.LogDebug("Find patient outcome was {Outcome}", callResult.Outcome);

        // An outcome other than 1 is treated as "no patient found" rather than an error, so the
        // caller receives a successful empty answer.
        if (callResult.Outcome != 1)
        {
            return FaultableQueryResult<DesktopPatient>.SuccessNoValue();
        }

        try
        {
            // Exactly one match is required. With zero or several matches (for example, two
            // records sharing the number), the result is SuccessNoValue, so an ambiguous number
            // never resolves to one patient.
            int countOfMatches = _xmlReader.CountNumberOfPatientsFoundInMatchPatientXml((string)callResult.Matches);

            if (countOfMatches != 1)
            {
                return FaultableQueryResult<DesktopPatient>.SuccessNoValue();
            }

            // The reader's Result is handed to FromResult, which carries either the parsed patient
            // or the reader's failure. An XmlException thrown during parsing is caught below and
            // turned into the generic failure.
            var patientModel = _xmlReader.ReadPatientXml((string)callResult.Matches, "//altatec:Patient");

            return FaultableQueryResult<DesktopPatient>.FromResult(patientModel);
        }
        catch (XmlException xmlEx)
        {
            _logger.LogError(xmlEx, "Error parsing patient list returned from ALTATEC as XML");
            return FaultableQueryResult<DesktopPatient>.Failure(Resources.Resources.FindPatientNonSuccessfulCall);
        }
    }

    /// <summary>
    /// The method returns the signed-in desktop user together with their organisation. As a side
    /// effect, the first time a user is found while no subscription is active, it subscribes to the
    /// transaction interface using that user's id and the application id from central
    /// configuration.
    /// </summary>
    internal virtual async Task<FaultableQueryResult<DesktopUser>> GetCurrentUserAsync(
        ToolbarUserPrincipal principalUser, MachineCredentials machineCredentials,
        ThirdPartyContext thirdPartyContext,
        PartnerApiAccessCredentials credentials,
        CancellationToken cancellationToken)
    {
        await ClassEntryLock.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            var altatecSessionIdResult =
                await GetDesktopSessionAsync(principalUser, machineCredentials, thirdPartyContext, credentials,
                    cancellationToken).ConfigureAwait(false);

            if (altatecSessionIdResult.IsFailure)
            {
                return FaultableQueryResult<DesktopUser>.FromResult(altatecSessionIdResult.ConvertFailure<DesktopUser>());
            }

            var userDetailsResult = await ReadUserAndOrganisationDetailsFromAltatecAsync(principalUser, machineCredentials,
                altatecSessionIdResult.Value,
                cancellationToken).ConfigureAwait(false);

            // A failure, or an answer with no user signed in, is returned before any subscription
            // attempt.
            if (!userDetailsResult.IsSuccess || userDetailsResult.Value.HasNoValue)
            {
                return userDetailsResult;
            }

            // Once subscribed, later calls return the user straight away without contacting the
            // central server again.
            if (_subscribedToTransactionInterface)
            {
                return userDetailsResult;
            }

            // Central configuration is fetched here only to supply
            // TransactionApiSettings.ApplicationId for the subscription request.
            Result<AltatecConfigurationResponse> configurationFromCentralWebServerResult =
                await _centralConfigurationService.GetConfigurationAsync(principalUser, cancellationToken)
                    .ConfigureAwait(false);

            if (configurationFromCentralWebServerResult.IsFailure)
            {
                return FaultableQueryResult<DesktopUser>.FromResult(
                    configurationFromCentralWebServerResult.ConvertFailure<DesktopUser>());
            }

            try
            {
                // The user id passed here becomes UserLogOnName in the SubscriptionRequest built
                // by the subscribe method.
                await SubscribeToAltatecTransactionApiEventsAsync(
                        userDetailsResult.Value.Value.UserId.Value,
                        configurationFromCentralWebServerResult.Value.TransactionApiSettings.ApplicationId,
                        cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error occurred when attempting to subscribe to ALTATEC Transaction API Events");

                // Any exception from subscribing becomes a failure message formatted with the
                // configured pipe name, so the caller sees which pipe was unavailable.
                return FaultableQueryResult<DesktopUser>.Failure(string.Format(Resources.Resources
                    .AltatecTransactionApiUnavailableMessage, _desktopConfiguration.CurrentValue.PipeName));
            }

            return userDetailsResult;
        }
        finally
        {
            ClassEntryLock.Release();
        }
    }

    /// <summary>
    /// The manual filing path: the patient identifier is taken from the metadata as supplied,
    /// without a match lookup. The method needs a session, a desktop identity on the principal and
    /// import XML from the central server before it makes the partner-API filing call.
    /// </summary>
    internal virtual async Task<Result> FileRecordAsync(
        ToolbarUserPrincipal principalUser,
        MachineCredentials machineCredentials,
        ThirdPartyContext thirdPartyContext, PartnerApiAccessCredentials credentials,
        ImportDocumentMetaData metadata,
        IEnumerable<ImportAttachment> attachmentFiles,
        ICollection<CodedDataItemDetail> codedDataItems,
        CancellationToken cancellationToken)
    {
        _logger.LogDebug("Filing record on ALTATEC for patient with ID {PatientId}", metadata.PatientIdentifier.Value);
        _logger.LogDebug("ALTATEC supplier Id is {SupplierId}", credentials.CredentialsUniqueIdentifier);

        // The projection is deferred and runs only when string.Join builds the log text.
        var fullPathsForAllAttachments = attachmentFiles.Select(fileInfo => fileInfo.SourceFile.FullName);
        _logger.LogDebug("Attachment file paths are {fullPathsForAllAttachments}",
            string.Join(", ", fullPathsForAllAttachments));

        await ClassEntryLock.WaitAsync(cancellationToken).ConfigureAwait(false);

        FileRecordResult callResult;

        try
        {
            Result<AltatecSession> altatecSession = await GetDesktopSessionAsync(principalUser, machineCredentials,
                thirdPartyContext, credentials, cancellationToken).ConfigureAwait(false);

            if (altatecSession.IsFailure)
            {
                return altatecSession;
            }

            // The user's ALTATEC details come from the principal's local identity and are needed to
            // build the import XML. Without them the call fails before the central server is asked
            // for the XML.
            if (principalUser.LocalSystemUserIdentity is not AltatecLocalSystemUserIdentity currentUser)
            {
                // Returning here means the central server is never asked for import XML.
                return Result.Failure(Resources.Resources.GetCurrentUserNoUserFound);
            }

            // The partner API receives a single folder, taken from the first attachment plus a
            // trailing separator. For example, C:\Import\a.pdf gives "C:\Import\". An empty
            // attachment collection makes First throw InvalidOperationException, which leaves the
            // method after the lock is released in finally.
            var attachmentsDirectoryPath =
                $"{attachmentFiles.First().SourceFile.DirectoryName}{System.IO.Path.DirectorySeparatorChar}";

            _logger.LogDebug("Path to attachments will be {pathToAttachments}", attachmentsDirectoryPath);

            Result<string> importXml = await GetNewAltatecEncounterRequestMessageContentFromServer(principalUser,
                currentUser.AltatecUserDetails, metadata, attachmentFiles, codedDataItems, cancellationToken)
                .ConfigureAwait(false);

            if (importXml.IsFailure)
            {
                // The central-server error text is placed inside the ImportFileFailedToCreateXml
                // resource message.
                return Result.Failure(string.Format(Resources.Resources.ImportFileFailedToCreateXml, importXml.Error));
            }

            try
            {
                // The filing call carries the session, the API key from the partner credentials,
                // the patient identifier from the metadata, the generated XML and the attachment
                // folder.
                callResult = await _patientAccessAltatec.FileRecordAsync(principalUser, machineCredentials, altatecSession.Value,
                        credentials.ApiKey,
                        metadata.PatientIdentifier.Value,
                        importXml.Value,
                        attachmentsDirectoryPath,
                        cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error filing record on ALTATEC");

                return Result.Failure(Resources.Resources.ImportFileExceptionCaughtDuringPartnerApiCall);
            }
        }
        finally
        {
            ClassEntryLock.Release();
        }

        // The reply is read after the lock has been released.
        _logger.LogDebug("File record call result was {Result}", callResult);
        _logger.LogDebug("File record outcome was {Outcome}", callResult.Outcome);

        // As with patient matching, only a boxed int 1 counts as a successful call result.
        if (callResult.Result as int? != 1)
        {
            return Result.Failure(Resources.Resources.AltatecPartnerApiResultCodeNotSuccess);
        }

        if (callResult.Outcome != 1)
        {
            // Outcome 2 maps to the access-denied message. Any other outcome that is not 1 maps to
            // the technical-error message, so for example an outcome of 5 gives the
            // technical-error text.
            var result = callResult.Outcome switch
            {
                2 => Result.Failure(Resources.Resources.AltatecPartnerApiOutcomeAccessDenied),
                _ => Result.Failure(Resources.Resources.AltatecPartnerApiOutcomeTechnicalError)
            };

            _logger.LogError(result.Error);
            return result;
        }

        return Result.Success();
    }

    /// <summary>
    ///     Import file to ALTATEC, returning a Result of Unit to indicate success or a failure reason to indicate failure.
    /// </summary>
    /// <param name="principalUser">
    ///     The principal user responsible for this operation.
    /// </param>
    /// <param name="machineCredentials"></param>
    /// <param name="thirdPartyContext">
    ///     Our client identifier owned by Ixtarex.
    /// </param>
    /// <param name="credentials">
    ///     Details of our client owned by ALTATEC.
    /// </param>
    /// <param name="metadata">
    ///     Additional metadata from the originating IM message describing the patient we are associating the messages
    ///     against.
    /// </param>
    /// <param name="attachmentFiles">
    ///     Collection of attachments that should be stored   against the message.
    /// </param>
    /// <param name="codedDataItems"></param>
    /// <param name="cancellationToken">
    ///     Propagates the notification that operations should be canceled.
    /// </param>
    /// <returns>
    ///     Result of Unit on success, or failure with Unit indicating that the user should be prompted manually rather than
    ///     error indicating a failure reason.
    /// </returns>
    internal virtual async Task<UnitResult<AutomatedImportFailureReason>> FileRecordAsync(
        ToolbarUserPrincipal principalUser,
        MachineCredentials machineCredentials,
        ThirdPartyContext thirdPartyContext,
        PartnerApiAccessCredentials credentials,
        AutomaticImportDocumentMetaData metadata,
        ICollection<ImportAttachment> attachmentFiles,
        ICollection<CodedDataItemDetail> codedDataItems,
        CancellationToken cancellationToken)
    {
        // Unlike the manual overload, this one first matches the patient on the partner API and
        // files against the matched record's own id. Failures are reduced to two reasons:
        // UserPromptRequired when the user could pick the patient or file by hand, and Error for
        // faults.
        _logger.LogDebug("Automatically filing record on ALTATEC with metadata {@Metadata}", metadata);
        _logger.LogDebug("ALTATEC supplier Id is {SupplierId}", credentials.CredentialsUniqueIdentifier);

        var fullPathsForAllAttachments = attachmentFiles.Select(fileInfo => fileInfo.SourceFile.FullName);
        _logger.LogDebug("Attachment file paths are {fullPathsForAllAttachments}",
            string.Join(", ", fullPathsForAllAttachments));

        // The lock is held across session creation, patient matching, XML generation and filing,
        // so no other proxy call can run in between.
        await ClassEntryLock.WaitAsync(cancellationToken).ConfigureAwait(false);

        FileRecordResult callResult;

        try
        {
            Result<AltatecSession> altatecSession = await GetDesktopSessionAsync(principalUser, machineCredentials,
                thirdPartyContext, credentials, cancellationToken).ConfigureAwait(false);

            if (altatecSession.IsFailure)
            {
                _logger.LogInformation("Aborting automatic import as ALTATEC session creation failed with error {Error}",
                    altatecSession.Error);

                // Session failures here become Error rather than a prompt, so the
                // caller is not asked to file manually.
                return UnitResult.Failure(AutomatedImportFailureReason
                    .Error);
            }

            // Check to see that we are observing a LocalSystemUserIdentity prior to `FileRecordAsync` call below
            if (principalUser.LocalSystemUserIdentity is not AltatecLocalSystemUserIdentity currentUser)
            {
                // Without a desktop identity there are no user details for the import XML, so the
                // caller is asked to prompt the user rather than being told the import failed.
                return UnitResult.Failure(
                    AutomatedImportFailureReason
                        .UserPromptRequired);
            }

            MatchedPatientResult patientMatchResult;
            try
            {
                // The incoming patient identifier is used as the match key, the same role the NHS
                // number plays in FindPatientByNhsNumberAsync.
                patientMatchResult = await _patientAccessAltatec.GetMatchedPatientAsync(principalUser, machineCredentials,
                        altatecSession.Value, metadata.PatientIdentifier.Value.Value,
                        cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error finding patient on ALTATEC");

                return UnitResult.Failure(AutomatedImportFailureReason.Error);
            }

            _logger.LogDebug("Find patient call result was {Result}", patientMatchResult.Result);

            // A call result that is not a boxed int 1 is an Error, not a prompt.
            if (patientMatchResult.Result as int? != 1)
            {
                _logger.LogInformation(
                    "Aborting automatic import as query matching patient on ALTATEC failed");

                return UnitResult.Failure(AutomatedImportFailureReason.Error);
            }

            _logger.LogDebug("Find patient outcome was {Outcome}", patientMatchResult.Outcome);

            // A well-formed reply that found no patient becomes UserPromptRequired, which lets a
            // person choose the record.
            if (patientMatchResult.Outcome != 1)
            {
                _logger.LogInformation(
                    "Aborting automatic import as query matching patient outcome did not indicate patient found");

                return UnitResult.Failure(AutomatedImportFailureReason
                    .UserPromptRequired);
            }

            LocalPatientInstance localPatientRecord;

            try
            {
                int countOfMatches =
                    _xmlReader.CountNumberOfPatientsFoundInMatchPatientXml((string)patientMatchResult.Matches);

                // With zero or several matches the import is not done automatically. For example,
                // a count of 2 leads to UserPromptRequired.
                if (countOfMatches != 1)
                {
                    _logger.LogInformation(
                        "Aborting automatic import as query matching patient found multiple patients with match count {PatientCount}",
                        countOfMatches);

                    return UnitResult.Failure(AutomatedImportFailureReason
                        .UserPromptRequired);
                }

                var patientRecordOperationResult =
                    _xmlReader.ReadPatientXml((string)patientMatchResult.Matches, "//altatec:Patient");

                // Here a parse failure reported as a Result is an Error, while an XmlException is
                // caught separately below and also mapped to Error.
                if (patientRecordOperationResult.IsFailure)
                {
                    _logger.LogError(
                        "Failed to parse patient XML response from ALTATEC into a DesktopPatient: {Error}",
                        patientRecordOperationResult.Error);

                    return UnitResult.Failure(
                        AutomatedImportFailureReason
                            .Error);
                }

                // Convert payload to an instance with correct levels of data sensitivity redaction
                localPatientRecord =
                    LocalPatientInstanceFactory.FromDesktopPatient(patientRecordOperationResult.Value);
            }
            catch (XmlException xmlException)
            {
                _logger.LogError(xmlException, "Error parsing patient list returned from ALTATEC as XML");
                return UnitResult.Failure(AutomatedImportFailureReason
                    .Error);
            }

            // The folder is the first attachment's directory with a trailing separator, as in the
            // manual overload. An empty collection throws from First.
            var pathToAttachments =
                $"{attachmentFiles.First().SourceFile.DirectoryName}{System.IO.Path.DirectorySeparatorChar}";

            _logger.LogDebug("Path to attachments will be {pathToAttachments}", pathToAttachments);

            // The checks above run before the web server is asked for the partner api templated xml, while the
            // presence of LocalSystemUserIdentity is still verified before calling `FileRecordAsync` below.
            var recordMetaData = new ImportDocumentMetaData(
                metadata.EffectiveTime,
                metadata.MessageId,
                localPatientRecord.Id,
                metadata.Sender,
                metadata.Topic,
                metadata.SummaryText);

            Result<string> importXml = await GetNewAltatecEncounterRequestMessageContentFromServer(principalUser,
                currentUser.AltatecUserDetails, recordMetaData, attachmentFiles, codedDataItems, cancellationToken)
                .ConfigureAwait(false);

            if (importXml.IsFailure)
            {
                _logger.LogError(
                    "Failed to create XML representation of import file request due to error {Error}",
                    importXml.Error);

                return UnitResult.Failure(AutomatedImportFailureReason
                    .Error);
            }

            try
            {
                // The matched local id is sent as the patient number, not the identifier carried
                // in the automatic metadata.
                callResult = await _patientAccessAltatec.FileRecordAsync(principalUser, machineCredentials,
                        altatecSession.Value, credentials.ApiKey,
                        localPatientRecord.Id.Value,
                        importXml.Value,
                        pathToAttachments,
                        cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error filing record on ALTATEC");
                return UnitResult.Failure(
                    AutomatedImportFailureReason
                        .Error);
            }
        }
        finally
        {
            ClassEntryLock.Release();
        }

        _logger.LogDebug("File record call result was {@Result}",
            callResult);

        // The "is not 1" pattern matches only a boxed int 1, so it applies the same test as "as
        // int? != 1" in the other methods.
        if (callResult.Result is not 1)
        {
            _logger.LogError("Failed to import file to ALTATEC, result code was {@Result}",
                callResult.Result);
            return UnitResult.Failure(
                AutomatedImportFailureReason
                    .Error);
        }

        if (callResult.Outcome != 1)
        {
            // The mapped message is only logged. The caller always receives Error,
            // whatever the outcome code.
            var result = callResult.Outcome switch
            {
                2 => Result.Failure(Resources.Resources.AltatecPartnerApiOutcomeAccessDenied),
                _ => Result.Failure(Resources.Resources.AltatecPartnerApiOutcomeTechnicalError)
            };

            _logger.LogError(result.Error);

            return UnitResult.Failure(
                AutomatedImportFailureReason
                    .Error);
        }

        return UnitResult.Success<AutomatedImportFailureReason>();
    }

    /// <summary>
    /// Three steps run under one lock: get a session, ask which patient record is open, then read
    /// that patient's demographics. An empty answer comes back when no record is open.
    /// </summary>
    internal virtual async Task<FaultableQueryResult<DesktopPatient>> GetOpenPatientRecordAsync(
        ToolbarUserPrincipal principalUser, MachineCredentials machineCredentials,
        ThirdPartyContext thirdPartyContext, PartnerApiAccessCredentials credentials,
        CancellationToken cancellationToken)
    {
        await ClassEntryLock.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            var altatecSessionResult =
                await GetDesktopSessionAsync(principalUser, machineCredentials, thirdPartyContext, credentials,
                    cancellationToken).ConfigureAwait(false);

            if (altatecSessionResult.IsFailure)
            {
                return FaultableQueryResult<DesktopPatient>.FromResult(
                    altatecSessionResult.ConvertFailure<DesktopPatient>());
            }

            var identifierOfOpenPatientRecordResult =
                await GetIdentifierOfOpenPatientRecordAsync(principalUser, machineCredentials, altatecSessionResult.Value,
                    cancellationToken).ConfigureAwait(false);

            // A failed lookup of the open record keeps its error text, converted to the
            // DesktopPatient result type.
            if (!identifierOfOpenPatientRecordResult.IsSuccess)
            {
                return FaultableQueryResult<DesktopPatient>.FromResult(identifierOfOpenPatientRecordResult.Result
                    .ConvertFailure<DesktopPatient>());
            }

            // Outcome 3 from GetCurrentPatientID reaches this point as a successful empty value,
            // so "no open record" is not an error.
            if (identifierOfOpenPatientRecordResult.Value.HasNoValue)
            {
                return FaultableQueryResult<DesktopPatient>.SuccessNoValue();
            }

            var identifierOfOpenPatientRecord = identifierOfOpenPatientRecordResult.Value.Value;

            var result = await GetPatientDemographicsAsync(principalUser, machineCredentials, altatecSessionResult.Value,
                identifierOfOpenPatientRecord,
                cancellationToken).ConfigureAwait(false);

            return FaultableQueryResult<DesktopPatient>.FromResult(result);
        }
        finally
        {
            ClassEntryLock.Release();
        }
    }

    /// <summary>
    /// The caller must already hold the lock. Outcome 1 parses the demographic record XML from its
    /// Registration element, outcome 3 is a failure, and any other outcome is a failure that
    /// prefers the partner API's error text.
    /// </summary>
    private async Task<Result<DesktopPatient>> GetPatientDemographicsAsync(ToolbarUserPrincipal user,
        MachineCredentials machineCredentials,
        AltatecSession session,
        PatientNumber patientNumber, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Querying GetPatientDemographics on ALTATEC for patient number {PatientId}", patientNumber);

        GetPatientDemographicsResult callResult;
        try
        {
            // Any exception from the partner call becomes the generic demographics failure
            // message.
            callResult = await _patientAccessAltatec.GetPatientDemographicsAsync(user, machineCredentials, session,
                patientNumber.Value, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error finding patient on ALTATEC");

            return Result.Failure<DesktopPatient>(Resources.Resources.GetPatientDemographicsNonSuccessfulCall);
        }

        _logger.LogDebug("GetPatientDemographics call result was {Result}", callResult);

        switch (callResult.Outcome)
        {
            // Here outcome 3 is a failure, whereas in GetIdentifierOfOpenPatientRecordAsync the
            // same code yields an empty success.
            case 3: // No patient record in context.
                _logger.LogWarning(
                    "GetPatientDemographics call from ALTATEC reports no patient record with patient number {PatientId}",
                    patientNumber);
                return Result.Failure<DesktopPatient>(Resources.Resources.GetPatientDemographicsNonSuccessfulCall);
            case 1:
                _logger.LogDebug("GetPatientDemographics call from ALTATEC found patient with number {PatientId}",
                    patientNumber);
                // DemographicRecord is cast to string, so a non-string value would throw
                // InvalidCastException out of this method to its caller.
                Result<DesktopPatient> patientRecord = _xmlReader.ReadPatientXml((string)callResult.DemographicRecord,
                    "//altatec:Registration");

                if (patientRecord.IsFailure)
                {
                    _logger.LogError(
                        "Failed to read the XML content returned from ALTATEC within GetPatientDemographics");
                    return Result.Failure<DesktopPatient>(Resources.Resources
                        .GetPatientDemographicsNonSuccessfulCall);
                }

                _logger.LogDebug(
                    "Successfully located and read demographics for patient number {PatientId}",
                    patientNumber);
                return patientRecord;
            default:
                _logger.LogWarning(
                    "GetPatientDemographics call failed with outcome code {Outcome} and error {Error}",
                    callResult.Outcome, callResult.Error);
                // ALTATEC error text is preferred when present. A blank or whitespace-only error
                // falls back to the resource message.
                return Result.Failure<DesktopPatient>(
                    string.IsNullOrWhiteSpace(callResult.Error)
                        ? Resources.Resources.GetPatientDemographicsNonSuccessfulCall
                        : callResult.Error!);
        }
    }

    /// <summary>
    /// The caller must hold the lock. Outcome 1 wraps the returned number, 2 is an access-denied
    /// failure, and 3 is an empty success. Any other outcome fails with the partner API's error
    /// text or, when that is null, with a message naming the code. For example, outcome 7 with no
    /// error gives "GetCurrentPatientID call to ALTATEC returned outcome 7".
    /// </summary>
    private async Task<FaultableQueryResult<PatientNumber>> GetIdentifierOfOpenPatientRecordAsync(
        ToolbarUserPrincipal principalUser,
        MachineCredentials machineCredentials, AltatecSession session, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Querying GetCurrentPatientID on ALTATEC");

        GetCurrentPatientIdResult callResult;
        try
        {
            _logger.LogDebug(
                "Invoking GetCurrentPatientID using session id {SessionId} belonging to {ThirdPartyContext}",
                session.SessionId, session.Context.ThirdPartyIdentifier);

            // Only the call is inside the try, so exceptions from the partner API become a fixed
            // failure while the outcome switch below runs outside it.
            callResult = await _patientAccessAltatec
                .GetCurrentPatientIDAsync(principalUser, machineCredentials, session, cancellationToken)
                .ConfigureAwait(false);

            _logger.LogDebug("GetCurrentPatientID call result was {Result} with outcome {Outcome}",
                callResult, callResult.Outcome);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error finding patient on ALTATEC");
            return FaultableQueryResult<PatientNumber>.Failure("Error finding patient on ALTATEC");
        }

        switch (callResult.Outcome)
        {
            case 1:
                _logger.LogDebug("GetCurrentPatientID call from ALTATEC found patient with id {PatientId}",
                    callResult.Number);
                var wrappedId = new PatientNumber(callResult.Number);
                return FaultableQueryResult<PatientNumber>.Success(wrappedId);
            case 2: // AccessDenied.
                _logger.LogInformation(
                    "GetCurrentPatientID call from ALTATEC reports access denied using session id {SessionId}",
                    session.SessionId);
                return FaultableQueryResult<PatientNumber>.Failure(
                    "GetCurrentPatientID call from ALTATEC reports access denied");
            case 3: // NoPatientRecord.
                _logger.LogInformation(
                    "GetCurrentPatientID call from ALTATEC reports no active patient record");
                return FaultableQueryResult<PatientNumber>.SuccessNoValue();
            default:
                _logger.LogWarning(
                    "GetCurrentPatientID call failed with outcome code {Outcome} using session id {SessionId}, error {Error}",
                    callResult.Outcome, session.SessionId, callResult.Error);
                return FaultableQueryResult<PatientNumber>.Failure(callResult.Error ??
                                                                   $"GetCurrentPatientID call to ALTATEC returned outcome {callResult.Outcome}");
        }
    }

    /// <summary>
    /// Outcome 4 gives an empty success. Outcome 1 with non-blank user XML leads to fetching the
    /// organisation, then parsing the user and attaching the organisation to it. Because the whole
    /// body sits inside try, any exception becomes the generic "Error finding user" failure.
    /// </summary>
    private async Task<FaultableQueryResult<DesktopUser>> ReadUserAndOrganisationDetailsFromAltatecAsync(
        ToolbarUserPrincipal principalUser,
        MachineCredentials machineCredentials, AltatecSession session, CancellationToken cancellationToken)
    {
        try
        {
            GetUserDetailsResult currentUserResult =
                await _patientAccessAltatec.GetCurrentUserAsync(principalUser, machineCredentials ,session, cancellationToken)
                    .ConfigureAwait(false);

            // Outcome 4 means nobody is signed in to ALTATEC. This is a valid empty answer rather
            // than an error.
            if (currentUserResult.Outcome == 4) // No current user.
            {
                return FaultableQueryResult<DesktopUser>.SuccessNoValue();
            }

            var userDetailXml = currentUserResult.UserDetails as string;
            // Any other outcome, or missing or blank user XML, is a failure. The ALTATEC error is
            // used when one is given.
            if (currentUserResult.Outcome != 1 || string.IsNullOrWhiteSpace(userDetailXml))
            {
                // When the partner API gives no error text, a fixed message is used instead. An
                // empty but non-null Error string is passed through unchanged.
                string msg = currentUserResult.Error ?? "Unable to read the current logged in user from ALTATEC Web.";
                return FaultableQueryResult<DesktopUser>.Failure(msg);
            }

            // The organisation is fetched before the user XML is parsed, so an organisation
            // failure is reported even when the user XML would also have failed to parse.
            var currentOrganisationResult = await GetOrganisationAsync(
                    principalUser, 
                machineCredentials,
                    session
                        , cancellationToken
                )
                .ConfigureAwait(false);

            if (currentOrganisationResult.IsFailure)
            {
                return FaultableQueryResult<DesktopUser>.FromResult(
                    currentOrganisationResult.ConvertFailure<DesktopUser>());
            }

            var desktopUserModelResult = _xmlReader.ReadUserXml(userDetailXml);
            if (desktopUserModelResult.IsFailure)
            {
                return FaultableQueryResult<DesktopUser>.FromResult(desktopUserModelResult);
            }

            var result = desktopUserModelResult.Value;
            // The parsed user model is updated in place to carry the organisation before it is
            // wrapped as a success.
            result.Organisation = currentOrganisationResult.Value;

            return FaultableQueryResult<DesktopUser>.Success(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error finding user on ALTATEC");
            return FaultableQueryResult<DesktopUser>.Failure("Error finding user on ALTATEC");
        }
    }

    /// <summary>
    /// Only outcome 1 is accepted. Its Organization payload is cast to string and parsed, and the
    /// reader's Result, success or failure, is returned unchanged.
    /// </summary>
    private async Task<Result<AltatecOrganisation>> GetOrganisationAsync(ToolbarUserPrincipal principalUser, MachineCredentials machineCredentials, AltatecSession session,
        CancellationToken cancellationToken)
    {
        _logger.LogDebug("Querying GetOrganisationV2 on ALTATEC");
        GetOrganisationV2Result callResult;
        try
        {
            callResult = await _patientAccessAltatec.GetOrganisationV2Async(principalUser, machineCredentials, session, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error finding organisation on ALTATEC");
            return Result.Failure<AltatecOrganisation>("Error finding organisation on ALTATEC");
        }

        _logger.LogDebug("GetOrganisationV2 call result was {Result} with outcome {Outcome}",
            callResult, callResult.Outcome);

        switch (callResult.Outcome)
        {
            case 1:
                Result<AltatecOrganisation> organisationResult = _xmlReader.ReadOrganisationXml((string)callResult.Organization);
                _logger.LogDebug("Attempt to read organisation XML to model yielded success {IsSuccess}",
                    organisationResult.IsSuccess);

                return organisationResult;
            default:
                _logger.LogWarning(
                    "GetOrganisationV2 call failed with outcome code {Outcome} and error {Error}",
                    callResult.Outcome, callResult.Error);

                // A null error text falls back to a message that names the outcome code, for
                // example "GetOrganisationV2 call to ALTATEC returned outcome 2".
                return Result.Failure<AltatecOrganisation>(callResult.Error ??
                                                        $"GetOrganisationV2 call to ALTATEC returned outcome {callResult.Outcome}");
        }
    }

    /// <summary>
    /// The caller must hold the lock. The configured database name is checked first, so a missing
    /// name fails even when a session is cached. A cache hit returns at once. Otherwise central
    /// configuration supplies the initialisation parameters, and only an auto-login outcome yields
    /// and caches a session.
    /// </summary>
    private async Task<Result<AltatecSession>> GetDesktopSessionAsync(ToolbarUserPrincipal principalUser,
        MachineCredentials machineCredentials,
        ThirdPartyContext thirdPartyContext,
        PartnerApiAccessCredentials credentials,
        CancellationToken cancellationToken)
    {
        string? databaseName = _desktopConfiguration.CurrentValue.DatabaseName;
        // A null, empty or whitespace-only DatabaseName from the current options value fails
        // before the cache or any network call is touched.
        if (string.IsNullOrWhiteSpace(databaseName))
        {
            return Result.Failure<AltatecSession>(Resources.Resources
                .AltatecPartnerApiMissingDatabaseName);
        }

        // Check if cache contains a session for this third party
        _logger.LogDebug(
            "Getting desktop session from ALTATEC Database Name {DatabaseName}, Supplier Id {SupplierId}", databaseName,
            credentials.CredentialsUniqueIdentifier);

        Maybe<AltatecSession> fromCache = _sessionCache.GetSession(thirdPartyContext);
        if (fromCache.HasValue)
        {
            return fromCache.Value;
        }

        // A cache miss removes sessions held for any other third party, so the one added below is
        // the only session this path leaves in the cache.
        _sessionCache.Clear();

        // Must first get provisioning from central web server
        Result<AltatecConfigurationResponse> configurationFromCentralWebServerResult =
            await _centralConfigurationService.GetConfigurationAsync(principalUser, cancellationToken)
                .ConfigureAwait(false);

        if (configurationFromCentralWebServerResult.IsFailure)
        {
            return configurationFromCentralWebServerResult.ConvertFailure<AltatecSession>();
        }

        AltatecConfigurationResponse centrallyControlledConfiguration =
            configurationFromCentralWebServerResult.Value;

        _logger.LogDebug(
            "Starting InitializeWithIDAsync using database name {DatabaseName}, supplier id {SupplierId}, and central configuration {@AltatecConfiguration}, on behalf of {ThirdPartyIdentifier}",
            databaseName, credentials.CredentialsUniqueIdentifier,
            centrallyControlledConfiguration,
            thirdPartyContext.ThirdPartyIdentifier);

        InitializeWithIdResult initResult;
        try
        {
            // Application type, host address, Uci and volume group come from the central server;
            // the database name comes from local options; and the supplier id comes from the
            // partner credentials.
            initResult = await _patientAccessAltatec.InitializeWithIDAsync(
                    principalUser,
                machineCredentials,
                    thirdPartyContext,
                    centrallyControlledConfiguration.ApplicationType,
                    centrallyControlledConfiguration.HostIpAddress,
                    centrallyControlledConfiguration.Uci,
                    centrallyControlledConfiguration.VolumeGroup,
                    databaseName,
                    credentials.CredentialsUniqueIdentifier,
                    cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting desktop session from ALTATEC");
            return Result.Failure<AltatecSession>(
                Resources.Resources
                    .AltatecPartnerApiInitializeSessionExceptionCaughtDuringPartnerApiCall);
        }

        _logger.LogDebug("Desktop session init result was {Result}",
            initResult);

        // If the call result is not a boxed int 1, an outcome of 3 gives the unauthorised-access
        // message. Anything else gives a message formatted with the raw result value.
        if (initResult.Result as int? != 1)
        {
            _logger.LogWarning("Desktop session init error was {Error}",
                initResult.Error);

            var errorMessage = initResult.Outcome == 3 // Access denied.
                ? Resources.Resources.AltatecPartnerApiUnauthorisedAccess
                : string.Format(Resources.Resources
                    .AltatecPartnerApiInitializeSessionResultCodeNotSuccess, initResult.Result);

            return Result.Failure<AltatecSession>(errorMessage);
        }

        _logger.LogDebug("Desktop session outcome was {Outcome}",
            initResult.Outcome);

        // Check to see if we have an auto login (otherwise the user has to interact to get a session id -
        // meaning we fail if this occurs).
        if (ReadAsInt32(initResult.Outcome) == 4)
        {
            // SessionID is cast to string, and the session is bound to the third-party context so
            // that GetSession can find it for the same context later.
            var session = new AltatecSession((string)initResult.SessionID, thirdPartyContext);
            _logger.LogDebug(
                "Successfully obtained ALTATEC session using auto-login with session id {SessionId}",
                session);

            _sessionCache.Add(session);

            return Result.Success(session);
        }

        _logger.LogWarning(
            "Failed auto-login for the current user (if available), outcome code from ALTATEC web was {Outcome}",
            initResult.Outcome);

        return Result.Failure<AltatecSession>(string.Format(Resources.Resources
            .AltatecPartnerApiInitializeSessionOutcomeNotAutoLoginSuccess, initResult.Outcome));
    }

    /// <summary>
    /// The method requests a pipe key, registers four event handlers and then sends the
    /// subscription request. The key is captured by the notification handler for decrypting
    /// patient-change messages. An exception before or during the request publishes a session-ended
    /// notification and is rethrown to GetCurrentUserAsync, which turns it into a pipe-unavailable
    /// failure.
    /// </summary>
    private async Task SubscribeToAltatecTransactionApiEventsAsync(string userId, string applicationId,
        CancellationToken cancellationToken)
    {
        _logger.LogDebug("Subscribing to the ALTATEC transaction interface.");

        try
        {
            _logger.LogDebug("Requesting a key.");
            // The key is requested before any handler is attached and before SubscribeAsync, which
            // receives the same key.
            PipeClientKey clientKey = await _pipeClient.RequestKeyAsync(cancellationToken).ConfigureAwait(false);
            _logger.LogDebug("Key request complete");

            // This handler publishes LocalSystemUserSessionEnded whenever the pipe reports it has
            // closed, including after the close that logout performs.
            _pipeClient.Closed += async (_, _) =>
            {
                _logger.LogDebug("Transaction pipe closed, clearing cached user");
                await BroadcastToToolbarThatLocalAltatecUserSessionHasEnded().ConfigureAwait(false);
            };

            // Only two broadcast types are acted on, and any other type is ignored. Patient-change
            // handling uses CancellationToken.None because the notification is not tied to the
            // request that created the subscription.
            _pipeClient.NotificationReceived += async response =>
            {
                if (response.BroadcastType == BroadcastType.PatientChanged)
                {
                    _logger.LogDebug("Patient Changed Notification received from ALTATEC PAS");
                    await HandleSwapPatientNotificationAsync(clientKey, response.EncryptedNotification,
                        CancellationToken.None).ConfigureAwait(false);
                }

                if (response.BroadcastType == BroadcastType.SessionStatusChanged)
                {
                    _logger.LogDebug(
                        "Session Status Changed Notification received from ALTATEC PAS, clearing ALTATEC session cache");
                    // Clearing the cache makes the next partner-API call initialise a fresh
                    // session.
                    _sessionCache.Clear();
                }
            };

            // An unsubscribe response or a delete response publishes the same session-ended
            // notification as a closed pipe.
            _pipeClient.UnsubscribeResponseReceived += async response =>
            {
                _logger.LogDebug("Unsubscribe response received, clearing cached user");
                await BroadcastToToolbarThatLocalAltatecUserSessionHasEnded().ConfigureAwait(false);
            };

            _pipeClient.DeleteResponseReceived += async response =>
            {
                _logger.LogDebug("Delete response received, clearing cached user");
                await BroadcastToToolbarThatLocalAltatecUserSessionHasEnded().ConfigureAwait(false);
            };

            // The application id from central configuration and the desktop user id are the only
            // values sent in the subscription request.
            var request = new SubscriptionRequest
            {
                ApplicationIdentifier = applicationId, UserLogOnDetails = new UserLogOnDetails
                {
                    UserLogOnName = userId
                }
            };

            // ContinueWith runs whether or not SubscribeAsync faulted. A clean finish sets the
            // subscribed flag, while a fault is logged and published as a session-ended
            // notification instead of being thrown.
            await _pipeClient
                .SubscribeAsync(request, clientKey, cancellationToken)
                .ContinueWith(async x =>
                {
                    if (!x.IsFaulted)
                    {
                        _logger.LogDebug("Subscribed to the transaction interface");
                        _subscribedToTransactionInterface = true;
                    }
                    else
                    {
                        _logger.LogError(x.Exception, "Error subscribing to the transaction interface");

                        await BroadcastToToolbarThatLocalAltatecUserSessionHasEnded().ConfigureAwait(false);
                    }
                }, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error subscribing to the transaction interface");

            await BroadcastToToolbarThatLocalAltatecUserSessionHasEnded().ConfigureAwait(false);

            // Rethrowing after the notification lets GetCurrentUserAsync log the error and return
            // its formatted failure.
            throw;
        }
    }

    /// <summary>
    /// This publishes a LocalSystemUserSessionEnded notification through MediatR without a
    /// cancellation token, so other parts of the toolbar can react to the local desktop session
    /// ending.
    /// </summary>
    private Task BroadcastToToolbarThatLocalAltatecUserSessionHasEnded() =>
        _mediator.Publish(new LocalSystemUserSessionEnded());

    /// <summary>
    /// The notification is decrypted with the key obtained at subscription time, and the reader
    /// then extracts the swap type from the decrypted message. The type is wrapped in an
    /// AltatecPatientSwappedEvent and published through MediatR.
    /// </summary>
    private async Task HandleSwapPatientNotificationAsync(PipeClientKey pipeClientKey,
        byte[] encryptedNotification, CancellationToken cancellationToken)
    {
        var decryptedMessage = pipeClientKey.Decrypt(encryptedNotification);

        _logger.LogDebug("Encrypted Swap Patient message was decrypted");

        SwapPatientNotificationChangeType swapPatientType =
            _altatecTransactionImBroadcastXmlReader.GetSwapPatientType(decryptedMessage);

        _logger.LogDebug("SwapPatient type is {swapPatientType}", swapPatientType);

        var message = new AltatecPatientSwappedEvent(swapPatientType);

        _logger.LogDebug("About to publish {event}", nameof(AltatecPatientSwappedEvent));
        await _mediator.Publish(message, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// A string is parsed with int.Parse, which throws FormatException for non-numeric text. Any
    /// other value is unboxed as int, which throws InvalidCastException for other boxed types. For
    /// example, "4" and a boxed 4 both return 4.
    /// </summary>
    private static int ReadAsInt32(object value)
    {
        // This is only needed as the ALTATEC web proxy can return an int32 as string, despite strong type in SDK... 
        return value is string parsableValue ? int.Parse(parsableValue) : (int)value;
    }

    /// <summary>
    ///     Request that the central web server provides us an up to date ALTATEC file import template for the volume group
    ///     associated to the supplier, replacing the placeholders with CR PDF references and Attachment S/MIME message parts.
    /// </summary>
    /// <param name="principal">
    ///     Identifies the calling user.
    /// </param>
    /// <param name="altatecUserModel"></param>
    /// <param name="requestMetaData">
    ///     Identifiers forming part of the import message saying who belongs vs what.
    /// </param>
    /// <param name="attachmentFiles"></param>
    /// <param name="codedDataItems"></param>
    /// <param name="cancellationToken">
    ///     Propagates the notification that operation should be cancelled.
    /// </param>
    /// <returns>
    ///     The XML template for the specified volume group of the supplier.
    /// </returns>
    private async Task<Result<string>> GetNewAltatecEncounterRequestMessageContentFromServer(
        ToolbarUserPrincipal principal,
        DesktopUser altatecUserModel,
        ImportDocumentMetaData requestMetaData,
        IEnumerable<ImportAttachment> attachmentFiles,
        IEnumerable<CodedDataItemDetail> codedDataItems,
        CancellationToken cancellationToken)
    {
        // The factory builds the version-3 request model from the desktop user, the metadata, the
        // attachments and the coded data items. The central service turns that model into import
        // XML.
        AltatecEncounterRequestV3 requestModel =
            AltatecEncounterRequestV3Factory.Create(altatecUserModel, requestMetaData, attachmentFiles,
                codedDataItems);

        try
        {
            return await _centralConfigurationService
                .GetImportEncounterXmlAsync(principal, requestModel, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception caught sending request to get ALTATEC encounter content");
            // The exception's message becomes the failure text. The manual filing path inserts it
            // into the ImportFileFailedToCreateXml message, while the automatic path only logs it
            // and returns Error.
            return Result.Failure<string>(ex.Message);
        }
    }
}
