using System.Reflection;
using Ixtarex.Toolbar.Client.Integration;

namespace Ixtarex.Toolbar.Client.Services.Versioning;

/// <summary>
/// Reads the version of the running program, and the name of the local system connection that is
/// selected at the time of the call.
/// </summary>
public class VersionInformationService : IVersionInformationService
{
    private readonly IDefineLocalSystemConnectionMetadata _localSystem;

    public VersionInformationService(IDefineLocalSystemConnectionMetadata localSystem)
    {
        _localSystem = Guard.Against.Null(localSystem);
    }

    public ApplicationVersion GetVersion()
    {
        var assembly = Assembly.GetEntryAssembly() ?? typeof(VersionInformationService).Assembly;
        var version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                      ?? assembly.GetName().Version?.ToString()
                      ?? "0.0.0.0";
        return new ApplicationVersion(version, _localSystem.GetLocalSystemStringName());
    }
}
