/*
 * Extension methods that register the program's services into a Microsoft dependency injection
 * container, one group per method: storage, updates, document import, use cases, background
 * downloads, auditing, WPF windows and view models, messaging, MediatR handlers and toast
 * notifications. Nothing is built while registering, because factory lambdas run only when a
 * service is first resolved. Some factories reach across groups: the credential store from
 * AddRegistrationServices needs the UserDataDirectory from AddApplicationServices, so both must be
 * added before that store resolves. IServerCommunications and IOptions<ServerConfiguration> are
 * resolved here but are registered by none of these methods.
 */
using System;
using System.IO.Abstractions;
using System.Linq;
using System.Windows;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NodaTime;
using Ixtarex.Msi.Update.Client;
using Ixtarex.Toolbar.Client.Registration;
using Ixtarex.Toolbar.Client.Registration.Storage;
using Ixtarex.Toolbar.Client.Registration.Web;
using Ixtarex.Toolbar.Client.Services.Diagnostics;
using Ixtarex.Toolbar.Client.Services.Server;
using Ixtarex.Toolbar.Client.Services.Versioning;
using Ixtarex.Toolbar.Client.Services.Widgets;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.Services;
using Ixtarex.Toolbar.Client.UserInterface.Services.BackgroundNotifications;
using Ixtarex.Toolbar.Client.UserInterface.Services.InstantMessaging;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript;
using Ixtarex.Toolbar.Client.UserInterface.Services.Messages;
using Ixtarex.Toolbar.Client.UserInterface.Services.Widgets;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs.PreApprovedMessaging;
using Ixtarex.Toolbar.Client.UserInterface.Views;
using Ixtarex.Toolbar.Client.UserInterface.Views.Dialogs;
using Ixtarex.Toolbar.Client.UserInterface.Views.Dialogs.PreApprovedMessaging;
using Ixtarex.Toolbar.Client.UseCases.Diagnostics;
using Ixtarex.Toolbar.Client.UseCases.FindLocalPatient;
using Ixtarex.Toolbar.Client.UseCases.GetActivePatientRecord;
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;
using Ixtarex.Toolbar.Client.UseCases.Login;
using Ixtarex.Toolbar.Client.UseCases.RejectDocument;
using Ixtarex.Toolbar.Client.UseCases.Registration;
using Ixtarex.Toolbar.Client.UseCases.SelectWidget;
using Ixtarex.Toolbar.Client.Services.ImportDocument;

namespace Ixtarex.Toolbar.Client.UserInterface;

