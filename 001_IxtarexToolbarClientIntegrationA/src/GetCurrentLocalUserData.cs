/*
 * Looks up the user currently signed in to the Altatec desktop system. GetLocalSystemUserAsync
 * runs three dependent steps in order: it reads this machine's registration credentials, fetches
 * partner API credentials for the third-party context, then asks the desktop client proxy for the
 * current user with both. A missing or failed step stops the chain with a failure result, while a
 * successful call that finds no user returns success with no value.
 */
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.AccessCredentials;
using Ixtarex.Toolbar.Client.Integration.Altatec.Resources;
using Ixtarex.Toolbar.Client.Registration;

namespace Ixtarex.Toolbar.Client.Integration.Altatec;

public class GetCurrentLocalUserData
{
  private readonly ISystemAccessCredentialsService _credentialsService;
  private readonly ILogger<GetCurrentLocalUserData> _logger;
  private readonly DesktopClientProxy _desktopClient;
  private readonly IRegistrationService _registrationService;

  public GetCurrentLocalUserData(
    DesktopClientProxy desktopClient,
    IRegistrationService registrationService,
    ISystemAccessCredentialsService credentialsService,
    ILogger<GetCurrentLocalUserData> logger
  )
  {
    _desktopClient = Guard.Against.Null(desktopClient);
    _registrationService = Guard.Against.Null(registrationService);
    _credentialsService = Guard.Against.Null(credentialsService);
    // A missing logger is replaced with a no-op one, so later logging calls need no null checks; a
    // null for any other dependency throws ArgumentNullException instead.
    _logger = logger ?? new NullLogger<GetCurrentLocalUserData>();
  }

  public async Task<FaultableQueryResult<LocalSystemUserIdentity>> GetLocalSystemUserAsync(
    ThirdPartyContext thirdPartyContext,
    CancellationToken cancellationToken
  )
  {
    _logger.LogDebug(
      "Get Current User querying for registered machine credentials"
    );

    var machineCredentials = await _registrationService.GetMachineCredentialsAsync(
      cancellationToken
    ).ConfigureAwait(false);

    // An unregistered machine is reported as a failure before any credentials are requested,
    // because the desktop call needs the machine credentials.
    if (machineCredentials.HasNoValue)
    {
      return FaultableQueryResult<
          LocalSystemUserIdentity>
        .Failure(Resources.Resources.UnregisteredMachine);
    }

    _logger.LogDebug(
      "Get Current User querying for credentials to use to access ALTATEC"
    );

    var credentials = await _credentialsService.GetSystemAccessCredentialsAsync<PartnerApiAccessCredentials>(
      AltatecLocalSystemConnection.IntegrationSystem,
      thirdPartyContext,
      cancellationToken
    ).ConfigureAwait(false);

    if (credentials.Value.HasNoValue)
    {
      _logger.LogError(
        "Failed to get credentials for {@ThirdPartyIdentifier}",
        thirdPartyContext
      );

      return FaultableQueryResult<LocalSystemUserIdentity>
        .Failure(Resources.Resources.GetCredentialsNonSuccessfulCall);
    }

    _logger.LogDebug(
      "Get Current User querying for current user"
    );

    // Passes the empty principal rather than a toolbar user, and unwraps the credentials result
    // twice because its Value is itself an optional.
    var currentUserResult = await _desktopClient.GetCurrentUserAsync(
      ToolbarUserPrincipal.Empty,
      machineCredentials.Value,
      thirdPartyContext,
      credentials.Value.Value,
      cancellationToken
    ).ConfigureAwait(false);

    if (!currentUserResult.IsSuccess)
    {
      _logger.LogError(
        "Get Current User failed as unable to query for current user on ALTATEC due to error {Error}",
        currentUserResult.Error
      );

      return FaultableQueryResult<LocalSystemUserIdentity>.Failure(
        currentUserResult.Error
      );
    }

    // No active user is not an error: the caller gets SuccessNoValue. Call errors, by contrast,
    // pass the proxy's error text through as a failure.
    if (currentUserResult.Value.HasNoValue)
    {
      _logger.LogWarning(
        "Get Current User failed as no active user was found on ALTATEC"
      );

      return FaultableQueryResult<LocalSystemUserIdentity>.SuccessNoValue();
    }

    _logger.LogDebug(
      "Get Current User read user details from ALTATEC and is about to read them into a domain model"
    );

    var desktopUser = currentUserResult.Value.Value;

    // The desktop user is wrapped as-is in the Altatec identity type and returned as the base
    // LocalSystemUserIdentity.
    var result = new AltatecLocalSystemUserIdentity(
      desktopUser
    );

    _logger.LogDebug(
      "Get Current User has successfully located an active user and is returning the result"
    );

    return FaultableQueryResult<LocalSystemUserIdentity>.Success(
      result
    );
  }
}
