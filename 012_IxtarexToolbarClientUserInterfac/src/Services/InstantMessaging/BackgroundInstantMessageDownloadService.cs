/*
 * Runs a hosted loop that downloads instant messages at a fixed interval, but only while a
 * logged-in user principal is present. Each pass publishes a DownloadLatestInstantMessagesCommand,
 * which the handler in this document processes, and then waits for UpdateFrequency (one minute by
 * default) before checking again.
 */
namespace Ixtarex.Toolbar.Client.UserInterface.Services.InstantMessaging;

using Ardalis.GuardClauses;
using MediatR;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Threading;
using System.Threading.Tasks;

public class BackgroundInstantMessageDownloadService : BackgroundService
{
    private readonly IMediator _mediatr;
    private readonly ILoggedInUserStore _userStore;
    private readonly IOptions<InstantMessagingConfiguration> _options;
    private readonly ILogger<BackgroundInstantMessageDownloadService> _logger;

    public BackgroundInstantMessageDownloadService(IMediator mediatr, ILoggedInUserStore userStore, IOptions<InstantMessagingConfiguration> options, ILogger<BackgroundInstantMessageDownloadService> logger)
    {
        _mediatr = Guard.Against.Null(mediatr);
        _userStore = Guard.Against.Null(userStore);
        _options = Guard.Against.Null(options);
        _logger = logger;
    }
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Cancelling stoppingToken usually ends the loop by making the Task.Delay below throw, and
        // that exception then completes ExecuteAsync.
        while (!stoppingToken.IsCancellationRequested)
        {
            _logger.LogInformation("Background Instant Message Download Hosted Service running.");
            // The principal itself is thrown away. This check only decides whether to attempt a
            // download on this pass, because the handler fetches the user again on its own.
            if (this._userStore.TryGetUserPrincipal(out var _))
            {
                // Handlers run inside this await, so a slow import delays this loop; a failing
                // import is logged and the loop carries on.
                try
                {
                    await this._mediatr.Publish(new DownloadLatestInstantMessagesCommand(), stoppingToken);
                }
                catch (Exception ex) when (!stoppingToken.IsCancellationRequested)
                {
                    // The exception filter lets exceptions raised after cancellation skip this
                    // catch, so errors during shutdown propagate out of ExecuteAsync instead of
                    // being logged.
                    _logger.LogError(ex, "Instant message download failed.");
                }
            }

            // The delay runs on every pass, whether or not a user was found, so a user who logs in
            // is picked up at the next interval.
            await Task.Delay(_options.Value.UpdateFrequency, stoppingToken);
        }
    }
}
