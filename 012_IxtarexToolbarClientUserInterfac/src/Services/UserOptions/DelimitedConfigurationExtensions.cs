using Microsoft.Extensions.Configuration;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.UserOptions;

/// <summary>
/// IConfiguration library extensions for working with user options.
/// </summary>
public static class DelimitedConfigurationExtensions
{
    /// <summary>
    /// Adds user options using the file system with the specified directory path and configuration file name.
    /// </summary>
    /// <param name="builder">The <see cref="IConfigurationBuilder"/> to add to.</param>
    /// <param name="directory">The directory path encoded as either a relative or absolute reference.</param>
    /// <param name="fileName">File name of the configuration data</param>
    /// <returns>The IConfigurationBuilder builder used to construct the configuration.</returns>
    public static IConfigurationBuilder AddDelimitedFileUserOptions(this IConfigurationBuilder builder, string directory, string fileName)
    {
        // Returns the same builder, so calls can be chained as with the built-in sources.
        builder.Add(new DelimitedConfigurationSource(directory, fileName));

        return builder;
    }
}
