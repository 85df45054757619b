using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.Integration.Altatec.Domain;

/// <summary>
///  Represents the user that is logged into ALTATEC
/// </summary>
public class DesktopUser
{
    /// <summary>
    /// The organisation that the user is working for.
    /// </summary>
    public AltatecOrganisation Organisation { get; set; }

    /// <summary>
    /// Optional fields are Maybe, so absent values need no null checks.
    /// </summary>
    public UserName UserId { get; set; }

    /// <summary>
    /// Held as text, unlike the Guid-typed UserGuid below.
    /// </summary>
    public Maybe<string> AltatecRefId { get; set; }

    public Guid UserGuid { get; set; }

    public Maybe<Title> Title { get; set; }

    public Maybe<FirstName> FirstName { get; set; }

    public Maybe<LastName> LastName { get; set; }

    public Maybe<EmailAddress> Email { get; set; }

    public Maybe<AltatecPersonCategory> Category { get; set; }
}
