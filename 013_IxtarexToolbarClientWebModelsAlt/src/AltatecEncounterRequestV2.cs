/*
 * Positional record holding one encounter's topic, patient, files, time, responsible person,
 * location, metadata and comments.
 */
namespace Ixtarex.Toolbar.Client.Web.Models.Altatec
{
    /// <summary>
    /// CodedDataItems is the only optional parameter; callers may omit it, and it is then null
    /// rather than empty.
    /// </summary>
    public record AltatecEncounterRequestV2(    
        string Topic, //reason of the visit/encounter
        string LocalPatientId,
        IEnumerable<string> FileNames,
        DateTimeOffset EncounterDateTime,
        AltatecEncounterResponsiblePerson ResponsiblePerson,
        AltatecEncounterLocation Location,
        DocumentMetadata Metadata,
        IEnumerable<AltatecConsultationComment> AltatecConsultationComments,
        IEnumerable<AltatecCodedDataItem>? CodedDataItems = null
    );
}
