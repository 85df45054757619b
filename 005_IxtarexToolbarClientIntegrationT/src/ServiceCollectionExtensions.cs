using Ardalis.GuardClauses;
using Ixtarex.Toolbar.Client.Integration.AccessCredentials;
using Microsoft.Extensions.Configuration;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using System.IO.Abstractions;
using Ixtarex.Toolbar.Client.Integration.BackgroundUserPolling;
using Microsoft.Extensions.Options;
using Ixtarex.Toolbar.Client.Integration.Tpp.BackgroundServices;
using Ixtarex.Toolbar.Client.Integration.Tpp.Storage;

namespace Ixtarex.Toolbar.Client.Integration.Tpp;

/// <summary>
/// Registrations for all services used by the library.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Adds all the services required for SystmOne integration.
    /// </summary>
    /// <param name="services">The dependency injection container.</param>
    /// <param name="configuration">The application configuration.</param>
    /// <returns>An updated <see cref="IServiceCollection" />.</returns>
    /// <exception cref="System.ArgumentNullException">
    /// <paramref name="services"/> or <paramref name="configuration">configuration</paramref> are <see langword="null" />.
    /// </exception>
    public static IServiceCollection AddPasServices(this IServiceCollection services, IConfiguration configuration)
    {
        // The binding runs only when the options are first resolved, not at registration.
        return services.AddPasServices(x => configuration.GetSection(TppConfiguration.ConfigurationKey).Bind(x));
    }

    /// <summary>
    /// Adds all the services required for SystmOne integration.
    /// </summary>
    /// <param name="services">The dependency injection container.</param>
    /// <param name="webServerConfiguration">An action to configure <see cref="TppConfiguration" />.</param>
    /// <returns>An updated <see cref="IServiceCollection" />.</returns>
    /// <exception cref="System.ArgumentNullException">
    /// <paramref name="services"/> or <paramref name="webServerConfiguration">webServerConfiguration</paramref> are <see langword="null" />.
    /// </exception>
    public static IServiceCollection AddPasServices(this IServiceCollection services, Action<TppConfiguration> webServerConfiguration)
    {
        _ = Guard.Against.Null(services);
        _ = Guard.Against.Null(webServerConfiguration);

        // Almost everything is a singleton, so SelectedPatientStateService and the two hosted
        // services share the same proxy, connection and factory instances.
        services.AddSingleton<ILocalSystemConnection, TppLocalSystemConnection>();
        services.AddHostedService<TrackSelectedPatientBackgroundService>();
        services.AddSingleton<SelectedPatientStateService>();
        services.AddHostedService<TrackLoggedInUserBackgroundService>();
        services.AddBackgroundUserPollingSupportingServices();
        services.AddMediatR(x => x.RegisterServicesFromAssemblyContaining<DesktopClientProxy>());
        // TryAdd leaves any IFileSystem already registered in place. The second call further down
        // then has no effect.
        services.TryAddSingleton<IFileSystem, FileSystem>();
        services.AddSingleton<TppConnection>();
        services.AddSingleton<DesktopClientProxy>();
        services.AddSingleton<PatientFinder>();
        services.AddSingleton<DocumentImporter>();
        services.AddSingleton<GetCurrentLocalUserData>();
        services.AddSingleton<GetCurrentSubjectData>();
        services.AddSingleton<SystmOneConnectionChecker>();
        services.AddSingleton<TppSystemAccessCredentialsService>();
        services.TryAddSingleton<IFileSystem, FileSystem>();
        // A factory is used because EncryptingKeyStore needs UserDataDirectory, which must be
        // registered elsewhere. Without it, resolving IStoreDeviceIds throws.
        services.AddSingleton<IStoreDeviceIds>(sp =>
        {
            var dataDirectory = sp.GetRequiredService<UserDataDirectory>();
            var logger = sp.GetRequiredService<ILogger<EncryptingKeyStore>>();
            return new EncryptingKeyStore(dataDirectory, logger);
        });
        services.AddSingleton<SystmOneConnectionDataFactory>();
        // Data annotations are checked when the options value is first read, not at startup.
        services.AddOptions<TppConfiguration>()
            .Configure(webServerConfiguration).ValidateDataAnnotations();
        services.AddSingleton<CentralConfigurationService>();

        return services;
    }
}
