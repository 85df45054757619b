namespace Ixtarex.Toolbar.Client.Integration;

/// <summary>
/// Lets callers check which connection type is active without building one.
/// </summary>
public interface ILocalSystemConnectionTypeChecker
{
    /// <summary>
    /// Helps avoid having to obtain a connection when the local installation only has a "dummy", "no integration or currently disabled" connection set
    /// </summary>
    bool IsCurrentLocalSystemConnection<T>()
        where T : ILocalSystemConnection;
}
