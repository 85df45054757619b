/*
 * Holds partner API credentials: a credential identifier and an API key.
 */
namespace Ixtarex.Toolbar.Client.Integration.Altatec;

public class PartnerApiAccessCredentials
{
  public string? CredentialsUniqueIdentifier { get; set; } = null;

  public string? ApiKey { get; set; }
}
