/*
 * Carries the partner API key, which stays null until set.
 */
namespace Ixtarex.Toolbar.Client.Integration.Tpp.Models;

public class PartnerApiAccessCredentials
{
    public string? ApiKey { get; set; } = null;
}
