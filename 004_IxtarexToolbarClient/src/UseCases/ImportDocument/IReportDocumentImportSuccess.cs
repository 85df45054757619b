/*
 * Contract for reporting, on a user's behalf, that the import described by the metadata succeeded.
 */
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.UseCases.ImportDocument;

public interface IReportDocumentImportSuccess
{
    Task<Result> ExecuteAsync(ToolbarUserPrincipal user, ImportDocumentMetaData requestMetaData, CancellationToken cancellationToken);
}
