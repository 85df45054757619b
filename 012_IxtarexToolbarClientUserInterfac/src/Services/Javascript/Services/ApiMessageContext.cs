/*
 * Carries the per-message data a request handler receives: the sending widget and its origin, the
 * message's effective time, and the validated token's claims and expiry.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services;

public class ApiMessageContext
{
    public required Widget Widget { get; set; }

    public required Uri WidgetOrigin { get; set; }

    public required DateTimeOffset Timestamp { get; set; }

    public required IReadOnlyCollection<Claim> Claims { get; set; }

    public required DateTimeOffset Expiry { get; set; }
}
