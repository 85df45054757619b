// Stand-in for the ALTATEC desktop system's COM partner API (EM_PACC type library): the interface
// as 001's dispatcher forwards it, every member.
namespace EM_PACC;

public interface IPatientAccessALTATECWebV4_3
{
    object Logon(string loginID, string userName, string password, out object sessionID, out object error, out object outcome);
    object GetPatientSequence(string sessionID, int lastPatient, int number, out object Patients, out object error, out object outcome);
    object GetChangedPatients(string sessionID, string timelastaccessed, out object Patients, out object error, out object outcome);
    object Initialize(int applicationType, string address, string uci, string volumeGroup, string databaseName, out object CDB, out object productName, out object version, out object loginID, out object error, out object outcome);
    object GetMatchedPatient(string sessionID, string matchTerm, out object matches, out object error, out object outcome);
    object GetMedicalRecord(string sessionID, int number, out object MedicalRecord, out object error, out object outcome);
    object GetOrganisation(string sessionID, out object organisation, out object error, out object outcome);
    object FileRecord(string sessionID, string accessPassword, string patientID, string xml, string attachmentPath, out object error, out object outcome);
    object GetCurrentUser(string sessionID, out object UserDetails, out object error, out object outcome);
    object GetPatientDemographics(string sessionID, int number, out object DemographicRecord, out object error, out object outcome);
    object GetCurrentPatientID(string sessionID, out int number, out object error, out object outcome);
    object SetAppointmentStatus(string sessionID, int appointmentID, int status, out object error, out object outcome);
    object GetAttachmentData(string sessionID, string patientID, out object matches, out object error, out object outcome);
    object GetBookedPatients(string sessionID, int within, int before, out object booked, out object error, out object outcome);
    void Logout();
    object GetChangedPatientsMR(string sessionID, string DateTimeStartFrom, out object PatientsXML, out object error, out object outcome);
    object GetCodedRecord(string sessionID, int patientID, out object CodedRecordXML, out object error, out object outcome);
    object GetEvents(string sessionID, int patientID, int Days, out object EventsXML, out object error, out object outcome);
    object InitializeWithID(int applicationType, string address, string uci, string volumeGroup, string databaseName, string SupplierID, out object CDB, out object productName, out object version, out object loginID, out object error, out object outcome, out object sessionID);
    object GetMedicationIssues(string sessionID, int patientID, int Days, out object MedicationIssues, out object error, out object outcome);
    object GetSentIn(string sessionID, int within, int before, int appsite, out object sentin, out object error, out object outcome);
    object GetArrived(string sessionID, int within, int before, int appsite, out object arrived, out object error, out object outcome);
    object GetBase64AttachmentData(string CurrentSessionID, int patientID, string DDSGuid, out object XMLResult, out object error, out object outcome);
    object GetAttachments(string sessionID, int patientID, ref object matches, ref object error, ref object outcome);
    object BookAppointment(string sessionID, int SlotId, string patientID, string reason, string bookedBy, string bookingNote, out object slot, out object error, out object outcome);
    object CancelAppointment(string sessionID, int SlotId, string patientID, out object vError, out object outcome);
    object GetAppointmentConfiguration(string sessionID, string startDate, string endDate, out object vAppointmentConfiguration, out object vError, out object outcome);
    object GetAppointmentSessions(string sessionID, int appsite, string slotType, string startDate, string endDate, out object vAppointmentSessions, out object vError, out object outcome);
    object GetPatientAppointments(string sessionID, string patientID, string startDate, string endDate, out object vPatientAppointments, out object vError, out object outcome);
    object GetSlotsForSession(string sessionID, int appointmentSessionID, out object vSlotsForSession, out object vError, out object outcome);
    object GetUserByID(string sessionID, int DBID, out object vUserDetails, out object vError, out object outcome);
    object SetAppointmentStatusEx(string sessionID, int SlotId, string patientID, int status, out object vError, out object outcome);
    object SetSlotType(string sessionID, int SlotId, string newType, string text, out object vError, out object outcome);
    object SwapPatient(string sessionID, int patientID, out object error, out object outcome);
    object GetPatientSearches(string sessionID, string Guid, string Site, string ReportType, out object PatientList, out object error, out object outcome);
    object GetOrganisationV2(string sessionID, out object organisation, out object error, out object outcome);
    object GetSlotsForSessionV2(string sessionID, int appointmentSessionID, out object vSlotsForSession, out object vError, out object outcome);
    object SetSlotNotes(string sessionID, int SlotId, string notes, out object slotInfo, out object error, out object outcome);
    object AddSlotComment(string sessionID, int SlotId, string comment, out object slotInfo, out object error, out object outcome);
    object GetBookedPatientsV2(string sessionID, int within, int before, out object booked, out object error, out object outcome);
    object GetPatientAppointmentsV2(string sessionID, string patientID, string startDate, string endDate, out object vPatientAppointments, out object vError, out object outcome);
    object GetAttachmentsV2(string sessionID, int patientID, ref object matches, ref object error, ref object outcome);
    object GetBase64AttachmentDataV2(string CurrentSessionID, int patientID, string DDSGuid, out object XMLResult, out object error, out object outcome);
    object UpdateAttachment(string sessionID, string patientID, string attachmentGuid, int provisional, int pfsVisbile, out object outcome, out object error);
    object ManageSessionHolders(string sessionID, int appointmentSessionHolderId, string addSessionHolder, string removeSessionHolder, out object error, out object outcome);
    string ServerAddress { get; }
    string CurrentSessionID { get; }
    string CurrentDataBaseName { get; }
}
