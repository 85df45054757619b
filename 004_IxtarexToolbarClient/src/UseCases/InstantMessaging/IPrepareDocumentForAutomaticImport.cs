/*
 * Contract that turns an automatic import request into attachments for a user and later releases
 * those attachments' resources using the matching metadata, reporting each step through a Result.
 */
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.UseCases.InstantMessaging;

public interface IPrepareDocumentForAutomaticImport
{
    Task<Result<ICollection<ImportAttachment>>> ExecuteAsync(ToolbarUserPrincipal user, AutomaticImportDocumentRequest request, CancellationToken cancellationToken);

    Task<Result> CleanUpDocumentResourcesAsync(AutomaticImportDocumentMetaData metaData, ICollection<ImportAttachment> documentFile, CancellationToken cancellationToken);
}
