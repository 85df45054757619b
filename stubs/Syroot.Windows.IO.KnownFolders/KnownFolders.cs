// Stand-in for Syroot.Windows.IO.KnownFolders (package Syroot.Windows.IO.KnownFolders): the known folders
// the program uses. On Windows they are the shell folders; elsewhere the matching per-user folders
// (ProgramData -> the user's local data folder, InternetCache -> $XDG_CACHE_HOME or ~/.cache).
namespace Syroot.Windows.IO;

public static class KnownFolders
{
    public static KnownFolder LocalAppData { get; } = new(() => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));

    public static KnownFolder ProgramData { get; } = new(() => Environment.GetFolderPath(OperatingSystem.IsWindows()
        ? Environment.SpecialFolder.CommonApplicationData
        : Environment.SpecialFolder.LocalApplicationData));

    public static KnownFolder InternetCache { get; } = new(() => OperatingSystem.IsWindows()
        ? Environment.GetFolderPath(Environment.SpecialFolder.InternetCache)
        : Environment.GetEnvironmentVariable("XDG_CACHE_HOME") is { Length: > 0 } cache
            ? cache
            : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cache"));
}

public sealed class KnownFolder
{
    private readonly Func<string> _resolve;

    internal KnownFolder(Func<string> resolve) => _resolve = resolve;

    /// <summary>The folder's path as it is now.</summary>
    public string Path => _resolve();

    /// <summary>The folder's path with environment variables expanded.</summary>
    public string ExpandedPath => Environment.ExpandEnvironmentVariables(Path);
}
