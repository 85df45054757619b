/*
 * Immutable request that bundles topic, patient id, file name, time, responsible person, location
 * and sender metadata.
 */
namespace Ixtarex.Toolbar.Client.Web.Models.Altatec;

public record AltatecEncounterRequest(
	string Topic,
	string LocalPatientId,
	string FileName,
	DateTimeOffset EncounterDateTime,
	AltatecEncounterResponsiblePerson ResponsiblePerson,
	AltatecEncounterLocation Location,
	DocumentMetadata Metadata);
