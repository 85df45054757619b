namespace Ixtarex.Toolbar.Client.UserInterface.Services.InstantMessaging;

using System;

public class InstantMessagingConfiguration
{
    public static string ConfigurationKey => ConfigurationHelper.CreateConfigurationSectionName("InstantMessaging");

    /// <summary>
    /// Date before expiration that we attempt to refresh the code to ensure we always have a fresh code when needed
    /// </summary>
    public TimeSpan CodeGenerationPrefetchBuffer { get; set; } = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Interval between updates to the UI to update details of how close we are to the expiration of the code
    /// </summary>
    public TimeSpan CodeGenerationUserInterfaceUpdateFrequency { get; set; } = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Interval between background checks of the stored token to see if it is close to expiry and needs fetching / refreshing
    /// </summary>
    public TimeSpan CodeGenerationBackgroundFetchFrequency { get; set; } = TimeSpan.FromSeconds(1);
    /// <summary>
    /// Delay between background download cycles; it is counted after each cycle finishes.
    /// </summary>
    public TimeSpan UpdateFrequency { get; set; } = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Upper bound on messages requested from the server in one download.
    /// </summary>
    public int MaximumListSize { get; set; } = 20;
}
