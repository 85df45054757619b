/*
 * MediatR query that looks up the local patient linked to a message, answered with a faultable
 * result.
 */
using MediatR;
using Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

namespace Ixtarex.Toolbar.Client.UserInterface.Commands;

public record FindLocalPatientLinkedToMessageCommand(AvailableMessage Message) : IRequest<FaultableQueryResult<LocalPatientInstance>>;
