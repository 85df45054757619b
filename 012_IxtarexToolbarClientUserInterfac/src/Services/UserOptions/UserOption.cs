using System.ComponentModel.DataAnnotations;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.UserOptions;

public class UserOption
{
    /// <summary>
    /// Key and DisplayName are enforced only where data annotation validation is actually run.
    /// </summary>
    [Required]
    public string Key { get; set; }

    [Required]
    public string DisplayName { get; set; }

    public bool IsRequired { get; set; }

    /// <summary>
    /// Identification of any local system connection needed by the widget.
    /// </summary>
    /// <remarks>Used to map widgets to overall connection availability requirements.</remarks>
    public string? LocalSystemConnection { get; set; } = null;
}
