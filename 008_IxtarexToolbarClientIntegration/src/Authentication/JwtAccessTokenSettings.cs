#nullable enable
using Microsoft.Extensions.Options;

namespace Ixtarex.Toolbar.Client.Integration.Authentication;

public class JwtAccessTokenSettings
{
    /// <summary>
    /// The key used to configuration data to this settings object.
    /// Data can be populated from appsettings.json.
    /// </summary>
    public static string ConfigurationKey = ConfigurationHelper.CreateConfigurationSectionName("jwtAccessToken");

    /// <summary>
    /// Expiry time for created access tokens. Default value is 30 minutes.
    /// </summary>
    public TimeSpan Lifetime { get; set; } = TimeSpan.FromMinutes(30);
    
    /// <summary>
    /// Audience of the token.
    /// </summary>
    public string Audience { get; set; } = "https://toolbar.dalrirel.io";

    /// <summary>
    /// Name of the issuer
    /// </summary>
    public string IssuerName { get; set; } = "https://dalrirel.io";
}
