using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.UseCases.SelectWidget;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Widgets;

/// <summary>
/// Wraps a confirmation dialog to ask a user to confirm they are OK with the Toolbar transferring their current subject data
/// to their widget so it can load in-context data on their behalf.
/// </summary>
/// <remarks>Uses <see cref="WidgetDataTransferConfiguration"/>.</remarks>
public class ConfirmTransferOfSubjectDataUsingConfigurationDecorator : IConfirmTransferOfSubjectData
{
    private IConfirmTransferOfSubjectData _decorated;
    private IOptionsMonitor<WidgetDataTransferConfiguration> _widgetDataTransferConfiguration;
    private ILogger<ConfirmTransferOfSubjectDataUsingConfigurationDecorator> _logger;

    /// <summary>
    /// Initialises a new instance of the <see cref="ConfirmTransferOfSubjectDataUsingConfigurationDecorator"/> class.
    /// </summary>
    /// <param name="inner">Confirmation implementation to wrap to ask user for confirmation</param>
    /// <param name="options">Widget data transfer configuration options</param>
    /// <param name="logger">Diagnostics logging</param>
    public ConfirmTransferOfSubjectDataUsingConfigurationDecorator(IConfirmTransferOfSubjectData inner, IOptionsMonitor<WidgetDataTransferConfiguration> options, 
        ILogger<ConfirmTransferOfSubjectDataUsingConfigurationDecorator> logger)
    {
        _decorated = inner;
        _widgetDataTransferConfiguration = options;
        _logger = logger;
    }

    /// <summary>
    /// Confirm with the user that they are happy to transfer the subject (if the configuration states the user should be asked).
    /// </summary>
    /// <param name="user">User confirming transfer</param>
    /// <param name="subject">Details of the subject being transferred</param>
    /// <param name="widget">Widget that details are being transferred to</param>
    /// <param name="cancellationToken">Cancellation support</param>
    public Task<bool> ConfirmSubjectDataTransferAsync(ToolbarUserPrincipal user, LocalPatientInstance subject, Widget widget, CancellationToken cancellationToken)
    {
        // CurrentValue is read on every call, so a change to the configuration takes effect on the
        // next transfer without a restart.
        if (!_widgetDataTransferConfiguration.CurrentValue.RequireSubjectDataTransferConfirmation)
        {
            _logger.LogInformation(
                "Configuration states user should not be prompted for subject data transfer confirmation, returning result indicating transfer confirmed");
            // When confirmation is not required, the transfer is treated as confirmed and the
            // inner dialog is never shown.
            return Task.FromResult(true);
        }
        
        _logger.LogInformation(
            "Configuration states user should be prompted for subject data transfer confirmation, delegating to inner implementation");
        // The inner implementation's result, including a user refusal, is passed through
        // unchanged.
        return _decorated.ConfirmSubjectDataTransferAsync(user, subject, widget, cancellationToken);
    }
}
