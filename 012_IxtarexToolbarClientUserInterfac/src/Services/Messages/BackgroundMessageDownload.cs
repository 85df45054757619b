/*
 * Hosted background loop that runs until the host stops. On each pass it publishes a
 * DownloadLatestMessagesCommand through MediatR, but only while a logged-in user principal is
 * available. It then waits for the configured update frequency before the next pass.
 */
using MediatR;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Ardalis.GuardClauses;
using Microsoft.Extensions.Logging;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

public class BackgroundMessageDownload : BackgroundService
{
  private readonly IMediator _mediatr;
  private readonly ILoggedInUserStore _userStore;
  private readonly IOptions<BackgroundMessagesConfiguration> _options;
  private readonly ILogger<BackgroundMessageDownload> _logger;

  public BackgroundMessageDownload(IMediator mediatr, ILoggedInUserStore userStore, IOptions<BackgroundMessagesConfiguration> options, ILogger<BackgroundMessageDownload> logger)
  {
    _mediatr = Guard.Against.Null(mediatr, nameof(mediatr));
    _userStore = Guard.Against.Null(userStore, nameof(userStore));
    _options = Guard.Against.Null(options, nameof(options));
    _logger = logger ?? NullLogger<BackgroundMessageDownload>.Instance;
  }
  protected override async Task ExecuteAsync(CancellationToken stoppingToken)
  {
    while (!stoppingToken.IsCancellationRequested)
    {
      _logger.LogInformation("Background Message Download Hosted Service running.");
      // With no logged-in user the pass skips the download and goes straight to the delay.
      if (_userStore.TryGetUserPrincipal(out _))
      {
        try
        {
          // Handler failures are logged, so one failed download does not end the loop.
          await _mediatr.Publish(new DownloadLatestMessagesCommand(), stoppingToken);
        }
        catch (Exception ex) when (!stoppingToken.IsCancellationRequested)
        {
          _logger.LogError(ex, "Background message download failed.");
        }
      }
      // The cancellation token also cancels the wait, so a stop request ends the loop without
      // waiting for a full interval.
      await Task.Delay(_options.Value.UpdateFrequency, stoppingToken);
    }
  }
}
