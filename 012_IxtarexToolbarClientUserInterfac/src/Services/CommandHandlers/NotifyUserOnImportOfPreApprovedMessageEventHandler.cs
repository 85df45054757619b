/*
 * Reacts to the event raised when a pre-approved message was imported into a patient record. It
 * builds a notification from localized templates, with a separate body text for patients without a
 * display name, and passes it to the notification service. The event's user-action-required
 * message is carried into the notification unchanged. The title and the two body texts are read
 * from resources into fields when the handler is constructed.
 */
using System;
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

public class NotifyUserOnImportOfPreApprovedMessageEventHandler : INotificationHandler<PreApprovedMessageImportedIntoPatientRecordEvent>
{
    public NotifyUserOnImportOfPreApprovedMessageEventHandler(
        IDisplayNotificationsToUsers notificationService,
        ILogger<NotifyUserOnImportOfPreApprovedMessageEventHandler> logger)
    {
        _notificationService = Guard.Against.Null(notificationService);
        _logger = Guard.Against.Null(logger);
    }
    
    public async Task Handle(PreApprovedMessageImportedIntoPatientRecordEvent notification, CancellationToken cancellationToken)
    {
        _logger.LogTrace("Handling notification {@Event}", notification);
        
        UserNotification model = CreateUserNotificationModel(notification);

        await CallNotificationServiceAsync(model, cancellationToken);
    }

    private UserNotification CreateUserNotificationModel(PreApprovedMessageImportedIntoPatientRecordEvent notification)
    {
        string bodyText = CreateBodyTextString(notification);

        // The event's user-action-required message becomes the notification's optional third part,
        // so any extra step the import left to the user reaches the display.
        return new UserNotification(UserNotificationLevel.Information
            , new UserNotificationTitle(_titleText)
            , notification.UserActionRequiredMessage
            , new UserNotificationText(bodyText));
    }

    private string CreateBodyTextString(PreApprovedMessageImportedIntoPatientRecordEvent notification)
    {
        string? patientNameText = notification.Patient.GetDisplayName();
        string senderNameText = notification.Message.SenderName;

        // A null, empty or whitespace-only display name selects the template with only the sender
        // as {0}. Otherwise the default template gets the sender as {0} and the name as {1}. A
        // name of "  " therefore uses the no-patient text instead of leaving a blank.
        string bodyText = string.IsNullOrWhiteSpace(patientNameText)
            ? string.Format(_noPatientBodyText, senderNameText)
            : string.Format(_defaultBodyText, senderNameText, patientNameText);
        
        _logger.LogDebug("Body text created as {BodyText}", bodyText);

        return bodyText;
    }

    private async Task CallNotificationServiceAsync(UserNotification model, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Calling notification service to display notification to end user");
                
        // The continuation may run off the original synchronization context, so the closing log
        // call must not depend on the UI thread.
        await _notificationService.DisplayNotificationAsync(model, cancellationToken)
            .ConfigureAwait(false);
        
        _logger.LogDebug("Completed notification service call");        
    }

    private readonly IDisplayNotificationsToUsers _notificationService;
    private readonly ILogger<NotifyUserOnImportOfPreApprovedMessageEventHandler> _logger;
    /// <summary>
    /// All three texts are read from the resource class once per handler instance.
    /// </summary>
    private readonly string _titleText = PreApprovedMessages.ImportNotificationTitle;
    private readonly string _defaultBodyText = PreApprovedMessages.ImportNotificationText;
    private readonly string _noPatientBodyText = PreApprovedMessages.ImportNotificationNoPatientNameText;
}
