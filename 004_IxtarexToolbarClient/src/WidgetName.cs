/*
 * Wraps a widget name; ToString returns the bare string, not record syntax.
 */
namespace Ixtarex.Toolbar.Client;
public record WidgetName(string Value)
{
    public override string ToString() => Value;
}
