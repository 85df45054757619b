/*
 * Runs a polling loop for the host's lifetime that asks LocalUserCheckService to check for local
 * user details, but only while the current local system connection is the TPP one. On a TPP
 * connection each pass calls CheckHasLocalUserDetailsAsync and then sleeps for the configured
 * PollingFrequency. On any other connection it sleeps 30 seconds and looks again. Cancelling
 * stoppingToken ends the loop, and a pending delay ends at once by throwing TaskCanceledException
 * out of ExecuteAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Ixtarex.Toolbar.Client.Integration.BackgroundUserPolling;
using Ixtarex.Toolbar.Client.Integration.Tpp;
using Ixtarex.Toolbar.Client.Integration.Tpp.Models;

namespace Ixtarex.Toolbar.Client.Integration.Tpp.BackgroundServices
{
    public class TrackLoggedInUserBackgroundService : BackgroundService
    {
        public TrackLoggedInUserBackgroundService(ILocalSystemConnectionTypeChecker localSystem, LocalUserCheckService service, IOptions<UserPollingOptions> settings, ILogger<TrackLoggedInUserBackgroundService> logger)
        {
            _localSystem = localSystem;
            _checkService = service;
            _pollingSettings = settings;
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                // The connection type is checked again on every pass, so a change of connection is
                // picked up within one wait period.
                if (_localSystem.IsCurrentLocalSystemConnection<TppLocalSystemConnection>())
                {
                    _logger.LogDebug("Starting work logged in user check for TPP SystmOne");

                    await _checkService.CheckHasLocalUserDetailsAsync(stoppingToken).ConfigureAwait(false);

                    // The wait starts only after the check has finished, so the gap between two
                    // checks is PollingFrequency plus the check's own run time.
                    var waitDuration = _pollingSettings.Value.PollingFrequency;

                    _logger.LogDebug("Pausing for next run using duration {Duration}", waitDuration);

                    await Task.Delay(waitDuration, stoppingToken).ConfigureAwait(false);
                }
                else
                {
                    await Task.Delay(TimeSpan.FromSeconds(30), stoppingToken).ConfigureAwait(false);
                }
            }
        }

        private readonly ILocalSystemConnectionTypeChecker _localSystem;
        private readonly LocalUserCheckService _checkService;
        private readonly IOptions<UserPollingOptions> _pollingSettings;
        private readonly ILogger<TrackLoggedInUserBackgroundService> _logger;
    }
}
