/*
 * A WPF binding converter that shows an element only while the tracking state is None, and maps
 * any Visibility back to Patient.
 */
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;




namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

public class TrackingStatusToVisibilityConverter : IValueConverter
{



    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // A null value or one that is not a TrackingState keeps None, so the element stays
        // Visible.
        TrackingState x = TrackingState.None;
        if (value is TrackingState)
        {
            x = (TrackingState)value;
        }
        else if (value is TrackingState?)
        {
            var state = (TrackingState?)value;
            x = state.HasValue ? state.Value : TrackingState.Unknown;
        }
        // Any state other than None, including Unknown, collapses the element.
        return (x != TrackingState.None) ? Visibility.Collapsed : Visibility.Visible;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is Visibility)
        {
            // Both Visible and Collapsed map to Patient; any other input maps to None.
            return TrackingState.Patient;
        }
        return TrackingState.None;
    }
}
