using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CSharpFunctionalExtensions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Ixtarex.Toolbar.Client.Integration;
using Ixtarex.Toolbar.Client.Integration.Authentication;
using Ixtarex.Toolbar.Client.Integration.Altatec;
using Ixtarex.Toolbar.Client.Integration.Tpp;
using Ixtarex.Toolbar.Client.Registration;
using Ixtarex.Toolbar.Client.Registration.Storage;
using Ixtarex.Toolbar.Client.Services.Diagnostics;
using Ixtarex.Toolbar.Client.Services.IdentityAgent;
using Ixtarex.Toolbar.Client.Services.License;
using Ixtarex.Toolbar.Client.Services.Server;
using Ixtarex.Toolbar.Client.Services.Versioning;
using Ixtarex.Toolbar.Client.Services.Widgets;
using Ixtarex.Toolbar.Client.UseCases;
using Ixtarex.Toolbar.Client.UseCases.Registration;
using Ixtarex.Toolbar.Client.UserInterface.Events;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.Services;
using Ixtarex.Toolbar.Client.UserInterface.Services.InstantMessaging;
using Ixtarex.Toolbar.Client.UserInterface.Services.Messages;
using Ixtarex.Toolbar.Client.UserInterface.Services.UserOptions;
using Ixtarex.Toolbar.Client.UserInterface.SingleInstance;
using Ixtarex.Toolbar.Client.UserInterface.Views;
using Ixtarex.Toolbar.Client.UserInterface.WebHost;
using MediatR;

namespace Ixtarex.Toolbar.Client.UserInterface;

public partial class App : Application
{
    /// <summary>
    /// Built once in the constructor and started only in OnStartup, after the command-line switches
    /// have been handled, so /register and /unregister run without starting the background
    /// services.
    /// </summary>
    private readonly IHost _host;

    /// <summary>
    /// Set from the constructor; static members such as CheckRegistration resolve through it, so
    /// they must not run before an App instance exists.
    /// </summary>
    public static IServiceProvider ServiceProvider { get; private set; }

    public static AppMetadata Metadata { get; }

    static App()
    {
        Metadata = new AppMetadata();

        // These types are instantiated using configuration (and are not guards against missing assemblies - don't delete!!)
        var altatecType = typeof(AltatecConfiguration);
        var tppType = typeof(TppConfiguration);
        ArgumentNullException.ThrowIfNull(altatecType, nameof(altatecType));
        ArgumentNullException.ThrowIfNull(tppType, nameof(tppType));
    }

    public App()
    {
        // SpecialFolderOption.Create makes the local application data folder if it is missing, so
        // the path returned is never empty for that reason.
        var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
        var baseApplicationFolder = Path.Combine(folder, "Brightwave", "Toolbar");
        var configurationSubFolder = Path.Combine(baseApplicationFolder, "Configuration");

        EnsureDirectoryExists(configurationSubFolder);

        // A throwaway host reads only environment variables to decide on Kestrel, because the web
        // host must be chosen before the real host builder is built.
        var enableKestrel = false;
        using (var builder1 = Host.CreateDefaultBuilder().ConfigureAppConfiguration(
                builder => { builder.AddEnvironmentVariables("Brightwave"); })
            .Build())
        {
            // A missing or unparsable value leaves enableKestrel false, so the web host stays off
            // by default.
            _ = bool.TryParse(builder1.Services.GetRequiredService<IConfiguration>()["conneQt:enableKestrel"],
                out enableKestrel);
        }

        IHostBuilder hostBuilder =
            Host.CreateDefaultBuilder().ConfigureAppConfiguration((context, builder) =>
            {
                builder.AddEnvironmentVariables("Brightwave");
                // The user options file is added after the environment variables, so its keys
                // override those with the same name.
                builder.AddDelimitedFileUserOptions(configurationSubFolder, "user-settings.config");
            });

        if (enableKestrel)
        {
            hostBuilder.ConfigureWebHostDefaults(webHost => { webHost.UseKestrel().UseStartup<WebHostStartup>(); });
        }

        // This listener samples every activity from every source with AllData, so traces are
        // recorded even without another listener attached.
        ActivitySource.AddActivityListener(new ActivityListener()
        {
            ShouldListenTo = _ => true,
            Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllData
        });

        _host = hostBuilder.UseContentRoot(AppContext.BaseDirectory)
            .ConfigureServices(ConfigureServices)
            .ConfigureSerilog(baseApplicationFolder, "toolbar-client-log.txt")
            .ConfigureOpenTelemetryTracing()
            .Build();

        ServiceProvider = _host.Services;
    }

