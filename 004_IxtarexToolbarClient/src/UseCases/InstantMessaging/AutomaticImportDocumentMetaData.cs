using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;

namespace Ixtarex.Toolbar.Client.UseCases.InstantMessaging;

/// <summary>
/// Represents the metadata of a document being imported into the client system.
/// Encapsulates details such as the effective time, sender details, message identifier,
/// optional patient identifier, topic, and optional summary text.
/// </summary>
public record AutomaticImportDocumentMetaData(
    DateTimeOffset EffectiveTime,
    MessageId MessageId,
    Maybe<ExternalPatientIdentifier> PatientIdentifier,
    Sender Sender,
    MessageTopic Topic,
    Maybe<string> SummaryText);
