/*
 * Reads the patient record currently open in the Altatec desktop system and maps it into the
 * toolbar's LocalPatientInstance model. GetCurrentSubjectAsync follows the same order as the
 * current-user lookup: machine registration credentials, then partner API credentials, then the
 * proxy call, here GetOpenPatientRecordAsync on behalf of the given principal.
 * LocalPatientInstanceFactory does the mapping and is shared with the patient search, so both
 * produce patients of the same shape.
 */
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.AccessCredentials;
using Ixtarex.Toolbar.Client.Integration.Altatec.Domain;
using Ixtarex.Toolbar.Client.Integration.Altatec.Resources;
using Ixtarex.Toolbar.Client.Registration;
using Ixtarex.Toolbar.Client.UseCases.SelectWidget;

namespace Ixtarex.Toolbar.Client.Integration.Altatec;

public class GetCurrentSubjectData : IGetCurrentSubjectData
{
  private readonly ISystemAccessCredentialsService _credentialsService;
  private readonly ILogger<GetCurrentSubjectData> _logger;
  private readonly DesktopClientProxy _desktopClient;
  private readonly IRegistrationService _registrationService;

  public GetCurrentSubjectData(
    DesktopClientProxy desktopClient,
    IRegistrationService registrationService,
    ISystemAccessCredentialsService credentialsService,
    ILogger<GetCurrentSubjectData> logger
  )
  {
    _desktopClient = Guard.Against.Null(desktopClient);
    _registrationService = Guard.Against.Null(registrationService);
    _credentialsService = Guard.Against.Null(credentialsService);
    _logger = logger ?? new NullLogger<GetCurrentSubjectData>();
  }

  public async Task<FaultableQueryResult<LocalPatientInstance>> GetCurrentSubjectAsync(
    ToolbarUserPrincipal principalUser,
    ThirdPartyContext thirdPartyContext,
    CancellationToken cancellationToken
  )
  {
    _logger.LogDebug(
      "Get Current Patient Record querying for registered machine credentials"
    );

    var machineCredentials = await _registrationService.GetMachineCredentialsAsync(
      cancellationToken
    ).ConfigureAwait(false);

    if (machineCredentials.HasNoValue)
    {
      return FaultableQueryResult<
          LocalPatientInstance>
        .Failure(Resources.Resources.UnregisteredMachine);
    }

    _logger.LogDebug(
      "Get Current Subject querying for credentials to use to access ALTATEC"
    );

    var credentialsResult = await _credentialsService.GetSystemAccessCredentialsAsync<PartnerApiAccessCredentials>(
      AltatecLocalSystemConnection.IntegrationSystem,
      thirdPartyContext,
      cancellationToken
    ).ConfigureAwait(false);

    if (credentialsResult.Value.HasNoValue)
    {
      _logger.LogError("Failed to get credentials for {@ThirdPartyIdentifier}",
        thirdPartyContext);

      return FaultableQueryResult<LocalPatientInstance>
        .Failure(Resources.Resources.GetCredentialsNonSuccessfulCall);
    }

    _logger.LogDebug(
      "Get Current Patient Record querying ALTATEC for open record patient demographics"
    );

    var demographicsResult = await _desktopClient.GetOpenPatientRecordAsync(
      principalUser,
      machineCredentials.Value,
      thirdPartyContext,
      credentialsResult.Value.Value,
      cancellationToken
    ).ConfigureAwait(false);

    // A failed call passes the proxy's error through unchanged, whereas missing registration or
    // credentials use fixed resource messages.
    if (!demographicsResult.IsSuccess)
    {
      _logger.LogError(
        "Get Current Patient Record failed to read the demographics for the active patient record due to error {Error}",
        demographicsResult.Error
      );

      return FaultableQueryResult<LocalPatientInstance>.Failure(
        demographicsResult.Error
      );
    }

    // Having no open record is a normal outcome and returns SuccessNoValue; only proxy errors
    // become failures.
    if (demographicsResult.Value.HasNoValue)
    {
      _logger.LogInformation(
        "No active patient record was found in ALTATEC"
      );

      return FaultableQueryResult<LocalPatientInstance>.SuccessNoValue();
    }

    _logger.LogDebug(
      "Get Current Patient Record has read demographics from ALTATEC and is about to read them into a domain model"
    );

    // GetValueOrThrow cannot throw here because the no-value case has already returned above.
    var patient = demographicsResult.Value.GetValueOrThrow();

    var localPatientInstance = LocalPatientInstanceFactory.FromDesktopPatient(
      patient
    );

    _logger.LogDebug(
      "Get Current Patient Record has successfully located an active patient record and is returning the result"
    );

    return FaultableQueryResult<LocalPatientInstance>.Success(
      localPatientInstance
    );
  }
}

