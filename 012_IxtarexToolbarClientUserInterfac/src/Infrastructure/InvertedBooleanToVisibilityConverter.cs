/*
 * Inverse of the plain boolean converter: a true bool or bool? gives Collapsed, which removes the
 * element from layout, while false, null or any non-bool input gives Visible. ConvertBack returns
 * true only for Collapsed, so both Visible and Hidden map back to false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

public class InvertedBooleanToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var visible = false;
        if (value is bool)
        {
            visible = (bool)value;
        }
        else if (value is bool?)
        {
            var nullable = (bool?)value;
            visible = nullable.HasValue ? nullable.Value : false;
        }
        return visible ? Visibility.Collapsed : Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is Visibility)
        {
            var visibility = (Visibility)value;
            return (visibility == Visibility.Collapsed);
        }

        return false;
    }
}
