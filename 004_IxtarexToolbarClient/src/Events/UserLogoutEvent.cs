/*
 * MediatR notification record carrying the principal of the user being logged out.
 */
using MediatR;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.Events;

public record UserLogoutEvent(ToolbarUserPrincipal User) : INotification;