    /// <summary>
    /// Registration order matters only for the last step: local system connection implementations
    /// are added after the built-in services, and the no-op fallback is added only when none
    /// registered ILocalSystemConnection.
    /// </summary>
    private static void ConfigureServices(HostBuilderContext context, IServiceCollection services)
    {
        services.AddCoreUseCases()
            .AddRegistrationServices()
            .AddLegal()
            .AddInstantMessaging()
            .AddEvents()
            .AddBackgroundWidgetRetrieval()
            .AddBackgroundNotifications()
            .AddAuditing()
            .AddUserInterface()
            .AddUserOptions((IConfigurationRoot)context.Configuration)
            .AddIdentityAgent()
            .AddDiagnosticCheckInstances()
            .AddToolbarServer()
            .AddApplicationServices(x => context.Configuration.GetSection(UserInterfaceSettings.ConfigurationKey).Bind(x))
            .AddLocalSystemContracts(x => context.Configuration.GetSection(JwtAccessTokenSettings.ConfigurationKey).Bind(x))
            .AddBackgroundMessageDownload(context.Configuration
                .GetSection(BackgroundMessagesConfiguration.ConfigurationKey)
                .Bind)
            .AddBackgroundInstantMessageDownload(context.Configuration.GetSection(InstantMessagingConfiguration.ConfigurationKey).Bind);

        RegisterImplementationsOfLocalSystemConnectionContract(services, context.Configuration);
    }

    /// <summary>
    /// async void is required by the override; an exception after the first await is not returned
    /// to a caller and surfaces on the dispatcher.
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        var window = ServiceProvider.GetRequiredService<MainWindow>()!;
        var singleInstanceManager = new SingleInstanceManager();
        // A later launch is passed to this instance, which restores the window from minimised and
        // brings it to the front on the UI thread.
        singleInstanceManager.SubsequentLoad += (_, _) =>
            Dispatcher.Invoke(() =>
            {
                if (window.WindowState == WindowState.Minimized)
                {
                    window.WindowState = WindowState.Normal;
                }

                window.Activate();
            });

        // Runs before any switch is handled, so register, unregister and auto-run also go through
        // the single-instance check.
        singleInstanceManager.EnsureFirstInstance(this);

        if (IsUnregister(e.Args))
        {
            var registrationService = ServiceProvider.GetRequiredService<IRegistrationService>();
            await registrationService.RemoveRegistrationAsync(CancellationToken.None);

            Console.WriteLine("conneQt toolbar has been unregistered successfully.");
            Shutdown();
            return;
        }

        if (IsRegistration(e.Args))
        {
            await RegisterAsync(e.Args, CancellationToken.None);

            Shutdown();
            return;
        }

        // Auto-run on an unregistered machine exits quietly instead of showing the window and the
        // registration prompt.
        if (IsAutoRun(e.Args))
        {
            var registrationService = ServiceProvider.GetRequiredService<IRegistrationService>();

            var isRegistered = await registrationService.IsRegisteredAsync(CancellationToken.None);
            if (!isRegistered)
            {
                Shutdown();
                return;
            }
        }

        await _host.StartAsync();

        // Needs the host started, since it reads version and machine credentials from services.
        await Metadata.ApplyAsync(ServiceProvider);

