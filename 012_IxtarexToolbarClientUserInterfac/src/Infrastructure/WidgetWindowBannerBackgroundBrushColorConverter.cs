using Ixtarex.Toolbar.Client.UserInterface.ViewModels;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;




namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

/// <summary>
/// Chooses a banner background brush from a TrackingState: Patient and OptedOut get their own
/// pastel resources, and any other state gets the green default.
/// </summary>
public class WidgetWindowBannerBackgroundBrushColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var defaultColor = Application.Current.FindResource("GreenPastelLight-Brush");
        var patientColor = Application.Current.FindResource("BluePastelLight-Brush");
        var optedOutColor = Application.Current.FindResource("YellowPastelLight-Brush");

        // The value must be a boxed TrackingState; a null value or another type throws instead of
        // falling back to the default.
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
        throw new NotImplementedException();
    }
}
