/*
 * Wraps a widget icon string as a record compared by value.
 */
namespace Ixtarex.Toolbar.Client;
public record WidgetIcon(string Value)
{
}
