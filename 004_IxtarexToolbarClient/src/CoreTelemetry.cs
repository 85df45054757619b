/*
 * Holds one process-wide ActivitySource, created once by the static constructor. It is named after
 * the service and versioned from the assembly, falling back to 1.0.0.0.
 */
using System.Diagnostics;

namespace Ixtarex.Toolbar.Client;

public static class CoreTelemetry
{
    static CoreTelemetry()
    {
        var assemblyVersion = typeof(CoreTelemetry).Assembly.GetName().Version?.ToString() ?? "1.0.0.0";

        ActivitySource = new ActivitySource(ServiceName, assemblyVersion);
    }

    public static string ServiceName => "Ixtarex.Toolbar.Client";
    internal static ActivitySource ActivitySource { get; private set; }
}
