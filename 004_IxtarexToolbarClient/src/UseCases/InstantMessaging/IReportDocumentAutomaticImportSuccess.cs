/*
 * Contract for reporting, on a user's behalf, that the automatic import described by the metadata
 * succeeded.
 */
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.UseCases.InstantMessaging;

public interface IReportDocumentAutomaticImportSuccess
{
    Task<Result> ExecuteAsync(ToolbarUserPrincipal user, AutomaticImportDocumentMetaData requestMetaData, CancellationToken cancellationToken);
}
