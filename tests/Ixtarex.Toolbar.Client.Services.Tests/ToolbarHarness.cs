/*
 * Builds the client's non-UI services in one container, joined as the program's registration
 * methods join them. They point at a toolbar server started in-process on a free loopback port,
 * keep keys and the attachment cache in a fresh temp folder, and use a fake clinical system. Tests
 * resolve services through Get and log in through LoginAsync. DisposeAsync releases the container,
 * then the server, then the folder.
 */
using Ixtarex.Tests.Shared;
using System.IO.Abstractions;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Events;
using Ixtarex.Toolbar.Client.Integration;
using Ixtarex.Toolbar.Client.Integration.AccessCredentials;
using Ixtarex.Toolbar.Client.Integration.Authentication;
using Ixtarex.Toolbar.Client.Registration;
using Ixtarex.Toolbar.Client.Registration.Storage;
using Ixtarex.Toolbar.Client.Registration.Web;
using Ixtarex.Toolbar.Client.Services.ImportDocument;
using Ixtarex.Toolbar.Client.Services.License;
using Ixtarex.Toolbar.Client.Services.Server;
using Ixtarex.Toolbar.Client.Services.Widgets;
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;
using Ixtarex.Toolbar.Client.UseCases.Login;
using Ixtarex.Toolbar.Client.UseCases.Registration;
using Ixtarex.Toolbar.Client.UseCases.SelectWidget;
using ToolbarServer;

namespace Ixtarex.Toolbar.Client.Services.Tests;

/// <summary>
/// The toolbar server stand-in on a free loopback port, and the client's services joined as the program
/// joins them: 011's and 008's Add* methods, plus the few lines of 012's Add* methods (WPF code that tests
/// cannot reference) for the parts these jobs use. The local clinical system is a fake.
/// </summary>
public sealed class ToolbarHarness : IAsyncDisposable
{
    /// <summary>
    /// Held only so that DisposeAsync can stop the server.
    /// </summary>
    private readonly WebApplication _server;

    private ToolbarHarness(WebApplication server, ServiceProvider services, string folder)
    {
        _server = server;
        Services = services;
        Folder = folder;
    }

    public ServiceProvider Services { get; }

    public string Folder { get; }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public static async Task<ToolbarHarness> StartAsync()
    {
        // Port 0 lets the OS choose a free port. The real address can be read from Urls only after
        // StartAsync.
        var server = ToolbarServerApp.Build("http://127.0.0.1:0");
        await server.StartAsync();
        // A new temp folder per harness, so key stores and caches never carry over between tests.
        var folder = Directory.CreateTempSubdirectory("toolbar-tests").FullName;
        Directory.CreateDirectory(Path.Combine(folder, "keys"));
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["conneQt:Server:BaseUrl"] = server.Urls.First() + "/",
            ["conneQt:Server:RetryCount"] = "0",
        }).Build();

        // AddLocalSystemContracts binds its JWT settings from the configuration section named by
        // JwtAccessTokenSettings.
        var services = new ServiceCollection()
            .AddLogging()
            .AddSingleton<IConfiguration>(configuration)
            .AddLegal()
            .AddBackgroundWidgetRetrieval()
            .AddToolbarServer()
            .AddLocalSystemContracts(x => configuration.GetSection(JwtAccessTokenSettings.ConfigurationKey).Bind(x));

        // From 012 AddEvents, AddRegistrationServices, AddCoreUseCases, AddApplicationServices.
        services.AddMediatR(x => x.RegisterServicesFromAssemblies(typeof(BackgroundWidgetRetrieval).Assembly, typeof(UserLoginEvent).Assembly));
        services.AddSingleton<IFileSystem, FileSystem>();
        services.AddSingleton<RegistrationWebClient>();
        services.AddSingleton<IRegistrationService, RegistrationService>();
        // Machine credentials live in this harness's keys folder, so every harness starts
        // unregistered.
        services.AddSingleton<IStoreMachineCredentials>(sp => new EncryptingKeyStore(
            sp.GetRequiredService<IFileSystem>().DirectoryInfo.New(Path.Combine(folder, "keys")), sp.GetRequiredService<ILogger<EncryptingKeyStore>>()));
        // One LoggedInUserStore instance sits behind both the class and the interface, so login
        // state is shared.
        services.AddSingleton<LoggedInUserStore>();
        services.AddSingleton<ILoggedInUserStore>(sp => sp.GetRequiredService<LoggedInUserStore>());
        services.AddSingleton<LoginUseCase>();
        services.AddSingleton<RegisterUseCase>();
        // Downloaded attachments go to a cache subfolder of the harness folder.
        services.AddSingleton<IPrepareDocumentForImport>(sp => new PrepareMessageAttachmentsOnLocalDisk(
            sp.GetRequiredService<IServerCommunications>(),
            sp.GetRequiredService<IFileSystem>().DirectoryInfo.New(Path.Combine(folder, "cache")),
            sp.GetRequiredService<ILogger<PrepareMessageAttachmentsOnLocalDisk>>()));

        // Desktop stand-ins.
        services.AddSingleton<IUserDataStore, MemoryUserDataStore>();
        // FakeClinicalSystem is registered only as ILocalSystemConnection here.
        services.AddSingleton<ILocalSystemConnection, FakeClinicalSystem>();

        return new ToolbarHarness(server, services.BuildServiceProvider(), folder);
    }

    /// <summary>Registers, then logs the clinical system's user in through the licence agreement.</summary>
    public Task<ToolbarUserPrincipal> LoginAsync() => Services.LoginAsync();

    public async ValueTask DisposeAsync()
    {
        // The container is released before the server it talks to, and the folder is deleted last,
        // recursively.
        await Services.DisposeAsync();
        await _server.DisposeAsync();
        Directory.Delete(Folder, true);
    }
}

