/*
 * Wraps a token key string; ToString yields the raw value only.
 */
namespace Ixtarex.Toolbar.Client;

public record ApiAccessTokenKey(string Value)
{
    public override string ToString()
    {
        return Value;
    }
}
