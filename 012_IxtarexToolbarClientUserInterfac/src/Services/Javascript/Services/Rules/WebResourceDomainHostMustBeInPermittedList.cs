/*
 * Allows web messaging only when the accessed resource's host is in a fixed list. Matching ignores
 * case but needs an exact host. The Uri constructor reduces each permitted URI to its host and
 * passes the result to the string constructor.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Rules;

public class WebResourceDomainHostMustBeInPermittedList : IDetermineWebMessagingPermitted {
    private readonly IEnumerable<string> _permittedHostDomains;


    public WebResourceDomainHostMustBeInPermittedList(IEnumerable<Uri> permittedHostDomains)
        : this(permittedHostDomains.Select(x => x.Host)) {}

    public WebResourceDomainHostMustBeInPermittedList(IEnumerable<string> permittedHostDomains) {
        _permittedHostDomains = permittedHostDomains;
    }

    public WebResourceAccessedResult DeterminePermissionBasedOnAccessedWebResource(Uri resourceUri) {
        var host = resourceUri.Host;

        if (!_permittedHostDomains.Contains(host, StringComparer.OrdinalIgnoreCase)) {
            return WebResourceAccessedResult.WebMessagingDenied;
        }

        return WebResourceAccessedResult.WebMessagingAllowed;
    }
}
