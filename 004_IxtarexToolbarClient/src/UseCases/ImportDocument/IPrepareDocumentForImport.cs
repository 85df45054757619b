/*
 * Contract that turns an import request into attachments for a user and later releases those
 * attachments' resources using the matching metadata. Both methods report success through a
 * Result.
 */
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.UseCases.ImportDocument;

public interface IPrepareDocumentForImport
{
    Task<Result<ICollection<ImportAttachment>>> ExecuteAsync(ToolbarUserPrincipal user, ImportDocumentRequest request, CancellationToken cancellationToken);

    Task<Result> CleanUpDocumentResourcesAsync(ImportDocumentMetaData metaData, ICollection<ImportAttachment> documentFiles, CancellationToken cancellationToken);
}
