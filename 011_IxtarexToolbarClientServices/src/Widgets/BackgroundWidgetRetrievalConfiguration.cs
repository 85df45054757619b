/*
 * Options bound from the widgets configuration section; UpdateFrequency sets the refresh interval
 * and is one minute unless configured.
 */
namespace Ixtarex.Toolbar.Client.Services.Widgets;

public class BackgroundWidgetRetrievalConfiguration
{
    public static string ConfigurationKey => ConfigurationHelper.CreateConfigurationSectionName("widgets");

    public TimeSpan UpdateFrequency { get; set; } = TimeSpan.FromMinutes(1);
}
