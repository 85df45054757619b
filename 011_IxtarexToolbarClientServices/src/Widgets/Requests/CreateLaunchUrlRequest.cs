/*
 * Carries a widget launch-URL request through MediatR: the record bundles the current user, the
 * widget id and optional local user and patient models, and the handler passes every field
 * unchanged to the widget service, returning its outcome as is.
 */
using System.Threading;
using System.Threading.Tasks;
using CSharpFunctionalExtensions;
using MediatR;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Services.Server;

namespace Ixtarex.Toolbar.Client.Services.Widgets.Requests;

public record CreateLaunchUrlRequest(ToolbarUserPrincipal           CurrentUser, WidgetId WidgetId, Maybe<LocalSystemUser> UserModel,
                                     Maybe<LocalPatientInstance> SubjectModel) : IRequest<GetWidgetLaunchUrlOutcome>;


public class CreateLaunchUrlRequestHandler : IRequestHandler<CreateLaunchUrlRequest, GetWidgetLaunchUrlOutcome>
{
    private readonly IWidgetService _widgetService;

    public CreateLaunchUrlRequestHandler(IWidgetService widgetService)
    {
        // Fails at construction instead of at the first request when no widget service is
        // supplied.
        _widgetService = widgetService ?? throw new System.ArgumentNullException(nameof(widgetService));
    }

    public Task<GetWidgetLaunchUrlOutcome> Handle(CreateLaunchUrlRequest request, CancellationToken cancellationToken)
    {
        return _widgetService.CreateLaunchUrlAsync(request.CurrentUser, request.WidgetId, request.UserModel, request.SubjectModel, cancellationToken);
    }
}
