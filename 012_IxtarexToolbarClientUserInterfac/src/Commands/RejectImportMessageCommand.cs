/*
 * MediatR request to reject importing a message by its id, with an optional reason.
 */
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;

using MediatR;

namespace Ixtarex.Toolbar.Client.UserInterface.Commands;

public class RejectImportMessageCommand : IRequest<RejectImportMessageCommandResponse>
{
	public MessageId MessageId { get; }
	public Maybe<String> Reason { get; }

	/// <summary>
	/// Not set by the constructor, so it stays false unless a caller sets it afterwards.
	/// </summary>
	public Boolean Silent { get; set; }

	public RejectImportMessageCommand(MessageId messageId, Maybe<String> reason)
	{
		MessageId = Guard.Against.Null(messageId);
		Reason = reason;
	}
}
