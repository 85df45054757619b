/*
 * Holds the toast display durations, read as options under the section that ConfigurationKey
 * names; the defaults are 3 seconds, or 60 when user action is required.
 */
using System;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.BackgroundNotifications;

public class WpfToastDisplayNotificationsSettings
{
    public static string ConfigurationKey => ConfigurationHelper.CreateConfigurationSectionName("ToastDisplay");
    
    public TimeSpan DisplayDuration { get; set; } = TimeSpan.FromSeconds(3);
    
    public TimeSpan UserActionDisplayDuration { get; set; } = TimeSpan.FromSeconds(60);
}
