using System.ComponentModel.DataAnnotations;

namespace Ixtarex.Toolbar.Client.Integration.Tpp;

/// <summary>
/// Configuration for the local system connection wrapper.
/// </summary>
public class TppConfiguration
{
    /// <summary>
    /// Gets the key in configuration from which this configuration is expected.
    /// </summary>
    public static string ConfigurationKey => ConfigurationHelper.CreateConfigurationSectionName("tpp");

    /// <summary>
    /// Gets or sets the lifetime of a cache item.
    /// </summary>
    public TimeSpan CacheLifetime { get; set; } = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Gets or sets the port number of the localhost PAS client.
    /// </summary>
    public int ClientPort { get; set; } = 40700;

    /// <summary>
    /// Gets or sets the version of the integration.
    /// </summary>
    public string DeviceVersion { get; set; } = "v1.0";

    /// <summary>
    /// Gets or sets the interval at which selected SystmOne patient queries are made.
    /// </summary>
    public TimeSpan SelectedPatientPollingInterval { get; set; } = TimeSpan.FromSeconds(10);
}
