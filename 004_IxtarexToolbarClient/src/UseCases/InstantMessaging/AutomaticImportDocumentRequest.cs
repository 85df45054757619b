namespace Ixtarex.Toolbar.Client.UseCases.InstantMessaging;
/// <summary>
/// Represents a request to import a document automatically into the client system.
/// Encapsulates the metadata, associated documents, and coded data items needed
/// for processing the request.
/// </summary>
public record AutomaticImportDocumentRequest(
    AutomaticImportDocumentMetaData MetaData,
    List<AttachmentDetails> Documents,
    List<CodedDataItemDetail> CodedDataItems);
