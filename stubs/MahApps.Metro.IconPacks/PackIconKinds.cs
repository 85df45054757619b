// Stand-in for the icon kinds of MahApps.Metro.IconPacks (package MahApps.Metro.IconPacks): the kinds the
// program names, and those the server stand-in's widgets name (others fall back to EmojiNeutral).
namespace MahApps.Metro.IconPacks;

public enum PackIconBoxIconsKind
{
    SolidCheckCircle,
    SolidErrorAlt,
    SolidInfoCircle,
}

public enum PackIconBootstrapIconsKind
{
    Calendar,
    EmojiNeutral,
    Envelope,
    Newspaper,
}
