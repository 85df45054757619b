namespace Ixtarex.Toolbar.Client.Services.Server;

/// <summary>
/// The local user as sent to the server with widget requests.
/// </summary>
public class User
{
    public string? Sub { get; set; }
    public string? Name { get; set; }
    public string? OrgId { get; set; }
    public string? OrgIdType { get; set; }
    public string? OrgName { get; set; }
}

/// <summary>
/// The current patient as sent to the server with widget requests; dates are yyyy-MM-dd.
/// </summary>
public class Patient
{
    public string? Address { get; set; }
    public string? Name { get; set; }
    public string? PostalCode { get; set; }
    public string? Gender { get; set; }
    public string? FamilyName { get; set; }
    public string? BirthDate { get; set; }
    public string? DeceasedDate { get; set; }
    public string? Email { get; set; }
    public string? GivenName { get; set; }
    public string? PhoneNumber { get; set; }
    public string? Sub { get; set; }
    public string? SubType { get; set; }
}
