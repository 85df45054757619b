/*
 * Builds the client program's whole generic host as the app does, but without WPF. It points at a
 * toolbar server started in-process and, optionally, a desktop clinical-system server, both on
 * free ports, with logs and user data under a temp folder. Window events, toasts, widget windows
 * and data-transfer questions all land in one Recorded singleton, which tests read through
 * Windows. StartAsync builds the host and starts it only when asked. DisposeAsync stops the host,
 * closes the servers and deletes the folder. Tests in this assembly run one at a time.
 */
using Ixtarex.Tests.Shared;
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration;
using Ixtarex.Toolbar.Client.Registration;
using Ixtarex.Toolbar.Client.Integration.Altatec;
using Ixtarex.Toolbar.Client.Integration.Authentication;
using Ixtarex.Toolbar.Client.Integration.Tpp;
using Ixtarex.Toolbar.Client.Services.Diagnostics;
using Ixtarex.Toolbar.Client.Services.IdentityAgent;
using Ixtarex.Toolbar.Client.Services.License;
using Ixtarex.Toolbar.Client.Services.Server;
using Ixtarex.Toolbar.Client.Services.Versioning;
using Ixtarex.Toolbar.Client.Services.Widgets;
using Ixtarex.Toolbar.Client.UseCases.Login;
using Ixtarex.Toolbar.Client.UseCases.Registration;
using Ixtarex.Toolbar.Client.UseCases.SelectWidget;
using Ixtarex.Toolbar.Client.UserInterface.Events;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.Services;
using Ixtarex.Toolbar.Client.UserInterface.Services.BackgroundNotifications;
using Ixtarex.Toolbar.Client.UserInterface.Services.InstantMessaging;
using Ixtarex.Toolbar.Client.UserInterface.Services.Messages;
using Ixtarex.Toolbar.Client.UserInterface.Services.UserOptions;
using Ixtarex.Toolbar.Client.UserInterface.Services.Widgets;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs.PreApprovedMessaging;
using Ixtarex.Toolbar.Client.UserInterface.WebHost;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SystmOne;
using ToolbarServer;

// Every host shares the program's user data store file (a fixed path in the local application data folder).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixtarex.Toolbar.Client.UserInterface.Tests;

/// <summary>
/// The program's host as App.xaml.cs builds it (configuration sources, optional Kestrel, Serilog, tracing,
/// ConfigureServices with every Add* in the same order and AppStartup's local system connections), pointed at
/// the toolbar server stand-in (and, with systmOne, the SystmOne stand-in, selected as the local system) and a
/// temporary folder. WPF can't load here, so: AddUserInterface is mirrored without its windows and
/// Application; the window navigation handlers, toasts and widget windows are recorded instead; the UI-thread
/// helper runs callbacks inline. <paramref name="configure"/> runs last, to replace more.
/// </summary>
public sealed class ProgramHost : IAsyncDisposable
{
    private ProgramHost(WebApplication server, SystmOneServer? systmOne, IHost host, string folder)
    {
        Server = server;
        SystmOne = systmOne;
        Host = host;
        Folder = folder;
    }

    public WebApplication Server { get; }
    /// <summary>
    /// Reads the toolbar server's own state from the server's container, not the client's.
    /// </summary>
    public ServerState ServerState => Server.Services.GetRequiredService<ServerState>();
    public SystmOneServer? SystmOne { get; }
    public IHost Host { get; }
    public IServiceProvider Services => Host.Services;
    public string Folder { get; }

