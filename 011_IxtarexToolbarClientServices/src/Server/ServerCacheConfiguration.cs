namespace Ixtarex.Toolbar.Client.Services.Server;

/// <summary>
/// How long answers from the server are kept.
/// </summary>
public class ServerCacheConfiguration
{
    public static string ConfigurationKey => ConfigurationHelper.CreateConfigurationSectionName("ServerCache");

    /// <summary>
    /// Must be positive: the memory cache refuses a zero or negative lifetime.
    /// </summary>
    public TimeSpan ServerSigningKeysCacheDuration { get; set; } = TimeSpan.FromHours(1);
}

/// <summary>
/// An RFC 7807 problem document, as the server sends with application/problem+json.
/// </summary>
public class ProblemDetails
{
    public string? Type { get; set; }
    public string? Title { get; set; }
}
