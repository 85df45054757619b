/*
 * Maps a UserMessageType to a dark foreground brush from application resources. It uses the same
 * cases and colour families as the background converter, so text and background for one message
 * type match.
 */
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;




namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

public class UserMessageForegroundBrushColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Each lookup runs on every conversion, and FindResource throws if a key is absent, so all
        // four keys must be defined.
        var defaultColor = Application.Current.FindResource("BlueSecondaryDark-Brush");
        var successMessageColor = Application.Current.FindResource("GreenSecondaryDark-Brush");
        var warnMessageColor = Application.Current.FindResource("YellowSecondaryDark-Brush");
        var errMessageColor = Application.Current.FindResource("OrangeSecondaryDark-Brush");

        return value is UserMessageType type
            ? type switch
            {
                    UserMessageType.Success => successMessageColor,
                    UserMessageType.Warning => warnMessageColor,
                    UserMessageType.Error => errMessageColor,
                    _ => defaultColor
            }
            : defaultColor;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
              // Throws, so the converter only works in one-way bindings.
              throw new NotImplementedException();
    }
}
