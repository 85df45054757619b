/*
 * Wraps a last name as a record; ToString returns the raw text.
 */
namespace Ixtarex.Toolbar.Client;

public record LastName(string Value)
{
    public override string ToString() => Value;
}
