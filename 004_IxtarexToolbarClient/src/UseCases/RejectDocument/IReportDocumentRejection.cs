/*
 * Contract for reporting, on a user's behalf, that a document was rejected, returning success or
 * failure.
 */
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.UseCases.RejectDocument;

public interface IReportDocumentRejection
{
    Task<Result> ExecuteAsync(ToolbarUserPrincipal user, RejectDocumentRequest rejectDocumentRequest, CancellationToken cancellationToken);
}
