using System.Diagnostics;

namespace Ixtarex.Toolbar.Client.Integration.Tpp;

public static class TppTelemetry
{
    public static string ServiceName => typeof(TppTelemetry).Namespace!;

    internal static ActivitySource ActivitySource { get; }

    static TppTelemetry()
    {
        // Falls back to a fixed version when the assembly has none, so the ActivitySource always
        // has a version string.
        string? version = typeof(TppTelemetry).Assembly.GetName().Version?.ToString() ?? "1.0.0.0";
        ActivitySource = new ActivitySource(ServiceName, version);
    }
}
