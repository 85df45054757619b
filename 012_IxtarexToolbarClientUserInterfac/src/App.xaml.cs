/*
 * Sets up a generic host before the WPF application starts and then drives start-up through it.
 * The constructor builds the host's configuration from prefixed environment variables and a
 * user-settings file under local application data, with an optional Kestrel web host, and
 * publishes the host's services as the static ServiceProvider. OnStartup resolves the main window
 * and enforces a single instance. It then handles command-line switches, starts the host, loads
 * the metadata and shows the window. Last, it offers an update and checks registration, and it
 * exits early if a switch was handled or an update began installing.
 */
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
using Ixtarex.Msi.Update.Client;
using Ixtarex.Toolbar.Client.UserInterface.Views.Dialogs;

namespace Ixtarex.Toolbar.Client.UserInterface;

public partial class App : Application
{
    /// <summary>
    /// Kept so OnStartup can start the host later; services are resolved through ServiceProvider
    /// before StartAsync runs, so resolution never waits for hosted services.
    /// </summary>
    private readonly IHost _host;

    /// <summary>
    /// Set from the constructor; the start-up steps and the views resolve through it, so they must
    /// not run before an App instance exists.
    /// </summary>
    public static IServiceProvider ServiceProvider { get; private set; }

    public static AppMetadata Metadata { get; }

    /// <summary>
    /// Runs once per process before any App instance, so Metadata exists even before the host and
    /// its services do.
    /// </summary>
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
        // the path returned can be combined and created below.
        var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
        var baseApplicationFolder = Path.Combine(folder, "Brightwave", "Toolbar");
        var configurationSubFolder = Path.Combine(baseApplicationFolder, "Configuration");

        // Created before the host is built, because the settings source added below is given this
        // folder.
        EnsureDirectoryExists(configurationSubFolder);

        // A short-lived default host is built only to read the Kestrel switch. The choice changes
        // how the real builder is set up, so it has to be known before that builder exists; the
        // using block disposes it at once.
        var enableKestrel = false;
        using (var environmentOnlyHost = Host.CreateDefaultBuilder().ConfigureAppConfiguration(
                builder => { builder.AddEnvironmentVariables("Brightwave"); })
            .Build())
        {
            // A missing key gives null and an unparsable value fails TryParse; both leave
            // enableKestrel false, so Kestrel is off unless the value parses as true.
            _ = bool.TryParse(environmentOnlyHost.Services.GetRequiredService<IConfiguration>()["conneQt:enableKestrel"],
                out enableKestrel);
        }

        IHostBuilder hostBuilder =
            Host.CreateDefaultBuilder().ConfigureAppConfiguration((context, builder) =>
            {
                builder.AddEnvironmentVariables("Brightwave");
                // Added after the environment variables, so a key set in both places takes the
                // user-settings value, since later configuration sources win.
                builder.AddDelimitedFileUserOptions(configurationSubFolder, "user-settings.config");
            });

        if (enableKestrel)
        {
            // The web host and its WebHostStartup pipeline exist only when the switch above parsed
            // as true.
            hostBuilder.ConfigureWebHostDefaults(webHost => { webHost.UseKestrel().UseStartup<WebHostStartup>(); });
        }

        // The listener accepts every ActivitySource and samples all data. Without any listener,
        // StartActivity returns null and no trace activities would be recorded.
        ActivitySource.AddActivityListener(new ActivityListener()
        {
            ShouldListenTo = _ => true,
            Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllData
        });

        // The content root is the install folder rather than the working directory, so default
        // file configuration is read from beside the executable; the log file goes into the base
        // application folder.
        _host = hostBuilder.UseContentRoot(AppContext.BaseDirectory)
            .ConfigureServices(ConfigureServices)
            .ConfigureSerilog(baseApplicationFolder, "toolbar-client-log.txt")
            .ConfigureOpenTelemetryTracing()
            .Build();

