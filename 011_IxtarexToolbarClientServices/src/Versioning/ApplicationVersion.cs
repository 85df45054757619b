namespace Ixtarex.Toolbar.Client.Services.Versioning;

/// <summary>
/// The toolbar's version and the patient administration system it is connected to, if any.
/// </summary>
public record ApplicationVersion(string Version, string? PatientAdministrationSystem);
