/*
 * Checks how the update client behaves when there is no update and when the server fails. A local
 * server returns a JSON null for "/update?version=2.0.0" and 404 for every other path. A version
 * with no update gives a null result, a 404 on the check raises CheckForAvailableUpdatesException,
 * and a 404 on the package raises DownloadPackageException.
 */
using System.IO.Abstractions;
using System.Net;
using Ixtarex.Tests.Shared;

namespace Ixtarex.Msi.Update.Client.Tests;

public sealed class UpdateTests : IDisposable
{
    private readonly LocalServer _server = new();
    private readonly IDirectoryInfo _downloads = new FileSystem().DirectoryInfo.New(Directory.CreateTempSubdirectory().FullName);

    /// <summary>
    /// Matching is on the exact path and query, so 0.9 asks for "version=0.9" and gets a 404.
    /// </summary>
    public UpdateTests() => _server.Respond = url => url.PathAndQuery switch
    {
        "/update?version=2.0.0" => (HttpStatusCode.OK, "null"u8.ToArray()),
        _ => (HttpStatusCode.NotFound, []),
    };

    [Fact]
    public async Task No_update_is_null_and_server_failures_raise_the_documented_exceptions()
    {
        Assert.Null(await new UpdateChecker(_server.BaseUrl).CheckForUpdatesAsync(new Version(2, 0, 0), default));

        await Assert.ThrowsAsync<CheckForAvailableUpdatesException>(() => new UpdateChecker(_server.BaseUrl).CheckForUpdatesAsync(new Version(0, 9), default));
        var missing = new UpdateResponse { Location = new Uri(_server.BaseUrl, "packages/missing.msi") };
        await Assert.ThrowsAsync<DownloadPackageException>(() => new PackageDownloader().DownloadLatestAsync(missing, _downloads, default));
    }

    public void Dispose()
    {
        _server.Dispose();
        // Deletes the temp download folder and everything in it.
        _downloads.Delete(true);
    }
}
