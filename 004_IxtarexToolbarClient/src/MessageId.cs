/*
 * Wraps a message identifier string; ToString returns the bare value, not record syntax.
 */
namespace Ixtarex.Toolbar.Client;
public record MessageId(string Value)
{
    public override string ToString() => Value;
}