    /// <summary>The events that would open, show or close windows, in order.</summary>
    public Recorded Windows => Get<Recorded>();

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>
    /// Builds the program's host; <paramref name="start"/> also starts it (hosted services, Kestrel) as
    /// OnStartup does after the switches.
    /// </summary>
    public static async Task<ProgramHost> StartAsync(bool systmOne = false, bool start = false,
        IDictionary<string, string?>? settings = null, Action<IServiceCollection>? configure = null)
    {
        _ = new[] { typeof(AltatecConfiguration), typeof(TppConfiguration) }; // as App's static constructor
        var server = ToolbarServerApp.Build("http://127.0.0.1:0");
        await server.StartAsync();
        // Port 0 here too. The chosen port goes into the tpp ClientPort setting, which is null
        // when there is no desktop server.
        var systmOneServer = systmOne ? SystmOneServer.Start(0, SystmOneData.Load()) : null;
        var folder = Directory.CreateTempSubdirectory("program-tests").FullName;
        var configurationFolder = Directory.CreateDirectory(Path.Combine(folder, "Configuration")).FullName;

        // The user data directory and logs live under the temp folder. The tpp cache lifetime is a
        // tenth of a second, so cached desktop reads expire quickly during tests.
        var values = new Dictionary<string, string?>
        {
            ["conneQt:Server:BaseUrl"] = server.Urls.First() + "/",
            ["conneQt:Server:RetryCount"] = "0",
            ["conneQt:userInterface:UserDataDirectoryParent"] = folder,
            ["conneQt:tpp:ClientPort"] = systmOneServer?.Port.ToString(),
            ["conneQt:tpp:CacheLifetime"] = "00:00:00.1",
        };
        // Caller settings override the defaults key by key. A null value overwrites a default as
        // well.
        foreach (var (key, value) in settings ?? new Dictionary<string, string?>()) values[key] = value;

        // In place of the environment variables with the Brightwave prefix.
        var hostBuilder = Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder().ConfigureAppConfiguration((_, builder) =>
        {
            builder.AddInMemoryCollection(values);
            // The user-settings file is added after the in-memory values, so any key it sets takes
            // precedence.
            builder.AddDelimitedFileUserOptions(configurationFolder, "user-settings.config");
        });
        // Kestrel is added only when the enableKestrel setting parses as true. It then binds a
        // free loopback port through the host's "urls" setting.
        if (bool.TryParse(values.GetValueOrDefault("conneQt:enableKestrel"), out var kestrel) && kestrel)
        {
            hostBuilder.ConfigureHostConfiguration(x => x.AddInMemoryCollection([new("urls", "http://127.0.0.1:0")]))
                .ConfigureWebHostDefaults(webHost => webHost.UseKestrel().UseStartup<WebHostStartup>());
        }

        var host = hostBuilder.UseContentRoot(AppContext.BaseDirectory)
            .ConfigureServices((context, services) =>
            {
                // configure runs after the window replacements, so a test can override any
                // registration, including the recorders.
                ConfigureServices(context, services);
                ReplaceWindows(services);
                configure?.Invoke(services);
            })
            .ConfigureSerilog(folder, "toolbar-client-log.txt")
            .ConfigureOpenTelemetryTracing()
            .Build();

        var program = new ProgramHost(server, systmOneServer, host, folder);
        if (systmOneServer != null)
        {
            // Single requires exactly one TPP connection among the registered local system
            // connections.
            var tpp = program.Get<IEnumerable<ILocalSystemConnection>>().OfType<TppLocalSystemConnection>().Single();
            // Storing its name selects the TPP connection as the local system before the host
            // starts or any service reads the choice.
            program.Get<IUserDataStore>().SetValue("LocalSystemConnectionName", tpp.GetLocalSystemStringName());
        }

        if (start) await host.StartAsync();
        return program;
    }

    /// <summary>App.ConfigureServices, call for call; only AddUserInterface is mirrored (see below).</summary>
    private static void ConfigureServices(HostBuilderContext context, IServiceCollection services)
    {
        services.AddCoreUseCases()
            .AddRegistrationServices()
            .AddLegal()
            .AddInstantMessaging();
        AddEvents(services);
        services.AddBackgroundWidgetRetrieval()
            .AddBackgroundNotifications();
        services.AddAuditing();
        AddUserInterface(services);
        services.AddUserOptions((IConfigurationRoot)context.Configuration)
            .AddIdentityAgent()
            .AddDiagnosticCheckInstances()
            .AddToolbarServer()
            .AddApplicationServices(x => context.Configuration.GetSection(UserInterfaceSettings.ConfigurationKey).Bind(x))
            .AddLocalSystemContracts(x => context.Configuration.GetSection(JwtAccessTokenSettings.ConfigurationKey).Bind(x))
            .AddBackgroundMessageDownload(context.Configuration
                .GetSection(BackgroundMessagesConfiguration.ConfigurationKey)
                .Bind)
            .AddBackgroundInstantMessageDownload(context.Configuration.GetSection(InstantMessagingConfiguration.ConfigurationKey).Bind);

        // Registers the local system connections from configuration; these are what the selection
        // above looks for.
        AppStartup.RegisterImplementationsOfLocalSystemConnectionContract(services, context.Configuration);
    }

