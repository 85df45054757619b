/*
 * Builds the v3 encounter request for Altatec from the desktop user, the import metadata, the
 * attachments and the coded data items. Attachments are split by MIME type. Those matching the
 * consultation-note type are read as UTF-8 text and become consultation comments. Every other
 * attachment contributes only its file name. Coded items map one-to-one, and user and organisation
 * details are copied field by field. Create enumerates attachmentFiles twice, once per split, so
 * the sequence must be re-enumerable.
 */
using System.IO.Abstractions;
using System.Text;
using Ixtarex.Toolbar.Client.Integration.Altatec.Domain;
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;
using Ixtarex.Toolbar.Client.Web.Models.Altatec;
using Ixtarex.Toolbar.Client.Web.Models.Altatec.v3;

namespace Ixtarex.Toolbar.Client.Integration.Altatec.Server;

internal static class AltatecEncounterRequestV3Factory
{
    /// <summary>
    /// The two attachment filters below use the same case-insensitive comparison, one negated, so
    /// each attachment lands in exactly one of FileNames or AltatecConsultationComments.
    /// </summary>
    internal static AltatecEncounterRequestV3 Create(
        DesktopUser altatecUserModel,
        ImportDocumentMetaData requestMetaData,
        IEnumerable<ImportAttachment> attachmentFiles,
        IEnumerable<CodedDataItemDetail> codedDataItems)
    {
        // A blank or whitespace-only summary is sent as null rather than as text. Absent optional
        // user fields also become null through GetValueOrDefault()?. A Category object is always
        // created, even for a user without a category, in which case all three of its members are
        // null.
        AltatecEncounterRequestV3 request =
            new()
            {
                Topic = requestMetaData.Topic.Value,
                LocalPatientId = requestMetaData.PatientIdentifier.Value,
                FileNames = ExtractFileNamesForImport(attachmentFiles).ToArray(),
                EncounterDateTime = requestMetaData.EffectiveTime,
                Metadata =
                    new DocumentMetadata(
                        requestMetaData.Sender.OrganisationName,
                        string.IsNullOrWhiteSpace(requestMetaData.SummaryText.GetValueOrDefault())
                            ? null
                            : requestMetaData.SummaryText.GetValueOrDefault()
                    ),
                CodedDataItems = ExtractCodedDataItems(codedDataItems).ToArray(),
                AltatecConsultationComments = ExtractConsultationNotes(attachmentFiles)
                    .Select(x => x.Value)
                    .ToArray(),
                User = new User
                {
                    DbId = altatecUserModel.UserId.Value,
                    Guid = altatecUserModel.UserGuid.ToString(),
                    RefId = altatecUserModel.AltatecRefId.GetValueOrDefault(),
                    FirstNames = altatecUserModel.FirstName.GetValueOrDefault()?.Value,
                    Title = altatecUserModel.Title.GetValueOrDefault()?.Value,
                    LastName = altatecUserModel.LastName.GetValueOrDefault()?.Value,
                    Email = altatecUserModel.Email.GetValueOrDefault()?.Value,
                    Category = new Category
                    {
                        DbId = altatecUserModel.Category.GetValueOrDefault()?.DatabaseId,
                        RefId = altatecUserModel.Category.GetValueOrDefault()?.RefId,
                        Description = altatecUserModel.Category.GetValueOrDefault()?.Description
                    }
                },
                Organisation = new Web.Models.Altatec.v3.Organisation
                {
                    DbId = altatecUserModel.Organisation.DatabaseId,
                    RefId = altatecUserModel.Organisation.RefId,
                    Guid = altatecUserModel.Organisation.Guid,
                    NationalCode = altatecUserModel.Organisation.NationalCode,
                    LocationName = altatecUserModel.Organisation.LocationName,
                    LocationTypeId = new OrganisationLocationTypeId()
                    {
                        DbId = altatecUserModel.Organisation.LocationTypeId.DatabaseId,
                        RefId = altatecUserModel.Organisation.LocationTypeId.RefId,
                        Guid = altatecUserModel.Organisation.LocationTypeId.Guid
                    },
                    LocationList = altatecUserModel.Organisation.Locations.Select(x =>
                        new Location
                        {
                            DbId = x.DatabaseId,
                            RefId = x.RefId,
                            Guid = x.Guid,
                            LocationName = x.LocationName
                        }).ToArray(),
                    LocationTypeList = altatecUserModel.Organisation.LocationTypes.Select(x =>
                        new LocationType
                        {
                            DbId = x.DatabaseId,
                            RefId = x.RefId,
                            Guid = x.Guid,
                            Description = x.Description
                        }).ToArray()
                }
            };

        // Every array in the request is already materialised, so later changes to the input
        // sequences do not alter it.
        return request;
    }
    
    /// <summary>
    /// Keeps input order and yields an empty list for empty input. Every item is tagged
    /// NotSpecified, because the details carry no coding system of their own.
    /// </summary>
    private static IEnumerable<AltatecCodedDataItem> ExtractCodedDataItems(IEnumerable<CodedDataItemDetail> codedDataItems)
    {
        List<AltatecCodedDataItem> altatecCodedDataItem = codedDataItems
            .Select(codedDataItemDetail => new AltatecCodedDataItem(
                codedDataItemDetail.Code,
                codedDataItemDetail.Value,
                codedDataItemDetail.Units,
                codedDataItemDetail.AdditionalText,
                AltatecCodingSystem.NotSpecified))
            .ToList();
        return altatecCodedDataItem;
    }

    private static IEnumerable<AltatecConsultationComment> ExtractConsultationNotes(
        IEnumerable<ImportAttachment> attachments)
    {
        // Keeps only attachments whose MIME type equals the consultation-note type, ignoring case.
        List<ImportAttachment> nonMhaAttachments = attachments
            .Where(x =>
                string.Equals(
                    x.MimeType,
                    MimeTypes.ConsultationNoteMimeType,
                    StringComparison.InvariantCultureIgnoreCase))
            .ToList();

        // Returns early without touching the file system; the projection below would give the same
        // empty result.
        if (!nonMhaAttachments.Any())
            return new List<AltatecConsultationComment>();

        // ToList reads every note file here, so a missing or unreadable file throws while the
        // request is being built, not later.
        var commentsList = nonMhaAttachments.Select(importAttachment =>
            CreateConsultationComment(importAttachment.SourceFile)).ToList();

        return commentsList;
    }

    private static List<string> ExtractFileNamesForImport(IEnumerable<ImportAttachment> attachments)
    {
        // For example, a PDF letter plus one consultation-note attachment give FileNames holding
        // just the letter's name. Only Name is taken, without its directory, and the file content
        // is not read.
        var fileNames = attachments
            .Where(x =>
                !string.Equals(
                    x.MimeType,
                    MimeTypes.ConsultationNoteMimeType,
                    StringComparison.InvariantCultureIgnoreCase))
            .Select(attachment => attachment.SourceFile.Name)
            .ToList();

        return fileNames;
    }

    private static AltatecConsultationComment CreateConsultationComment(IFileInfo sourceFile)
    {
        // The read goes through the IFileSystem the IFileInfo belongs to, rather than the static
        // File API, so it reaches the same file system the attachment came from.
        IFileSystem fileSystem = sourceFile.FileSystem;
        // No BOM is required on input, since StreamReader still detects and strips a byte-order
        // mark when present. Disposing the reader at method end also closes the opened stream.
        using var streamReader = new StreamReader(fileSystem.File.OpenRead(sourceFile.FullName), new UTF8Encoding(false));
        var comments = streamReader.ReadToEnd();
        return new AltatecConsultationComment(comments);
    }
}
