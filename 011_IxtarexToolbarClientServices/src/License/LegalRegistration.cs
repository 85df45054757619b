/*
 * Registers EndUserLicenseService as the singleton IEndUserLicenseService, throwing
 * ArgumentNullException when the collection is null.
 */
using Microsoft.Extensions.DependencyInjection;
using Ixtarex.Toolbar.Client.UseCases.Login;

namespace Ixtarex.Toolbar.Client.Services.License;

public static class LegalRegistration
{
    public static IServiceCollection AddLegal(this IServiceCollection services)
    {
        if (services == null) throw new ArgumentNullException("services");
        services.AddSingleton<IEndUserLicenseService, EndUserLicenseService>();
        return services;
    }
}