        window.Show();
        // Runs after the window is shown, so a registration prompt can have the main window as its
        // owner.
        await CheckRegistration(e.Args, CancellationToken.None);
    }

    private static void RegisterImplementationsOfLocalSystemConnectionContract(IServiceCollection services, IConfiguration configuration)
    {
        // Only assemblies already loaded whose full name starts with "Ixtarex" are scanned; the
        // typeof references in the static constructor make sure the Altatec and Tpp assemblies are
        // among them.
        var assembliesInTheApplicationFolder = AppDomain.CurrentDomain.GetAssemblies()
            .Where(assembly => assembly.GetName().FullName.StartsWith(nameof(Ixtarex)));

        foreach (var type in assembliesInTheApplicationFolder
                     .SelectMany(SafeRetrieveTypesFromAssembly)
                     .Where(type => typeof(IRegisterLocalSystemConnection).IsAssignableFrom(type) &&
                                           type is { IsAbstract: false, IsInterface: false }).ToArray())
        {
            // Each implementation needs a public parameterless constructor; an instance that does
            // not cast is skipped.
            if (!(Activator.CreateInstance(type) is IRegisterLocalSystemConnection register))
            {
                continue;
            }

            register.Register(services, configuration);
        }

        if (services.All(x => x.ServiceType != typeof(ILocalSystemConnection)))
        {
            services.AddSingleton<ILocalSystemConnection, NoOpLocalSystemConnectionImpl>();
        }
    }

    /// <summary>
    /// Returns the text after "/key=", or null when the switch is absent. For "/key1=ab" and key
    /// "key1" the result is "ab"; "/key1=" gives an empty string, not null.
    /// </summary>
    private static string ReadArgument(string[] args, string key)
    {
        var value = args.FirstOrDefault(x => x.StartsWith($"/{key}="));
        return value?[$"/{key}=".Length ..];
    }

    /// <summary>
    /// Only the first argument is checked, with case ignored, so "/AUTO" matches but "/x /auto"
    /// does not.
    /// </summary>
    private static bool IsAutoRun(ICollection<string> args) =>
        string.Equals(args.FirstOrDefault(), "/auto", StringComparison.OrdinalIgnoreCase);

    private static bool IsUnregister(ICollection<string> args) =>
        string.Equals(args.FirstOrDefault(), "/unregister", StringComparison.OrdinalIgnoreCase);

    private static bool IsRegistration(ICollection<string> args) =>
        string.Equals(args.FirstOrDefault(), "/register", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// args are not passed to IsRegisteredAsync.
    /// </summary>
    internal static async Task CheckRegistration(string[] args, CancellationToken cancellationToken)
    {
        var registrationService = ServiceProvider.GetRequiredService<IRegistrationService>();
        var isRegistered = await registrationService.IsRegisteredAsync(cancellationToken);

        if (isRegistered)
        {
            return;
        }

        var mediator = ServiceProvider.GetRequiredService<IMediator>();
        await mediator.Publish(new RegistrationRequiredEvent(), cancellationToken);
    }

    private static async Task RegisterAsync(string[] args, CancellationToken cancellationToken)
    {
        var key1 = ReadArgument(args, "key1");
        var key2 = ReadArgument(args, "key2");
        var organisationCode = ReadArgument(args, "organisationCode");

        // Every missing switch is reported before returning, so one run lists all that are absent.
        if (key1 == null)
        {
            await Console.Out.WriteLineAsync("/key1=<key1> is required");
        }

        if (key2 == null)
        {
            await Console.Out.WriteLineAsync("/key2=<key2> is required");
        }

        if (organisationCode == null)
        {
            await Console.Out.WriteLineAsync("/organisationCode=<organisationCode> is required");
        }

        if (key1 == null || key2 == null || organisationCode == null)
        {
            return;
        }

        var request = new RegistrationRequest()
        {
            Key1 = key1,
            Key2 = key2,
            OrganisationCode = organisationCode
        };

        var registerUseCase = ServiceProvider.GetRequiredService<RegisterUseCase>();
        var result = await registerUseCase.RegisterAsync(request, cancellationToken);
        if (result.IsFailure)
        {
            await Console.Out.WriteLineAsync(result.Error);
        }
    }

    private static void EnsureDirectoryExists(string path)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
    }

    /// <summary>
    /// Returns the loadable types of a partly broken assembly and an empty array on any other
    /// failure, so one bad assembly does not stop the scan.
    /// </summary>
    private static Type[] SafeRetrieveTypesFromAssembly(Assembly assembly)
    {
        // Can throw ReflectionTypeLoadException if assembly cannot be found - which can happen dynamically or otherwise,
        // this implementation will provide a guarantee that out of bad assembly references, useful types will still be retrieved.
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            return ex.Types.Where(t => t != null).ToArray()!;
        }
        catch
        {
            return Array.Empty<Type>();
        }
    }
}
