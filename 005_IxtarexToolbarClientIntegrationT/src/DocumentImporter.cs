/*
 * Imports documents into a patient record through a local desktop client, either on a user's
 * request or automatically from an incoming message. Both ExecuteAsync overloads follow the same
 * path. They resolve connection data for the third party, ask the desktop client which record is
 * open, and have the central configuration service build encounter content from the metadata,
 * attachments and coded items. That content then goes back to the desktop client to create the
 * encounter. The automatic path first requires an NHS number that matches a known patient, and it
 * reports failures as reason codes rather than error text.
 */
namespace Ixtarex.Toolbar.Client.Integration.Tpp;

using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Web.Models.Tpp;
using Ixtarex.Toolbar.Client.Authentication;
using UseCases.ImportDocument;
using UseCases.InstantMessaging;

public class DocumentImporter : IExecuteDocumentImport, IExecuteAutomaticDocumentImport
{
    private readonly CentralConfigurationService _centralConfigurationService;
    private readonly DesktopClientProxy _desktopClientProxy;
    private readonly SystmOneConnectionDataFactory _connectionDataFactory;
    private readonly ILogger<DocumentImporter> _logger;

    public DocumentImporter(
        CentralConfigurationService centralConfigurationService,
        DesktopClientProxy desktopClientProxy,
        SystmOneConnectionDataFactory connectionDataFactory,
        ILogger<DocumentImporter> logger)
    {
        _centralConfigurationService = centralConfigurationService;
        _desktopClientProxy = desktopClientProxy;
        _connectionDataFactory = connectionDataFactory;
        _logger = logger;
    }

