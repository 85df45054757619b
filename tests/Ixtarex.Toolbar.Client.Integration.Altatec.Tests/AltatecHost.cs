using Ixtarex.Tests.Shared;
using System.Collections.Concurrent;
using EM_PACC;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Events;
using Ixtarex.Toolbar.Client.Integration.Auditing;
using Ixtarex.Toolbar.Client.Integration.Authentication;
using Ixtarex.Toolbar.Client.Integration.Events;
using Ixtarex.Toolbar.Client.Registration;
using Ixtarex.Toolbar.Client.Registration.Storage;
using Ixtarex.Toolbar.Client.Registration.Web;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Services.Server;
using ToolbarServer;
using TransactionIM;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixtarex.Toolbar.Client.Integration.Altatec.Tests;

/// <summary>
/// The program's ALTATEC services, joined as the program joins them (AltatecPasRegistration and the
/// Add* methods of the parts it needs, and the few lines of 012's that tests cannot reference), against
/// the toolbar server, EM_PACC and TransactionIM stand-ins. One per test: the desktop data is a fresh copy
/// (the desktop writes its open record and lock to it) and the pipe has a name of its own; the toolbar
/// server is shared.
/// </summary>
public sealed class AltatecHost : IAsyncDisposable
{
    private readonly TransactionImServer? _pipeServer;
    private readonly string _folder = Directory.CreateTempSubdirectory("altatec-tests").FullName;

    private static readonly Lazy<Task<string>> ToolbarServerUrl = new(async () =>
    {
        var server = ToolbarServerApp.Build("http://127.0.0.1:0");
        await server.StartAsync();
        return server.Urls.First() + "/";
    });

    private AltatecHost(bool pipe, string? desktopFile, Dictionary<string, string?> settings, string serverUrl)
    {
        File.Copy(desktopFile ?? "desktop.xml", DesktopFile = Path.Combine(_folder, "desktop.xml"));
        Desktop = AltatecDesktop.Shared = AltatecDesktop.Load(DesktopFile);
        if (pipe) _pipeServer = new TransactionImServer(PipeName, Desktop);

        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["conneQt:altatec:DatabaseName"] = "ALTATEC_TEST",
            ["conneQt:altatec:PipeName"] = PipeName,
            ["conneQt:altatec:Timeout"] = "00:00:05",
            ["conneQt:jwtAccessToken:IssuerName"] = "https://dalrirel.io",
            ["conneQt:Server:BaseUrl"] = serverUrl,
            ["conneQt:Server:RetryCount"] = "0",
        }.Concat(settings).ToDictionary()).Build();

        var services = new ServiceCollection()
            .AddLogging(x => x.SetMinimumLevel(LogLevel.Warning))
            .AddSingleton<IConfiguration>(configuration)
            .AddSingleton<Recorded>()
            .AddMediatR(x => x.RegisterServicesFromAssemblyContaining<AltatecHost>())
            .AddToolbarServer()
            .AddLocalSystemContracts(x => configuration.GetSection(JwtAccessTokenSettings.ConfigurationKey).Bind(x))
            .AddSingleton<RegistrationWebClient>()
            .AddSingleton<IRegistrationService, RegistrationService>()
            .AddSingleton<IStoreMachineCredentials>(sp => new EncryptingKeyStore(new System.IO.Abstractions.FileSystem().DirectoryInfo.New(_folder), sp.GetRequiredService<ILogger<EncryptingKeyStore>>()))
            .AddSingleton<IAuditEventService, AuditEventService>()
            .AddSingleton<LoggedInUserStore>()
            .AddSingleton<ILoggedInUserStore>(sp => sp.GetRequiredService<LoggedInUserStore>())
            .AddSingleton<IUserDataStore, MemoryUserDataStore>();
        new AltatecPasRegistration().Register(services, configuration);
        // Not disposed: disposing the proxy closes the pipe, whose handler publishes through the provider.
        Services = services.BuildServiceProvider();
    }

    public AltatecDesktop Desktop { get; }
    public string DesktopFile { get; }
    public string PipeName { get; } = $@"\\.\pipe\altatec-tests-{Guid.NewGuid():N}";
    public IServiceProvider Services { get; }
    public Recorded Recorded => Services.GetRequiredService<Recorded>();
    /// <summary>The selected local system, as the program's capabilities reach it (the first one registered).</summary>
    public LocalSystemConnectionProxy Connection => Services.GetRequiredService<LocalSystemConnectionProxy>();

    /// <param name="register">Registers this machine with the toolbar server first.</param>
    /// <param name="pipe">Starts the TransactionIM pipe server.</param>
    /// <param name="desktopFile">Desktop data other than the EM_PACC stand-in's own.</param>
    public static async Task<AltatecHost> StartAsync(bool register = true, bool pipe = true, string? desktopFile = null, Dictionary<string, string?>? settings = null)
    {
        var host = new AltatecHost(pipe, desktopFile, settings ?? [], await ToolbarServerUrl.Value);
        if (register)
        {
            var registered = await host.Services.GetRequiredService<IRegistrationService>().RegisterAsync(
                new RegistrationRequest { Key1 = "RIVER-1111", Key2 = "RIVER-2222", OrganisationCode = "A81001" }, CancellationToken.None);
            Assert.True(registered.IsSuccess, registered.IsFailure ? registered.Error : null);
        }
        return host;
    }

    /// <summary>Looks up the ALTATEC user (which subscribes to the pipe) and logs them in to the toolbar.</summary>
    public async Task<ToolbarUserPrincipal> LogInAsync()
    {
        var user = await Connection.GetLocalSystemUserAsync(CancellationToken.None);
        Assert.True(user.IsSuccess, user.Error);
        return Services.GetRequiredService<LoggedInUserStore>().LogInLocalUser(user.Value.Value);
    }

    public async ValueTask DisposeAsync()
    {
        if (_pipeServer is not null) await _pipeServer.DisposeAsync();
        Directory.Delete(_folder, true);
    }
}

/// <summary>The user's saved settings (012 keeps them in a file).</summary>

/// <summary>The notifications the program published, in order.</summary>
public sealed class Recorded
{
    private readonly BlockingCollection<object> _events = new();

    public void Add(object notification) => _events.Add(notification);

    /// <summary>The next notification of type T, skipping others; null when none comes in time.</summary>
    public T? Next<T>(int milliseconds = 5000) where T : class
    {
        var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
        while (_events.TryTake(out var item, Math.Max(0, (int)(until - DateTime.UtcNow).TotalMilliseconds)))
        {
            if (item is T found) return found;
        }
        return null;
    }
}

public sealed class RecordingHandler(Recorded recorded) :
    INotificationHandler<SubjectContextChangedEvent>, INotificationHandler<LocalSystemUserSessionEnded>
{
    public Task Handle(SubjectContextChangedEvent notification, CancellationToken cancellationToken) => Record(notification);
    public Task Handle(LocalSystemUserSessionEnded notification, CancellationToken cancellationToken) => Record(notification);

    private Task Record(object notification)
    {
        recorded.Add(notification);
        return Task.CompletedTask;
    }
}
