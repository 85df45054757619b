using Ixtarex.Toolbar.Client.UserInterface.ViewModels;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;




namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

/// <summary>
/// Chooses a dark banner foreground brush from a TrackingState, using the same cases and colour
/// families as the background converter.
/// </summary>
public class WidgetWindowBannerForegroundBrushColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var defaultColor = Application.Current.FindResource("GreenSecondaryDark-Brush");
        var patientColor = Application.Current.FindResource("BlueSecondaryDark-Brush");
        var optedOutColor = Application.Current.FindResource("YellowSecondaryDark-Brush");

        // The direct cast requires a TrackingState; null or another type throws rather than
        // yielding the default brush.
        var state = (TrackingState)value;
        return state switch
        {
            TrackingState.Patient => patientColor,
            TrackingState.OptedOut => optedOutColor,
            _ => defaultColor
        };
    }




    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // One-way only; a two-way binding would throw here.
        throw new NotImplementedException();
    }
}
