/*
 * Registers what the toolbar needs to work with a local PAS: a clock and memory cache, validated
 * JWT access-token settings with token creation, the connection-selecting proxy, and system access
 * credentials behind a caching decorator. The proxy is registered once as a concrete singleton,
 * and each PAS-facing interface resolves to that same instance, so every consumer sees one shared
 * selection.
 */
using System;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using NodaTime;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.AccessCredentials;
using Ixtarex.Toolbar.Client.Integration.Authentication;
using Ixtarex.Toolbar.Client.UseCases.FindLocalPatient;
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;
using Ixtarex.Toolbar.Client.UseCases.SelectWidget;

namespace Ixtarex.Toolbar.Client.Integration
{
    public static class LocalSystemContractsRegistration
    {
        /// <summary>
        /// Registers the contractual services required to work with targeting external parties,
        /// supporting infrastructure, managing settings and alike.
        /// </summary>
        /// <param name="services">The service collection to add to.</param>
        /// <param name="configuration">The logic of configuring the JWT token settings.</param>
        /// <returns>The service collection for fluent chaining.</returns>
        public static IServiceCollection AddLocalSystemContracts(this IServiceCollection services, Action<JwtAccessTokenSettings> configuration)
        {
            // TryAdd leaves an IClock registered earlier in place; only when none exists is the
            // NodaTime system clock used.
            services.TryAddSingleton<IClock>(SystemClock.Instance);
            services.AddMemoryCache();
            // The caller's delegate fills in JwtAccessTokenSettings, and the validator registered
            // next checks the result when the options value is first built.
            services.Configure(configuration);
            services.AddSingleton<IValidateOptions<JwtAccessTokenSettings>, JwtAccessTokenSettingsValidator>();
            services.AddSingleton<ApiAccessTokenProvider>();
            services.AddSingleton<ICreateApiAccessTokens, JwtAccessTokenFactory>();
            services.AddSingleton<ICreateToolbarUserCoreIdentity, LocalSystemUserIdentityAdapter>();

            // Handling the selected local system connection...
            services.AddSingleton<LocalSystemConnectionProxy>();
            // The factory gets the IServiceProvider, so it sees every ILocalSystemConnection
            // registered in this container.
            services.AddSingleton<ILocalSystemConnectionFactory, LocalSystemConnectionFactory>();
            // Each interface forwards to the concrete proxy registration. Registering an interface
            // directly against the proxy type would instead create a separate singleton per
            // interface, each with its own selection.
            services.AddSingleton<ILocalSystemConnectionTypeChecker>(sp => sp.GetRequiredService<LocalSystemConnectionProxy>());
            services.AddSingleton<ISupportChangingSelectedLocalSystemConnection>(sp => sp.GetRequiredService<LocalSystemConnectionProxy>());
            services.AddSingleton<IGetCurrentLocalSystemUser>(sp => sp.GetRequiredService<LocalSystemConnectionProxy>());
            services.AddSingleton<IFindPatients>(sp => sp.GetRequiredService<LocalSystemConnectionProxy>());
            services.AddSingleton<IExecuteDocumentImport>(sp => sp.GetRequiredService<LocalSystemConnectionProxy>());
            services.AddSingleton<IExecuteAutomaticDocumentImport>(sp => sp.GetRequiredService<LocalSystemConnectionProxy>());
            services.AddSingleton<IGetCurrentSubjectData>(sp => sp.GetRequiredService<LocalSystemConnectionProxy>());
            services.AddSingleton<IVerifySupportedSystemSupplier>(sp => sp.GetRequiredService<LocalSystemConnectionProxy>());
            services.AddSingleton<IDefineLocalSystemConnectionMetadata>(sp => sp.GetRequiredService<LocalSystemConnectionProxy>());
            services.AddSingleton<IVerifyLocalSystemConnection>(sp => sp.GetRequiredService<LocalSystemConnectionProxy>());

            // Binds the section named by SystemAccessCredentialsConfiguration.ConfigurationKey
            // from the application's configuration.
            services.AddOptions<SystemAccessCredentialsConfiguration>().BindConfiguration(SystemAccessCredentialsConfiguration.ConfigurationKey);
            // The concrete service is registered separately so the decorator can wrap it, while
            // consumers of ISystemAccessCredentialsService get the caching wrapper.
            services.AddSingleton<SystemAccessCredentialsService>();
            // A factory lambda passes the decorator its inner concrete service together with the
            // cache, clock, options and logger.
            services.AddSingleton<ISystemAccessCredentialsService, CachingSystemAccessCredentialsDecorator>(sp => new CachingSystemAccessCredentialsDecorator(
                sp.GetRequiredService<SystemAccessCredentialsService>(),
                sp.GetRequiredService<Microsoft.Extensions.Caching.Memory.IMemoryCache>(),
                sp.GetRequiredService<IClock>(),
                sp.GetRequiredService<Microsoft.Extensions.Options.IOptions<SystemAccessCredentialsConfiguration>>(),
                sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<CachingSystemAccessCredentialsDecorator>>()));
            return services;
        }
    }
}
