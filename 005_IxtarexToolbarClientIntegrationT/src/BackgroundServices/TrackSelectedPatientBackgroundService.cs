/*
 * Keeps selected patient state current by polling SelectedPatientStateService while the current
 * local system connection is the TPP one. Each pass on a TPP connection goes through
 * CheckSelectedPatientAsync. That method asks the logged-in user store for a principal, updates
 * patient state only when one exists, and then waits SelectedPatientPollingInterval from
 * TppConfiguration. On other connections the loop sleeps 30 seconds before checking the connection
 * type again. Cancelling stoppingToken stops both the loop and any pending delay.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.Tpp;

namespace Ixtarex.Toolbar.Client.Integration.Tpp.BackgroundServices
{
    public class TrackSelectedPatientBackgroundService : BackgroundService
    {
        public TrackSelectedPatientBackgroundService(
            ILocalSystemConnectionTypeChecker localSystem,
            ILoggedInUserStore userStore,

            SelectedPatientStateService service,
            IOptions<TppConfiguration> options,
            ILogger<TrackSelectedPatientBackgroundService> logger)
        {
            _localSystem = localSystem;
            _userStore = userStore;

            _selectedPatientStateService = service;
            _configurationOptions = options;
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                if (_localSystem.IsCurrentLocalSystemConnection<TppLocalSystemConnection>())
                {
                    await CheckSelectedPatientAsync(stoppingToken);
                }
                else
                {
                    await Task.Delay(TimeSpan.FromSeconds(30), stoppingToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// One polling pass; the delay at its end is what paces the loop in ExecuteAsync, which
        /// does not wait on anything else.
        /// </summary>
        private async Task CheckSelectedPatientAsync(CancellationToken stoppingToken)
        {
            _logger.LogDebug("Starting work selected patient state for TPP SystmOne");

            // only trigger an update when there is a logged in user
            if (_userStore.TryGetUserPrincipal(out ToolbarUserPrincipal? principal))
            {
                _logger.LogDebug("Logged in user found, calling SelectedPatientStateService to update patient state");
                // The principal returned by TryGetUserPrincipal is not used; only whether a user
                // exists matters.
                await _selectedPatientStateService.UpdateSelectedPatientStateAsync(stoppingToken).ConfigureAwait(false);
            }

            // The wait happens whether or not a user was found, so with nobody logged in the loop
            // still sleeps a full interval instead of spinning.
            var waitDuration = _configurationOptions.Value.SelectedPatientPollingInterval;

            _logger.LogDebug("Pausing for next run using duration {Duration}", waitDuration);

            await Task.Delay(waitDuration, stoppingToken).ConfigureAwait(false);
        }

        private readonly ILocalSystemConnectionTypeChecker _localSystem;
        private readonly ILoggedInUserStore _userStore;
        private readonly SelectedPatientStateService _selectedPatientStateService;
        private readonly IOptions<TppConfiguration> _configurationOptions;
        private readonly ILogger<TrackSelectedPatientBackgroundService> _logger;
    }
}
