namespace Ixtarex.Toolbar.Client.Services.Server;

/// <summary>
///     Defines behaviour for server communications
/// </summary>
public class ServerConfiguration
{
    /// <summary>
    ///     The configration section that contains this configuration instance
    /// </summary>
    public static string ConfigurationKey => ConfigurationHelper.CreateConfigurationSectionName(nameof(ServerConfiguration).Replace("Configuration", string.Empty));

    /// <summary>
    ///     ToolbarServer base URL and file share
    /// </summary>
    public required Uri BaseUrl { get; set; }

    /// <summary>
    ///     The maximum amount of time to wait for a response from server before triggering a timeout
    /// </summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(15);

    /// <summary>
    ///     The amount of time to wait between individual retry attempts
    /// </summary>
    public TimeSpan RetryDelay { get; set; } = TimeSpan.FromSeconds(2);

    /// <summary>
    ///     The maximum number of times to try communication with the ToolbarServer in the event of errors
    /// </summary>
    public int RetryCount { get; set; } = 4;
}
