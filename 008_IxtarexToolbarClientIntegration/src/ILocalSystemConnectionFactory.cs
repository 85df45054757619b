namespace Ixtarex.Toolbar.Client.Integration;

/// <summary>
/// Lists every local system connection the installation knows about.
/// </summary>
public interface ILocalSystemConnectionFactory
{
    /// <summary>
    /// Get all the integrations defined for the local machine. A specific local toolbar installation/application
    /// will only have one of these defined.
    /// </summary>
    IEnumerable<ILocalSystemConnection> GetLocalSystemConnections();
}
