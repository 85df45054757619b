/*
 * Contract for reporting, on a user's behalf, that an automatically imported document was
 * rejected, using the reject-document use case's request type.
 */
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.UseCases.RejectDocument;

namespace Ixtarex.Toolbar.Client.UseCases.InstantMessaging;

public interface IReportAutomaticDocumentImportRejection
{
    Task<Result> ExecuteAsync(ToolbarUserPrincipal user, RejectAutomaticDocumentRequest requestMetaData, CancellationToken cancellationToken);
}
