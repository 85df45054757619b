/*
 * Refreshes the signed-in user's widgets on a fixed interval for as long as the host runs. A
 * PeriodicTimer built from the configured UpdateFrequency paces the loop. On each tick the user
 * store is asked for the current principal, and the widget service is asked to refresh only when
 * one is present, so ticks with nobody signed in pass silently.
 */
namespace Ixtarex.Toolbar.Client.Services.Widgets;

using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

public class BackgroundWidgetRetrieval : BackgroundService
{
    private readonly IWidgetService _widgetService;
    private readonly ILogger<BackgroundWidgetRetrieval> _logger;
    private readonly ILoggedInUserStore _userStore;
    private readonly PeriodicTimer _timer;

    public BackgroundWidgetRetrieval(
        ILoggedInUserStore userStore,
        IWidgetService widgetService,
        IOptions<BackgroundWidgetRetrievalConfiguration> options,
        ILogger<BackgroundWidgetRetrieval> logger)
    {
        Guard.Against.Null(options, nameof(options));

        _userStore = Guard.Against.Null(userStore, nameof(userStore));
        _widgetService = Guard.Against.Null(widgetService, nameof(widgetService));
        _logger = Guard.Against.Null(logger, nameof(logger));

        // The period is read once here, so the interval stays fixed for the life of this service.
        _timer = new PeriodicTimer(options.Value.UpdateFrequency);
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // The first tick comes one full period after start; with the default of one minute,
            // the first refresh runs about a minute in. Cancelling stoppingToken makes this wait
            // throw, which ends the loop and the service.
            await _timer.WaitForNextTickAsync(stoppingToken);
            if (_userStore.TryGetUserPrincipal(out var user))
            {
                _logger.LogInformation("Background Widget Retrieval Hosted Service running.");

                try
                {
                    await _widgetService.RefreshWidgetsAsync(user, stoppingToken).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    // Refresh errors are logged and swallowed so later ticks still run; a
                    // cancellation raised inside the refresh lands here too, and the loop
                    // condition then ends the loop.
                    _logger.LogError(e, "Error retrieving widgets");
                }
            }
        }
    }

    public override void Dispose()
    {
        // The base Dispose cancels the stopping token before the timer is released.
        base.Dispose();
        _timer.Dispose();
    }
}
