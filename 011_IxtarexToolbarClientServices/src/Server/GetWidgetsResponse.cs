namespace Ixtarex.Toolbar.Client.Services.Server;

/// <summary>
/// The widgets the server offers the current user, in display order.
/// </summary>
public class GetWidgetsResponse
{
    public Widget[] Widgets { get; set; } = [];
}

/// <summary>
/// A widget as the server describes it; the id is "{third party}/{name}".
/// </summary>
public class Widget
{
    public string Id { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string Icon { get; set; } = string.Empty;
    public bool RequiresUserData { get; set; }
    public bool RequiresPatientData { get; set; }
    public bool RequiresWebMessaging { get; set; }
    public string[]? CallbackRegisteredEvents { get; set; }
    public CustomIcon? CustomIcon { get; set; }
}

/// <summary>
/// A widget's own icon, its content base64 encoded.
/// </summary>
public class CustomIcon
{
    public string? ContentType { get; set; }
    public string? Content { get; set; }
}
