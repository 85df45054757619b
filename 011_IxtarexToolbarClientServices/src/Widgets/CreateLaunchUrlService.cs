/*
 * Requests a widget launch URL from the server for a user, a widget and optional local patient
 * details, and returns the server's outcome unchanged. Failure reasons are not mapped here, and a
 * missing URL is not checked.
 */
using Ixtarex.Toolbar.Client.Services.Server;
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Authentication;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Toolbar.Client.Services.Widgets;

public class CreateLaunchUrlService
{
    private readonly IServerCommunications _serverCommunications;

    public CreateLaunchUrlService(IServerCommunications serverCommunications)
    {
        _serverCommunications = serverCommunications; 
    }

    /// <summary>
    /// Virtual, so a derived class can replace the server call.
    /// </summary>
    public virtual async Task<GetWidgetLaunchUrlOutcome> CreateLaunchUrlAsync(
        ToolbarUserPrincipal currentUser,
        WidgetId widgetId,
        Maybe<LocalPatientInstance> localSubjectDetails,
        CancellationToken cancellationToken)
    {
        var result = await _serverCommunications
            .GetWidgetLaunchUrlAsync(currentUser, widgetId, localSubjectDetails, cancellationToken)
            .ConfigureAwait(false);
        
        return result;
    }
}
