/*
 * MediatR query for the active local patient matching a third-party identifier.
 */
using MediatR;

namespace Ixtarex.Toolbar.Client.UserInterface.Commands;

public record GetActiveLocalPatientCommand(ThirdPartyIdentifier ThirdPartyIdentifier) : IRequest<FaultableQueryResult<LocalPatientInstance>>;
