using System.Diagnostics;

namespace Ixtarex.Toolbar.Client.UserInterface;

public static class UserInterfaceTelemetry
{
    public static string ServiceName => "Ixtarex.Toolbar.Client.UserInterface";

    internal static ActivitySource ActivitySource { get; private set; }

    static UserInterfaceTelemetry()
    {
        var version = typeof(UserInterfaceTelemetry).Assembly.GetName().Version?.ToString() ?? "1.0.0.0";
        ActivitySource = new ActivitySource(ServiceName, version);
    }
}