internal static class LocalPatientInstanceFactory
{
  internal static LocalPatientInstance FromDesktopPatient(DesktopPatient source)
  {
    Guard.Against.Null(source);

    // The desktop system's local identifier becomes the instance id, tagged as a local patient
    // identifier.
    var id = new LocalPatientInstanceId(source.LocalIdentifier, IdentifierTypes.LocalPatientIdentifier);

    // At most one external identifier is added, the NHS number, and only when it is not blank;
    // otherwise the list stays empty.
    var externalIdentifiers =
      new List<ExternalPatientIdentifier>(1);

    if (!string.IsNullOrWhiteSpace(source.NhsNumber))
    {
      externalIdentifiers.Add(
        new ExternalPatientIdentifier(
          source.NhsNumber,
          ExternalPatientIdentifierType.NhsNumber
        )
      );
    }

    // Unparseable dates become null rather than failing the mapping, and each null is then mapped
    // to None below.
    var dateOfBirth = MapStringToNullableDateOnly(source.DateOfBirth);
    var dateOfDeath = MapStringToNullableDateOnly(source.DateOfDeath);

    // The order sets the preference: mobile first, then home, then work. For example, a mobile of
    // "" and a home number of "01234 567890" yield the home number.
    var telephoneNumber = ChooseTelephoneNumber(new[]
    {
      source.MobileTelephone,
      source.HomeTelephone,
      source.WorkTelephone
    });

    var toReturn =
      new LocalPatientInstance(id)
      {
        FirstName = source.FirstName == null
          ? Maybe<FirstName>.None
          : new FirstName(source.FirstName),
        LastName = source.FamilyName == null
          ? Maybe<LastName>.None
          : new LastName(source.FamilyName),
        Title = source.Title == null
          ? Maybe<Title>.None
          : new Title(source.Title),
        ExternalIdentifiers = externalIdentifiers,
        AddressLines = source.AddressLines !
          .Where(x => !string.IsNullOrWhiteSpace(x))
          .Select(x => new AddressLine(x))
          .ToArray(),
        PostalCode = source.Postcode == null
          ? Maybe<PostalCode>.None
          : new PostalCode(source.Postcode),
        DateOfBirth = !dateOfBirth.HasValue
          ? Maybe<DateOfBirth>.None
          : new DateOfBirth(dateOfBirth.Value),
        DateOfDeath = !dateOfDeath.HasValue
          ? Maybe<DateOfDeath>.None
          : new DateOfDeath(dateOfDeath.Value),
        Gender = MapToAdministrativeGender(source.Sex),
        Phone = telephoneNumber == null
          ? Maybe<TelephoneNumber>.None
          : new TelephoneNumber(telephoneNumber),
        Email = source.EmailAddress == null
          ? Maybe<EmailAddress>.None
          : new EmailAddress(source.EmailAddress)
      };
    return toReturn;
  }

  /// <summary>
  /// Accepts only the exact day/month/four-digit-year form: "07/03/1985" gives 7 March 1985, while
  /// "1985-03-07" or blank input gives null.
  /// </summary>
  internal static DateOnly? MapStringToNullableDateOnly(string value)
  {
    if (string.IsNullOrWhiteSpace(value))
    {
      return null;
    }

    if (
      DateOnly.TryParseExact(
        value,
        "dd/MM/yyyy",
        out var dateOnly
      )
    )
    {
      return dateOnly;
    }

    return null;
  }

  /// <summary>
  /// Blank input gives None, which is distinct from Unknown. Other values are trimmed and
  /// upper-cased, so " m " maps to Male, and "U" or any unrecognised value such as "X" maps to
  /// Unknown.
  /// </summary>
  internal static Maybe<AdministrativeGender>
    MapToAdministrativeGender(string value)
  {
    if (string.IsNullOrWhiteSpace(value))
    {
      return Maybe<AdministrativeGender>.None;
    }

    value = value.Trim().ToUpperInvariant();

    return value switch
    {
      "M" => AdministrativeGender.Male,
      "F" => AdministrativeGender.Female,
      "U" => AdministrativeGender.Unknown,
      _ => AdministrativeGender.Unknown
    };
  }

  /// <summary>
  /// Returns the first entry that is not null, empty or whitespace, or null when there is none,
  /// including for an empty array.
  /// </summary>
  internal static string ChooseTelephoneNumber(
    string[] values
  )
  {
    return values.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x));
  }
}
