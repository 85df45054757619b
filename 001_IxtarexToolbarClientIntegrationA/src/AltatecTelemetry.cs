using System.Diagnostics;
using System.Reflection;

namespace Ixtarex.Toolbar.Client.Integration.Altatec;

/// <summary>
/// Holds the activity source that tracing in this connector starts its activities from.
/// </summary>
public static class AltatecTelemetry
{
  public static string ServiceName => "Ixtarex.Toolbar.Client.Integration.Altatec";

  internal static ActivitySource ActivitySource { get; private set; }

  static AltatecTelemetry()
  {
    var serviceVersion = typeof(AltatecTelemetry).Assembly.GetName().Version?.ToString() ??
                         "1.0.0.0";

    ActivitySource = new ActivitySource(
      ServiceName,
      serviceVersion
    );
  }
}
