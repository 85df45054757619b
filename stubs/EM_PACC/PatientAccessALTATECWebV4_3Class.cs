// Stand-in for the ALTATEC desktop system's COM partner API coclass (EM_PACC): the calls the toolbar
// makes answer from AltatecDesktop.Shared in the XML the real API returns; the others are not served.
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;

namespace EM_PACC;

public class PatientAccessALTATECWebV4_3Class : IPatientAccessALTATECWebV4_3
{
    private static readonly XNamespace Ns = AltatecDesktop.Ns;
    private string _sessionId = string.Empty;
    private string _address = string.Empty;

    private static AltatecDesktop Desktop => AltatecDesktop.Shared;

    public string ServerAddress => _address;
    public string CurrentSessionID => _sessionId;
    public string CurrentDataBaseName => Desktop.DatabaseName;

    /// <summary>Outcome 4 is an automatic login of the desktop's user; 3 an unknown supplier.</summary>
    public object InitializeWithID(int applicationType, string address, string uci, string volumeGroup, string databaseName, string SupplierID, out object CDB, out object productName, out object version, out object loginID, out object error, out object outcome, out object sessionID)
    {
        (CDB, productName, version, loginID, sessionID, error) = (databaseName, "ALTATEC Web", "4.3", string.Empty, string.Empty, string.Empty);
        _address = address;
        if (Desktop.ApiKey(SupplierID) is null)
            return Fail(3, $"Supplier {SupplierID} is not authorised", out error, out outcome);
        if (databaseName != Desktop.DatabaseName)
            return Fail(0, $"Database {databaseName} not found", out error, out outcome);
        if (Desktop.SessionLocked)
            return Fail(1, "The session is locked; the user must log in", out error, out outcome, result: 1);
        loginID = Desktop.UserId;
        sessionID = _sessionId = Desktop.StartSession(SupplierID);
        outcome = 4;
        return 1;
    }

    public object GetCurrentUser(string sessionID, out object UserDetails, out object error, out object outcome)
    {
        UserDetails = string.Empty;
        if (!Desktop.IsSession(sessionID)) return InvalidSession(sessionID, out error, out outcome);
        UserDetails = Desktop.UserDetails.ToString();
        return Ok(out error, out outcome);
    }

    public object GetOrganisationV2(string sessionID, out object organisation, out object error, out object outcome)
    {
        organisation = string.Empty;
        if (!Desktop.IsSession(sessionID)) return InvalidSession(sessionID, out error, out outcome);
        organisation = Desktop.Organisation.ToString();
        return Ok(out error, out outcome);
    }

    /// <summary>Matches the term against the patients' NHS numbers, spaces ignored.</summary>
    public object GetMatchedPatient(string sessionID, string matchTerm, out object matches, out object error, out object outcome)
    {
        matches = string.Empty;
        if (!Desktop.IsSession(sessionID)) return InvalidSession(sessionID, out error, out outcome);
        var term = matchTerm.Replace(" ", string.Empty);
        var found = Desktop.Patients.Where(p => ((string?)p.Element(Ns + "NhsNumber"))?.Replace(" ", string.Empty) == term);
        matches = new XElement(Ns + "PatientMatches", new XElement(Ns + "PatientList", found)).ToString();
        return Ok(out error, out outcome);
    }

    /// <summary>Outcome 1 with the open record's DBID; 3 when no record is open.</summary>
    public object GetCurrentPatientID(string sessionID, out int number, out object error, out object outcome)
    {
        number = 0;
        if (!Desktop.IsSession(sessionID)) return InvalidSession(sessionID, out error, out outcome);
        if (Desktop.OpenPatientId is not { } open) return Fail(3, string.Empty, out error, out outcome, result: 1);
        number = int.Parse(open);
        return Ok(out error, out outcome);
    }

    public object GetPatientDemographics(string sessionID, int number, out object DemographicRecord, out object error, out object outcome)
    {
        DemographicRecord = string.Empty;
        if (!Desktop.IsSession(sessionID)) return InvalidSession(sessionID, out error, out outcome);
        if (Desktop.Patient(number.ToString()) is not { } patient)
            return Fail(3, $"No patient record with number {number}", out error, out outcome, result: 1);
        DemographicRecord = new XElement(Ns + "MedicalRecord", new XElement(Ns + "Registration", patient.Elements())).ToString();
        return Ok(out error, out outcome);
    }

    /// <summary>Files the XML into the patient's record; outcome 2 when the access password is not the session supplier's key.</summary>
    public object FileRecord(string sessionID, string accessPassword, string patientID, string xml, string attachmentPath, out object error, out object outcome)
    {
        if (!Desktop.IsSession(sessionID)) return InvalidSession(sessionID, out error, out outcome);
        if (accessPassword != Desktop.ApiKey(Desktop.SessionSupplier(sessionID)!)) return Fail(2, "Access denied: invalid access password", out error, out outcome, result: 1);
        if (Desktop.Patient(patientID) is null) return Fail(0, $"Patient {patientID} not found", out error, out outcome, result: 1);
        XElement record;
        try { record = XElement.Parse(xml); }
        catch (XmlException ex) { return Fail(0, $"The record XML is not valid: {ex.Message}", out error, out outcome, result: 1); }
        Desktop.File(new FiledRecord(patientID, record, attachmentPath));
        return Ok(out error, out outcome);
    }

    private static object Ok(out object error, out object outcome)
    {
        (error, outcome) = (string.Empty, 1);
        return 1;
    }

    private static object Fail(int code, string message, out object error, out object outcome, int result = 0)
    {
        (error, outcome) = (message, code);
        return result;
    }

