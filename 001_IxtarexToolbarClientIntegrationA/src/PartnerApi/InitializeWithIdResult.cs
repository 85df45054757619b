/*
 * Immutable positional record grouping untyped result, product, version, login and session values
 * with error and outcome.
 */
namespace Ixtarex.Toolbar.Client.Integration.Altatec.PartnerApi
{
    public record InitializeWithIdResult( object Result,  object CDB,  object ProductName,  object Version,  object LoginID,  object SessionID,  string Error,  int Outcome );
}