    /// <summary>
    /// Manual import. Connection data is fetched first because every later desktop-client call
    /// needs it. Each failure stops the import and returns its error text as the outcome.
    /// </summary>
    public async Task<ImportDocumentOutcome> ExecuteAsync(
        ToolbarUserPrincipal user,
        ThirdPartyContext thirdPartyContext,
        ImportDocumentMetaData requestMetaData,
        ICollection<ImportAttachment> documentFiles,
        ICollection<CodedDataItemDetail> codedDataItems,
        CancellationToken cancellationToken)
    {
        // Only requestMetaData and documentFiles are checked here; codedDataItems is not checked
        // and is enumerated later by ExtractCodedDataItemForImport.
        Guard.Against.Null(requestMetaData);
        ArgumentNullException.ThrowIfNull(documentFiles);
        _logger.LogDebug("Executing TPP document import");

        var connectionDataResult = await _connectionDataFactory
            .GetConnectionDataAsync(thirdPartyContext, cancellationToken)
            .ConfigureAwait(false);

        // The factory's error is logged and also passed through unchanged as the failure message.
        if (connectionDataResult.IsFailure)
        {
            _logger.LogError(connectionDataResult.Error);
            return ImportDocumentOutcome.Failure(connectionDataResult.Error);
        }

        var currentOpenRecordResult = await _desktopClientProxy
            .GetCurrentActivityAsync(user, connectionDataResult.Value, cancellationToken)
            .ConfigureAwait(false);

        // A failed open-record lookup ends the import without logging at this point.
        if (currentOpenRecordResult.Result.IsFailure)
        {
            return ImportDocumentOutcome.Failure(
                currentOpenRecordResult.Error);
        }

        // True only when a record is open and it is the same patient as the request. For example,
        // if the open record holds the same patient identifier as
        // requestMetaData.PatientIdentifier, the encounter is created with the record left open.
        var leavePatientRecordOpen = currentOpenRecordResult.Value.HasValue &&
                                     currentOpenRecordResult.Value.Value == requestMetaData.PatientIdentifier;

        var requestMessage = await GetNewTppEncounterRequestMessageContentFromServer(
            user,
            connectionDataResult.Value,
            requestMetaData,
            documentFiles,
            codedDataItems,
            leavePatientRecordOpen,
            cancellationToken).ConfigureAwait(false);
        if (requestMessage.IsFailure)
        {
            _logger.LogError(requestMessage.Error);
            return ImportDocumentOutcome.Failure(requestMessage.Error);
        }

        // TapError logs the error only when creation failed and passes the result on unchanged.
        var createEncounterOutcome = (await _desktopClientProxy.CreateNewEncounterAsync(
                user,
                connectionDataResult.Value,
                requestMessage.Value,
                cancellationToken).ConfigureAwait(false))
            .TapError(error => _logger.LogError(error));

        if (createEncounterOutcome.IsFailure)
        {
            return ImportDocumentOutcome.Failure(createEncounterOutcome.Error);
        }

        // When the record was left open the import still succeeded, but the outcome tells the user
        // to act, naming the document topic.
        var result = leavePatientRecordOpen
            ? ImportDocumentOutcome.UserActionRequired(string.Format(Resources.Resources.ImportDocumentLeavePatientRecordOpen, requestMetaData.Topic.Value))
            : ImportDocumentOutcome.Success();

        return result;

    }
    /// <summary>
    /// Automatic import. Validation failures return PatientNotFound before any connection is made.
    /// External call failures map to ExternalSystemProcessingError, and a failed open-record lookup
    /// maps to InternalSystemProcessingError.
    /// </summary>
    public async Task<AutomaticImportDocumentOutcome> ExecuteAsync(
        ToolbarUserPrincipal user,
        ThirdPartyContext thirdPartyContext,
        AutomaticImportDocumentMetaData requestMetaData,
        ICollection<ImportAttachment> documentFiles,
        ICollection<CodedDataItemDetail> codedDataItems,
        CancellationToken cancellationToken)
    {
        Guard.Against.Null(requestMetaData);
        ArgumentNullException.ThrowIfNull(documentFiles);
        _logger.LogDebug("Executing TPP automatic document import");

        // A missing identifier is treated the same as an unknown patient.
        if (requestMetaData.PatientIdentifier.HasNoValue)
        {
            _logger.LogWarning("Unable to process automated file import as provided import metadata contains no patient identifier for message id `{MessageId}`", requestMetaData.MessageId);
            _logger.LogDebug("Received metadata with missing patient identifier: `{@Metadata}`", requestMetaData);
            return AutomaticImportDocumentOutcome.Failure(AutomatedImportFailureReason.PatientNotFound);
        }

        // Only NHS numbers are accepted here, because the lookup below searches by NHS number.
        if (requestMetaData.PatientIdentifier.Value.Type != ExternalPatientIdentifierType.NhsNumber)
        {
            _logger.LogWarning("Unable to process automated file import as provided import metadata contains a patient identifier that is not an NHS number for message id `{MessageId}`", requestMetaData.MessageId);
            _logger.LogDebug("Received metadata with patient identifier that is not an NHS number: `{@Metadata}`", requestMetaData);
            return AutomaticImportDocumentOutcome.Failure(AutomatedImportFailureReason.PatientNotFound);
        }

        var connectionDataResult = await _connectionDataFactory
            .GetConnectionDataAsync(thirdPartyContext, cancellationToken)
            .ConfigureAwait(false);

        // Only the third-party identifier is logged, not the factory's error text.
        if (connectionDataResult.IsFailure)
        {
            _logger.LogError("Failed to get credentials for third party {ThirdPartyIdentifier}", thirdPartyContext.ThirdPartyIdentifier);
            return AutomaticImportDocumentOutcome.Failure(AutomatedImportFailureReason.ExternalSystemProcessingError);
        }

        _logger.LogDebug("TPP ClientId retrieved is {ClientId}", connectionDataResult.Value.ClientId);

        var patientIdentifier = requestMetaData.PatientIdentifier.Value;
        // The identifier type's enum name becomes the type string. The shared helper routes the
        // value to the NHS number field only if this string equals
        // LocalPatientInstanceIdTypes.NhsNumber.
        var localPatientIdentifier =
            new LocalPatientInstanceId(
                patientIdentifier.Value,
                patientIdentifier.Type.ToString());

        var findPatientResult = await _desktopClientProxy
            .FindPatientByNhsNumberAsync(user, connectionDataResult.Value, patientIdentifier.Value, cancellationToken);

        // A failed search and an empty search result are reported differently: the first is an
        // external error, the second means the patient was not found.
        if (!findPatientResult.IsSuccess)
        {
            return AutomaticImportDocumentOutcome.Failure(AutomatedImportFailureReason.ExternalSystemProcessingError);
        }

        if (findPatientResult.Value.HasNoValue)
        {
            return AutomaticImportDocumentOutcome.Failure(AutomatedImportFailureReason.PatientNotFound);
        }

        var currentOpenRecordResult = await _desktopClientProxy
            .GetCurrentActivityAsync(user, connectionDataResult.Value, cancellationToken)
            .ConfigureAwait(false);

        if (currentOpenRecordResult.Result.IsFailure)
        {
            return AutomaticImportDocumentOutcome.Failure(
                AutomatedImportFailureReason.InternalSystemProcessingError);
        }

        // Compared against the identifier built above, so the open record must carry the same
        // value and type string.
        var leavePatientRecordOpen = currentOpenRecordResult.Value.HasValue &&
                                     currentOpenRecordResult.Value.Value == localPatientIdentifier;

        // Repacks the automatic metadata into ImportDocumentMetaData, with the resolved local
        // identifier, so the shared helper can build the request.
        var asMetaData = new ImportDocumentMetaData(
            requestMetaData.EffectiveTime,
            requestMetaData.MessageId,
            localPatientIdentifier,
            requestMetaData.Sender,
            requestMetaData.Topic,
            requestMetaData.SummaryText);

        var requestMessage = await GetNewTppEncounterRequestMessageContentFromServer(
            user,
            connectionDataResult.Value,
            asMetaData,
            documentFiles,
            codedDataItems,
            leavePatientRecordOpen,
            cancellationToken).ConfigureAwait(false);
        if (requestMessage.IsFailure)
        {
            _logger.LogError(requestMessage.Error);
            return AutomaticImportDocumentOutcome.Failure(AutomatedImportFailureReason.ExternalSystemProcessingError);
        }

        var createEncounterOutcome = await _desktopClientProxy.CreateNewEncounterAsync(
            user,
            connectionDataResult.Value,
            requestMessage.Value,
            cancellationToken).ConfigureAwait(false);

        // Creation failure maps to ExternalSystemProcessingError. On success the result is
        // UserActionRequired if the record was left open, otherwise Success.
        return createEncounterOutcome.IsFailure
            ? AutomaticImportDocumentOutcome.Failure(AutomatedImportFailureReason.ExternalSystemProcessingError)
            : leavePatientRecordOpen
                ? AutomaticImportDocumentOutcome.UserActionRequired(string.Format(Resources.Resources.AutomaticImportDocumentLeavePatientRecordOpen, requestMetaData.Topic.Value))
                : AutomaticImportDocumentOutcome.Success();
    }

