/*
 * Builds a configuration section key by prefixing the name with a fixed root and a colon,
 * rejecting null or blank names.
 */
using Ardalis.GuardClauses;

namespace Ixtarex.Toolbar.Client;

public static class ConfigurationHelper
{
    private const string BaseConfigurationName = "conneQt";

    public static string CreateConfigurationSectionName(string name)
    {
        Guard.Against.NullOrWhiteSpace(name);

        return $"{BaseConfigurationName}:{name}";
    }
}
