/*
 * Reads the patient record currently open in the desktop client and turns it into a
 * LocalPatientInstance. Connection data comes first from the connection data factory. That same
 * value is then passed to two desktop calls in order: the current activity call, which gives the
 * patient id, and the demographics call for that id. The demographics are mapped by
 * LocalPatientInstanceFactory, which PatientFinder also uses. Any failed step returns Failure with
 * that step's error, a missing active patient returns SuccessNoValue, and an id found without
 * demographics returns Failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.UseCases.SelectWidget;
using Microsoft.Extensions.Logging.Abstractions;
using Ixtarex.Toolbar.Client.Integration.Tpp.Models;

namespace Ixtarex.Toolbar.Client.Integration.Tpp;

public class GetCurrentSubjectData : IGetCurrentSubjectData
{
    private readonly DesktopClientProxy _desktopClient;
    private readonly SystmOneConnectionDataFactory _connectionDataFactory;
    private readonly ILogger<GetCurrentSubjectData> _logger;

    public GetCurrentSubjectData(DesktopClientProxy desktopClient, SystmOneConnectionDataFactory connectionDataFactory, ILogger<GetCurrentSubjectData> logger)
    {
        _desktopClient = Guard.Against.Null(desktopClient, nameof(desktopClient));
        _connectionDataFactory = Guard.Against.Null(connectionDataFactory, nameof(connectionDataFactory));
        // A null logger is replaced by a NullLogger, so the logging calls below need no null
        // checks, while a null proxy or factory throws through the guards.
        _logger = logger ?? new NullLogger<GetCurrentSubjectData>();
    }

    /// <summary>
    /// The steps run strictly in sequence: a failure or an empty value at any step returns at once,
    /// and no later desktop call is made.
    /// </summary>
    public async Task<FaultableQueryResult<LocalPatientInstance>> GetCurrentSubjectAsync(ToolbarUserPrincipal principalUser, ThirdPartyContext thirdPartyContext, CancellationToken cancellationToken)
    {
        // thirdPartyContext is not guarded here and is passed to the connection data factory as it
        // is.
        Guard.Against.Null(principalUser, nameof(principalUser));

        var connectionDataResult = await _connectionDataFactory.GetConnectionDataAsync(thirdPartyContext, cancellationToken).ConfigureAwait(false);
        if (connectionDataResult.IsFailure)
        {
            return FaultableQueryResult<LocalPatientInstance>.Failure(connectionDataResult.Error);
        }

        _logger.LogDebug("Get Current Activity querying for current patient record id");
        var currentPatientIdentifierQueryResult = await _desktopClient.GetCurrentActivityAsync(principalUser, connectionDataResult.Value, cancellationToken).ConfigureAwait(false);
        if (currentPatientIdentifierQueryResult.IsSuccess == false)
        {
            _logger.LogError("Get Current Activity failed as unable to query for current patient id on TPP due to error {Error}", currentPatientIdentifierQueryResult.Error);
            return FaultableQueryResult<LocalPatientInstance>.Failure(currentPatientIdentifierQueryResult.Error);
        }

        // Having no open patient is not treated as a fault: callers get SuccessNoValue rather than
        // Failure, even though it is logged at error level.
        if (currentPatientIdentifierQueryResult.Value.HasNoValue)
        {
            _logger.LogError("Get Current Activity reported no active patient record");
            return FaultableQueryResult<LocalPatientInstance>.SuccessNoValue();
        }

        var maybeCurrentPatientId = currentPatientIdentifierQueryResult.Value;
        _logger.LogDebug("Get Current Activity querying TPP patient demographics");
        // Reading maybeCurrentPatientId.Value relies on the HasNoValue check above having already
        // returned for the empty case.
        var demographicsQueryResult = await _desktopClient.GetDesktopPatientAsync(principalUser, connectionDataResult.Value, maybeCurrentPatientId.Value, cancellationToken).ConfigureAwait(false);
        if (demographicsQueryResult.IsSuccess == false)
        {
            _logger.LogError("Get Current Activity failed to read the demographics for the active patient record due to error {Error}", demographicsQueryResult.Error);
            return FaultableQueryResult<LocalPatientInstance>.Failure(demographicsQueryResult.Error);
        }

        var maybeDemographics = demographicsQueryResult.Value;
        // Unlike the missing-id case, a known id with no demographics is reported as Failure with
        // a fixed message.
        if (maybeDemographics.HasNoValue)
        {
            _logger.LogError("An active patient record was found in TPP but the system failed to read the patient demographics");
            return FaultableQueryResult<LocalPatientInstance>.Failure("An active patient record was found in TPP but the system failed to read the patient demographics");
        }

        _logger.LogDebug("Get Current Patient Record has read demographics from TPP and is about to read them into a domain model");
        var result = LocalPatientInstanceFactory.FromDesktopPatient(maybeDemographics.Value);
        _logger.LogDebug("Get Current Patient Record has successfully located an active patient record and is returning the result");

        return FaultableQueryResult<LocalPatientInstance>.Success(result);
    }
}

internal static class LocalPatientInstanceFactory
{
    /// <summary>
    /// Whitespace counts as blank when choosing the identifier, so an NhsNumber of " " makes
    /// LocalIdentifier the PseudoNumber id, and ExternalIdentifiers stays an empty list.
    /// </summary>
    internal static LocalPatientInstance FromDesktopPatient(DesktopPatient source)
    {
        var localInstanceIdentifier = !string.IsNullOrWhiteSpace(source.NhsNumber)
            ? new LocalPatientInstanceId(source.NhsNumber, LocalPatientInstanceIdTypes.NhsNumber)
            : new LocalPatientInstanceId(source.LocalIdentifier, LocalPatientInstanceIdTypes.PseudoNumber);

        var externalPatientIds = new List<ExternalPatientIdentifier>();
        if (string.IsNullOrWhiteSpace(source.NhsNumber) == false)
        {
           externalPatientIds.Add(new ExternalPatientIdentifier(source.NhsNumber, ExternalPatientIdentifierType.NhsNumber));
        }
        
        // Phones are tried in this order: Telephone, MobileTelephone, AlternativeTelephone,
        // HomeTelephone, WorkTelephone. For example, an empty Telephone and a set MobileTelephone
        // picks MobileTelephone.
        string? firstPhone = FirstFrom(source.Telephone, source.MobileTelephone, source.AlternativeTelephone, source.HomeTelephone, source.WorkTelephone);
        
        // Each optional text field becomes None when it is null or blank, and otherwise keeps its
        // value untrimmed. A null AddressLines gives an empty array, but every listed line is
        // wrapped, blank ones included.
        var localPatientInstance = new LocalPatientInstance(localInstanceIdentifier)
        {
            ExternalIdentifiers = externalPatientIds,
            Title = string.IsNullOrWhiteSpace(source.Title) ? Maybe<Title>.None : new Title(source.Title),
            FirstName = string.IsNullOrWhiteSpace(source.FirstName) ? Maybe<FirstName>.None : new FirstName(source.FirstName),
            LastName = string.IsNullOrWhiteSpace(source.Surname) ? Maybe<LastName>.None : new LastName(source.Surname),
            DateOfBirth = !source.DateOfBirth.HasValue ? Maybe<DateOfBirth>.None : new DateOfBirth(source.DateOfBirth.Value),
            Gender = ParseTppGenderValue(source.Gender),
            PostalCode = string.IsNullOrWhiteSpace(source.Postcode) ? Maybe<PostalCode>.None : new PostalCode(source.Postcode),
            Phone = string.IsNullOrWhiteSpace(firstPhone) ? Maybe<TelephoneNumber>.None : new TelephoneNumber(firstPhone),
            AddressLines = source.AddressLines?.Select(x => new AddressLine(x)).ToArray() ?? [],
            Email = string.IsNullOrWhiteSpace(source.EmailAddress) ? Maybe<EmailAddress>.None : new EmailAddress(source.EmailAddress),
        };

        return localPatientInstance;
    }

    /// <summary>
    /// Only a null or blank value gives None. Any other text is trimmed and upper-cased, so " m "
    /// becomes "M" and maps to Male, while an unmatched value such as "X" maps to Other.
    /// </summary>
    private static Maybe<AdministrativeGender> ParseTppGenderValue(string value)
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
            _ => AdministrativeGender.Other,
        };
    }

    /// <summary>
    /// Returns null when every value is null or blank, which leaves Phone as None.
    /// </summary>
    private static string? FirstFrom(params string[] values) => values.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x));
}
