/*
 * Turns a widget selection failure into a message box by looking up the failure reason in a table
 * of handlers filled in the constructor. Each handler builds fixed text and a title and shows them
 * through the message box wrapper. Only the local system access handler includes the error's own
 * message. Reasons without an entry fall back to a generic launch error, and a declined data
 * transfer shows nothing.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Toolbar.Client.UseCases.SelectWidget;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ardalis.GuardClauses;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Widgets;

/// <summary>
/// Handles type-safe notification of failures to display content from a selected widget.
/// </summary>
public class SelectWidgetUseCaseFailureReasonHandler
{
    private readonly MessageBoxWrapper _messageBoxWrapper;
    /// <summary>
    /// Per-instance table from failure reason to handler. Each handler receives the error message,
    /// and most ignore it.
    /// </summary>
    private readonly Dictionary<SelectWidgetUseCaseFailureReason, Action<string?>> _handlers = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectWidgetUseCaseFailureReasonHandler"/> using the specified
    /// message box wrapper.
    /// </summary>
    /// <param name="messageBoxWrapper">Message box wrapper for showing user messages</param>
    public SelectWidgetUseCaseFailureReasonHandler(MessageBoxWrapper messageBoxWrapper)
    {
        // Checked before the table is built because every handler except NoAction uses it.
        _messageBoxWrapper = Guard.Against.Null(messageBoxWrapper);

        // Add throws on a repeated reason, so each reason can be registered only once. Nine
        // reasons are mapped here, and any other enum value reaches the fallback.
        _handlers.Add(SelectWidgetUseCaseFailureReason.NoCurrentUser, NotifyNoCurrentUser);
        _handlers.Add(SelectWidgetUseCaseFailureReason.NoSubjectRecordFound, NotifyNoSubjectRecordFound);
        // Maps to a no-op, so a declined confirmation ends silently.
        _handlers.Add(SelectWidgetUseCaseFailureReason.UserDeclinedDataTransfer, NoAction);
        _handlers.Add(SelectWidgetUseCaseFailureReason.LocalSystemAccessFailed, NotifyLocalSystemAccessFailed);
        _handlers.Add(SelectWidgetUseCaseFailureReason.LaunchUrlCreationFailed, NotifyLaunchUrlCreationFailed);
        _handlers.Add(SelectWidgetUseCaseFailureReason.ThirdPartySystemDisplayFailed, NotifyThirdPartySystemDisplayFailed);
        // ProviderDisabled uses the text about a provider that is not enabled.
        _handlers.Add(SelectWidgetUseCaseFailureReason.ProviderDisabled, NotifyThirdPartyDisabled);
        _handlers.Add(SelectWidgetUseCaseFailureReason.PasCredentialsFailed, NotifyPasCredentialsFailed);
        // Blocked widgets get their own text about removal from the widget list.
        _handlers.Add(SelectWidgetUseCaseFailureReason.WidgetBlockedByOrganisationPreference, NotifyWidgetBlockedByOrganisationPreference);
    }

    /// <summary>
    /// Handles the specified failure reason.
    /// </summary>
    /// <param name="error">The error encoding the reason for failure using a type that clients are able to respond to.</param>
    public virtual void HandleFailureReason(SelectWidgetUseCaseError error)
    {
        // A reason missing from the table, or a null entry, uses NotifyFallback. As a result,
        // every error shows some message except the declined-transfer case.
        if (false == _handlers.TryGetValue(error.Reason, out var action) || action is null)
        {
            action = NotifyFallback;
        }

        // Message may be null, so every handler must accept null.
        action(error.Message);
    }

    /// <summary>
    /// Like most handlers here, ignores message and shows fixed text ending with a support contact
    /// line.
    /// </summary>
    private void NotifyNoCurrentUser(string? message)
    {
        var messageBoxOptions = new ShowMessageBoxOptions(
            "The Toolbar was unable to read your user details from the local system, please check you are logged in and try again.\n\n" +
            "If this issue persists please contact support@vendor.example for assistance.",
            "No active local user");

        _messageBoxWrapper.ShowMessageBox(messageBoxOptions);
    }

    private void NotifyNoLocalUserRecordFound(string? message)
    {
        var messageBoxOptions = new ShowMessageBoxOptions(
            "The selected widget requires local user data but the system was unable to locate details about your current session.\n\n" +
            "If this issue persists please contact support@vendor.example for assistance.",
            "No active local user session");

        _messageBoxWrapper.ShowMessageBox(messageBoxOptions);
    }

    private void NotifyNoSubjectRecordFound(string? message)
    {
        var messageBoxOptions = new ShowMessageBoxOptions(
            "The selected widget requires patient data but the system was unable to locate an active patient record\n\n" +
            "Please make a patient record active and try again.\n\n" +
            "If this issue persists please contact support@vendor.example for assistance.",
            "No active patient record");

        _messageBoxWrapper.ShowMessageBox(messageBoxOptions);
    }

    private void NotifyLaunchUrlCreationFailed(string? message)
    {
        var messageBoxOptions = new ShowMessageBoxOptions(
            "Sorry, there was an unexpected error communicating with the server while trying to launch the selected widget.\n\n" +
            "Please try again.\n\nIf this issue persists please contact support@vendor.example for assistance.",
            "Unable to launch widget");

        _messageBoxWrapper.ShowMessageBox(messageBoxOptions);
    }

    /// <summary>
    /// Unlike the other notifications, this text has no support contact and no prompt to retry.
    /// </summary>
    private void NotifyWidgetBlockedByOrganisationPreference(string? message)
    {
        var messageBoxOptions = new ShowMessageBoxOptions(
            "Sorry, this widget has been disabled by your organisation.\n\n" +
            "This widget along with any others that have also been recently disabled will shortly be removed from the list of available widgets in the Toolbar.\n\n",
            "Widget has been disabled");

        _messageBoxWrapper.ShowMessageBox(messageBoxOptions);
    }

    /// <summary>
    /// Shares its title with the launch URL and fallback cases; only the first sentence differs.
    /// </summary>
    private void NotifyThirdPartySystemDisplayFailed(string? message)
    {
        var messageBoxOptions = new ShowMessageBoxOptions(
           "Sorry, there was an unexpected error displaying the content of the selected widget.\n\n" +
           "Please try again.\n\nIf this issue persists please contact support@vendor.example for assistance.",
           "Unable to launch widget");

        _messageBoxWrapper.ShowMessageBox(messageBoxOptions);
    }

    private void NotifyLocalSystemAccessFailed(string? message)
    {
        var messageBoxOptions = new ShowMessageBoxOptions(
         "Sorry, there was an error trying to access data from your local system.\n\n" +
          $"{(message == null ? String.Empty : message + "\n\n")}" +
         "Please try again.\n\nIf this issue persists please contact support@vendor.example for assistance.",
         "Unable to access local system");

        _messageBoxWrapper.ShowMessageBox(messageBoxOptions);
    }

    /// <summary>
    /// Reuses the local system title, as do the disabled-provider and local system access cases.
    /// </summary>
    private void NotifyPasCredentialsFailed(string? message)
    {
        var messageBoxOptions = new ShowMessageBoxOptions(
         "Sorry, this widget's provider does not have credentials for your patient record system.\n\n" +
         "If this issue persists please contact support@vendor.example for assistance.",
         "Unable to access local system");

        _messageBoxWrapper.ShowMessageBox(messageBoxOptions);
    }

    private void NotifyThirdPartyDisabled(string? message)
    {
        var messageBoxOptions = new ShowMessageBoxOptions(
         "Sorry, this widget's provider is not currently enabled in your patient record system.\n\n" +
         "Please enable the widget's provider and try again.\n\n" +
         "If this issue persists please contact support@vendor.example for assistance.",
         "Unable to access local system");

        _messageBoxWrapper.ShowMessageBox(messageBoxOptions);
    }

    /// <summary>
    /// Target of any reason the table does not map; its text names no specific cause.
    /// </summary>
    private void NotifyFallback(string? message)
    {
        var messageBoxOptions = new ShowMessageBoxOptions(
            "Sorry, there was an unexpected error opening the selected widget.\n\n" +
            "Please try again.\n\nIf this issue persists please contact support@vendor.example for assistance.",
            "Unable to launch widget");

        _messageBoxWrapper.ShowMessageBox(messageBoxOptions);
    }

    /// <summary>
    /// Static because it uses no instance state; referenced from the table like the other handlers.
    /// </summary>
    private static void NoAction(string? message)
    {
        // Do nothing. 
        // Intended use - accepting user choice to decline to proceed with an action
    }
}
