using System;
using System.IO;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using Ixtarex.Msi.Update.Client;
using Ixtarex.Toolbar.Client.Services.Versioning;
using Microsoft.Extensions.Logging;

namespace Ixtarex.Toolbar.Client.UserInterface.Services;

/// <summary>
/// Asks the server for a newer toolbar at start, and installs one: the package is downloaded into
/// the temporary folder, its SHA-256 hash checked, and then run.
/// </summary>
public class ClientUpdateService
{
    private readonly ICheckForUpdates _updateChecker;
    private readonly IVersionInformationService _versionInformation;
    private readonly IPackageRunner _packageRunner;
    private readonly IFileSystem _fileSystem;
    private readonly ILogger<ClientUpdateService> _logger;

    public ClientUpdateService(ICheckForUpdates updateChecker, IVersionInformationService versionInformation,
        IPackageRunner packageRunner, IFileSystem fileSystem, ILogger<ClientUpdateService> logger)
    {
        _updateChecker = Guard.Against.Null(updateChecker);
        _versionInformation = Guard.Against.Null(versionInformation);
        _packageRunner = Guard.Against.Null(packageRunner);
        _fileSystem = Guard.Against.Null(fileSystem);
        _logger = Guard.Against.Null(logger);
    }

    /// <summary>
    /// The newer version, or null when there is none or the server can't say.
    /// </summary>
    public async Task<UpdateResponse?> CheckForUpdateAsync(CancellationToken cancellationToken)
    {
        // An informational version such as "1.2.3+abc" is compared by its number alone.
        var version = _versionInformation.GetVersion().Version.Split('+', '-')[0];
        if (!Version.TryParse(version, out var currentVersion))
        {
            return null;
        }

        try
        {
            return await _updateChecker.CheckForUpdatesAsync(currentVersion, cancellationToken);
        }
        catch (CheckForAvailableUpdatesException ex)
        {
            _logger.LogWarning(ex, "Unable to check for a toolbar update");
            return null;
        }
    }

    /// <summary>
    /// Downloads the package with <paramref name="download"/> (which writes it to the stream given),
    /// validates its hash and runs it. Throws <see cref="PackageValidationException"/> for a package
    /// that does not match.
    /// </summary>
    public async Task<bool> InstallAsync(UpdateResponse update, Func<Stream, Task> download)
    {
        Guard.Against.Null(update);
        var package = _fileSystem.FileInfo.New(Path.Combine(_fileSystem.Path.GetTempPath(), Path.GetFileName(update.Location.LocalPath)));

        await using (var stream = package.Create())
        {
            await download(stream);
        }

        new DownloadedPackageValidator(package).ValidateSha256Hash(update.Sha256Hash);
        _logger.LogInformation("Running the toolbar update {Version} from {Package}", update.Version, package.FullName);
        return _packageRunner.Run(package);
    }
}
