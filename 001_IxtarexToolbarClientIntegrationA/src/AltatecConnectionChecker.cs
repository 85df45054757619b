/*
 * Answers two connection questions for the local system. The parameterless check looks only at
 * this machine: it counts running processes whose name contains the configured process name,
 * requires exactly one, and only then lists the pipe namespace looking for the configured pipe.
 * The check that takes a user and a third-party context needs stored machine credentials and
 * partner API credentials first. It then hands both to the desktop client proxy for a test call
 * whose result is returned unchanged.
 */
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.AccessCredentials;
using Ixtarex.Toolbar.Client.Integration.Altatec.Resources;
using Ixtarex.Toolbar.Client.Registration;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Toolbar.Client.Integration.Altatec
{
    /// <summary>
    /// Checks that the local ALTATEC system is reachable: a cheap local check of the process and pipe,
    /// and a full check that also uses credentials and a test call.
    /// </summary>
    public class AltatecConnectionChecker : IVerifyLocalSystemConnection
    {
        private readonly ISystemAccessCredentialsService _credentialsService;
        private readonly IRegistrationService _registrationService;
        private readonly DesktopClientProxy _desktopClient;
        /// <summary>
        /// CurrentValue is read on every check rather than captured once, so reloaded settings
        /// apply from the next call onwards.
        /// </summary>
        private readonly IOptionsMonitor<AltatecConfiguration> _options;
        private readonly ILogger<AltatecConnectionChecker> _logger;

        public AltatecConnectionChecker(ISystemAccessCredentialsService credentialsService,
                                     IRegistrationService registrationService,
                                     DesktopClientProxy desktopClient,
                                     IOptionsMonitor<AltatecConfiguration> options,
                                     ILogger<AltatecConnectionChecker> logger)
        {
            _credentialsService = credentialsService;
            _registrationService = registrationService;
            _desktopClient = desktopClient;
            _options = options;
            _logger = logger;
        }

        /// <summary>
        /// Runs synchronously and returns a completed task; the token is never consulted. Process
        /// failures take precedence over pipe failures because the pipe is only looked up after
        /// exactly one process is found.
        /// </summary>
        public Task<Result> VerifyConnectionAsync(CancellationToken cancellationToken)
        {
            // A count can't be negative, so these arms cover every value: 0 means not running, 2
            // or more means ambiguous, and exactly 1 falls through to success.
            Result result = CountAltatecRunningProcesses() switch
            {
                0 => Result.Failure(Resources.Resources.DiagnosticsErrorAltatecWebProcessNotFound),
                > 1 => Result.Failure(Resources.Resources.DiagnosticsErrorMultipleAltatecWebProcessesFound),
                _ => Result.Success()
            };

            if(result.IsFailure)
            {
                return Task.FromResult(result);
            }

            if(!CheckIfNamedPipeIsAvailable())
            {
                result = Result.Failure(Resources.Resources.DiagnosticsErrorTransactionApiNamedPipeNotFound);
            }

            return Task.FromResult(result);
        }

        public async Task<Result> VerifyConnectionAsync(ToolbarUserPrincipal user, ThirdPartyContext thirdPartyContext, CancellationToken cancellationToken)
        {
            _logger.LogDebug("Verify connection querying for registered machine credentials");

            // Registration is checked first, so an unregistered machine fails without any request
            // to the credentials service.
            Maybe<Registration.Storage.MachineCredentials> machineCredentials = await _registrationService.GetMachineCredentialsAsync(cancellationToken).ConfigureAwait(false);

            if(machineCredentials.HasNoValue)
            {
                return Result.Failure(Resources.Resources.UnregisteredMachine);
            }

            _logger.LogDebug("Verify connection querying for credentials to use to access ALTATEC");

            var credentials = await _credentialsService.GetSystemAccessCredentialsAsync<PartnerApiAccessCredentials>(
                AltatecLocalSystemConnection.IntegrationSystem, thirdPartyContext, cancellationToken).ConfigureAwait(false);
            // The lookup wraps an optional value; an empty one stops the check before the desktop
            // client is contacted, and Value.Value below is read only after this proves it
            // present.
            if(credentials.Value.HasNoValue)
            {
                _logger.LogError("Failed to get credentials for {@ThirdPartyIdentifier}", thirdPartyContext);
                return Result.Failure(Resources.Resources.GetCredentialsNonSuccessfulCall);
            }

            Result result = await _desktopClient.TestConnectionAsync(user,
                                                                    machineCredentials.Value,
                                                                    thirdPartyContext,
                                                                    credentials.Value.Value,
                                                                    cancellationToken)
                                                .ConfigureAwait(false);

            // The proxy's Result, success or failure, goes back to the caller as is.
            return result;
        }

        private int CountAltatecRunningProcesses()
        {
            string processName = _options.CurrentValue.AltatecWebProcessName;

            // Matching is a case-insensitive substring test, so with a configured name of "Web",
            // processes named "web" and "WebHost" both count, which pushes the total to two and
            // fails the check.
            int countAltatecWebProcesses = System.Diagnostics.Process.GetProcesses()
                                                                  .Where(p =>
                                                                  {
                                                                      try
                                                                      {
                                                                          return p.ProcessName.Contains(processName, StringComparison.OrdinalIgnoreCase);
                                                                      }
                                                                      catch
                                                                      {
                                                                          // The exception is swallowed per process, so one
                                                                          // unreadable entry is left out of the count instead
                                                                          // of aborting the whole check.
                                                                          return false; // process terminated before we got here?
                                                                      }
                                                                  })
                                                                  .Count();

            return countAltatecWebProcesses;
        }

        private bool CheckIfNamedPipeIsAvailable()
        {
            // Must be the full pipe path, prefix included, because it is compared whole against
            // the full paths the listing returns; a bare pipe name without the prefix never
            // matches.
            string pipeName = _options.CurrentValue.PipeName;

            static string GetDefaultNamedPipeDirectory()
            {
                // filenames returned from Directory.GetFiles should be found using
                // paths of the form `\\.\pipe\the-name-of-the-pipe`.
                // The C# lib hard-codes `\\.\pipe\` as the directory so lets use this
                return @"\\.\pipe\";
            }

            try
            {
                string directory = GetDefaultNamedPipeDirectory();

                _logger.LogDebug("Finding named pipe file list using prefix `{Prefix}`", directory);
                var namePipesListings = Directory.GetFiles(directory);

                _logger.LogDebug("Found named pipes: {Pipes}", string.Join(", ", namePipesListings));
                _logger.LogDebug("Trying to find a matching pipe by name `{Name}`", pipeName);

                // Equality is exact on the whole path apart from letter case; a listing entry that
                // merely contains the configured name is not a match.
                bool found = namePipesListings.Any(x => string.Equals(x, pipeName, StringComparison.OrdinalIgnoreCase));
                _logger.LogDebug("Found matching pipe by name `{Name}`: {Found}", pipeName, found);

                return found;
            }
            catch(IOException)
            {
                // Only IOException is turned into false; any other exception from the listing
                // propagates to the caller.
                return false;
            }
        }
    }
}
