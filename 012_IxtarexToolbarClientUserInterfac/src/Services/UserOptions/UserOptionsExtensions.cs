/*
 * Registers the configuration root and a single UserOptionsService behind both the query and
 * update interfaces, and binds UserOptionsSettings from its configuration section.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Ardalis.GuardClauses;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.UserOptions;

public static class UserOptionsExtensions
{
    public static IServiceCollection AddUserOptions(this IServiceCollection services, IConfigurationRoot configurationRoot)
    {
        Guard.Against.Null(services);
        Guard.Against.Null(configurationRoot);

        // TryAdd keeps any configuration root that is already registered.
        services.TryAddSingleton(configurationRoot);

        services.AddSingleton<UserOptionsService>();

        // Both interfaces resolve the same instance, so updates are visible to queries.
        services.AddSingleton<IQueryUserOptions>(sp => sp.GetRequiredService<UserOptionsService>());
        services.AddSingleton<IUpdateUserOptions>(sp => sp.GetRequiredService<UserOptionsService>());

        // Bind user options as typed application settings for injection as options.
        services.AddOptions<UserOptionsSettings>()
            .BindConfiguration(UserOptionsSettings.ConfigurationKey);

        return services;
    }
}
