using MediatR;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs.PreApprovedMessaging;

/// <summary>
/// This event is used in the Pre-approved Messaging dialog to signal that the content of that
/// dialog needs to display the Pre-approved messaging code.
/// </summary>
public record DisplayPreApprovedMessageCodeEvent : INotification;


/// <summary>
/// This event is used in the Pre-approved Messaging dialog to signal that the content of that
/// dialog needs to display the list of pre-approved applications
/// </summary>
public record DisplayPreApprovedApplicationsListEvent : INotification;
