/*
 * Holds an optional API key and a cache lifetime that falls back to ten seconds unless set.
 */
using System;

namespace Ixtarex.Toolbar.Client.Web.Models.Tpp;

[Obsolete("This to be replaced with value from system access credentials service")]
public class TppConfigurationResponse
{
    public string? ApiKey { get; set; }
    public TimeSpan CacheLifetime { get; set; } = TimeSpan.FromSeconds(10);
}
