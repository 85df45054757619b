/*
 * Custom icon bytes with content type; the array compares by reference.
 */
namespace Ixtarex.Toolbar.Client
{
    public record WidgetCustomIcon(byte[] Content, string ContentType);
}
