/*
 * PollingFrequency defaults to 30 seconds. ConsecutiveErrorLimit, at least 0, is the failed-lookup
 * count that must be exceeded before logout.
 */
#nullable enable
using System.ComponentModel.DataAnnotations;

namespace Ixtarex.Toolbar.Client.Integration.BackgroundUserPolling;

public class UserPollingOptions
{
    public static string ConfigurationKey => ConfigurationHelper.CreateConfigurationSectionName("localUserPolling");

    public TimeSpan PollingFrequency { get; set; } = TimeSpan.FromSeconds(30);

    [Range(0, int.MaxValue)]
    public int ConsecutiveErrorLimit { get; set; } = 1;
}