    /// <summary>
    /// ServicesRegistration.AddEvents, whose MediatR scan of 012 stops at the types that derive from WPF types:
    /// 012's loadable handlers are registered as the scan would.
    /// </summary>
    private static void AddEvents(IServiceCollection services)
    {
        services.AddMediatR(x => x.RegisterServicesFromAssemblies(typeof(BackgroundWidgetRetrieval).Assembly, typeof(Toolbar.Client.Events.UserLoginEvent).Assembly));
        // Registers by hand every concrete, closed type whose interfaces include these handler
        // shapes, with one transient entry per interface. For example, a class that handles two
        // notification types gets two entries. Abstract, interface and open generic types are
        // skipped because the container cannot build them.
        Type[] handlers = [typeof(INotificationHandler<>), typeof(IRequestHandler<>), typeof(IRequestHandler<,>)];
        foreach (var type in AppStartup.SafeRetrieveTypesFromAssembly(typeof(ServicesRegistration).Assembly)
                     .Where(x => x is { IsAbstract: false, IsInterface: false, ContainsGenericParameters: false }))
        foreach (var handler in type.GetInterfaces().Where(x => x.IsGenericType && handlers.Contains(x.GetGenericTypeDefinition())))
            services.AddTransient(handler, type);
    }

    /// <summary>
    /// ServicesRegistration.AddUserInterface without Application.Current and the windows (naming those types
    /// loads WPF).
    /// </summary>
    private static void AddUserInterface(IServiceCollection services)
    {
        // Singletons keep one instance per host, so a test that resolves a view model twice sees
        // the state the first call left behind.
        services.AddSingleton<UserInterfaceHelper>();
        services.AddSingleton<LogInUserControlViewModel>();
        services.AddSingleton<DocumentListDialogViewModel>();
        services.AddSingleton<RegistrationViewModel>();
        services.AddSingleton<ToolbarWindowViewModel>();
        services.AddSingleton<UserDetailsDialogViewModel>();
        services.AddSingleton<EulaWindowViewModel>();
        services.AddSingleton<PreApprovedMessagesDialogViewModel>();
        services.AddSingleton<PreApprovedMessageSelectionViewModel>();
        services.AddSingleton<PreApprovedMessageCodeViewModel>();
        services.AddSingleton<ApprovedThirdPartyApplicationsListControlViewModel>();
        services.AddSingleton<ApplicationVersionLabelViewModel>();
        services.AddSingleton<MainWindowViewModel>();
        // These are transient, so each resolve gets a new instance.
        services.AddTransient<DocumentPreviewDialogViewModel>();
        services.AddTransient<UserOptionsWindowViewModel>();
        services.AddTransient<BrowserHostViewModel>();
        services.AddTransient<AboutDialogViewModel>();
        services.AddTransient<DiagnosticsViewModel>();
        services.AddTransient<SelectLocalSystemProviderDialogViewModel>();
    }

    /// <summary>The events WindowNavigationManager (a type that can't load here) opens windows on.</summary>
    private static readonly Type[] WindowEvents =
    [
        typeof(Toolbar.Client.Events.UserLoginEvent), typeof(Toolbar.Client.Events.UserLogoutEvent), typeof(LicenseAgreementRequiredEvent),
        typeof(MessageListRequestedEvent), typeof(ToolbarWidgetSelectedEvent), typeof(MessageSelectedForPreviewEvent),
        typeof(PreApprovedMessagesShowEvent), typeof(RegistrationRequiredEvent), typeof(ToolbarRegisteredEvent),
        typeof(UserDetailsRequestedEvent), typeof(UserOptionsConfigurationSelectedEvent), typeof(OrganisationPreferencesShowEvent),
        typeof(AboutToolbarShowEvent), typeof(DiagnosticsRequestedEvent), typeof(LocalSystemSelectionRequestedEvent),
    ];

    private static void ReplaceWindows(IServiceCollection services)
    {
        services.AddSingleton<Recorded>();
        // Adds a recording handler for each window event next to any other handlers, so the
        // recording does not replace the program's own handling of the event.
        foreach (var type in WindowEvents)
            services.AddTransient(typeof(INotificationHandler<>).MakeGenericType(type), typeof(RecordEvent<>).MakeGenericType(type));

        // Replace removes the first existing registration of the service type and adds this one in
        // its place.
        services.Replace(ServiceDescriptor.Singleton<UserInterfaceHelper, InlineUserInterfaceHelper>());
        services.Replace(ServiceDescriptor.Singleton<IDisplayNotificationsToUsers, RecordToast>());
        services.Replace(ServiceDescriptor.Singleton<IDisplayWebContentForWidgets, RecordWidgetWindow>());
        // AddCoreUseCases' decorator, around the user's answer in place of the message box.
        services.Replace(ServiceDescriptor.Singleton<IConfirmTransferOfSubjectData>(sp => new ConfirmTransferOfSubjectDataUsingConfigurationDecorator(
            new AskUser(sp.GetRequiredService<Recorded>()), sp.GetRequiredService<IOptionsMonitor<WidgetDataTransferConfiguration>>(),
            sp.GetRequiredService<ILogger<ConfirmTransferOfSubjectDataUsingConfigurationDecorator>>())));
    }

