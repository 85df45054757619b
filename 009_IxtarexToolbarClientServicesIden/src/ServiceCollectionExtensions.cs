using CSharpFunctionalExtensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Ixtarex.Toolbar.Client.Integration.Authentication;

// ReSharper disable once FileScopedNamespaceDoesNotMatchFolder

namespace Ixtarex.Toolbar.Client.Services.IdentityAgent;

public static class ServiceCollectionExtensions
{
    /// <summary>
    ///     Adds NHS Identity Agent to supply the Spine Session Id, providing verification of the
    ///     installed NHS Identity Agent - see configuration
    ///     <see cref="IdentityAgentSettings.VerifyNhsIdentityAgentDuringRegistration" />
    /// </summary>
    /// <param name="services">IServiceCollection implementation</param>
    /// <returns>IServiceCollection instance</returns>
    public static IServiceCollection AddIdentityAgent(this IServiceCollection services)
    {
        services.AddOptions<IdentityAgentSettings>().BindConfiguration(IdentityAgentSettings.ConfigurationKey);
        services.AddSingleton<IdentityAgentInstallationDetection>();
        services.AddSingleton<ICreateApiAccessTokens, SpineSessionIdAccessTokenProvider>();

        // The factory runs once because the registration is a singleton. The implementation is
        // fixed for the container's lifetime and settings changes after that are not seen.
        services.AddSingleton<IGetSpineSessionId>(
            sp =>
            {
                var logger = sp.GetRequiredService<ILogger<IdentityAgentService>>();
                var settings = sp.GetRequiredService<IOptions<IdentityAgentSettings>>().Value;

                /* Pick up a configured value, this is a quick shim for test purposes, note that this
                   demonstrates an alternative approach in the event that the NHS Identity Agent is problematic
                   or unavailable */
                if (!string.IsNullOrWhiteSpace(settings.FixedSpineSessionId))
                {
                    logger.LogWarning(
                        "Registering FixedGetSpineSessionIdImpl to return a known Spine Session Id due to configuration, note that this setting must only be used in test environments"
                    );

                    return new FixedGetSpineSessionIdImpl(
                        new SpineSessionId(settings.FixedSpineSessionId),
                        sp.GetRequiredService<ILogger<FixedGetSpineSessionIdImpl>>()
                    );
                }

                /* This works but presumes that all verification of NHS Identity Agent installation is undertaken
                   as part of an automated test process, for example an additional acceptance test to verify the
                   NHS Identity Agent on environments where this is appropriate */
                if (!settings.VerifyNhsIdentityAgentDuringRegistration)
                {
                    logger.LogInformation(
                        "Bypassing NHS Agent Agent verification due to configuration settings and registering an instance of IdentityAgentService to work with NHS Identity Agent"
                    );

                    return new IdentityAgentService(
                        sp.GetRequiredService<ILogger<IdentityAgentService>>()
                    );
                }

                var verification = sp.GetRequiredService<IdentityAgentInstallationDetection>();

                // Verification happens during resolution of IGetSpineSessionId, not at startup.
                if (verification.VerifyIdentityAgentAvailable().IsSuccess)
                {
                    logger.LogInformation(
                        "Registering IdentityAgentService post successful verification of NHS Identity Agent interop"
                    );

                    return new IdentityAgentService(
                        sp.GetRequiredService<ILogger<IdentityAgentService>>()
                    );
                }

                logger.LogInformation(
                    "Registering NullGetSpineSessionIdImpl post failed verification of NHS Identity Agent interop"
                );

                return new NullGetSpineSessionIdImpl(
                    sp.GetRequiredService<
                        ILogger<NullGetSpineSessionIdImpl>
                    >()
                );
            }
        );

        return services;
    }
}
