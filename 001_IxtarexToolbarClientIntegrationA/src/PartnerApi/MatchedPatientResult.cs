/*
 * Immutable positional record grouping an untyped result and matches with error text and integer
 * outcome.
 */
namespace Ixtarex.Toolbar.Client.Integration.Altatec.PartnerApi
{
    public record MatchedPatientResult( object Result,  object Matches,  string Error,  int Outcome );
}
