namespace Ixtarex.Toolbar.Client;

/// <summary>
/// Record of an identifier value and its type; equality compares both.
/// </summary>
public record LocalPatientInstanceId(string Value, string Type);
