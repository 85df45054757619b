using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Ixtarex.Toolbar.Client.Services.Versioning;

public static class ApplicationVersionRegistration
{
    /// <summary>
    /// Called by both the server registration and the user interface, so it adds nothing that is
    /// already there.
    /// </summary>
    public static IServiceCollection AddApplicationVersionServices(this IServiceCollection services)
    {
        services.TryAddSingleton<IVersionInformationService, VersionInformationService>();
        services.TryAddTransient<ApplicationVersionHttpDelegatingHandler>();
        return services;
    }
}
