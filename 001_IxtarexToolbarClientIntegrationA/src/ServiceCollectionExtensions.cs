/*
 * Registers the Altatec integration services for dependency injection, but only when the probe (by
 * default, creating the Altatec COM object) succeeds. Otherwise the collection is returned
 * unchanged. It binds two configuration sections and registers the MediatR handlers and
 * singletons. Factory lambdas wire PipeClient, DesktopClientProxy and the auditing wrapper around
 * the STA-thread COM dispatcher. Those factories run only on first resolution, so the order of
 * registrations among them does not matter.
 */
using System.IO.Abstractions;
using CSharpFunctionalExtensions;
using EM_PACC;
using ALTATEC.Integration.NamedPipes.Client;
using Ardalis.GuardClauses;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NodaTime;
using Ixtarex.Toolbar.Client.Integration;
using Ixtarex.Toolbar.Client.Integration.AccessCredentials;
using Ixtarex.Toolbar.Client.Integration.Auditing;
using Ixtarex.Toolbar.Client.Integration.Altatec;
using Ixtarex.Toolbar.Client.Integration.Altatec.PartnerApi;
using Ixtarex.Toolbar.Client.Integration.Altatec.TransactionIM;

namespace Ixtarex.Toolbar.Client.Integration.Altatec;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Callers may pass their own registrationCheck instead of the COM probe. When it returns
    /// false, nothing past the null guards is registered, not even MediatR handlers.
    /// </summary>
    public static IServiceCollection AddPasServices(
        this IServiceCollection services,
        IConfiguration configuration,
        Func<bool>? registrationCheck = null)
    {
        Guard.Against.Null(services);
        Guard.Against.Null(configuration);
        registrationCheck ??= CanCreateAltatecComObject;

        if (!registrationCheck())
        {
            return services;
        }

        // Registers the request and notification handlers found in the assembly containing the
        // swapped-patient handler.
        services.AddMediatR(x => x.RegisterServicesFromAssemblyContaining<Handlers.AltatecPatientSwappedEventHandler>());

        services.AddSingleton<ILocalSystemConnection, AltatecLocalSystemConnection>();
        // TryAddSingleton keeps an IFileSystem already registered by the host, for example an
        // in-memory one; the IClock registration below works the same way.
        services.TryAddSingleton<IFileSystem, FileSystem>();
        services.AddSingleton<PatientFinder>();
        services.AddSingleton<GetCurrentLocalUserData>();
        services.AddSingleton<GetCurrentSubjectData>();
        services.AddSingleton<DocumentImporter>();
        
        services.AddSingleton<AltatecSystemAccessCredentialsService>();
        
        services.AddSingleton<AltatecConnectionChecker>();
        
        services.AddOptions<AltatecConfiguration>()
            .BindConfiguration(AltatecConfiguration.ConfigurationKey);
        
        // PipeName and Timeout are read once, when this singleton is first built. Later
        // configuration changes therefore do not reach the pipe client, unlike DesktopClientProxy,
        // which receives IOptionsMonitor.
        services.AddSingleton<PipeClient>(sp =>
        {
            var optionsFactory = sp.GetRequiredService<IOptions<AltatecConfiguration>>();
            return new PipeClient(
                sp.GetRequiredService<ILogger<PipeClient>>(),
                optionsFactory.Value.PipeName,
                optionsFactory.Value.Timeout
            );
        });

        // The colon is the configuration hierarchy separator, so the credentials section is nested
        // inside the Altatec section.
        string systemAccessCredentialsSection = $"{AltatecConfiguration.ConfigurationKey}:{SystemAccessCredentialsConfiguration.ConfigurationKey}";
        services.AddOptions<SystemAccessCredentialsConfiguration>()
            .BindConfiguration(systemAccessCredentialsSection);

        services.TryAddSingleton<IClock>(SystemClock.Instance);
        services.AddSingleton<AltatecSessionCache>();
        services.AddSingleton<AltatecXmlReader>();
        services.AddSingleton<AltatecTransactionImBroadcastXmlReader>();
        // Every dependency is resolved explicitly. The auditing facade passed in here wraps the
        // COM dispatcher registered below.
        services.AddSingleton<DesktopClientProxy>(sp => new DesktopClientProxy(
            sp.GetRequiredService<AuditingPartnerApiFacade>(),
            sp.GetRequiredService<PipeClient>(),
            sp.GetRequiredService<AltatecXmlReader>(),
            sp.GetRequiredService<AltatecTransactionImBroadcastXmlReader>(),
            sp.GetRequiredService<AltatecSessionCache>(),
            sp.GetRequiredService<IOptionsMonitor<AltatecConfiguration>>(),
            sp.GetRequiredService<CentralConfigurationService>(),
            sp.GetRequiredService<IMediator>(),
            sp.GetRequiredService<ILogger<DesktopClientProxy>>()));
        
        // 1. Register the low-level COM facade
        services.AddSingleton<IPatientAccessALTATECWebV4_3, AltatecStaThreadDispatcher>();

        // 2. Register the Auditing Decorator
        // It wraps the IPatientAccessALTATECWebV4_3 (retrieving it from DI)
        services.AddSingleton<AuditingPartnerApiFacade>(sp => 
            new AuditingPartnerApiFacade(
                sp.GetRequiredService<IPatientAccessALTATECWebV4_3>(),
                sp.GetRequiredService<IAuditEventService>(),
                sp.GetRequiredService<AltatecXmlReader>(),
                sp.GetRequiredService<ILogger<AuditingPartnerApiFacade>>()
            )
        );

        services.AddSingleton<AltatecConfigurationResponseCache>();

        services.AddSingleton<CentralConfigurationService>();

        return services;
    }

    /// <summary>
    /// Any exception, such as a class that is not registered, is swallowed and reported as false.
    /// The instance is released at once, and only when it really is a COM object, because
    /// ReleaseComObject throws for other objects.
    /// </summary>
    private static bool CanCreateAltatecComObject()
    {
        try
        {
            var instance = new PatientAccessALTATECWebV4_3Class();
            if (System.Runtime.InteropServices.Marshal.IsComObject(instance))
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(instance);
            }
            return true;
        }
        catch
        {
            return false;
        }
    }
}
