namespace Ixtarex.Toolbar.Client.UseCases.Login;

/// <summary>
/// This describes a license that has been successfully retrieved via the agreement service
/// </summary>
public class CurrentLicenseAgreement
{
    public string Content { get; }
    public string Version { get; }

    public CurrentLicenseAgreement(string? content, string? version)
    {
        // Null, empty or whitespace content or version throws, so every instance holds both
        // values.
        Content = !string.IsNullOrWhiteSpace(content) ? content : throw new InvalidOperationException($"The {nameof(content)} for the license agreement must be present");
        Version = !string.IsNullOrWhiteSpace(version) ? version : throw new InvalidOperationException($"{nameof(version)} must be present for a current license");
    }
}
