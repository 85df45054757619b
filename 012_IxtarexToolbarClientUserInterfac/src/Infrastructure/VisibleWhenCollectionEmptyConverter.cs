/*
 * Shows an element only when the bound value is an IList with zero items; null or any non-IList
 * value collapses it.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;




namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

public class VisibleWhenCollectionEmptyConverter : IValueConverter
{
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Conversion is one-way.
        throw new NotSupportedException();
    }


    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var list = value as IList;
        return list is { Count: 0 } ? Visibility.Visible : Visibility.Collapsed;
    }
}
