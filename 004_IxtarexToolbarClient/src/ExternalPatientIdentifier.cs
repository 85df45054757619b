/*
 * Pairs a patient identifier string with the kind of identifier it is.
 */
namespace Ixtarex.Toolbar.Client;

public record ExternalPatientIdentifier(string Value, ExternalPatientIdentifierType Type);
