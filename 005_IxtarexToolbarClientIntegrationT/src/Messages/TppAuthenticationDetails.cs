/*
 * Groups the three values TppRequestMessage constructors take: API key, device id, device version.
 */
namespace Ixtarex.Toolbar.Client.Integration.Tpp.Messages
{
    public record TppAuthenticationDetails(string ApiKey, string DeviceId, string DeviceVersion);
}
