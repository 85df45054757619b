namespace Ixtarex.Toolbar.Client.Integration;

/// <summary>
/// A connection to one local clinical system, picked by its name; the capabilities it offers are
/// the other local system contracts that it implements.
/// </summary>
public interface ILocalSystemConnection : IDefineLocalSystemConnectionMetadata
{
}
