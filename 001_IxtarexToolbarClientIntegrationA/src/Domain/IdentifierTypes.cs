namespace Ixtarex.Toolbar.Client.Integration.Altatec.Domain;

/// <summary>
/// This class holds the "strings" that are used to define the
/// Identifier types held within the ALTATEC Desktop System.
/// </summary>
internal static class IdentifierTypes
{
    /// <summary>
    /// The identifier type name that marks a patient's local ALTATEC identifier.
    /// </summary>
    internal const string LocalPatientIdentifier = "LocalId";
}
