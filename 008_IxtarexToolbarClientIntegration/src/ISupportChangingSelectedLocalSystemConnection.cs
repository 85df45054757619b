namespace Ixtarex.Toolbar.Client.Integration;

/// <summary>
/// For installations that define several connections but use one at a time, allowing the active one
/// to be switched by name.
/// </summary>
public interface ISupportChangingSelectedLocalSystemConnection
{
    /// <summary>
    /// Allows supporting changing the process that handles integrations if required for the local system
    /// </summary>
    bool SupportsLocalSystemSelection { get; }

    /// <summary>
    /// The process that handles integrations for the current machine may need changing, especially if
    /// a toolbar installation provides multiple CAD/EMR etc integration. However a client toolbar will
    /// only support at most one integration, however could have multiple different integrations defined.
    /// </summary>
    Task SetLocalSystemConnectionNameAsync(string name, CancellationToken cancellationToken);

    /// <summary>
    /// Name of the currently active connection.
    /// </summary>
    string GetLocalSystemConnectionName();

    /// <summary>
    /// Names that can be passed to SetLocalSystemConnectionNameAsync.
    /// </summary>
    IReadOnlyCollection<string> GetLocalSystemConnectionNames();
}
