using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Ixtarex.Toolbar.Client.Web.Models.Tpp;

/// <param name="Topic">
/// Topic is a string which describes the encounter, this will show up to a user in the active
/// encounters list, and is limited to 255 characters. Example: "Fracture
/// Clinic"
/// </param>
/// <param name="ApiKey">
/// ApiKey defines the client's key which has the correct permissions to write to the patient
/// record. This is supplied by using the Client Registration API, or through the
/// SystemOne admin application.
/// </param>
/// <param name="DeviceId">
/// DeviceId defines the device identifier which is used to audit which device wrote information
/// to SystemOne, it must be between 1 and 25 characters long.
/// </param>
/// <param name="DeviceVersion">
/// DeviceVersion defines the version of the device, it is also used for auditing information, it
/// must be between 1 and 25 characters in length. For example, this could be the
/// device model, or the firmware version.
/// </param>
/// <param name="PatientNhsNumber">
/// PatientNhsNumber is the MASTER identifier used to record this encounter on. This must be a
/// valid NHS number (to pass the checksum validation), and will be automatically translated into
/// the correct PatientPseudoNumber by our system.
/// </param>
/// <param name="PatientPseudoNumber">
/// PatientPseudoNumber is an alternative method of looking up patient records, for when TPP's
/// Solidarity service is enabled on the patient record. This field should be supplied as an MD5
/// hashed string. Use of this is only recommended where the PatientNhsNumber is not available,
/// and in instances where Solidarity is enabled for the patient.
/// </param>
/// <param name="Documents">
/// Documents are one or more files, TPP currently does not have condence levels on how certain a
/// file has been sorted into the correct category or subject. Files can be attached to an
/// encounter of any state, if no active encounter is bound to the session, then an
/// encounter is started on behalf of the user for the uploaded file.
/// </param>
/// <param name="Notes">
/// Notes is a no structure but freetext expression, added to the patient record within the
/// progress notes. The API will not take this as a single input, and instead it will be broken
/// into chunks no site than 2048 characters.
/// </param>
public record TppEncounterRequestV2(
    string Topic,
    string ApiKey,
    string DeviceId,
    string DeviceVersion,
    string PatientNhsNumber,
    string PatientPseudoNumber,
    IEnumerable<DocumentInformation>? Documents = null,
    IEnumerable<string>? Notes = null,
    IEnumerable<TppCodedDataItem>? CodedDataItems = null,
    bool LeaveRecordOpen = false);
