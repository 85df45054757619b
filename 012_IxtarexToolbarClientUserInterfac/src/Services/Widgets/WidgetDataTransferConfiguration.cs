using Ixtarex.Toolbar.Client.UseCases.SelectWidget;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Widgets;

/// <summary>
/// Configuration settings for widget data transfer rules.
/// </summary>
public class WidgetDataTransferConfiguration
{
    /// <summary>
    /// Provides a key that can be used to reference this configuration data inside IConfiguration from the
    /// Microsoft.Extensions.Configuration library. This allows application settings from files, environment variables and
    /// other sources to be bound to a data structure for use in the application.
    /// </summary>
    public static string ConfigurationKey => ConfigurationHelper.CreateConfigurationSectionName("widgets");

    /// <summary>
    /// True to enable a confirmation message box to appear forcing the user to accept or decline when a widget requests
    /// demographic data about a patient, false to allow data transfer without user confirmation.
    /// </summary>
    public bool RequireSubjectDataTransferConfirmation { get; set; } = false;
}
