namespace Ixtarex.Toolbar.Client.Integration.AccessCredentials;

/// <summary>
/// Connect to external services/systems like CAD etc by readonly credentials/secrets 
/// </summary>
public record IntegrationSystem(string Identifier);