    /// <summary>
    /// Builds a TppEncounterRequestV2 from the metadata, the files, the coded items and the device
    /// id, then asks the central configuration service for the encounter content that the desktop
    /// client will consume. It returns that content, or a failure carrying an error message.
    /// </summary>
    private async Task<Result<string>> GetNewTppEncounterRequestMessageContentFromServer(
        ToolbarUserPrincipal user,
        SystmOneConnectionData connectionData,
        ImportDocumentMetaData requestMetaData,
        ICollection<ImportAttachment> documentFiles,
        ICollection<CodedDataItemDetail> codedDataItems,
        bool leaveRecordOpen,
        CancellationToken cancellationToken)
    {
        // Extract the patient id from the incoming request payload and convert it to the relevant form for the TPP message
        var patientLookupKey = requestMetaData.PatientIdentifier;

        // At most one of these is set. A patient identifier of any other type leaves both null.
        var nhsNumber = patientLookupKey.Type == LocalPatientInstanceIdTypes.NhsNumber ? patientLookupKey.Value : null;
        var localId = patientLookupKey.Type == LocalPatientInstanceIdTypes.PseudoNumber ? patientLookupKey.Value : null;

        // Get the device id from the local desktop client
        var deviceIdResult = await _desktopClientProxy.GetDeviceIdAsync(user, connectionData, cancellationToken)
            .ConfigureAwait(false);
        // A device-id failure is returned as-is, with no encounter request built.
        if (deviceIdResult.IsFailure)
        {
            return deviceIdResult;
        }

        // Build the encounter content payloads to be sent to the local desktop client
        var summaryText = requestMetaData.SummaryText.GetValueOrDefault();
        // A blank summary such as "   " becomes null, so no empty summary is sent.
        summaryText = string.IsNullOrWhiteSpace(summaryText) ? null : summaryText;

        var tppAttachmentMetaData = new DocumentMetadata(
            requestMetaData.Sender.OrganisationName,
            summaryText);

        // Attachments are split by MIME type. Consultation notes are read into text, and every
        // other file goes in as a path.
        var consultationNotes = ExtractConsultationNotes(documentFiles);
        var attachments = ExtractFilesForImport(tppAttachmentMetaData, documentFiles);

        var codedItems = ExtractCodedDataItemForImport(codedDataItems);

        var request = new TppEncounterRequestV2(
            requestMetaData.Topic.Value,
            connectionData.ApiKey,
            deviceIdResult.Value,
            connectionData.DeviceVersion,
            nhsNumber,
            localId,
            attachments,
            consultationNotes,
            codedItems,
            leaveRecordOpen);

        // Any exception from the service, including cancellation, becomes a failed Result carrying
        // the exception message. Callers therefore only ever see Result failures from this step.
        try
        {
            var result = await _centralConfigurationService.GetImportEncounterXmlAsync(user, request, cancellationToken)
                .ConfigureAwait(false);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception caught sending request to get TPP encounter content");
            return Result.Failure<string>(ex.Message);
        }
    }

