/*
 * Downloads a message's attachments from the server into a new GUID-named subfolder of the
 * injected directory. It returns file handles paired with MIME types for import, and a later call
 * deletes that subfolder. Manual and automatic import requests follow one path: ExecuteAsync
 * passes the message id and documents to StoreAttachments. StoreAttachments resolves a unique path
 * per attachment, stops at any path that leaves the subfolder, starts one download per file and
 * awaits them together through DownloadFilesAsync. CleanUpDocumentResourcesAsync needs the
 * attachments that ExecuteAsync returned, because it finds the folder to delete from the first
 * attachment's parent directory.
 */
using System.Collections.ObjectModel;
using System.IO.Abstractions;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Services.Server;
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;
using IDirectoryInfo = System.IO.Abstractions.IDirectoryInfo;

namespace Ixtarex.Toolbar.Client.Services.ImportDocument;

public class PrepareMessageAttachmentsOnLocalDisk : IPrepareDocumentForImport,
                                                    IPrepareDocumentForAutomaticImport
{
    private readonly IServerCommunications _server;
    private readonly IDirectoryInfo _directory;
    private readonly ILogger<PrepareMessageAttachmentsOnLocalDisk> _logger;

    public PrepareMessageAttachmentsOnLocalDisk(IServerCommunications server, IDirectoryInfo directory, ILogger<PrepareMessageAttachmentsOnLocalDisk> logger)
    {
        _server = Guard.Against.Null(server);
        _directory = Guard.Against.Null(directory);
        // A null logger is replaced by a no-op logger, so later logging calls need no null checks.
        _logger = logger ?? new NullLogger<PrepareMessageAttachmentsOnLocalDisk>();
    }

    public Task<Result<ICollection<ImportAttachment>>> ExecuteAsync(ToolbarUserPrincipal user, ImportDocumentRequest request, CancellationToken cancellationToken)
    {
        Guard.Against.Null(user);
        Guard.Against.Null(request);

        return StoreAttachments(user, request.MetaData.MessageId, request.Documents, cancellationToken);
    }

    public Task<Result> CleanUpDocumentResourcesAsync(ImportDocumentMetaData metaData, ICollection<ImportAttachment> attachments, CancellationToken cancellationToken)
    {
        Guard.Against.Null(metaData);
        Guard.Against.Null(attachments);

        // Cleanup is synchronous; the result is wrapped in a completed task to fit the async
        // interface.
        Result clearDownOutcome = ClearDownAttachmentsTemporaryFilesDirectory(metaData.MessageId, attachments);

        return Task.FromResult(clearDownOutcome);
    }

    public Task<Result<ICollection<ImportAttachment>>> ExecuteAsync(ToolbarUserPrincipal user, AutomaticImportDocumentRequest request, CancellationToken cancellationToken)
    {
        Guard.Against.Null(user);
        Guard.Against.Null(request);
        // An already cancelled token throws OperationCanceledException before any subfolder is
        // created.
        cancellationToken.ThrowIfCancellationRequested();

        return StoreAttachments(user, request.MetaData.MessageId, request.Documents, cancellationToken);
    }

    public Task<Result> CleanUpDocumentResourcesAsync(AutomaticImportDocumentMetaData metaData, ICollection<ImportAttachment> attachments, CancellationToken cancellationToken)
    {
        Guard.Against.Null(metaData);
        Guard.Against.Null(attachments);

        Result clearDownOutcome = ClearDownAttachmentsTemporaryFilesDirectory(metaData.MessageId, attachments);

        return Task.FromResult(clearDownOutcome);
    }

    private async Task<Result<ICollection<ImportAttachment>>> StoreAttachments(ToolbarUserPrincipal user, MessageId messageId, IReadOnlyCollection<AttachmentDetails> attachments, CancellationToken cancellationToken)
    {
        ICollection<ImportAttachment> preparedFiles = new Collection<ImportAttachment>();
        // Each call gets its own GUID-named subfolder, which keeps calls apart and lets cleanup
        // delete everything with one recursive delete.
        IDirectoryInfo subFolder = _directory.CreateSubdirectory(Guid.NewGuid().ToString());

        _logger.LogDebug(
            "Downloading `{AttachmentCount}` attachment(s) for message with Id `{MessageId}` into folder `{Folder}`",
            attachments.Count, messageId, subFolder);
        
        // Grouping is case-insensitive, and each group keeps the order of first appearance. For
        // example, inputs report.pdf, notes.txt, Report.PDF give (report.pdf,1), (Report.PDF,2),
        // (notes.txt,1).
        IEnumerable<(AttachmentDetails Value, int Count)> groupedAttachmentDetails = attachments.GroupBy(x => x.FileName.ToLower())
                                                                                                .SelectMany(group => group.Select((item, index) => (item, index + 1)));

        List<Task<Result>> downloadTasks = new List<Task<Result>>();

        foreach ((AttachmentDetails attachment, int count) in groupedAttachmentDetails)
        {
            // The first file of each name keeps its name and later ones are renamed. If FileName
            // is rooted, Path.Combine returns it unchanged, and the check below catches that.
            string filePath = count == 1 ? Path.Combine(subFolder.FullName, attachment.FileName) : AdjustFilePathForFileNameClash(attachment, subFolder, count, messageId);

            // The path is rejected when, after normalisation, it leaves the subfolder, for example
            // through ".." segments or an absolute name.
            if (!IsWithinFolder(subFolder, filePath))
            {
                _logger.LogError(
                    "Attachment having id {attachmentId} with filename {fileName} for message having id {messageId} resolves to a path outside folder `{Folder}`",
                    attachment.AttachmentId.Value, attachment.FileName, messageId, subFolder);

                // Downloads already started are awaited before returning, and their combined
                // outcome is ignored. The caller gets the same generic failure text.
                await DownloadFilesAsync(messageId, downloadTasks).ConfigureAwait(false);

                return Result.Failure<ICollection<ImportAttachment>>("One or more files could not be downloaded.");
            }

            // The file handle is created through the subfolder's own file system abstraction, so
            // path and file operations share one implementation.
            IFileInfo fileInfo = subFolder.FileSystem.FileInfo.New(filePath);
            // The attachment is listed before its download finishes. The list is returned only if
            // every download succeeds.
            preparedFiles.Add(new ImportAttachment(fileInfo, attachment.MimeType));

            // Calling the async method runs it synchronously up to its first await, so the target
            // file is created here and the downloads then overlap.
            Task<Result> downloadTask = CreateDownloadAttachmentTaskAsync(user, messageId, attachment, fileInfo, cancellationToken);
            downloadTasks.Add(downloadTask);
        }

        // One failed download fails the whole call with a generic message; the per-file errors
        // appear only in the log.
        Result downloadResult = await DownloadFilesAsync(messageId, downloadTasks).ConfigureAwait(false);

        return downloadResult.IsSuccess
            ? Result.Success(preparedFiles)
            : Result.Failure<ICollection<ImportAttachment>>("One or more files could not be downloaded.");
    }

    private async Task<Result> CreateDownloadAttachmentTaskAsync(ToolbarUserPrincipal user, MessageId messageId, AttachmentDetails attachment, IFileInfo fileInfo, CancellationToken cancellationToken)
    {
        _logger.LogDebug(
            "For message having Id of {messageId} - Creating Task to download attachment {attachmentId} with mime-type {attachmentMimeType} and name {attachmentFileName} from server", 
            messageId, attachment.AttachmentId.Value, attachment.MimeType, attachment.FileName);

        // Create makes the file, replacing any existing content. The await using disposes the
        // stream once the download ends or throws.
        await using FileSystemStream targetStream = fileInfo.Create();
        Result downloadResult = await _server.DownloadMessageAttachmentAsync(user, messageId, attachment.AttachmentId, targetStream, cancellationToken).ConfigureAwait(false);
        
        return downloadResult;
    }

    private async Task<Result> DownloadFilesAsync(MessageId messageId, IEnumerable<Task<Result>> downloadTasks)
    {
        try
        {
            // Result.Combine merges the failed results into one failure whose error joins their
            // messages. A task that throws ends up in the catch blocks below instead.
            Result combined = Result.Combine(await Task.WhenAll(downloadTasks).ConfigureAwait(false));
            if (combined.IsFailure)
            {
                _logger.LogError("One or more attachments for message with Id {messageId} failed to download: {error}", messageId, combined.Error);

                return combined;
            }

            _logger.LogDebug("Successfully download all files for message with Id {messageId}", messageId);

            return Result.Success();
        }
        catch (AggregateException ae)
        {
            _logger.LogError(ae.Flatten(), "One or more errors encountered when executing download attachment task for message with Id {messageId}", messageId);

            // The exception message becomes the failure text, so callers get a Result rather than
            // an exception.
            return Result.Failure(ae.Message);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error encountered when executing download attachment task for message with Id { messageId}", messageId);

            return Result.Failure(ex.Message);
        }
    }

    private Result ClearDownAttachmentsTemporaryFilesDirectory(MessageId messageId, ICollection<ImportAttachment> attachments)
    {
        // An empty list gives no directory to locate, so cleanup succeeds at once.
        if (attachments.Count == 0)
        {
            _logger.LogDebug("No attachments found to clean up for message with Id `{MessageId}`", messageId.Value);

            return Result.Success();
        }

        // Every attachment from one StoreAttachments call shares the GUID subfolder, so the first
        // one's directory identifies it. Directory can be null for a root path, which is handled
        // below.
        IDirectoryInfo? attachmentsSourceParentFolder = attachments.First().SourceFile.Directory;

        try
        {
            if (attachmentsSourceParentFolder is not null && attachmentsSourceParentFolder.Exists)
            {
                _logger.LogDebug("About to delete parent directory at `{Path}` for processed attachments on disk, for the message with id `{MessageId}`",
                    attachmentsSourceParentFolder.FullName, messageId.Value);

                // The recursive delete removes the files and the subfolder together.
                attachmentsSourceParentFolder.Delete(recursive: true);
            }

            return Result.Success();
        }
        catch (Exception ex)
        {
            // Any I/O error during deletion is logged and returned as a failure rather than
            // thrown.
            _logger.LogError(ex, "Error encountered when attempting to delete the parent directory at `{Path}` for attachments on disk for the message with id `{MessageId}`",
                attachmentsSourceParentFolder?.FullName, messageId.Value);

            return Result.Failure("Error was encountered during the process to clean up directory of attachments on disk for message with Id of " + messageId.Value);
        }
    }
    
    /// <summary>
    /// Both paths are normalised with GetFullPath, then the file path must start with the folder
    /// path plus a separator, ignoring case. For folder C:\t\abc, the path C:\t\abcd\x.pdf fails
    /// because the prefix is C:\t\abc\. A path equal to the folder itself fails the length test.
    /// </summary>
    private static bool IsWithinFolder(IDirectoryInfo folder, string filePath)
    {
        IPath path = folder.FileSystem.Path;
        string folderPath = path.GetFullPath(folder.FullName);
        string fullPath = path.GetFullPath(filePath);
        string prefix = folderPath.EndsWith(path.DirectorySeparatorChar) ? folderPath : folderPath + path.DirectorySeparatorChar;

        return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && fullPath.Length > prefix.Length;
    }

    private string AdjustFilePathForFileNameClash(AttachmentDetails attachment, IDirectoryInfo subFolder, int count, MessageId messageId)
    {
        _logger.LogWarning(
            "Attachment found having id {attachmentId} that has a non-unique filename {fileName} in the set of attachments " +
            "for message having id {messageId}", attachment.AttachmentId.Value, attachment.FileName, messageId);

        // GetExtension takes only the last extension: scan.tar.gz with count 3 becomes
        // scan.tar_(2).gz, and Report.PDF with count 2 becomes Report_(1).PDF.
        string originalFilePath = Path.Combine(subFolder.FullName, attachment.FileName);
        string extension = subFolder.FileSystem.Path.GetExtension(originalFilePath);
        string nameWithoutExtension = subFolder.FileSystem.Path.GetFileNameWithoutExtension(originalFilePath);
        string uniqueName = $"{nameWithoutExtension}_({count - 1}){extension}";

        _logger.LogWarning(
            "Attachment found having id {attachmentId} with original filename {fileName} in the set of attachments for " +
            "message having id {messageId} has been renamed to {newFileName}",
            attachment.AttachmentId.Value, attachment.FileName, messageId, uniqueName);

        return Path.Combine(subFolder.FullName, uniqueName);
    }
}
