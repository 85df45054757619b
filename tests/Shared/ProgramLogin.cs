using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Registration;
using Ixtarex.Toolbar.Client.UseCases.Login;
using Ixtarex.Toolbar.Client.UseCases.Registration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Ixtarex.Tests.Shared;

/// <summary>Registration and login through the program's use cases, against the toolbar server stand-in.</summary>
public static class ProgramLogin
{
    /// <summary>Registers this machine with the keys of an organisation in the stand-in's data file.</summary>
    public static Task<Result> RegisterAsync(this IServiceProvider services, string organisation = "A81001", string key1 = "RIVER-1111", string key2 = "RIVER-2222") =>
        services.GetRequiredService<RegisterUseCase>().RegisterAsync(new RegistrationRequest { Key1 = key1, Key2 = key2, OrganisationCode = organisation }, CancellationToken.None);

    /// <summary>Registers, then logs the local system's user in through LoginUseCase, accepting the licence agreement as the user does.</summary>
    public static async Task<ToolbarUserPrincipal> LoginAsync(this IServiceProvider services)
    {
        Assert.True((await services.RegisterAsync()).IsSuccess);
        var login = services.GetRequiredService<LoginUseCase>();
        var identity = (await login.GetUserAsync(CancellationToken.None)).Value;
        var licence = (await login.QueryLicenseStatusAsync(identity, CancellationToken.None)).Value;
        licence = (await login.AcceptLicenseAsync(identity, licence, CancellationToken.None)).Value;
        await login.LoginAsync(identity, licence, CancellationToken.None);
        return services.GetRequiredService<ILoggedInUserStore>().GetUserPrincipal().Value;
    }
}
