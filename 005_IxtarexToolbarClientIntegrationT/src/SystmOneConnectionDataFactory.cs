/*
 * Builds the SystmOneConnectionData used to call the desktop client, combining local options with
 * credentials fetched for a third-party context. GetConnectionDataAsync first requires machine
 * credentials from the registration service. It then picks the given context or the default one
 * and fetches the partner API key via GetAccessCredentialsAsync. Finally it merges that key with
 * port, device version and cache lifetime from TppConfiguration. A missing piece ends in a failed
 * Result carrying a resource message.
 */
using System.Diagnostics.CodeAnalysis;
using Ixtarex.Toolbar.Client.Integration.AccessCredentials;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Options;
using Ixtarex.Toolbar.Client.Integration.Tpp.Models;
using Ixtarex.Toolbar.Client.Integration.Tpp.Resources;
using Ixtarex.Toolbar.Client.Registration;

namespace Ixtarex.Toolbar.Client.Integration.Tpp;

/// <summary>
/// A service to create connection data.
/// </summary>
public class SystmOneConnectionDataFactory
{
    private readonly IRegistrationService _registrationService;
    private readonly ISystemAccessCredentialsService _systemAccessCredentialsService;
    private readonly IOptions<TppConfiguration> _localConfiguration;

    /// <summary>
    /// Initializes a new instance of the <see cref="SystmOneConnectionDataFactory"/> class.
    /// </summary>
    /// <param name="registrationService">The registration service.</param>
    /// <param name="systemAccessCredentialsService">The system access credentials service.</param>
    /// <param name="localConfiguration">The local configuration.</param>
    public SystmOneConnectionDataFactory(
        IRegistrationService registrationService,
        ISystemAccessCredentialsService systemAccessCredentialsService,
        IOptions<TppConfiguration> localConfiguration)
    {
        _registrationService = registrationService;
        _systemAccessCredentialsService = systemAccessCredentialsService;
        _localConfiguration = localConfiguration;
    }

    /// <summary>
    /// Gets connection data for the SystmOne client.
    /// </summary>
    /// <param name="thirdPartyContext">The third party context if known.  If not provided, the TPP integration will be assumed.</param>
    /// <param name="cancellationToken">A token to cancel the operation.</param>
    /// <returns>connection data.</returns>
    [SuppressMessage("Style", "IDE0008:Use explicit type", Justification = "To aid readability for ternary operator assignment.")]
    public virtual async Task<Result<SystmOneConnectionData>> GetConnectionDataAsync(Maybe<ThirdPartyContext> thirdPartyContext, CancellationToken cancellationToken)
    {
        // Only the presence of machine credentials is checked; their contents are not used further
        // here.
        var machineCredentials = await _registrationService.GetMachineCredentialsAsync(cancellationToken).ConfigureAwait(false);

        if (machineCredentials.HasNoValue)
        {
            return Result.Failure<SystmOneConnectionData>(Resources.Resources.UnregisteredMachine);
        }

        // With None the default toolbar context is used; the chosen context's ThirdPartyIdentifier
        // later becomes the ClientId.
        var systemContextToUse = thirdPartyContext.GetValueOrDefault(TppLocalSystemConnection.DalrirelToolbarContext);
        var configurationFromCentralServicesResult = await GetAccessCredentialsAsync(systemContextToUse, cancellationToken)
            .ConfigureAwait(false);
        if (configurationFromCentralServicesResult.IsFailure)
        {
            // ConvertFailure keeps the original error message while changing the result type.
            return configurationFromCentralServicesResult.ConvertFailure<SystmOneConnectionData>();
        }

        var configurationFromCentralServices = configurationFromCentralServicesResult.Value;
        var configurationFromLocal = _localConfiguration.Value;

        // With default options the result is port 40700, the fetched API key, "v1.0", a 30-second
        // lifetime and the context identifier.
        var userCacheLifetime = configurationFromLocal.CacheLifetime;
        var result = new SystmOneConnectionData(
            configurationFromLocal.ClientPort,
            configurationFromCentralServices.ApiKey,
            configurationFromLocal.DeviceVersion,
            userCacheLifetime,
            systemContextToUse.ThirdPartyIdentifier);

        return Result.Success(result);
    }

    private async Task<Result<PartnerApiAccessCredentials>> GetAccessCredentialsAsync(
        ThirdPartyContext thirdPartyContext,
        CancellationToken cancellationToken)
    {
        // Credentials are looked up by the TPP integration system together with the chosen
        // context.
        var integrationSystem = TppLocalSystemConnection.IntegrationSystem;
        var queryResult = await _systemAccessCredentialsService.GetSystemAccessCredentialsAsync
            <PartnerApiAccessCredentials>(integrationSystem, thirdPartyContext, cancellationToken).ConfigureAwait(false);
        // A present value becomes success; an absent one fails with
        // GetCredentialsNonSuccessfulCall.
        if (queryResult.Value.HasValue)
        {
            return Result.Success(queryResult.Value.Value);
        }

        return Result.Failure<PartnerApiAccessCredentials>(Resources.Resources.GetCredentialsNonSuccessfulCall);
    }
}
