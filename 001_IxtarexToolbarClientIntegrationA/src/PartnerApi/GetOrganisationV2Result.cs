/*
 * Immutable positional record grouping an untyped result and organisation with error text and
 * integer outcome.
 */
namespace Ixtarex.Toolbar.Client.Integration.Altatec.PartnerApi
{
    public record GetOrganisationV2Result( object Result,  object Organization,  string Error,  int Outcome );
}
