/*
 * Maps a UserMessageType to a pastel background brush looked up by key in application resources.
 * Success, Warning and Error each get their own brush, while any other value, including null, gets
 * the blue default.
 */
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;




namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

public class UserMessageBackgroundBrushColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // All four brushes are looked up on each call, even though only one is returned.
        // FindResource throws when a key is missing, so every key must exist.
        var defaultColor        = Application.Current.FindResource("BluePastelLight-Brush");
        var successMessageColor = Application.Current.FindResource("GreenPastelLight-Brush");
        var warnMessageColor    = Application.Current.FindResource("YellowPastelLight-Brush");
        var errMessageColor     = Application.Current.FindResource("OrangePastelLight-Brush");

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

    public object? ConvertBack(object? value, Type targetType,  object? parameter, CultureInfo culture)
    {
        // The converter is one-way, so it only suits one-way bindings.
        throw new NotImplementedException();
    }
}