        // Assigned only after Build, so ServiceProvider stays null until an App has been
        // constructed.
        ServiceProvider = _host.Services;
    }

    /// <summary>
    /// The option delegates bind their sections from context.Configuration, the combined
    /// environment and user-settings configuration built in the constructor, so user-settings
    /// values reach these settings.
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

        // Runs after the extension chain, so its registrations are added on top of the ones made
        // above.
        AppStartup.RegisterImplementationsOfLocalSystemConnectionContract(services, context.Configuration);
    }

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Resolved before the single-instance check so that the SubsequentLoad handler can capture
        // this window.
        var window = ServiceProvider.GetRequiredService<MainWindow>()!;
        var singleInstanceManager = new SingleInstanceManager();
        // Goes through Dispatcher.Invoke so the window is only touched on the UI thread, whatever
        // thread raises the event.
        singleInstanceManager.SubsequentLoad += (_, _) =>
            Dispatcher.Invoke(() =>
            {
                // A minimized window is restored first so that activating it brings it into view.
                if (window.WindowState == WindowState.Minimized)
                {
                    window.WindowState = WindowState.Normal;
                }

                window.Activate();
            });

        singleInstanceManager.EnsureFirstInstance(this);

        // Switches are handled before the host starts; a true result ends the process without
        // starting the host or showing the window.
        if (await AppStartup.HandleSwitchesAsync(e.Args, ServiceProvider))
        {
            Shutdown();
            return;
        }

        // Hosted background services begin here, after any switch has been handled.
        await _host.StartAsync();

        // Version and credentials are loaded after the host has started, before the window is
        // shown.
        await Metadata.ApplyAsync(ServiceProvider);

        window.Show();
        // A newer version is offered once the window is shown, so the prompt can have the main window
        // as its owner; once it is installing, this one exits.
        if (await UpdateAsync())
        {
            Shutdown();
            return;
        }

        // Reached only when no update was started, so the registration check always follows a
        // declined, failed or absent update.
        await AppStartup.CheckRegistration(ServiceProvider, e.Args, CancellationToken.None);
    }

    /// <summary>
    /// Returns true only when an update install reports it started. No update, a "No" answer, or a
    /// caught download error all return false, and start-up continues.
    /// </summary>
    private static async Task<bool> UpdateAsync()
    {
        const string title = "conneQt Toolbar";
        var updateService = ServiceProvider.GetRequiredService<ClientUpdateService>();
        var messageBox = ServiceProvider.GetRequiredService<MessageBoxWrapper>();
        var update = await updateService.CheckForUpdateAsync(CancellationToken.None);
        // The || short-circuits, so the prompt appears only when CheckForUpdateAsync found an
        // update.
        if (update == null || messageBox.ShowYesNoDialog(new ShowMessageBoxOptions(UserInterface.Properties.Resources.ClientUpdate_UpdateAvailablePrompt, title)) == YesNoMessageBoxResponse.No)
        {
            return false;
        }

        try
        {
            // The dialog downloads the package into the stream and closes when it is done.
            var started = await updateService.InstallAsync(update, stream =>
            {
                // The dialog gets the package location, the target stream and a five-minute limit.
                new DownloadingUpdateDialog(update.Location, stream, TimeSpan.FromMinutes(5)).ShowDialog();
                return Task.CompletedTask;
            });
            // The success message is shown whenever InstallAsync returns without throwing, and the
            // method then returns whatever it reported.
            messageBox.ShowMessageBox(new ShowMessageBoxOptions(UserInterface.Properties.Resources.ClientUpdate_PackageDownloadSuccess, title));
            return started;
        }
        catch (Exception ex) when (ex is PackageValidationException or IOException)
        {
            messageBox.ShowMessageBox(new ShowMessageBoxOptions(UserInterface.Properties.Resources.ClientUpdate_PackageDownloadError, title));
            return false;
        }
    }

    private static void EnsureDirectoryExists(string path)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
    }
}