    /// <summary>
    /// Every coded item is copied field by field and tagged with the SNOMED coding system; an empty
    /// input gives an empty list.
    /// </summary>
    private IList<TppCodedDataItem> ExtractCodedDataItemForImport(ICollection<CodedDataItemDetail> codedDataItems)
    {
        var codedItems = codedDataItems.Select(
                item =>
                    new TppCodedDataItem(item.Code, item.Value, item.Units, item.AdditionalText, TppCodingSystem.SNOMED))
            .ToList();

        _logger.LogDebug("Found {countOfCodedItems} coded items to be added to TPP PAS", codedItems.Count);
        return codedItems;
    }

    /// <summary>
    /// Keeps every attachment that is not a consultation note, compared case-insensitively. Each
    /// one is passed by its full path with the same shared metadata, and the file contents are not
    /// read here.
    /// </summary>
    private IList<DocumentInformation> ExtractFilesForImport(DocumentMetadata metaData, IEnumerable<ImportAttachment> documentFiles)
    {
        var files = documentFiles
            .Where(d => !d.MimeType.Equals(MimeTypes.ConsultationNoteMimeType, StringComparison.InvariantCultureIgnoreCase))
            .Select(attachment => new DocumentInformation(attachment.SourceFile.FullName, metaData))
            .ToList();
        _logger.LogDebug("Found {countOfDocuments} files to be added to TPP PAS as (non consultation note) file types",
            files.Count);
        return files;
    }

    private IList<string> ExtractConsultationNotes(IEnumerable<ImportAttachment> attachments)
    {
        var consultationNotes = attachments.Where(x =>
                string.Equals(x.MimeType, MimeTypes.ConsultationNoteMimeType, StringComparison.InvariantCultureIgnoreCase))
            .ToList();
        _logger.LogDebug("Found {countOfConsultationNotes} files which are consultation notes to be added to TPP PAS",
            consultationNotes.Count);
        // Returns early with an empty list so no file is opened when there are no notes.
        if (!consultationNotes.Any())
            return new List<string>();
        var notes = consultationNotes
            .Select(importAttachment => CreateConsultationComment(importAttachment.SourceFile)).ToList();


        return notes;
    }

    /// <summary>
    /// Reads the whole file as text through the file's own IFileSystem, so it reads from whichever
    /// file system the IFileInfo belongs to. The StreamReader still detects a byte order mark if
    /// one is present, and the using statement closes the file after reading.
    /// </summary>
    private static string CreateConsultationComment(IFileInfo sourceFile)
    {
        var fileSystem = sourceFile.FileSystem;
        using var stream = new StreamReader(fileSystem.File.OpenRead(sourceFile.FullName), new UTF8Encoding(false));
        return stream.ReadToEnd();
    }
}
