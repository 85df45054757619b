/*
 * Registers the widget store, the credential filter, the server proxy and the widget service as
 * singletons, and adds the periodic retrieval hosted service. Its options are bound to the widgets
 * section, and any key missing from configuration keeps the class default.
 */
namespace Ixtarex.Toolbar.Client.Services.Widgets;

using Microsoft.Extensions.DependencyInjection;

public static class WidgetExtensionMethods
{
    public static IServiceCollection AddBackgroundWidgetRetrieval(this IServiceCollection services)
    {
        services.AddSingleton<WidgetStore>();
        services.AddSingleton<IFilterDownloadedWidgets, WidgetCredentialBasedFilter>();
        services.AddSingleton<IWidgetServerCommunicationsProxy, WidgetServerCommunicationsProxy>();
        services.AddSingleton<IWidgetService, WidgetService>();
        
        services.AddHostedService<BackgroundWidgetRetrieval>();
        services.AddOptions<BackgroundWidgetRetrievalConfiguration>().BindConfiguration(BackgroundWidgetRetrievalConfiguration.ConfigurationKey);
        
        return services;
    }
}
