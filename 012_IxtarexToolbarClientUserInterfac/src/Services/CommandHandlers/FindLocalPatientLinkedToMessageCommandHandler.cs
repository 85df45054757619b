/*
 * Handles the command that finds the local patient record linked to a message. It turns the
 * message's subject into an NHS-number external identifier and the message's sender id into a
 * third-party identifier. It then passes the query to the find-patient use case and returns that
 * result unchanged, including any failure.
 */
using System.Threading;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Ixtarex.Toolbar.Client.UserInterface.Commands;
using Ixtarex.Toolbar.Client.UseCases.FindLocalPatient;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.CommandHandlers;

public class FindLocalPatientLinkedToMessageCommandHandler : IRequestHandler<FindLocalPatientLinkedToMessageCommand, FaultableQueryResult<LocalPatientInstance>>
{
    public FindLocalPatientLinkedToMessageCommandHandler(
        FindLocalPatientUseCase useCase,
        ILogger<FindLocalPatientLinkedToMessageCommandHandler> logger)
    {
        _useCase = Guard.Against.Null(useCase);
        _logger = logger ?? new NullLogger<FindLocalPatientLinkedToMessageCommandHandler>();
    }
    
    public async Task<FaultableQueryResult<LocalPatientInstance>> Handle(FindLocalPatientLinkedToMessageCommand request, CancellationToken cancellationToken)
    {
        // The subject's nested value is read twice to reach the raw identifier text, and the
        // identifier type is always NhsNumber.
        FindDemographicsQuery patientRequest = new FindDemographicsQuery(
            new ExternalPatientIdentifier(request.Message.Subject.Value.Value, ExternalPatientIdentifierType.NhsNumber), new ThirdPartyIdentifier(request.Message.SenderId));

        _logger.LogDebug("Requesting search for subject record from use case");
        // Only the success flag is logged, and the error in a failed result is returned to the
        // caller without being recorded here.
        FaultableQueryResult<LocalPatientInstance> patient = await _useCase.ExecuteAsync(patientRequest, cancellationToken);
        _logger.LogDebug("Completed search for subject record request from use case with success flag {IsSuccess}", patient.IsSuccess);
        
        return patient;
    }
    
    private readonly FindLocalPatientUseCase _useCase;
    private readonly ILogger<FindLocalPatientLinkedToMessageCommandHandler> _logger;
}
