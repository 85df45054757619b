using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.UseCases.SelectWidget;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ardalis.GuardClauses;
using System.Threading;
using System.Threading.Tasks;
using Action = System.Action;
using Application = System.Windows.Application;

// ReSharper disable FormatStringProblem

#pragma warning disable CA1310
#pragma warning disable CA2254

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Widgets;

/// <summary>
/// A message box implementation of <see cref="IConfirmTransferOfSubjectData"/>. Due to being displayed from a service
/// which is most probably not running on a user interface thread, this implementation needs to use the
/// <see cref="Application.Dispatcher"/> running as part of the users interface to schedule work.
/// </summary>
public class ConfirmTransferOfSubjectDataUsingMessageBox : IConfirmTransferOfSubjectData
{
    private readonly Application _application;
    private readonly MessageBoxWrapper _messageBoxWrapper;
    private readonly ILogger<ConfirmTransferOfSubjectDataUsingMessageBox> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfirmTransferOfSubjectDataUsingMessageBox"/>
    /// </summary>
    /// <param name="application">The running WPF application responsible for the user interface for the application.</param>
    /// <param name="messageBoxWrapper">Message box wrapper for displaying user messages</param>
    /// <param name="logger">Logging provider for diagnostic information</param>
    public ConfirmTransferOfSubjectDataUsingMessageBox(
        Application application,
        MessageBoxWrapper messageBoxWrapper, 
        ILogger<ConfirmTransferOfSubjectDataUsingMessageBox> logger)
    {
        _application = Guard.Against.Null(application);
        _messageBoxWrapper = Guard.Against.Null(messageBoxWrapper);
        _logger = Guard.Against.Null(logger);
    }

    /// <inheritdoc />
    /// <remarks> 
    /// This method ignores cancellation tokens because the way this service works it is not possible for another thread
    /// using a message box wrapper to clear the pop-up box.
    /// </remarks>
    public Task<bool> ConfirmSubjectDataTransferAsync(ToolbarUserPrincipal user, LocalPatientInstance subject, Widget widget, CancellationToken cancellationToken)
    {
        Guard.Against.Null(user);
        Guard.Against.Null(subject);
        Guard.Against.Null(widget);

        // Only identifiers are logged here, never the display name, so the patient's demographics
        // stay out of the log.
        _logger.LogInformation("Request confirmation from {User} to share demographic data about patient {PatientId} with widget {WidgetId}", user.Identity?.Name, subject.Id.Value, widget.Id);
        bool confirmationResult = DoUserPrompt(subject, widget);
        _logger.LogInformation("User {User} has responded to confirmation request to share demographic data about patient {PatientId} with widget {WidgetId} giving result {Result}", user.Identity?.Name, subject.Id.Value, widget.Id,confirmationResult);

        return Task.FromResult(confirmationResult);
    }

    /// <summary>
    /// Builds the prompt text off the UI thread and marshals only the dialog itself onto the
    /// dispatcher.
    /// </summary>
    private bool DoUserPrompt(LocalPatientInstance subject, Widget widget)
    {
        string patientName = subject.GetDisplayName();

        string msg =
            $"You are about to share demographic data about patient {patientName} with {widget.Name}.\n\nAre you sure you would like to continue?";

        // The answer defaults to No, so if the dialog returns anything other than Yes, including a
        // closed box, no data is shared.
        YesNoMessageBoxResponse confirmationResult = YesNoMessageBoxResponse.No;

        // The lambda writes back into the local variable, which is read only after
        // Dispatcher.Invoke has returned.
        Action showMessageBoxAction = () =>
        {
            var messageBoxOptions =
                new ShowMessageBoxOptions(msg, "Data Transfer Confirmation Required");

            confirmationResult = _messageBoxWrapper.ShowYesNoDialog(messageBoxOptions);
        };

        // This is how you might make a synchronous method call from a non-UI thread
        _application.Dispatcher.Invoke(showMessageBoxAction);

        return confirmationResult == YesNoMessageBoxResponse.Yes;
    }
}
