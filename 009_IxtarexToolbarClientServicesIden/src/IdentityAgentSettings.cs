/*
 * Settings bound from the section named by ConfigurationKey. Verification of the native library
 * stays on unless it is set to false.
 */
namespace Ixtarex.Toolbar.Client.Services.IdentityAgent;

public class IdentityAgentSettings
{
    public static string ConfigurationKey => ConfigurationHelper.CreateConfigurationSectionName("identityAgent");

    public string FixedSpineSessionId { get; set; }

    public bool VerifyNhsIdentityAgentDuringRegistration { get; set; } = true;
}
