/*
 * Registers the widget JavaScript messaging services as singletons and binds the widget JavaScript
 * options to their configuration section. It also registers each concrete class in this assembly
 * that implements the authenticated-request handler interface under that interface.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Authentication;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Encryption;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Handlers;
using System.Linq;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript;

public static class ServiceRegistrationExtensions
{
    public static IServiceCollection AddJavascriptInteropServices(this IServiceCollection services)
    {
        services.AddSingleton<IWebMessageHandler, WebMessageHandler>();
        services.AddSingleton<IValidateApiAccessTokens, AccessTokenValidator>();
        services.AddSingleton<RequestHandlerFactory>();

        services.AddSingleton<ResponseMessageEncryptionFactory, NoOpResponseMessageEncryptionFactory>();

        services.AddOptions<WidgetJavascriptOptions>()
            .BindConfiguration(WidgetJavascriptOptions.ConfigurationKey);

        var handlerType = typeof(IHandleAuthenticatedApiRequestMessages);
        // Each matching type is added as another registration of the same interface, so resolving
        // an enumerable of that interface yields all of them. Abstract classes and interfaces are
        // filtered out because they can't be constructed.
        foreach (var implementationType in AppStartup.SafeRetrieveTypesFromAssembly(typeof(ServiceRegistrationExtensions).Assembly).Where(t => handlerType.IsAssignableFrom(t) && t is { IsClass: true, IsAbstract: false }))
        {
            services.AddSingleton(handlerType, implementationType);
        }

        return services;
    }
}
