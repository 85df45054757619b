/*
 * Converts a WidgetIcon or an icon name to a Bootstrap icon kind, matching names
 * case-insensitively. Unknown names and other values fall back to a neutral emoji icon.
 * ConvertBack wraps a kind's enum name in a new WidgetIcon.
 */
using MahApps.Metro.IconPacks;
using System;
using System.Globalization;
using System.Windows.Data;




namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

public class WidgetIconConverter : IValueConverter
{

    /// <summary>
    /// Used for every unparsable or unsupported input in both directions.
    /// </summary>
    private static PackIconBootstrapIconsKind DefaultValue = PackIconBootstrapIconsKind.EmojiNeutral;


    public object Convert(
        object? value, 
        Type targetType, 
        object? parameter, 
        CultureInfo culture)
    {
        if (value is WidgetIcon i) return Parse(i.Value);
        if (value is string s) return Parse(s);
        return DefaultValue;
    }


    public object ConvertBack(
        object? value, 
        Type targetType, 
        object? parameter, 
        CultureInfo culture)
    {
        return value is PackIconBootstrapIconsKind i
            ? new WidgetIcon(i.ToString())
            : new WidgetIcon(DefaultValue.ToString());
    }


    private static PackIconBootstrapIconsKind Parse(string value)
    {
        // Enum.TryParse also accepts numeric strings, so "99999" can parse to an undefined value;
        // the IsDefined check sends such values to the default.
        Enum.TryParse(typeof(PackIconBootstrapIconsKind), value, ignoreCase: true, out object? result);
        return result is PackIconBootstrapIconsKind kind && Enum.IsDefined(typeof(PackIconBootstrapIconsKind), kind)
            ? kind
            : DefaultValue;
    }
}
