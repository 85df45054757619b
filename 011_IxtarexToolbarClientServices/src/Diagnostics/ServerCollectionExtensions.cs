/*
 * Registers the four diagnostic checks as singletons under the shared DiagnosticsInstance service
 * type, so resolving all registrations of that type yields every check. The method returns the
 * same collection so calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using Ixtarex.Toolbar.Client.UseCases.Diagnostics;

namespace Ixtarex.Toolbar.Client.Services.Diagnostics;

public static class ServerCollectionExtensions
{
    public static IServiceCollection AddDiagnosticCheckInstances(this IServiceCollection services)
    {
        services.AddSingleton<DiagnosticsInstance, VerifyCanCommunicateWithLocalPasDiagnosticCheck>();
        services.AddSingleton<DiagnosticsInstance, VerifyCanCallBackendAuthCheckEndpointDiagnosticCheck>();
        services.AddSingleton<DiagnosticsInstance, VerifyCanCallBackendPlatformDiagnosticCheck>();
        services.AddSingleton<DiagnosticsInstance, VerifyCanReadLocalRegistrationMaterialDiagnosticCheck>();
        
        return services;
    }
}
