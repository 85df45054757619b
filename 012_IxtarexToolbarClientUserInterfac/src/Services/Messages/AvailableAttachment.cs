/*
 * Wraps a server attachment record and exposes its id, MIME type, file name and self-link download
 * URI as read-only properties; a null record is rejected at construction.
 */
using Ardalis.GuardClauses;
using Ixtarex.Toolbar.Client.Services.Server;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

public class AvailableAttachment
{
  private readonly Attachment _attachment;

  public AttachmentId Id => new(_attachment.Id);

  public string MimeType => _attachment.MimeType;

  public string FileName => _attachment.FileName;

  public Uri DownloadLocation => _attachment._links.Self.Href;

  public AvailableAttachment(Attachment attachment)
  {
    _attachment = Guard.Against.Null(attachment, nameof(attachment));
  }
}
