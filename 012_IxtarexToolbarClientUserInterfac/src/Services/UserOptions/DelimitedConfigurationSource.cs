using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;
using Ardalis.GuardClauses;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.UserOptions;

/// <summary>
/// A configuration source that uses the <see cref="DelimitedConfigurationProvider"/> for use in the same way
/// as other configuration sources in the Microsoft Extension framework.
/// </summary>
public class DelimitedConfigurationSource : IConfigurationSource
{
    private readonly string _directory;
    private readonly string _fileName;

    /// <summary>
    /// Initializes a new instance with the specified directory path and file name.
    /// </summary>
    /// <param name="directory">The directory path, relative or absolute</param>
    /// <param name="fileName">File name of the configuration data</param>
    public DelimitedConfigurationSource(string directory, string fileName)
    {
        // An empty directory is refused here, before the provider is ever built.
        _directory = Guard.Against.NullOrWhiteSpace(directory);
        _fileName = Guard.Against.NullOrWhiteSpace(fileName);
    }

    /// <inheritdoc />
    public IConfigurationProvider Build(IConfigurationBuilder builder)
    {
        // The physical provider is rooted at the directory, so the file name is resolved relative
        // to it.
        var provider = new PhysicalFileProvider(System.IO.Path.GetFullPath(_directory!));

        return new DelimitedConfigurationProvider(provider, _fileName);
    }
}
