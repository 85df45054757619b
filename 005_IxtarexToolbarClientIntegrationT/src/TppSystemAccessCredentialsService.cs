/*
 * Answers whether access credentials exist for a third-party context by looking them up under the
 * TPP integration system. It returns true only when the lookup yields a value.
 */
using Ixtarex.Toolbar.Client.Integration.AccessCredentials;

namespace Ixtarex.Toolbar.Client.Integration.Tpp;

public class TppSystemAccessCredentialsService(ISystemAccessCredentialsService service) : IVerifySupportedSystemSupplier
{
    /// <summary>
    /// A null service is rejected at construction rather than on the first lookup.
    /// </summary>
    private readonly ISystemAccessCredentialsService _service = service ?? throw new ArgumentNullException(nameof(service));

    public async Task<bool> VerifySupportedSystemSupplierAsync(ThirdPartyContext thirdPartyContext, CancellationToken cancellationToken)
    {
        var resultFromAccessCredentialsService = await _service.GetSystemAccessCredentialsAsync<Models.PartnerApiAccessCredentials>(
            TppLocalSystemConnection.IntegrationSystem, thirdPartyContext, cancellationToken).ConfigureAwait(false);

        // A failed lookup carries no value, so it returns false as well.
        return resultFromAccessCredentialsService.Value.HasValue;
    }
}
