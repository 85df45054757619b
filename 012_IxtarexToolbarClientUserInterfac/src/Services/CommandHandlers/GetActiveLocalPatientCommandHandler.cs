/*
 * Handles the command that asks for the patient record currently active in a third-party system.
 * It passes the unwrapped third-party identifier to the use case and returns the use case's result
 * unchanged. Failures are only logged at debug level.
 */
using System.Threading;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Ixtarex.Toolbar.Client.UserInterface.Commands;
using Ixtarex.Toolbar.Client.UseCases.GetActivePatientRecord;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.CommandHandlers;

public class GetActiveLocalPatientCommandHandler : IRequestHandler<GetActiveLocalPatientCommand, FaultableQueryResult<LocalPatientInstance>>
{
    public GetActiveLocalPatientCommandHandler(
        GetActivePatientRecordUseCase useCase,
        ILogger<GetActiveLocalPatientCommandHandler> logger)
    {
        _useCase = Guard.Against.Null(useCase);
        _logger = logger ?? new NullLogger<GetActiveLocalPatientCommandHandler>();
    }
    
    public async Task<FaultableQueryResult<LocalPatientInstance>> Handle(GetActiveLocalPatientCommand request, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Requesting active subject record from use case");
        
        // The use case receives the inner value of the identifier, not the identifier object.
        FaultableQueryResult<LocalPatientInstance> activeSubject = await _useCase.ExecuteAsync(request.ThirdPartyIdentifier.Value, cancellationToken);
        _logger.LogDebug("Completed active subject record request from use case with success flag {IsSuccess}", activeSubject.IsSuccess);
        // The error is logged only for a failed result, and the result is returned the same way
        // whether or not it succeeded.
        if (!activeSubject.IsSuccess)
        {
            _logger.LogDebug("Active subject record request error was {Error}", activeSubject.Error);
        }
        
        return activeSubject;
    }
    
    private readonly GetActivePatientRecordUseCase _useCase;
    private readonly ILogger<GetActiveLocalPatientCommandHandler> _logger;
}
