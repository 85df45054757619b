/*
 * Options bound under a section named from "messages" that set the download interval, one minute
 * by default.
 */
namespace Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

public class BackgroundMessagesConfiguration
{
  public static string ConfigurationKey => Ixtarex.Toolbar.Client.ConfigurationHelper.CreateConfigurationSectionName("messages");
  public TimeSpan UpdateFrequency { get; set; } = TimeSpan.FromMinutes(1);
}
