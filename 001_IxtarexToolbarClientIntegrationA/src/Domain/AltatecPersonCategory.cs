namespace Ixtarex.Toolbar.Client.Integration.Altatec.Domain;

/// <summary>
/// Describes an ALTATEC role, for example RECEPTIONIST or ADMIN
/// </summary>
public class AltatecPersonCategory
{
    /// <summary>
    /// RefId and Description identify the role; values are text.
    /// </summary>
    public string DatabaseId { get; init; }

    public string RefId { get; init; }

    public string Description { get; init; }
}
