/*
 * Contract for the automatic import path: it takes prepared attachments and coded data items for a
 * user and third-party context and returns an automatic import outcome.
 */
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.UseCases.InstantMessaging;

public interface IExecuteAutomaticDocumentImport
{
    Task<AutomaticImportDocumentOutcome> ExecuteAsync(ToolbarUserPrincipal user, ThirdPartyContext thirdPartyContext, AutomaticImportDocumentMetaData requestMetaData, ICollection<ImportAttachment> documentFiles, ICollection<CodedDataItemDetail> codedDataItems, CancellationToken cancellationToken);
}
