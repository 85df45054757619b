/*
 * Holds per-run facts about the application. The run identifier is fixed when the type is first
 * used. Version and machine credentials stay None until ApplyAsync fills them from the version and
 * registration services, so callers must run ApplyAsync first.
 */
using CSharpFunctionalExtensions;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Toolbar.Client.Registration;
using Ixtarex.Toolbar.Client.Registration.Storage;
using Ixtarex.Toolbar.Client.Services.Versioning;

namespace Ixtarex.Toolbar.Client.UserInterface;

public class AppMetadata
{
    /// <summary>
    /// Static, so every AppMetadata in a process shares one GUID, and each new run gets a different
    /// one.
    /// </summary>
    private static readonly string RuntimeUniqueIdValue = Guid.NewGuid().ToString();

    public string RuntimeUniqueIdentifier => RuntimeUniqueIdValue;

    public async Task ApplyAsync(IServiceProvider serviceProvider)
    {
        var versionInformationService = serviceProvider.GetRequiredService<IVersionInformationService>();
        var registrationService = serviceProvider.GetRequiredService<IRegistrationService>();

        this.Version = versionInformationService.GetVersion();
        // Reads the credentials for this machine; whatever Maybe the service returns replaces the
        // initial None.
        this.Credentials = await registrationService.GetMachineCredentialsAsync(CancellationToken.None);
    }

    public Maybe<ApplicationVersion> Version { get; private set; } = Maybe<ApplicationVersion>.None;

    public Maybe<MachineCredentials> Credentials { get; private set; } = Maybe<MachineCredentials>.None;
}
