/*
 * Contract exposing a string name for a local system connection.
 */
namespace Ixtarex.Toolbar.Client.Integration;

public interface IDefineLocalSystemConnectionMetadata
{
    string GetLocalSystemStringName();
}
