/*
 * Immutable positional record grouping an untyped result and user details with error text and
 * integer outcome.
 */
namespace Ixtarex.Toolbar.Client.Integration.Altatec.PartnerApi
{
    public record GetUserDetailsResult( object Result,  object UserDetails,  string Error,  int Outcome );
}
