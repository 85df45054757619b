/*
 * Decides whether the Altatec integration is supported for a third-party context by asking the
 * shared access-credentials service for its partner API credentials.
 */
using Ixtarex.Toolbar.Client.Integration.AccessCredentials;

namespace Ixtarex.Toolbar.Client.Integration.Altatec;

public class AltatecSystemAccessCredentialsService(ISystemAccessCredentialsService service)
  : IVerifySupportedSystemSupplier
{
  private readonly ISystemAccessCredentialsService _service =
    service ?? throw new ArgumentNullException(nameof(service));

  public async Task<bool> VerifySupportedSystemSupplierAsync(
    ThirdPartyContext thirdPartyContext,
    CancellationToken cancellationToken
  )
  {
    var resultFromAccessCredentialsService = await _service
      .GetSystemAccessCredentialsAsync<PartnerApiAccessCredentials>(
        AltatecLocalSystemConnection.IntegrationSystem,
        thirdPartyContext,
        cancellationToken
      )
      .ConfigureAwait(false);

    // True only when credentials were found; their key and identifier are not inspected.
    return resultFromAccessCredentialsService.Value.HasValue;
  }
}
