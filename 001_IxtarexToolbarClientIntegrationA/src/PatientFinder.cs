/*
 * Finds a patient in the Altatec desktop system by NHS number for the toolbar's patient search.
 * FindDemographicsAsync checks its arguments and the identifier type synchronously, then hands
 * NHS-number queries to FindDemographicsImplAsync. That method gets machine registration
 * credentials, then partner API credentials, then calls the proxy's NHS-number search and maps any
 * match with the shared LocalPatientInstanceFactory. Failed steps give failure results, and a
 * search with no match gives success with no value.
 */
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.AccessCredentials;
using Ixtarex.Toolbar.Client.Integration.Altatec.Resources;
using Ixtarex.Toolbar.Client.Registration;
using Ixtarex.Toolbar.Client.Registration.Storage;
using Ixtarex.Toolbar.Client.UseCases.FindLocalPatient;

namespace Ixtarex.Toolbar.Client.Integration.Altatec;

public class PatientFinder : IFindPatients
{
  private readonly IRegistrationService _registrationService;
  private readonly ISystemAccessCredentialsService _credentialsService;
  private readonly ILogger<PatientFinder> _logger;
  private readonly DesktopClientProxy _desktopClient;

  public PatientFinder(
    DesktopClientProxy desktopClient,
    IRegistrationService registrationService,
    ISystemAccessCredentialsService credentialsService,
    ILogger<PatientFinder> logger
  )
  {
    _desktopClient = Guard.Against.Null(desktopClient);
    _registrationService = Guard.Against.Null(registrationService);
    _credentialsService = Guard.Against.Null(credentialsService);
    // Unlike the other lookups here, a logger is required, and a null one throws.
    _logger = Guard.Against.Null(logger);
  }

  /// <summary>
  /// Not marked async, so null arguments throw ArgumentNullException straight to the caller instead
  /// of surfacing through the returned task.
  /// </summary>
  public Task<FaultableQueryResult<LocalPatientInstance>>
    FindDemographicsAsync(
      ToolbarUserPrincipal user,
      ThirdPartyContext thirdPartyContext,
      FindDemographicsQuery query,
      CancellationToken cancellationToken = default
    )
  {
    Guard.Against.Null(user);
    Guard.Against.Null(thirdPartyContext);
    Guard.Against.Null(query);

    switch (query.ExternalIdentifier.Type)
    {
      case ExternalPatientIdentifierType.NhsNumber:
        return FindDemographicsImplAsync(
          user,
          thirdPartyContext,
          query,
          cancellationToken
        );
      // Any identifier type other than NHS number is refused without calling the registration,
      // credentials or desktop services, and an already-completed failed task is returned.
      default:
        _logger.LogWarning(
          "Unable to start patient query as provided patient identifier must be of type NHS Number but was submitted in the query as type {PatientIdType}",
          query.ExternalIdentifier.Type
        );

        var failure = FaultableQueryResult<LocalPatientInstance>.Failure(
          Resources.Resources.FindPatientQueryInputNotNhsNumber
        );

        return Task.FromResult(failure);
    }
  }

  private async Task<FaultableQueryResult<LocalPatientInstance>>
    FindDemographicsImplAsync(
      ToolbarUserPrincipal user,
      ThirdPartyContext thirdPartyContext,
      FindDemographicsQuery query,
      CancellationToken cancellationToken = default
    )
  {
    // Registration is checked first because the proxy search needs the machine credentials.
    Maybe<MachineCredentials> machineCredentials =
      await _registrationService
        .GetMachineCredentialsAsync(cancellationToken)
        .ConfigureAwait(false);

    if (machineCredentials.HasNoValue)
    {
      return FaultableQueryResult<LocalPatientInstance>
        .Failure(Resources.Resources.UnregisteredMachine);
    }

    var credentialsResult = await _credentialsService
      .GetSystemAccessCredentialsAsync<PartnerApiAccessCredentials>(
        AltatecLocalSystemConnection.IntegrationSystem,
        thirdPartyContext,
        cancellationToken
      )
      .ConfigureAwait(false);

    if (credentialsResult.Value.HasNoValue)
    {
      // Logs only the third party's identifier, not the whole context.
      _logger.LogError(
        "Failed to get credentials for third party {ThirdPartyIdentifier}",
        thirdPartyContext.ThirdPartyIdentifier
      );

      return FaultableQueryResult<LocalPatientInstance>
        .Failure(Resources.Resources.GetCredentialsNonSuccessfulCall);
    }

    // The identifier value from the query is passed unaltered as the NHS number to search for.
    var localPatientMatch = await _desktopClient
      .FindPatientByNhsNumberAsync(
        user,
        machineCredentials.Value,
        thirdPartyContext,
        credentialsResult.Value.Value,
        query.ExternalIdentifier.Value,
        cancellationToken
      )
      .ConfigureAwait(false);

    // A proxy error is returned as a failure carrying that error, while a search that succeeds but
    // matches nobody returns SuccessNoValue below.
    if (!localPatientMatch.IsSuccess)
    {
      _logger.LogInformation(
        "Error locating a patient on ALTATEC with NHS Number {NhsNumber}. {Error}",
        query.ExternalIdentifier.Value, localPatientMatch.Error
      );

      return FaultableQueryResult<LocalPatientInstance>
        .Failure(localPatientMatch.Error);
    }

    if (localPatientMatch.Value.HasNoValue)
    {
      _logger.LogInformation(
        "Unable to locate a patient on ALTATEC with NHS Number {NhsNumber}",
        query.ExternalIdentifier.Value
      );

      return FaultableQueryResult<LocalPatientInstance>.SuccessNoValue();
    }

    _logger.LogDebug(
      "Successfully located a patient on ALTATEC with NHS Number {NhsNumber}",
      query.ExternalIdentifier.Value
    );

    // The mapping drops blank address lines, chooses the first non-blank phone number and turns
    // unparseable dates into None, just as for the currently open record.
    var result = LocalPatientInstanceFactory
      .FromDesktopPatient(localPatientMatch.Value.GetValueOrThrow());

    _logger.LogInformation(
      "Successfully returning patient read from ALTATEC as LocalPatientInstance"
    );

    return FaultableQueryResult<LocalPatientInstance>.Success(result);
  }
}
