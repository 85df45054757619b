/*
 * Draws a filled dot, red by default or in a given color, over the top-right corner of the adorned
 * element.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

public class NotificationAdorner : Adorner
{
    private readonly Color _color = Colors.Red;

    public NotificationAdorner(UIElement adornedElement) : base(adornedElement) { }

    public NotificationAdorner(UIElement adornedElement, Color color) : base(adornedElement)
    {
        _color = color;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        // The rect starts at the origin with DesiredSize, so a 40×20 element gets the dot centred
        // at (40, 0), with half of it past the corner.
        var rect = new Rect(AdornedElement.DesiredSize);
        drawingContext.DrawEllipse(
            new SolidColorBrush(_color),
            new Pen(new SolidColorBrush(_color), 1.5),
            rect.TopRight,
            5.5,
            5.5);
    }
}
