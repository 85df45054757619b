namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services;

/// <summary>
/// A rule deciding whether web messaging stays allowed once a web resource has been accessed.
/// </summary>
public interface IDetermineWebMessagingPermitted
{
    WebResourceAccessedResult DeterminePermissionBasedOnAccessedWebResource(Uri resourceUri);
}

public enum WebResourceAccessedResult
{
    WebMessagingAllowed,
    WebMessagingDenied,
}
