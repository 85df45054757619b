namespace Ixtarex.Toolbar.Client.Services.IdentityAgent;

/// <summary>
///     A Spine Session Id is issues as part of the SSP authentication for the user. The Spine Session Id is a RE1.5 and should be
///     cleared and reused in the event of errors - for example a 401 Unauthorised is returned indicating that this session has
///     expired and a login is required to retrieve a new session id.
///     https://nhsconnect.github.io/prm-patient-access-requests/technical/spine/spine-sso.html
/// </summary>
public record SpineSessionId(string Value)
{
    /// <summary>
    /// Returns the raw id, so string formatting and logging show the session id itself.
    /// </summary>
    public override string ToString() => Value;
}
