/*
 * User interface options filled from configuration and the AddApplicationServices callback; by
 * default a UserData folder sits under a fixed ProgramData path and is created when absent.
 */
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace Ixtarex.Toolbar.Client.UserInterface;

public class UserInterfaceSettings
{
    public static string ConfigurationKey = ConfigurationHelper.CreateConfigurationSectionName("userInterface");

    public bool UserDataDirectoryForceCreate { get; set; } = true;

    [Required] public string UserDataDirectoryName { get; set; } = "UserData";

    [Required]
    public string UserDataDirectoryParent { get; set; } =
        Path.Combine(Syroot.Windows.IO.KnownFolders.ProgramData.ExpandedPath, "Dalrirel", "conneQt Toolbar");

    [Required] public string OrganisationPreferencesSite { get; set; } = "organisationpreferencesui/login";

}
