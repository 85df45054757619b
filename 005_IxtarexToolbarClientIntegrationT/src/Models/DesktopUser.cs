/*
 * Holds the site and signed-in user details taken from the desktop system, set once through
 * init-only properties; each text field is null when unknown.
 */
namespace Ixtarex.Toolbar.Client.Integration.Tpp.Models;

internal class DesktopUser
{
    public string? SiteName { get; init; } = null;

    public string? SiteId { get; init; } = null;

    public string? SiteTelephone { get; init; } = null;

    public string? SiteFax { get; init; } = null;

    public string? SiteEmail { get; init; } = null;

    public string? SitePostCode { get; init; } = null;

    /// <summary>
    /// This field, UserAccessRights and UserGroups start as empty arrays rather than null, so
    /// callers can enumerate them without checks.
    /// </summary>
    public string[] SiteAddressLines { get; init; } = Array.Empty<string>();

    public string? UserTitle { get; init; } = null;

    public string? UserFirstName { get; init; } = null;

    public string? UserMiddleNames { get; init; } = null;

    public string? UserSurname { get; init; } = null;

    public string? UserUserName { get; init; } = null;

    public string? UserGender { get; init; } = null;

    public string? UserRole { get; init; } = null;

    public string? UserRoleCode { get; init; } = null;

    public string? UserNationalId { get; init; } = null;

    public string? UserNationalIdType { get; init; } = null;

    public string[] UserAccessRights { get; init; } = Array.Empty<string>();

    public string[] UserGroups { get; init; } = Array.Empty<string>();
}