    /// <summary>
    /// The defaults register the same organisation the desktop user belongs to in the TPP tests.
    /// </summary>
    public Task<Result> RegisterAsync(string organisation = "A81001", string key1 = "RIVER-1111", string key2 = "RIVER-2222") =>
        Services.RegisterAsync(organisation, key1, key2);

    /// <summary>
    /// Registers, then logs the local system's user (SystmOne's, so start with systmOne) in through
    /// LoginUseCase, accepting the licence agreement as the user does.
    /// </summary>
    public Task<ToolbarUserPrincipal> LoginAsync() => Services.LoginAsync();

    public async ValueTask DisposeAsync()
    {
        // An InvalidOperationException from stopping is ignored so that the rest of the teardown
        // still runs.
        try { await Host.StopAsync(); } catch (InvalidOperationException) { }
        Host.Dispose();
        if (SystmOne != null) await SystmOne.DisposeAsync();
        await Server.DisposeAsync();
        // An IOException while deleting the folder is ignored, and the folder is left behind.
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }

    /// <summary>What the program would have put on screen: window events, toasts, widget pages.</summary>
    public sealed class Recorded
    {
        /// <summary>
        /// Recording handlers write these lists through Add, under a lock on this instance.
        /// </summary>
        public List<INotification> Events { get; } = [];
        public List<UserNotification> Toasts { get; } = [];
        public List<(Widget Widget, Uri LaunchUri, Maybe<LocalPatientInstance> Patient)> Widgets { get; } = [];
        public List<Widget> DataTransferQuestions { get; } = [];
        /// <summary>The user's answer when asked to confirm a patient-data transfer.</summary>
        public bool ConfirmDataTransfer { get; set; } = true;

        /// <summary>
        /// Returns a copy taken under the lock, so the caller can iterate while handlers keep
        /// adding.
        /// </summary>
        public T[] Of<T>() { lock (this) return Events.OfType<T>().ToArray(); }
        internal void Add(Action add) { lock (this) add(); }
    }

    private sealed class RecordEvent<T>(Recorded recorded) : INotificationHandler<T> where T : INotification
    {
        public Task Handle(T notification, CancellationToken cancellationToken)
        {
            recorded.Add(() => recorded.Events.Add(notification));
            return Task.CompletedTask;
        }
    }

    private sealed class RecordToast(Recorded recorded) : IDisplayNotificationsToUsers
    {
        public Task DisplayNotificationAsync(UserNotification notification, CancellationToken cancellationToken)
        {
            recorded.Add(() => recorded.Toasts.Add(notification));
            return Task.CompletedTask;
        }
    }

    private sealed class RecordWidgetWindow(Recorded recorded) : IDisplayWebContentForWidgets
    {
        public Task DisplayAsync(ToolbarUserPrincipal user, Uri launchUri, Widget widget, Maybe<LocalPatientInstance> localSubjectDetails, CancellationToken cancellationToken)
        {
            recorded.Add(() => recorded.Widgets.Add((widget, launchUri, localSubjectDetails)));
            return Task.CompletedTask;
        }
    }

    private sealed class AskUser(Recorded recorded) : IConfirmTransferOfSubjectData
    {
        public Task<bool> ConfirmSubjectDataTransferAsync(ToolbarUserPrincipal user, LocalPatientInstance subject, Widget widget, CancellationToken cancellationToken)
        {
            recorded.Add(() => recorded.DataTransferQuestions.Add(widget));
            // Records which widget was asked about and returns the answer set at that moment.
            return Task.FromResult(recorded.ConfirmDataTransfer);
        }
    }

    private sealed class InlineUserInterfaceHelper : UserInterfaceHelper
    {
        /// <summary>
        /// Runs the callback at once on the calling thread, so UI work finishes before the caller
        /// continues.
        /// </summary>
        public override void ExecuteOnUserInterfaceThread(Action callback) => callback();
    }
}
