/*
 * Maps a bool or bool? binding value to Visible when true and Hidden otherwise, so the hidden
 * element still takes up layout space; null or any non-bool input counts as false. ConvertBack
 * returns true only for Visible, so Hidden and Collapsed both give false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

public class BooleanVisibilityConverter : IValueConverter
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
        return visible ? Visibility.Visible : Visibility.Hidden;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is Visibility)
        {
            var visibility = (Visibility)value;
            return (visibility == Visibility.Visible);
        }

        return false;
    }
}
