using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Ixtarex.Toolbar.Client.Integration;
using Ixtarex.Toolbar.Client.Registration;
using Ixtarex.Toolbar.Client.UseCases.Registration;
using Ixtarex.Toolbar.Client.UserInterface.Events;
using Ixtarex.Toolbar.Client.UserInterface.Services;
using MediatR;

namespace Ixtarex.Toolbar.Client.UserInterface;

/// <summary>
/// The start-up steps of <see cref="App"/> that need no WPF: the command-line switches, the
/// registration check and the local system connections.
/// </summary>
internal static class AppStartup
{
    /// <summary>
    /// Handles /unregister, /register and /auto; true when the program is to shut down.
    /// </summary>
    internal static async Task<bool> HandleSwitchesAsync(string[] args, IServiceProvider serviceProvider)
    {
        if (IsUnregister(args))
        {
            var registrationService = serviceProvider.GetRequiredService<IRegistrationService>();
            await registrationService.RemoveRegistrationAsync(CancellationToken.None);

            Console.WriteLine("conneQt toolbar has been unregistered successfully.");
            return true;
        }

        if (IsRegistration(args))
        {
            await RegisterAsync(args, serviceProvider, CancellationToken.None);
            return true;
        }

        // Auto-run on an unregistered machine exits quietly instead of showing the window and the
        // registration prompt.
        if (IsAutoRun(args))
        {
            var registrationService = serviceProvider.GetRequiredService<IRegistrationService>();

            var isRegistered = await registrationService.IsRegisteredAsync(CancellationToken.None);
            if (!isRegistered)
            {
                return true;
            }
        }

        return false;
    }

    internal static void RegisterImplementationsOfLocalSystemConnectionContract(IServiceCollection services, IConfiguration configuration)
    {
        // Only assemblies already loaded whose full name starts with "Ixtarex" are scanned; the
        // typeof references in the static constructor make sure the Altatec and Tpp assemblies are
        // among them.
        var assembliesInTheApplicationFolder = AppDomain.CurrentDomain.GetAssemblies()
            .Where(assembly => assembly.GetName().FullName.StartsWith(nameof(Ixtarex)));

        foreach (var type in assembliesInTheApplicationFolder
                     .SelectMany(SafeRetrieveTypesFromAssembly)
                     .Where(type => typeof(IRegisterLocalSystemConnection).IsAssignableFrom(type) &&
                                           type is { IsAbstract: false, IsInterface: false }).ToArray())
        {
            // Each implementation needs a public parameterless constructor; an instance that does
            // not cast is skipped.
            if (!(Activator.CreateInstance(type) is IRegisterLocalSystemConnection register))
            {
                continue;
            }

            register.Register(services, configuration);
        }

        if (services.All(x => x.ServiceType != typeof(ILocalSystemConnection)))
        {
            services.AddSingleton<ILocalSystemConnection, NoOpLocalSystemConnectionImpl>();
        }
    }

    /// <summary>
    /// Returns the text after "/key=", or null when the switch is absent. For "/key1=ab" and key
    /// "key1" the result is "ab"; "/key1=" gives an empty string, not null.
    /// </summary>
    private static string ReadArgument(string[] args, string key)
    {
        var value = args.FirstOrDefault(x => x.StartsWith($"/{key}="));
        return value?[$"/{key}=".Length ..];
    }

    /// <summary>
    /// Only the first argument is checked, with case ignored, so "/AUTO" matches but "/x /auto"
    /// does not.
    /// </summary>
    private static bool IsAutoRun(ICollection<string> args) =>
        string.Equals(args.FirstOrDefault(), "/auto", StringComparison.OrdinalIgnoreCase);

    private static bool IsUnregister(ICollection<string> args) =>
        string.Equals(args.FirstOrDefault(), "/unregister", StringComparison.OrdinalIgnoreCase);

    private static bool IsRegistration(ICollection<string> args) =>
        string.Equals(args.FirstOrDefault(), "/register", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// args are not passed to IsRegisteredAsync.
    /// </summary>
    internal static async Task CheckRegistration(IServiceProvider serviceProvider, string[] args, CancellationToken cancellationToken)
    {
        var registrationService = serviceProvider.GetRequiredService<IRegistrationService>();
        var isRegistered = await registrationService.IsRegisteredAsync(cancellationToken);

        if (isRegistered)
        {
            return;
        }

        var mediator = serviceProvider.GetRequiredService<IMediator>();
        await mediator.Publish(new RegistrationRequiredEvent(), cancellationToken);
    }

    private static async Task RegisterAsync(string[] args, IServiceProvider serviceProvider, CancellationToken cancellationToken)
    {
        var key1 = ReadArgument(args, "key1");
        var key2 = ReadArgument(args, "key2");
        var organisationCode = ReadArgument(args, "organisationCode");

        // Every missing switch is reported before returning, so one run lists all that are absent.
        if (key1 == null)
        {
            await Console.Out.WriteLineAsync("/key1=<key1> is required");
        }

        if (key2 == null)
        {
            await Console.Out.WriteLineAsync("/key2=<key2> is required");
        }

        if (organisationCode == null)
        {
            await Console.Out.WriteLineAsync("/organisationCode=<organisationCode> is required");
        }

        if (key1 == null || key2 == null || organisationCode == null)
        {
            return;
        }

        var request = new RegistrationRequest()
        {
            Key1 = key1,
            Key2 = key2,
            OrganisationCode = organisationCode
        };

        var registerUseCase = serviceProvider.GetRequiredService<RegisterUseCase>();
        var result = await registerUseCase.RegisterAsync(request, cancellationToken);
        if (result.IsFailure)
        {
            await Console.Out.WriteLineAsync(result.Error);
        }
    }

    /// <summary>
    /// Returns the loadable types of a partly broken assembly and an empty array on any other
    /// failure, so one bad assembly does not stop the scan.
    /// </summary>
    internal static Type[] SafeRetrieveTypesFromAssembly(Assembly assembly)
    {
        // Can throw ReflectionTypeLoadException if assembly cannot be found - which can happen dynamically or otherwise,
        // this implementation will provide a guarantee that out of bad assembly references, useful types will still be retrieved.
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            return ex.Types.Where(t => t != null).ToArray()!;
        }
        catch
        {
            return Array.Empty<Type>();
        }
    }
}
