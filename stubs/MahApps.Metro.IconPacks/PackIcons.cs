// Stand-in for the icon controls of MahApps.Metro.IconPacks (package MahApps.Metro.IconPacks):
// PackIconBoxIcons and PackIconBootstrapIcons with their Kind. Without the icon font they show the
// kind's name as text.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]
[assembly: XmlnsPrefix("http://metro.mahapps.com/winfx/xaml/iconpacks", "iconPacks")]

namespace MahApps.Metro.IconPacks;

public abstract class PackIconControl<TKind> : ContentControl where TKind : struct, Enum
{
    public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
        nameof(Kind), typeof(TKind), typeof(PackIconControl<TKind>),
        new PropertyMetadata(default(TKind), (d, e) => ((ContentControl)d).Content = e.NewValue?.ToString()));

    protected PackIconControl() => Content = Kind.ToString();

    public TKind Kind
    {
        get => (TKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }
}

public class PackIconBoxIcons : PackIconControl<PackIconBoxIconsKind>
{
}

public class PackIconBootstrapIcons : PackIconControl<PackIconBootstrapIconsKind>
{
}
