/*
 * Shows a widget's third-party system as web content. The public entry checks its arguments. The
 * private flow then asks the server for a launch URL and turns the server outcome into a Result
 * that holds either the address or a display failure reason. Only on success is the address handed
 * to the web-content display. Failures are logged and go back to the caller as values, not
 * exceptions.
 */
using Ixtarex.Toolbar.Client.Services.Server;
using Ixtarex.Toolbar.Client.UseCases.SelectWidget;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Authentication;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Toolbar.Client.Services.Widgets;

using static Result;

public class DisplayThirdPartySystemAsWebContent : IDisplayThirdPartySystem
{
    private readonly IDisplayWebContentForWidgets _display;
    private readonly IServerCommunications _serverCommunications;
    private readonly ILogger<DisplayThirdPartySystemAsWebContent> _logger;

    public DisplayThirdPartySystemAsWebContent(
        IServerCommunications serverCommunications,
        IDisplayWebContentForWidgets display,
        ILogger<DisplayThirdPartySystemAsWebContent> logger)
    {
        _serverCommunications = Guard.Against.Null(serverCommunications, nameof(serverCommunications));
        _display = Guard.Against.Null(display, nameof(display));
        _logger = Guard.Against.Null(logger, nameof(logger));
    }

    public Task<UnitResult<DisplayWidgetFailureReason>> DisplayAsync(
        ToolbarUserPrincipal user,
        Widget widget,
        Maybe<LocalPatientInstance> localSubjectDetails,
        CancellationToken cancellationToken)
    {
        // This method is not async, so these guards run before any task exists. A null user or
        // widget throws straight to the caller instead of faulting the returned task.
        Guard.Against.Null(user, nameof(user));
        Guard.Against.Null(widget, nameof(widget));

        return DoDisplayAsync(user, widget, localSubjectDetails, cancellationToken);
    }

    private async Task<UnitResult<DisplayWidgetFailureReason>> DoDisplayAsync(
        ToolbarUserPrincipal user,
        Widget widget,
        Maybe<LocalPatientInstance> localSubjectDetails,
        CancellationToken cancellationToken)
    {
        var startUrlResult = await CreateLaunchUrlAsync(user, widget, localSubjectDetails, cancellationToken).ConfigureAwait(false);
        // On failure the display is never called, and the reason from the launch step is passed on
        // as it is.
        if (startUrlResult.IsFailure)
        {
            return UnitResult.Failure(startUrlResult.Error);
        }

        // Success is reported once the display call completes. Any exception it throws is not
        // caught here and faults the returned task.
        await _display.DisplayAsync(user, startUrlResult.Value, widget, localSubjectDetails, cancellationToken).ConfigureAwait(false);
        return UnitResult.Success<DisplayWidgetFailureReason>();
    }

    /// <summary>
    /// Converts the server's outcome type, which exposes FailureReason and LaunchUri, into a
    /// Result, so that the caller only has to branch on IsFailure.
    /// </summary>
    private async Task<Result<Uri, DisplayWidgetFailureReason>> CreateLaunchUrlAsync(
        ToolbarUserPrincipal user,
        Widget widget,
        Maybe<LocalPatientInstance> localSubjectDetails,
        CancellationToken cancellationToken)
    {
        _logger.LogDebug("Requesting launch URL for widget `{@Widget}`", widget);
        var launchUrlResult = await _serverCommunications
            .GetWidgetLaunchUrlAsync(user, widget.Id, localSubjectDetails, cancellationToken)
            .ConfigureAwait(false);
        if (launchUrlResult.IsFailure)
        {
            _logger.LogWarning(
                "Failed to create widget launch URL as server communications returned failure reason `{Error}`",
                launchUrlResult.FailureReason);
            
            // Both the raw server reason and the mapped reason are logged, so the pair of warnings
            // shows how a failure was translated.
            var errorReason = MapCreateLaunchUrlFailureToDisplayFailure(launchUrlResult);

            _logger.LogWarning("Returning widget display result as `{Error}`", errorReason);

            return Failure<Uri, DisplayWidgetFailureReason>(errorReason);
        }
        
        var launchUrl = launchUrlResult.LaunchUri;
        // A success outcome is not trusted to carry an address; a null one is treated as a
        // launch URL creation failure.
        if (launchUrl is null)
        {
            _logger.LogError(
                "Server communications successfully reported creation of a widget launch URL but the " +
                "LaunchUrl property was unexpectedly null");
            
            return Failure<Uri, DisplayWidgetFailureReason>(DisplayWidgetFailureReason.LaunchUrlCreationFailed);
        }

        // Only a non-null address reaches this line, so DoDisplayAsync can read Value without a
        // further check.
        return Success<Uri, DisplayWidgetFailureReason>(launchUrl);
    }

    /// <summary>
    /// Only a widget blocked by the organisation's preference keeps its own meaning; every other
    /// server failure collapses to LaunchUrlCreationFailed.
    /// </summary>
    private static DisplayWidgetFailureReason MapCreateLaunchUrlFailureToDisplayFailure(
        GetWidgetLaunchUrlOutcome launchUrlResult) =>
        launchUrlResult.FailureReason switch
        {
            GetWidgetLaunchUrlFailureReason.WidgetBlockedByOrganisationPreference => DisplayWidgetFailureReason.WidgetBlockedByOrganisationPreference,
            _ => DisplayWidgetFailureReason.LaunchUrlCreationFailed
        };
}
