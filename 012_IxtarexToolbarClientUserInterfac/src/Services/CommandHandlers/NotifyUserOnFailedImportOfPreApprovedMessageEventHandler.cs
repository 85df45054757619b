/*
 * Reacts to the event raised when a pre-approved message could not be imported into a patient
 * record. It builds a notification from localized title and body templates and hands it to the
 * notification service. The body names the sender and the patient. The title and body texts are
 * read from resources into fields when the handler is constructed, so each instance keeps the text
 * it started with.
 */
using System.Threading;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions.ValueTasks;
using MediatR;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.UserInterface.Events;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.Properties;
using Ixtarex.Toolbar.Client.UserInterface.Services.BackgroundNotifications;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.CommandHandlers;

public class NotifyUserOnFailedImportOfPreApprovedMessageEventHandler : INotificationHandler<PreApprovedMessageImportedIntoPatientRecordFailureEvent>
{
    public NotifyUserOnFailedImportOfPreApprovedMessageEventHandler(
        IDisplayNotificationsToUsers notificationService,
        ILogger<NotifyUserOnFailedImportOfPreApprovedMessageEventHandler> logger)
    {
        _notificationService = Guard.Against.Null(notificationService);
        _logger = Guard.Against.Null(logger);
    }
    
    public async Task Handle(PreApprovedMessageImportedIntoPatientRecordFailureEvent notification, CancellationToken cancellationToken)
    {
        _logger.LogTrace("Handling notification {@Event}", notification);
        
        UserNotification model = CreateUserNotificationModel(notification);

        await CallNotificationServiceAsync(model, cancellationToken);
    }

    private UserNotification CreateUserNotificationModel(PreApprovedMessageImportedIntoPatientRecordFailureEvent notification)
    {
        string bodyText = CreateBodyTextString(notification);

        // The failure notice is sent at Information level and carries no user-action text.
        return new UserNotification(UserNotificationLevel.Information
            , new UserNotificationTitle(_titleText)
            , CSharpFunctionalExtensions.Maybe<string>.None
            , new UserNotificationText(bodyText));
    }

    /// <summary>
    /// Fills the failure template with the sender as {0} and the patient's display name as {1}.
    /// When no display name is available the argument is null, and string.Format renders it as an
    /// empty string. For example, sender Lab A with no name gives the template text with only the
    /// sender filled in.
    /// </summary>
    private string CreateBodyTextString(PreApprovedMessageImportedIntoPatientRecordFailureEvent notification)
    {
        string? patientNameText = notification.Patient.GetDisplayName();
        string senderNameText = notification.Message.SenderName;
        
        string bodyText = string.Format(_bodyText, senderNameText, patientNameText);
        
        _logger.LogDebug("Body text created as {BodyText}", bodyText);

        return bodyText;
    }

    private async Task CallNotificationServiceAsync(UserNotification model, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Calling notification service to display notification to end user");
                
        // With ConfigureAwait(false) the logging after the await may run off the caller's
        // synchronization context, so nothing after it may touch UI objects.
        await _notificationService.DisplayNotificationAsync(model, cancellationToken)
            .ConfigureAwait(false);
        
        _logger.LogDebug("Completed notification service call");        
    }

    private readonly IDisplayNotificationsToUsers _notificationService;
    private readonly ILogger<NotifyUserOnFailedImportOfPreApprovedMessageEventHandler> _logger;
    /// <summary>
    /// Both texts are read from the resource class once per handler instance, when its fields are
    /// initialised.
    /// </summary>
    private readonly string _titleText = PreApprovedMessages.ImportFailureNotificationTitle;
    private readonly string _bodyText = PreApprovedMessages.ImportFailureNotificationText;
}
