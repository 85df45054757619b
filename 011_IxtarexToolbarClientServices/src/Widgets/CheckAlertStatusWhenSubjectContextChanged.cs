/*
 * On each subject-context change, asks the widget service to re-check widget alert statuses for
 * the new subject, using the principal held by the user store. With no signed-in user it does
 * nothing and returns an already completed task.
 */
namespace Ixtarex.Toolbar.Client.Services.Widgets;

using Integration.Events;
using MediatR;

public class CheckAlertStatusWhenSubjectContextChanged : INotificationHandler<SubjectContextChangedEvent>
{
    private readonly ILoggedInUserStore _userStore;
    private readonly IWidgetService _widgetService;

    public CheckAlertStatusWhenSubjectContextChanged(ILoggedInUserStore userStore, IWidgetService widgetService)
    {
        _userStore = Guard.Against.Null(userStore, nameof(userStore));
        _widgetService = Guard.Against.Null(widgetService, nameof(widgetService));
    }

    public Task Handle(SubjectContextChangedEvent notification, CancellationToken cancellationToken) =>
        _userStore.TryGetUserPrincipal(out var userPrincipal)
            ? _widgetService.RefreshWidgetAlertStatusesAsync(userPrincipal, notification.Subject, cancellationToken)
            : Task.CompletedTask;
}