    private static object InvalidSession(string sessionID, out object error, out object outcome) =>
        Fail(2, $"Session {sessionID} is not valid", out error, out outcome);

    private static NotSupportedException NotServed([CallerMemberName] string name = "") =>
        new($"{name} is not served by the EM_PACC stand-in");

    public object Logon(string loginID, string userName, string password, out object sessionID, out object error, out object outcome) => throw NotServed();
    public object GetPatientSequence(string sessionID, int lastPatient, int number, out object Patients, out object error, out object outcome) => throw NotServed();
    public object GetChangedPatients(string sessionID, string timelastaccessed, out object Patients, out object error, out object outcome) => throw NotServed();
    public object Initialize(int applicationType, string address, string uci, string volumeGroup, string databaseName, out object CDB, out object productName, out object version, out object loginID, out object error, out object outcome) => throw NotServed();
    public object GetMedicalRecord(string sessionID, int number, out object MedicalRecord, out object error, out object outcome) => throw NotServed();
    public object GetOrganisation(string sessionID, out object organisation, out object error, out object outcome) => throw NotServed();
    public object SetAppointmentStatus(string sessionID, int appointmentID, int status, out object error, out object outcome) => throw NotServed();
    public object GetAttachmentData(string sessionID, string patientID, out object matches, out object error, out object outcome) => throw NotServed();
    public object GetBookedPatients(string sessionID, int within, int before, out object booked, out object error, out object outcome) => throw NotServed();
    public void Logout() => throw NotServed();
    public object GetChangedPatientsMR(string sessionID, string DateTimeStartFrom, out object PatientsXML, out object error, out object outcome) => throw NotServed();
    public object GetCodedRecord(string sessionID, int patientID, out object CodedRecordXML, out object error, out object outcome) => throw NotServed();
    public object GetEvents(string sessionID, int patientID, int Days, out object EventsXML, out object error, out object outcome) => throw NotServed();
    public object GetMedicationIssues(string sessionID, int patientID, int Days, out object MedicationIssues, out object error, out object outcome) => throw NotServed();
    public object GetSentIn(string sessionID, int within, int before, int appsite, out object sentin, out object error, out object outcome) => throw NotServed();
    public object GetArrived(string sessionID, int within, int before, int appsite, out object arrived, out object error, out object outcome) => throw NotServed();
    public object GetBase64AttachmentData(string CurrentSessionID, int patientID, string DDSGuid, out object XMLResult, out object error, out object outcome) => throw NotServed();
    public object GetAttachments(string sessionID, int patientID, ref object matches, ref object error, ref object outcome) => throw NotServed();
    public object BookAppointment(string sessionID, int SlotId, string patientID, string reason, string bookedBy, string bookingNote, out object slot, out object error, out object outcome) => throw NotServed();
    public object CancelAppointment(string sessionID, int SlotId, string patientID, out object vError, out object outcome) => throw NotServed();
    public object GetAppointmentConfiguration(string sessionID, string startDate, string endDate, out object vAppointmentConfiguration, out object vError, out object outcome) => throw NotServed();
    public object GetAppointmentSessions(string sessionID, int appsite, string slotType, string startDate, string endDate, out object vAppointmentSessions, out object vError, out object outcome) => throw NotServed();
    public object GetPatientAppointments(string sessionID, string patientID, string startDate, string endDate, out object vPatientAppointments, out object vError, out object outcome) => throw NotServed();
    public object GetSlotsForSession(string sessionID, int appointmentSessionID, out object vSlotsForSession, out object vError, out object outcome) => throw NotServed();
    public object GetUserByID(string sessionID, int DBID, out object vUserDetails, out object vError, out object outcome) => throw NotServed();
    public object SetAppointmentStatusEx(string sessionID, int SlotId, string patientID, int status, out object vError, out object outcome) => throw NotServed();
    public object SetSlotType(string sessionID, int SlotId, string newType, string text, out object vError, out object outcome) => throw NotServed();
    public object SwapPatient(string sessionID, int patientID, out object error, out object outcome) => throw NotServed();
    public object GetPatientSearches(string sessionID, string Guid, string Site, string ReportType, out object PatientList, out object error, out object outcome) => throw NotServed();
    public object GetSlotsForSessionV2(string sessionID, int appointmentSessionID, out object vSlotsForSession, out object vError, out object outcome) => throw NotServed();
    public object SetSlotNotes(string sessionID, int SlotId, string notes, out object slotInfo, out object error, out object outcome) => throw NotServed();
    public object AddSlotComment(string sessionID, int SlotId, string comment, out object slotInfo, out object error, out object outcome) => throw NotServed();
    public object GetBookedPatientsV2(string sessionID, int within, int before, out object booked, out object error, out object outcome) => throw NotServed();
    public object GetPatientAppointmentsV2(string sessionID, string patientID, string startDate, string endDate, out object vPatientAppointments, out object vError, out object outcome) => throw NotServed();
    public object GetAttachmentsV2(string sessionID, int patientID, ref object matches, ref object error, ref object outcome) => throw NotServed();
    public object GetBase64AttachmentDataV2(string CurrentSessionID, int patientID, string DDSGuid, out object XMLResult, out object error, out object outcome) => throw NotServed();
    public object UpdateAttachment(string sessionID, string patientID, string attachmentGuid, int provisional, int pfsVisbile, out object outcome, out object error) => throw NotServed();
    public object ManageSessionHolders(string sessionID, int appointmentSessionHolderId, string addSessionHolder, string removeSessionHolder, out object error, out object outcome) => throw NotServed();
}
