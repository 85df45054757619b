/*
 * Looks up a patient in the desktop client by NHS number and maps any match to a
 * LocalPatientInstance through the same factory GetCurrentSubjectData uses. A query whose external
 * identifier is not an NHS number fails before any connection data is requested. Otherwise
 * connection data is fetched and then the search runs, giving Failure, SuccessNoValue for no
 * match, or Success with the mapped patient.
 */
using System.Threading;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.UseCases.FindLocalPatient;
using Microsoft.Extensions.Logging.Abstractions;

namespace Ixtarex.Toolbar.Client.Integration.Tpp;

/// <summary>
/// The primary constructor parameters are guarded when the fields initialise, so a null proxy or
/// factory throws on construction and a null logger becomes a NullLogger.
/// </summary>
public class PatientFinder(DesktopClientProxy desktopClient, SystmOneConnectionDataFactory connectionDataFactory, ILogger<PatientFinder> logger) : IFindPatients
{
    private readonly DesktopClientProxy _desktopClient = Guard.Against.Null(desktopClient, nameof(desktopClient));
    private readonly SystmOneConnectionDataFactory _connectionDataFactory = Guard.Against.Null(connectionDataFactory, nameof(connectionDataFactory));
    private readonly ILogger<PatientFinder> _logger = logger ?? new NullLogger<PatientFinder>();

    /// <inheritdoc />
    public async Task<FaultableQueryResult<LocalPatientInstance>> FindDemographicsAsync(ToolbarUserPrincipal user, ThirdPartyContext thirdPartyContext, FindDemographicsQuery query, CancellationToken cancellationToken = default)
    {
        Guard.Against.Null(user, nameof(user));
        Guard.Against.Null(query, nameof(query));
        
        // Only the identifier type is checked here, and the identifier value is passed to the
        // search unvalidated.
        if (query.ExternalIdentifier.Type != ExternalPatientIdentifierType.NhsNumber)
        {
            _logger.LogWarning("No patient query will be attempted as no NHS Number available in query parameters");
            return FaultableQueryResult<LocalPatientInstance>.Failure($"No patient query will be attempted as no NHS Number available in query parameters");

        }
        
        // If connection data cannot be obtained, the factory's error is returned and the search is
        // never attempted.
        var credentialsResult = await _connectionDataFactory.GetConnectionDataAsync(thirdPartyContext, cancellationToken).ConfigureAwait(false);
        if (credentialsResult.IsFailure)
        {
            return FaultableQueryResult<LocalPatientInstance>.Failure(credentialsResult.Error);
        }
        
        var localPatientMatch = await _desktopClient.FindPatientByNhsNumberAsync(user, credentialsResult.Value, query.ExternalIdentifier.Value, cancellationToken).ConfigureAwait(false);
        // A failed search result is returned as a failure before whether a match is present is
        // tested.
        if (!localPatientMatch.IsSuccess)
        {
            return FaultableQueryResult<LocalPatientInstance>.Failure(localPatientMatch.Error);
        }

        // No match is reported as SuccessNoValue, so callers can tell "not found" apart from a
        // search error.
        if (localPatientMatch.Value.HasNoValue)
        {
            return FaultableQueryResult<LocalPatientInstance>.SuccessNoValue();
        }

        var result = LocalPatientInstanceFactory.FromDesktopPatient(localPatientMatch.Value.Value);
        return FaultableQueryResult<LocalPatientInstance>.Success(result);
    }
}
