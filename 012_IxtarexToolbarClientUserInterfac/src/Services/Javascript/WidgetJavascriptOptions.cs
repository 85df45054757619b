/*
 * Holds the widget JavaScript settings; the minimum message processing timeout defaults to five
 * seconds when configuration doesn't set it.
 */
using System;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript;

public class WidgetJavascriptOptions
{
    public static string ConfigurationKey => ConfigurationHelper.CreateConfigurationSectionName("widgets:javascript");

    public TimeSpan RequestMessageMinimumTimeout { get; set; } = TimeSpan.FromSeconds(5);
}
