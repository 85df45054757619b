/*
 * Wraps a widget identifier; ToString returns the bare string, not record syntax.
 */
namespace Ixtarex.Toolbar.Client;
public record WidgetId(string Value)
{
    public override string ToString() => Value;
}
