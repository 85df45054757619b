/*
 * Allows web messaging only for resources whose scheme is https, ignoring case; any other scheme,
 * such as http or file, is denied.
 */
#region

using System;

#endregion

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Rules;

public class WebResourceMustBeSecure : IDetermineWebMessagingPermitted {
    public WebResourceAccessedResult DeterminePermissionBasedOnAccessedWebResource(Uri resourceUri) {
        if (!resourceUri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)) {
            return WebResourceAccessedResult.WebMessagingDenied;
        }

        return WebResourceAccessedResult.WebMessagingAllowed;
    }
}
