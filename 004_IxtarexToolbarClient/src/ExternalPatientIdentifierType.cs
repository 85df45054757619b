/*
 * Kinds of external patient identifier, with Unknown as the default zero value.
 */
namespace Ixtarex.Toolbar.Client;

public enum ExternalPatientIdentifierType
{
    Unknown,
    NhsNumber,
    LocalPatient,
    NationalShortFormScottishCHI
}
