/*
 * Adapts a downloaded pending message for the user interface, reading every property straight from
 * the wrapped record. Optional parts are turned into Maybe values or empty collections, so callers
 * never see nulls for them. The subject identifier is mapped to an external patient identifier,
 * and attachments can be looked up by id.
 */
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Services.Server;
using Attachment = Ixtarex.Toolbar.Client.Services.Server.Attachment;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

public class AvailableMessage
{
  private readonly PendingMessage _downloadedMessage;
  public MessageId Id => new(_downloadedMessage.MessageId);

  public DateTimeOffset EffectiveDateTime => _downloadedMessage.EffectiveTime;

  /// <summary>
  /// A null attachments array makes the lifted comparison false, so this is false both for null and
  /// for an empty array.
  /// </summary>
  public bool HasAttachments => _downloadedMessage.Attachments?.Length > 0;

  public string SenderId => _downloadedMessage.Sender.Id.Value;

  public string? SenderName => _downloadedMessage.Sender.Name;

  public MessageTopic Topic => new(_downloadedMessage.Topic);

  /// <summary>
  /// A missing body or null content converts implicitly to Maybe.None.
  /// </summary>
  public Maybe<string> SummaryText => _downloadedMessage.Body?.Content;

  public Maybe<ExternalPatientIdentifier> Subject => MapPatientIdentifier(_downloadedMessage.Subject?.Id);

  /// <summary>
  /// Builds a new list of new wrappers on every access, so callers that need the list more than
  /// once should keep it.
  /// </summary>
  public ICollection<AvailableAttachment> Attachments => (_downloadedMessage.Attachments ?? Array.Empty<Attachment>())
    .Select(x => new AvailableAttachment(x))
    .ToList();

  public ICollection<AvailableCodedDataItem> CodedDataItems => (_downloadedMessage.CodedDataItems ?? Array.Empty<CodedDataItem>())
    .Select(x => new AvailableCodedDataItem(x))
    .ToList();

  public Maybe<AvailableAttachment> GetAttachment(AttachmentId id)
  {
    // Searches a freshly built attachment list; when nothing matches, the result is None rather
    // than null.
    var attachment = Attachments.FirstOrDefault(x => x.Id == id);
    return attachment is null ? Maybe<AvailableAttachment>.None : attachment;
  }

  public AvailableMessage(PendingMessage downloadedMessage)
  {
    _downloadedMessage = Ardalis.GuardClauses.Guard.Against.Null(downloadedMessage, nameof(downloadedMessage));
  }

  private static Maybe<ExternalPatientIdentifier> MapPatientIdentifier(Id? source)
  {
    if (source is null) return Maybe<ExternalPatientIdentifier>.None;
    // Only a type equal to VerifiedNhsNumber, ignoring case, gives NhsNumber; any other type,
    // including null, gives LocalPatient.
    var idType = string.Equals(source.Type, "VerifiedNhsNumber", StringComparison.OrdinalIgnoreCase)
      ? ExternalPatientIdentifierType.NhsNumber
      : ExternalPatientIdentifierType.LocalPatient;
    return new ExternalPatientIdentifier(source.Value, idType);
  }
}
