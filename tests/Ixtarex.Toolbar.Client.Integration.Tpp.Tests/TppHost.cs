/*
 * Builds the client's services with TPP registered through TppSystmOnePasRegistration. They run
 * against a SystmOne server loaded from SystmOneData and a toolbar server app, both on port 0,
 * with a temp directory for registration data. Short cache and polling intervals make desktop
 * changes show within fractions of a second. Tests reach services through Get, log in through
 * LogInAsync, and wait on Published through WaitForAsync. NotificationRecorder fills Published
 * with subject-change and session-ended notifications. StartAsync can register the machine with
 * fixed keys before returning. DisposeAsync stops the host before disposing the servers it talks
 * to.
 */
using System.Collections.Concurrent;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Events;
using Ixtarex.Toolbar.Client.Integration.Auditing;
using Ixtarex.Toolbar.Client.Integration.Authentication;
using Ixtarex.Toolbar.Client.Integration.Events;
using Ixtarex.Tests.Shared;
using Ixtarex.Toolbar.Client.Registration;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using SystmOne;
using ToolbarServer;

namespace Ixtarex.Toolbar.Client.Integration.Tpp.Tests;

/// <summary>
/// The program's services as App.xaml.cs composes them (the parts' Add* methods and 012's registrations of
/// 004/007/008 types), with TPP registered through TppSystmOnePasRegistration, pointed at a SystmOne stand-in
/// and the toolbar server stand-in, both started here on free ports.
/// </summary>
internal sealed class TppHost : IAsyncDisposable
{
    /// <summary>
    /// Holds the registration files written through AddRegistrationServices; deleted recursively on
    /// dispose.
    /// </summary>
    private readonly DirectoryInfo _directory;

    private TppHost(SystmOneServer systmOne, WebApplication server, IHost host, DirectoryInfo directory)
    {
        SystmOne = systmOne;
        Server = server;
        Host = host;
        _directory = directory;
    }

    public SystmOneServer SystmOne { get; }
    public WebApplication Server { get; }
    /// <summary>
    /// The audit events read from the toolbar server's own state, not the client's.
    /// </summary>
    public IEnumerable<string> AuditEvents => Server.Services.GetRequiredService<ServerState>().AuditEvents;
    public IHost Host { get; }
    public ConcurrentQueue<INotification> Published => Host.Services.GetRequiredService<NotificationRecorder>().Published;

    public T Get<T>() where T : notnull => Host.Services.GetRequiredService<T>();

    public static async Task<TppHost> StartAsync(bool registered = true)
    {
        // Port 0 lets the server take a free port, which systmOne.Port then reports for the client
        // configuration.
        var systmOne = SystmOneServer.Start(0, SystmOneData.Load());
        var server = ToolbarServerApp.Build("http://127.0.0.1:0");
        await server.StartAsync();
        var directory = Directory.CreateTempSubdirectory("tpp-tests-");

        // DisableDefaults leaves only the in-memory values below as configuration, so no
        // environment variables or settings files leak in.
        var builder = new HostApplicationBuilder(new HostApplicationBuilderSettings { DisableDefaults = true });
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["conneQt:tpp:ClientPort"] = systmOne.Port.ToString(),
            ["conneQt:tpp:CacheLifetime"] = "00:00:00.1",
            ["conneQt:tpp:SelectedPatientPollingInterval"] = "00:00:00.2",
            ["conneQt:localUserPolling:PollingFrequency"] = "00:00:00.2",
        });
        var services = builder.Services;
        // The trailing slash lets relative API paths append to the server address instead of
        // replacing its last segment.
        services.AddRegistrationServices(directory.FullName, new Uri(server.Urls.First() + "/"));
        // Scanning the assembly of UserLoginEvent finds that assembly's handlers.
        // NotificationRecorder is nested here, so it is registered by hand below.
        services.AddMediatR(x => x.RegisterServicesFromAssemblies(typeof(UserLoginEvent).Assembly));
        services.AddSingleton<IUserDataStore, MemoryUserDataStore>();
        services.AddSingleton<LoggedInUserStore>();
        services.AddSingleton<ILoggedInUserStore>(sp => sp.GetRequiredService<LoggedInUserStore>());
        services.AddSingleton<IAuditEventService, AuditEventService>();
        services.AddLocalSystemContracts(x => builder.Configuration.GetSection(JwtAccessTokenSettings.ConfigurationKey).Bind(x));
        ((IRegisterLocalSystemConnection)new TppSystmOnePasRegistration()).Register(services, builder.Configuration);

        services.AddSingleton<NotificationRecorder>();
        // Both handler registrations resolve the one recorder, so Published holds both kinds of
        // notification in the order they were published.
        services.AddSingleton<INotificationHandler<SubjectContextChangedEvent>>(sp => sp.GetRequiredService<NotificationRecorder>());
        services.AddSingleton<INotificationHandler<LocalSystemUserSessionEnded>>(sp => sp.GetRequiredService<NotificationRecorder>());

        var host = new TppHost(systmOne, server, builder.Build(), directory);
        if (registered)
        {
            var keys = new RegistrationRequest { Key1 = "RIVER-1111", Key2 = "RIVER-2222", OrganisationCode = "A81001" };
            Assert.True((await host.Get<IRegistrationService>().RegisterAsync(keys, CancellationToken.None)).IsSuccess);
        }

        return host;
    }

    /// <summary>Logs the desktop user in to the toolbar, as the login use case does.</summary>
    public async Task<ToolbarUserPrincipal> LogInAsync()
    {
        var identity = await Get<IGetCurrentLocalSystemUser>().GetLocalSystemUserAsync(CancellationToken.None);
        // The first .Value unwraps the lookup result and the second the Maybe user; a failed
        // lookup throws here.
        return Get<ILoggedInUserStore>().LogInLocalUser(identity.Value.Value);
    }

    /// <summary>Waits until a notification of the type has been published and matches.</summary>
    public async Task<T> WaitForAsync<T>(Func<T, bool>? match = null)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        while (true)
        {
            // Each pass scans the whole queue, so notifications published before the call also
            // match. A null match accepts any notification of the type.
            if (Published.OfType<T>().FirstOrDefault(x => match?.Invoke(x) ?? true) is { } found)
            {
                return found;
            }

            // Once the 30 s token fires, Task.Delay throws TaskCanceledException, which ends the
            // loop.
            await Task.Delay(100, timeout.Token);
        }
    }

    public async ValueTask DisposeAsync()
    {
        // The host is stopped before the servers are disposed, so its polling does not call
        // servers that are already gone.
        await Host.StopAsync();
        Host.Dispose();
        await SystmOne.DisposeAsync();
        await Server.DisposeAsync();
        _directory.Delete(true);
    }


    private sealed class NotificationRecorder :
        INotificationHandler<SubjectContextChangedEvent>,
        INotificationHandler<LocalSystemUserSessionEnded>
    {
        public ConcurrentQueue<INotification> Published { get; } = new();

        public Task Handle(SubjectContextChangedEvent notification, CancellationToken cancellationToken) => Record(notification);

        public Task Handle(LocalSystemUserSessionEnded notification, CancellationToken cancellationToken) => Record(notification);

        private Task Record(INotification notification)
        {
            Published.Enqueue(notification);
            return Task.CompletedTask;
        }
    }
}
