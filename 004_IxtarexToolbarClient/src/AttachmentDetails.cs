/*
 * Describes a downloadable attachment by its id, MIME type, file name and URL.
 */
namespace Ixtarex.Toolbar.Client;

public record AttachmentDetails(AttachmentId AttachmentId, string MimeType, string FileName, Uri DownloadUrl);
