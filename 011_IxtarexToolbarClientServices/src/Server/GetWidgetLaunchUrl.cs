namespace Ixtarex.Toolbar.Client.Services.Server;

/// <summary>
/// Body of a launch URL request; user and patient are null when not shared.
/// </summary>
public record GetWidgetLaunchUrlRequest(string WidgetId, User? User, Patient? Patient);

public class GetWidgetLaunchUrlResponse
{
    public Uri? LaunchUrl { get; set; }
}

/// <summary>
/// The launch URL of a widget, or the reason it could not be had.
/// </summary>
public class GetWidgetLaunchUrlOutcome
{
    private GetWidgetLaunchUrlOutcome(Uri? launchUri, GetWidgetLaunchUrlFailureReason? failureReason, string? failureMessage)
    {
        LaunchUri = launchUri;
        FailureReason = failureReason;
        FailureMessage = failureMessage;
    }

    public Uri? LaunchUri { get; }
    public GetWidgetLaunchUrlFailureReason? FailureReason { get; }
    public string? FailureMessage { get; }
    public bool IsFailure => FailureReason.HasValue;
    public bool IsSuccess => !IsFailure;

    public static GetWidgetLaunchUrlOutcome CreateSuccessOutcome(Uri? launchUri) => new(launchUri, null, null);

    public static GetWidgetLaunchUrlOutcome CreateFailureOutcome(GetWidgetLaunchUrlFailureReason reason, string? message = null) => new(null, reason, message);
}
