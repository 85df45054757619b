/*
 * Options bound under a section named from "UserOptions", listing the user options; the list is
 * empty when nothing is configured.
 */
using Ixtarex.Toolbar.Client.Integration;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.UserOptions
{
  public class UserOptionsSettings
  {
    public UserOptionsSettings()
    {
    }

    public static string ConfigurationKey => ConfigurationHelper.CreateConfigurationSectionName("UserOptions");

    public List<UserOption> Values { get; set; } = new List<UserOption>(capacity: 0);
  }
}
