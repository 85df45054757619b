/*
 * Asynchronously checks whether a third-party context's system supplier is supported and returns a
 * boolean.
 */
namespace Ixtarex.Toolbar.Client;

public interface IVerifySupportedSystemSupplier
{
    Task<bool> VerifySupportedSystemSupplierAsync(ThirdPartyContext thirdPartyContext, CancellationToken cancellationToken);
}
