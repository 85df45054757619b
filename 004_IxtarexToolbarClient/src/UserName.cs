/*
 * Wraps a user name as a record; ToString returns the raw text.
 */
namespace Ixtarex.Toolbar.Client;

public record UserName(string Value)
{
    public override string ToString() => Value;
}
