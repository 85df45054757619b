/*
 * Immutable positional record grouping an untyped result and demographic record with error text
 * and integer outcome.
 */
namespace Ixtarex.Toolbar.Client.Integration.Altatec.PartnerApi
{
    public record GetPatientDemographicsResult( object Result,  object DemographicRecord,  string Error,  int Outcome );
}
