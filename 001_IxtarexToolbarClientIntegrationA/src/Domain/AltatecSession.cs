using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.Integration.Altatec.Domain;

/// <summary> ALTATEC session.</summary>
/// <param name="SessionId">  Identifier for the session.</param>
/// <param name="Context">Access context for the session.</param>
public record AltatecSession(string SessionId, ThirdPartyContext Context)
{
    /// <summary>Gets the session ID.</summary> the session id.
    public override string ToString() => SessionId;
}
