/*
 * Registers the services behind background user polling: one shared LocalUserCheckService
 * instance, and UserPollingOptions bound from the configuration section named by
 * UserPollingOptions.ConfigurationKey.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NodaTime;

namespace Ixtarex.Toolbar.Client.Integration.BackgroundUserPolling
{
    public static class BackgroundUserPollingExtensions
    {
        public static IServiceCollection AddBackgroundUserPollingSupportingServices(this IServiceCollection services)
        {
            services.AddSingleton<LocalUserCheckService>();
            services.AddOptions<UserPollingOptions>().BindConfiguration(UserPollingOptions.ConfigurationKey);
            return services;
        }
    }
}
