/*
 * Holds the credential cache lifetime, ten minutes unless configured otherwise.
 */
namespace Ixtarex.Toolbar.Client.Integration.AccessCredentials;

public class SystemAccessCredentialsConfiguration
{
    public static string ConfigurationKey = "SystemAccessCredentials";
    public TimeSpan CacheLifetime { get; set; } = TimeSpan.FromMinutes(10);
}
