// Stand-in for the icon kinds of MahApps.Metro.IconPacks (package MahApps.Metro.IconPacks): the kinds the
// program names, and a few common Bootstrap names a widget may ask for (others fall back to EmojiNeutral).
namespace MahApps.Metro.IconPacks;

public enum PackIconBoxIconsKind
{
    SolidCheckCircle,
    SolidErrorAlt,
    SolidInfoCircle,
}

public enum PackIconBootstrapIconsKind
{
    Bell,
    Calendar,
    Capsule,
    ChatDots,
    Clipboard,
    ClipboardCheck,
    EmojiNeutral,
    EmojiSmile,
    Envelope,
    FileEarmarkMedical,
    FileEarmarkText,
    Gear,
    Globe,
    Heart,
    HeartPulse,
    House,
    Link,
    Newspaper,
    People,
    Person,
    Search,
    Telephone,
}