/// <summary>The clinical system on the desktop: one user, one open patient, credentials from the server.</summary>
public class FakeClinicalSystem(ISystemAccessCredentialsService credentials)
    : ILocalSystemConnection, IGetCurrentLocalSystemUser, IGetCurrentSubjectData, IVerifySupportedSystemSupplier
{
    /// <summary>
    /// A single static patient. It is returned by every GetCurrentSubjectAsync call and published
    /// directly by ServicesJobTests, and its NHS number is its only external identifier.
    /// </summary>
    public static readonly LocalPatientInstance Patient = new(new LocalPatientInstanceId("P-77", "Local"))
    {
        FirstName = new FirstName("Ada"),
        LastName = new LastName("Lovelace"),
        DateOfBirth = new DateOfBirth(new DateOnly(1980, 12, 10)),
        ExternalIdentifiers = [new ExternalPatientIdentifier("9434765919", ExternalPatientIdentifierType.NhsNumber)],
    };

    public string GetLocalSystemStringName() => "TPP";

    /// <summary>
    /// Always succeeds with the same user and organisation, with no network call.
    /// </summary>
    public Task<FaultableQueryResult<LocalSystemUserIdentity>> GetLocalSystemUserAsync(CancellationToken cancellationToken) =>
        Task.FromResult(FaultableQueryResult<LocalSystemUserIdentity>.Success(new LocalSystemUserIdentity(
            new LocalSystemUser(new UserName("jsmith"), new Organisation(
                new OrganisationId("A81001", new OrganisationIdType(OrganisationIdType.OdsOrganisationId)), new OrganisationName("Riverside Surgery")))
            {
                FirstName = new FirstName("Jo"),
                LastName = new LastName("Smith"),
            })));

    /// <summary>
    /// Ignores the principal and context and always returns Patient.
    /// </summary>
    public Task<FaultableQueryResult<LocalPatientInstance>> GetCurrentSubjectAsync(ToolbarUserPrincipal principalUser, ThirdPartyContext thirdPartyContext, CancellationToken cancellationToken) =>
        Task.FromResult(FaultableQueryResult<LocalPatientInstance>.Success(Patient));

    /// <summary>
    /// The supplier counts as supported only if the server returns credentials for this third party
    /// under the "TPP" integration system.
    /// </summary>
    public async Task<bool> VerifySupportedSystemSupplierAsync(ThirdPartyContext thirdPartyContext, CancellationToken cancellationToken) =>
        (await credentials.GetSystemAccessCredentialsAsync<object>(new IntegrationSystem("TPP"), thirdPartyContext, cancellationToken)).Value.HasValue;
}
