/*
 * Bundles a message's metadata with its attachments and coded data items.
 */
namespace Ixtarex.Toolbar.Client.UseCases.ImportDocument;

public record ImportDocumentRequest(
    ImportDocumentMetaData MetaData,
    List<AttachmentDetails> Documents,
    List<CodedDataItemDetail> CodedDataItems);
