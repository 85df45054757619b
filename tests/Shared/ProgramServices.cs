using System.IO.Abstractions;
using Ixtarex.Toolbar.Client;
using Ixtarex.Toolbar.Client.Registration;
using Ixtarex.Toolbar.Client.Registration.Storage;
using Ixtarex.Toolbar.Client.Registration.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Ixtarex.Tests.Shared;

public static class ProgramServices
{
    /// <summary>
    /// The registration services as the program joins them: 012 ServicesRegistration.AddRegistrationServices
    /// (a WPF project, so its lines are mirrored here), with the user data folder of AddApplicationServices
    /// and the default HTTP client's base URL of 011 AddToolbarServer.
    /// </summary>
    public static IServiceCollection AddRegistrationServices(this IServiceCollection services, string userDataDirectory, Uri serverBaseUrl)
    {
        services.AddLogging();
        services.AddHttpClient(Options.DefaultName, client => client.BaseAddress = serverBaseUrl);
        services.AddSingleton(sp => new UserDataDirectory(sp.GetRequiredService<IFileSystem>().DirectoryInfo.New(userDataDirectory)));

        services.TryAddSingleton<IFileSystem, FileSystem>();
        services.AddSingleton<RegistrationWebClient>();
        services.AddSingleton<IRegistrationService, RegistrationService>();
        services.AddSingleton<IStoreMachineCredentials>(sp => new EncryptingKeyStore(
            sp.GetRequiredService<UserDataDirectory>().DirectoryInfo, sp.GetRequiredService<ILogger<EncryptingKeyStore>>()));
        return services;
    }
}
