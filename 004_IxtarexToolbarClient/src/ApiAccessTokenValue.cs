/*
 * Wraps a token value string; ToString returns the bare string only.
 */
namespace Ixtarex.Toolbar.Client;

public record ApiAccessTokenValue(string Value)
{
    public override string ToString()
    {
        return Value;
    }
}
