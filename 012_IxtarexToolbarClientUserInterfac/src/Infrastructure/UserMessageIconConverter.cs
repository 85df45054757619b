/*
 * Chooses a BoxIcons glyph for a UserMessageType: a check for Success, an error glyph for Error,
 * and the info circle for Warning and for anything else.
 */
using MahApps.Metro.IconPacks;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;




namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

public class UserMessageIconConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var defaultIcon = PackIconBoxIconsKind.SolidInfoCircle;
        var successIcon = PackIconBoxIconsKind.SolidCheckCircle;
        // Warning shares the default info glyph, so only colour distinguishes warnings from plain
        // messages.
        var warnIcon = PackIconBoxIconsKind.SolidInfoCircle;
        var errorIcon = PackIconBoxIconsKind.SolidErrorAlt;

        return value is UserMessageType type
            ? type switch
            {
                UserMessageType.Success => successIcon,
                UserMessageType.Warning => warnIcon,
                UserMessageType.Error => errorIcon,
                _ => defaultIcon
            }
            : defaultIcon;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // The converter is one-way, so it only suits one-way bindings.
        throw new NotImplementedException();
    }
}
