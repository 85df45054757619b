/*
 * Wraps a first name; ToString gives the plain name text.
 */
namespace Ixtarex.Toolbar.Client;

public record FirstName(string Value)
{
    public override string ToString()
    {
        return Value;
    }
}
