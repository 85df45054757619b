/*
 * Exposes four string attached properties, MarginLeft, MarginTop, MarginRight and MarginBottom,
 * that each set one side of a FrameworkElement's Margin from XAML and leave the other three sides
 * as they are. Each registration wires a change callback that parses the string as an integer and
 * writes that side. A value that doesn't parse is ignored. Each callback starts from the element's
 * current Margin, so several of these on one element combine: MarginLeft="4" and MarginRight="8"
 * on a zero Margin yield 4,0,8,0.
 */
using System.Windows;

namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

public class AttachedProperties
{
    /// <summary>
    /// Callbacks run only when the stored value actually changes, so setting the same string twice
    /// updates the margin once.
    /// </summary>
    public static readonly DependencyProperty MarginRightProperty = DependencyProperty.RegisterAttached("MarginRight", typeof(string), typeof(AttachedProperties), new UIPropertyMetadata(OnMarginRightPropertyChanged));

    public static string GetMarginRight(FrameworkElement element) => (string)element.GetValue(MarginRightProperty);
    public static void SetMarginRight(FrameworkElement element, string value) => element.SetValue(MarginRightProperty, value);

    private static void OnMarginRightPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        // Only FrameworkElement has a Margin; on any other DependencyObject the value is stored
        // but has no effect.
        if (obj is not FrameworkElement element)
        {
            return;
        }
        // int.TryParse rejects null, empty and fractional text such as "2.5", so clearing the
        // property or giving a non-integer leaves the margin at its last applied value.
        if (!int.TryParse((string)args.NewValue, out var value))
        {
            return;
        }
        // Thickness is a struct, so the copy is changed and assigned back; writing
        // element.Margin.Right directly would not compile.
        var margin = element.Margin;
        margin.Right = value;
        element.Margin = margin;
    }

    public static readonly DependencyProperty MarginLeftProperty = DependencyProperty.RegisterAttached("MarginLeft", typeof(string), typeof(AttachedProperties), new UIPropertyMetadata(OnMarginLeftPropertyChanged));

    public static string GetMarginLeft(FrameworkElement element) => (string)element.GetValue(MarginLeftProperty);

    public static void SetMarginLeft(FrameworkElement element, string value) => element.SetValue(MarginLeftProperty, value);

    private static void OnMarginLeftPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        if (obj is not FrameworkElement element)
        {
            return;
        }
        if (!int.TryParse((string)args.NewValue, out var value))
        {
            return;
        }
        var margin = element.Margin;
        margin.Left = value;
        element.Margin = margin;
    }
    public static readonly DependencyProperty MarginTopProperty = DependencyProperty.RegisterAttached("MarginTop", typeof(string), typeof(AttachedProperties), new UIPropertyMetadata(OnMarginTopPropertyChanged));

    public static string GetMarginTop(FrameworkElement element) => (string)element.GetValue(MarginTopProperty);

    public static void SetMarginTop(FrameworkElement element, string value) => element.SetValue(MarginTopProperty, value);

    private static void OnMarginTopPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        if (obj is not FrameworkElement element)
        {
            return;
        }
        if (!int.TryParse((string)args.NewValue, out var value))
        {
            return;
        }
        var margin = element.Margin;
        margin.Top = value;
        element.Margin = margin;
    }
    public static readonly DependencyProperty MarginBottomProperty = DependencyProperty.RegisterAttached("MarginBottom", typeof(string), typeof(AttachedProperties), new UIPropertyMetadata(OnMarginBottomPropertyChanged));

    public static string GetMarginBottom(FrameworkElement element) => (string)element.GetValue(MarginBottomProperty);

    public static void SetMarginBottom(FrameworkElement element, string value) => element.SetValue(MarginBottomProperty, value);

    private static void OnMarginBottomPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        if (obj is not FrameworkElement element)
        {
            return;
        }
        if (!int.TryParse((string)args.NewValue, out var value))
        {
            return;
        }
        var margin = element.Margin;
        margin.Bottom = value;
        element.Margin = margin;
    }
}
