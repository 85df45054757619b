/*
 * Reads the user and site currently active in the local desktop client and turns them into a
 * LocalSystemUserIdentity. GetLocalSystemUserAsync fetches connection data with no third-party
 * context and queries organisation metadata. CreateDomainModel then maps that metadata. There are
 * three results: a failure carrying the error text, a success with no value when no usable user or
 * site is present, or a success with the identity.
 */
namespace Ixtarex.Toolbar.Client.Integration.Tpp;

using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Authentication;
using Ixtarex.Toolbar.Client.Authentication;

public class GetCurrentLocalUserData : IGetCurrentLocalSystemUser
{
    private readonly DesktopClientProxy _desktopClient;
    private readonly SystmOneConnectionDataFactory _connectionDataFactory;
    private readonly ILogger<GetCurrentLocalUserData> _logger;

    public GetCurrentLocalUserData(
        DesktopClientProxy desktopClient,
        SystmOneConnectionDataFactory connectionDataFactory,
        ILogger<GetCurrentLocalUserData> logger)
    {
        _desktopClient = desktopClient;
        // The guards check the fields just assigned, so a null dependency still throws before the
        // constructor finishes.
        Guard.Against.Null(_desktopClient);
        _connectionDataFactory = connectionDataFactory;
        Guard.Against.Null(_connectionDataFactory);

        // A null logger is replaced by a no-op logger, so later logging calls need no null checks.
        _logger = logger ?? new NullLogger<GetCurrentLocalUserData>();
    }

    public async Task<FaultableQueryResult<LocalSystemUserIdentity>> GetLocalSystemUserAsync(
        CancellationToken cancellationToken)
    {
        // No third-party context is available for this query, so None is passed.
        var connectionDataResult = await _connectionDataFactory
            .GetConnectionDataAsync(thirdPartyContext: Maybe<ThirdPartyContext>.None, cancellationToken)
            .ConfigureAwait(false);

        if (connectionDataResult.IsFailure)
        {
            return FaultableQueryResult<LocalSystemUserIdentity>.Failure(connectionDataResult.Error);
        }

        _logger.LogDebug("Get Organisation Meta Data querying for current user and system data");

        // An empty principal is passed because the user is exactly what this query is trying to
        // find out.
        var currentOrganisationMetaDataQueryResult = await _desktopClient.GetOrganisationMetaDataAsync(
                ToolbarUserPrincipal.Empty,
                connectionDataResult.Value,
                cancellationToken)
            .ConfigureAwait(false);

        if (!currentOrganisationMetaDataQueryResult.IsSuccess)
        {
            _logger.LogError("Get Organisation Meta Data failed to read the current meta data due to error {Error}", currentOrganisationMetaDataQueryResult.Error);
            return FaultableQueryResult<LocalSystemUserIdentity>.Failure(currentOrganisationMetaDataQueryResult.Error);
        }

        _logger.LogDebug("Get Organisation Meta Data has read data from TPP and is about to put into a domain model");
        var localUser = CreateDomainModel(currentOrganisationMetaDataQueryResult.Value);
        // Finding no active user is a successful query with no value, not a failure.
        if (localUser.HasNoValue)
        {
            _logger.LogInformation("Get Organisation Meta Data successfully read meta data but found no active user in the output");
            return FaultableQueryResult<LocalSystemUserIdentity>.SuccessNoValue();
        }

        _logger.LogInformation("Get Organisation Meta Data successfully read meta data and found an active user, returning the result");
        var result = new LocalSystemUserIdentity(localUser.Value);
        return FaultableQueryResult<LocalSystemUserIdentity>.Success(result);
    }

    /// <summary>
    /// Returns None when the user name, site id or site name is blank, including whitespace-only
    /// values. Otherwise it builds a LocalSystemUser with the site as its organisation.
    /// </summary>
    private static Maybe<LocalSystemUser> CreateDomainModel(Models.DesktopUser value)
    {
        if (string.IsNullOrWhiteSpace(value.UserUserName))
        {
            return Maybe<LocalSystemUser>.None;
        }

        if (string.IsNullOrWhiteSpace(value.SiteId) || string.IsNullOrWhiteSpace(value.SiteName))
        {
            return Maybe<LocalSystemUser>.None;
        }

        // The site id is labelled as an ODS organisation id.
        var organisation =
            new Organisation(
                new OrganisationId(value.SiteId, new OrganisationIdType(OrganisationIdType.OdsOrganisationId)),
                new OrganisationName(value.SiteName));

        // Optional fields become None only when null, so an empty string is still wrapped. The
        // email and phone come from the site, not the user.
        var localUser =
            new LocalSystemUser(new UserName(value.UserUserName), organisation)
            {
                FirstName = value.UserFirstName == null
                    ? Maybe<FirstName>.None
                    : new FirstName(value.UserFirstName), LastName = value.UserSurname == null
                    ? Maybe<LastName>.None
                    : new LastName(value.UserSurname), Email = value.SiteEmail == null
                    ? Maybe<EmailAddress>.None
                    : new EmailAddress(value.SiteEmail), Phone = value.SiteTelephone == null
                    ? Maybe<TelephoneNumber>.None
                    : new TelephoneNumber(value.SiteTelephone)
            };

        return localUser;
    }
}
