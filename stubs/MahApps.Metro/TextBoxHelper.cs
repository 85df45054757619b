// Stand-in for MahApps.Metro.Controls.TextBoxHelper (package MahApps.Metro): the Watermark attached property,
// shown here as the text box's tool tip.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls;

public static class TextBoxHelper
{
    public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached(
        "Watermark", typeof(string), typeof(TextBoxHelper),
        new FrameworkPropertyMetadata(string.Empty, (d, e) => { if (d is TextBox box) box.ToolTip = e.NewValue; }));

    public static string GetWatermark(DependencyObject element) => (string)element.GetValue(WatermarkProperty);

    public static void SetWatermark(DependencyObject element, string value) => element.SetValue(WatermarkProperty, value);
}
