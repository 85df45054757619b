/*
 * Contract for importing prepared attachments and coded data items for a user and third-party
 * context, returning an import outcome.
 */
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.UseCases.ImportDocument;

public interface IExecuteDocumentImport
{
    Task<ImportDocumentOutcome> ExecuteAsync(ToolbarUserPrincipal user, ThirdPartyContext thirdPartyContext, ImportDocumentMetaData requestMetaData, ICollection<ImportAttachment> documentFiles, ICollection<CodedDataItemDetail> codedDataItems, CancellationToken cancellationToken);
}
