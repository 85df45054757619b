/*
 * Describes one incoming message for import; its summary text may be absent.
 */
using CSharpFunctionalExtensions;

namespace Ixtarex.Toolbar.Client.UseCases.ImportDocument;

public record ImportDocumentMetaData(
    DateTimeOffset EffectiveTime,
    MessageId MessageId,
    LocalPatientInstanceId PatientIdentifier,
    Sender Sender,
    MessageTopic Topic,
    Maybe<string> SummaryText);
