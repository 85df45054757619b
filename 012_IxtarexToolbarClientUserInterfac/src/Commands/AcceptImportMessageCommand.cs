/*
 * Carries a request to accept an imported message for a local patient. It can be sent as a MediatR
 * request that returns a response, or published as a notification. The constructor rejects a null
 * message before reading its Id and attachments from it.
 */
using Ardalis.GuardClauses;
using MediatR;
using Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

namespace Ixtarex.Toolbar.Client.UserInterface.Commands;

public class AcceptImportMessageCommand : IRequest<AcceptImportMessageCommandResponse>, INotification
{
	public ICollection<AttachmentId> AcceptedAttachmentIds { get; }
	public LocalPatientInstanceId PatientIdentifier { get; }
	public MessageId MessageId { get; }
	public AvailableMessage OriginalMessage { get; }

	public AcceptImportMessageCommand(AvailableMessage originalMessage,
									  LocalPatientInstanceId localPatientInstanceId)
	{
		OriginalMessage = Guard.Against.Null(originalMessage);
		MessageId = originalMessage.Id;
		// ToList takes a snapshot of every attachment id at construction, so each attachment of
		// the message counts as accepted.
		AcceptedAttachmentIds = originalMessage.Attachments.Select(a => a.Id).ToList();
		PatientIdentifier = Guard.Against.Null(localPatientInstanceId);
	}
}