public static class ServicesRegistration
{
    /// <summary>
    ///     Builds up the graph of application services, configuring the user interface
    ///     settings with the specified callback.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public static IServiceCollection AddApplicationServices(this IServiceCollection services,
        Action<UserInterfaceSettings> callback)
    {
        // The callback runs when IOptions<UserInterfaceSettings> is first resolved, such as by the
        // UserDataDirectory factory below, and it starts from the property defaults in
        // UserInterfaceSettings.
        services.Configure(callback);

        // Shared Local File System
        services.TryAddSingleton<IFileSystem, FileSystem>();

        // Stores data for logged in user
        services.TryAddSingleton<IUserDataStore, LocalJsonFileUserStoredData>();

        // Shared UI Message box functionality
        services.AddSingleton<MessageBoxWrapper>();
        services.AddSingleton<UserMessages>();

        // Clock for timestamps
        services.TryAddSingleton<IClock>(_ => SystemClock.Instance);

        // Widget loader and Web Host
        services.AddSingleton<IProvideLoadedWidgetHostWindowViewModels, DefaultWidgetHostWindowViewModelProvider>();

        // Version Checking
        services.AddApplicationVersionServices();
        // The base URL is read once, when the checker is first built, because IOptions caches its
        // Value; later configuration changes do not reach this instance.
        services.AddSingleton<ICheckForUpdates>(sp => new UpdateChecker(sp.GetRequiredService<IOptions<ServerConfiguration>>().Value.BaseUrl));
        services.AddSingleton<IPackageRunner, PackageRunner>();
        services.AddSingleton<ClientUpdateService>();

        // Javascript callbacks
        services.AddJavascriptInteropServices();

        // Store logged in user
        services.AddSingleton<LoggedInUserStore>();
        // Forwarding to the concrete registration makes the interface and LoggedInUserStore
        // resolve to the same instance; mapping the interface to the type directly would create a
        // second, separate store.
        services.AddSingleton<ILoggedInUserStore>(sp => sp.GetRequiredService<LoggedInUserStore>());

        // Attachment file handling
        services.AddSingleton<IPrepareDocumentForImport>(sp => new PrepareMessageAttachmentsOnLocalDisk(
            sp.GetRequiredService<IServerCommunications>(),
            sp.GetRequiredService<IFileSystem>().DirectoryInfo.New(Syroot.Windows.IO.KnownFolders.InternetCache.Path),
            new Logger<PrepareMessageAttachmentsOnLocalDisk>(sp.GetRequiredService<ILoggerFactory>())));

        // This is a second, separate PrepareMessageAttachmentsOnLocalDisk instance with its own
        // logger, not the one behind IPrepareDocumentForImport, though both use the Internet cache
        // folder.
        services.AddSingleton<IPrepareDocumentForAutomaticImport>(sp => new PrepareMessageAttachmentsOnLocalDisk(
            sp.GetRequiredService<IServerCommunications>(),
            sp.GetRequiredService<IFileSystem>().DirectoryInfo.New(Syroot.Windows.IO.KnownFolders.InternetCache.Path),
            new Logger<PrepareMessageAttachmentsOnLocalDisk>(sp.GetRequiredService<ILoggerFactory>())));

        // Resolving UserDataDirectory can create folders on disk. For example, with the defaults
        // (force create true, name "UserData") and a parent that does not exist, the parent is
        // created first and then parent\UserData; with force create false, either missing folder
        // throws instead.
        services.AddSingleton(sp =>
        {
            var settings = sp.GetRequiredService<IOptions<UserInterfaceSettings>>().Value;
            var fileSystem = sp.GetRequiredService<IFileSystem>();
            var forceCreate = settings.UserDataDirectoryForceCreate;
            var parentPath = settings.UserDataDirectoryParent;
            var parentDirInfo = fileSystem.DirectoryInfo.New(parentPath);

            // This throws only when the parent is missing and creation is turned off; with the
            // default of true it falls through to creation.
            if (!parentDirInfo.Exists && !forceCreate)
                throw new InvalidOperationException(
                    $"Unable to locate a working directory named {parentPath}, please check the configuration " +
                    $"settings and ensure {nameof(UserInterfaceSettings.UserDataDirectoryParent)} points to a known directory");

            // Directory.CreateDirectory also creates any missing ancestors of the parent path.
            if (!parentDirInfo.Exists) parentDirInfo = fileSystem.Directory.CreateDirectory(parentPath);

            var userDataDirectoryName = settings.UserDataDirectoryName;
            // The name match ignores case, so "userdata" on disk satisfies "UserData";
            // SingleOrDefault throws if more than one subdirectory matches.
            var existingDir = parentDirInfo.EnumerateDirectories().SingleOrDefault(x =>
                string.Equals(userDataDirectoryName, x.Name, StringComparison.OrdinalIgnoreCase));

            if (existingDir == null && !forceCreate)
                throw new InvalidOperationException(
                    $"Unable to locate a folder named '{userDataDirectoryName}' within the current working folder {parentPath} and configuration settings " +
                    "prohibit the application from creating the folder. This can be caused by an installation issue and you may need to re-install or " +
                    "repair the Toolbar installation.");

            // CreateSubdirectory is reached only when force create is true, because the check
            // above already threw otherwise.
            if (existingDir == null) existingDir = parentDirInfo.CreateSubdirectory(userDataDirectoryName);

            return new UserDataDirectory(existingDir);
        });

        return services;
    }

    /// <summary>
    /// The credential store below depends on UserDataDirectory, so AddApplicationServices must also
    /// be called before IStoreMachineCredentials is resolved; the order of the two calls does not
    /// matter.
    /// </summary>
    public static IServiceCollection AddRegistrationServices(this IServiceCollection services)
    {
        // Registration Service
        if (services == null) throw new ArgumentNullException(nameof(services));

        services.TryAddSingleton<IFileSystem, FileSystem>();
        services.AddSingleton<RegistrationWebClient>();

        services.AddSingleton<IRegistrationService, RegistrationService>();
        // The encrypting key store keeps its data under the user data directory, so that folder
        // must exist or be creatable when this store is first resolved.
        services.AddSingleton<IStoreMachineCredentials>(sp =>
        {
            var logger = sp.GetRequiredService<ILogger<EncryptingKeyStore>>();
            return new EncryptingKeyStore(sp.GetRequiredService<UserDataDirectory>().DirectoryInfo, logger);
        });

        return services;
    }

    public static IServiceCollection AddCoreUseCases(this IServiceCollection services)
    {
        // Add use cases
        services.AddSingleton<LoginUseCase>();

        // Each of these four lines maps one interface to UpdateMessageStatusService, and each
        // interface gets its own singleton instance; any state is not shared between them.
        services.AddSingleton<IReportDocumentImportSuccess, UpdateMessageStatusService>();
        services.AddSingleton<IReportDocumentAutomaticImportSuccess, UpdateMessageStatusService>();

        services.AddSingleton<IReportDocumentRejection, UpdateMessageStatusService>();
        services.AddSingleton<IReportAutomaticDocumentImportRejection, UpdateMessageStatusService>();

        // Signal Widget
        services.AddSingleton<SelectWidgetUseCase>();
        // Binds the section named by ConfigurationKey; the decorator below reads it through
        // IOptionsMonitor, so reloaded configuration reaches it without a restart.
        services.AddOptions<WidgetDataTransferConfiguration>()
            .BindConfiguration(WidgetDataTransferConfiguration.ConfigurationKey);

        services.AddSingleton<IDisplayThirdPartySystem, DisplayThirdPartySystemAsWebContent>();
        services.AddSingleton<IDisplayWebContentForWidgets, WidgetHostWindowService>();
        services.AddSingleton<ConfirmTransferOfSubjectDataUsingMessageBox>();
        // Consumers of IConfirmTransferOfSubjectData get the decorator, which wraps the
        // message-box confirmation; that inner object is also registered on its own, so both
        // resolve the same singleton.
        services.AddSingleton<IConfirmTransferOfSubjectData>(sp =>
        {
            var inner = sp.GetRequiredService<ConfirmTransferOfSubjectDataUsingMessageBox>();
            var widgetConfigurationSettings = sp.GetRequiredService<IOptionsMonitor<WidgetDataTransferConfiguration>>();
            var logger = sp.GetRequiredService<ILogger<ConfirmTransferOfSubjectDataUsingConfigurationDecorator>>();
            return new ConfirmTransferOfSubjectDataUsingConfigurationDecorator(inner, widgetConfigurationSettings,
                logger);
        });
        services.AddSingleton<SelectWidgetUseCaseFailureReasonHandler>();

        // Core Functionality
        services.AddSingleton<ImportDocumentUseCase>();
        services.AddSingleton<AutomaticImportDocumentUseCase>();
        services.AddSingleton<RejectDocumentUseCase>();

        // Patient retrieval
        services.AddSingleton<FindLocalPatientUseCase>();
        services.AddSingleton<GetActivePatientRecordUseCase>();

        // Local file system
        services.AddSingleton<IFileSystem, FileSystem>();

        services.AddSingleton<RegisterUseCase>();

        // Pre-Approved Messaging
        services.AddSingleton<QueryThirdPartyApplicationsUseCase>();

        services.AddSingleton<RequestCodeUseCase>();
        services.AddSingleton<RevokePermissionUseCase>();

        // Diagnostics Report
        services.AddSingleton<DiagnosticsUseCase>();

        return services;
    }

    public static IServiceCollection AddBackgroundMessageDownload(this IServiceCollection services,
        Action<BackgroundMessagesConfiguration> callback)
    {
        // The callback is applied when BackgroundMessagesConfiguration options are first resolved,
        // typically by the hosted service at start.
        services.Configure(callback);

        // One MessageStore instance is shared by the background download and anything else that
        // resolves it.
        services.AddSingleton<MessageStore>();

        // The host starts this service when the host starts and stops it at shutdown; it is not
        // started by being resolved.
        services.AddHostedService<BackgroundMessageDownload>();
        return services;
    }

    public static IServiceCollection AddBackgroundInstantMessageDownload(this IServiceCollection services,
        Action<InstantMessagingConfiguration> callback)
    {
        services.Configure(callback);
        services.AddHostedService<BackgroundInstantMessageDownloadService>();
        return services;
    }

    public static IServiceCollection AddAuditing(this IServiceCollection services)
    {
        services.AddSingleton<Integration.Auditing.IAuditEventService, Integration.Auditing.AuditEventService>();
        return services;
    }

    public static IServiceCollection AddUserInterface(this IServiceCollection services)
    {
        // Main Application UI Stuff
        services.AddSingleton(_ => Application.Current);

        services.AddSingleton<UserInterfaceHelper>();

        // Login Window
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
        // Transient view models are rebuilt on each resolve, so a dialog opened twice starts with
        // fresh state; the singletons above keep their state for the life of the container.
        services.AddTransient<DocumentPreviewDialogViewModel>();
        services.AddTransient<UserOptionsWindowViewModel>();

        services.AddTransient<BrowserHostViewModel>();

        services.AddTransient<AboutDialogViewModel>();
        services.AddTransient<DiagnosticsViewModel>();
        services.AddTransient<SelectLocalSystemProviderDialogViewModel>();

        // Each resolve creates a new window, which matters because a closed WPF Window cannot be
        // shown again.
        services.AddTransient<EulaWindow>();
        services.AddTransient<DocumentListDialog>();
        services.AddTransient<UserOptionsWindow>();
        services.AddTransient<PreApprovedMessagesDialog>();
        services.AddTransient<DiagnosticsDialog>();
        services.AddTransient<SelectLocalSystemProviderDialog>();
        services.AddTransient<AboutDialog>();

        // Toolbar Window
        services.AddSingleton<ToolbarWindow>();

        // Registration Window
        services.AddSingleton<RegistrationWindow>();

        // Main Window
        services.AddSingleton<MainWindow>();

        // User Details Dialog
        services.AddSingleton<UserDetailsDialog>();

        return services;
    }

    public static IServiceCollection AddInstantMessaging(this IServiceCollection services)
    {
        services.AddOptions<InstantMessagingConfiguration>()
            .BindConfiguration(InstantMessagingConfiguration.ConfigurationKey);

        // The three preapproved-messaging interfaces each get their own
        // PreApprovedMessagingService instance rather than one shared object.
        services.AddSingleton<ICreateCodeForPreApprovedMessaging,
            Client.Services.PreApprovedMessaging.PreApprovedMessagingService>();
        services.AddSingleton<IQueryForApplicationsPermittedToUsePreApprovedMessaging,
            Client.Services.PreApprovedMessaging.PreApprovedMessagingService>();
        services.AddSingleton<IRevokePermissionForPreApprovedMessaging,
            Client.Services.PreApprovedMessaging.PreApprovedMessagingService>();

        return services;
    }

    public static IServiceCollection AddEvents(this IServiceCollection services)
    {
        // Register the Mediator service(s)
        services.AddMediatR(x =>
        {
            // MediatR finds handlers only in these three assemblies; a handler placed in any other
            // assembly is not registered.
            x.RegisterServicesFromAssemblies(typeof(ServicesRegistration).Assembly,
                                             typeof(BackgroundWidgetRetrieval).Assembly,
                                             typeof(Toolbar.Client.Events.UserLoginEvent).Assembly);
        });
        return services;
    }

    public static IServiceCollection AddBackgroundNotifications(this IServiceCollection services)
    {
        services.AddSingleton<IDisplayNotificationsToUsers, WpfToastDisplayNotifications>();
        // Binds the toast settings from the section named by their ConfigurationKey.
        services.AddOptions<WpfToastDisplayNotificationsSettings>()
            .BindConfiguration(WpfToastDisplayNotificationsSettings.ConfigurationKey);
        return services;
    }
}
