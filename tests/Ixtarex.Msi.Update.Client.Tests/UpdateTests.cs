using System.IO.Abstractions;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Ixtarex.Tests.Shared;

namespace Ixtarex.Msi.Update.Client.Tests;

public sealed class UpdateTests : IDisposable
{
    private static readonly byte[] Package = Encoding.UTF8.GetBytes("the 2.0.0 installer");

    private readonly LocalServer _server = new();
    private readonly IDirectoryInfo _downloads = new FileSystem().DirectoryInfo.New(Directory.CreateTempSubdirectory().FullName);

    public UpdateTests() => _server.Respond = url => url.PathAndQuery switch
    {
        "/update?version=1.2.3" => (HttpStatusCode.OK, Encoding.UTF8.GetBytes(
            $$"""{"updateRequired":true,"version":"2.0.0","location":"{{_server.BaseUrl}}packages/toolbar-2.0.0.msi","sha256Hash":"{{Convert.ToHexStringLower(SHA256.HashData(Package))}}"}""")),
        "/update?version=2.0.0" => (HttpStatusCode.OK, "null"u8.ToArray()),
        "/packages/toolbar-2.0.0.msi" => (HttpStatusCode.OK, Package),
        _ => (HttpStatusCode.NotFound, []),
    };

    [Fact]
    public async Task An_available_update_is_downloaded_and_its_hash_checked()
    {
        var update = await new UpdateChecker(_server.BaseUrl).CheckForUpdatesAsync(new Version(1, 2, 3), default);

        Assert.True(update.UpdateRequired);
        Assert.Equal("2.0.0", update.Version);
        var file = await new PackageDownloader().DownloadLatestAsync(update, _downloads, default);
        Assert.Equal(Path.Combine(_downloads.FullName, "toolbar-2.0.0.msi"), file.FullName);
        Assert.Equal(Package, File.ReadAllBytes(file.FullName));
        using var stream = new MemoryStream();
        await new PackageDownloader().DownloadLatestAsync(update, stream, default);
        Assert.Equal(Package, stream.ToArray());

        new DownloadedPackageValidator(file).ValidateSha256Hash(update.Sha256Hash.ToUpperInvariant());
        File.AppendAllText(file.FullName, "tampered");
        Assert.Throws<PackageValidationException>(() => new DownloadedPackageValidator(file).ValidateSha256Hash(update.Sha256Hash));
    }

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
        _downloads.Delete(true);
    }
}
