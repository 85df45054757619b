using System.Net.Http.Json;

namespace Ixtarex.Msi.Update.Client
{

    public class UpdateChecker : ICheckForUpdates
    {
        private readonly Uri _updateServerLocation;
        private readonly TimeSpan _timeoutDuration;
        /// <summary>
        /// Defaults to a 10-second request timeout.
        /// </summary>
        public UpdateChecker(Uri updateServerLocation) : this(updateServerLocation, TimeSpan.FromSeconds(10))
        {
            _updateServerLocation = updateServerLocation ?? throw new ArgumentNullException(nameof(updateServerLocation));
        }

        public UpdateChecker(Uri updateServerLocation, TimeSpan timeoutDuration)
        {
            _updateServerLocation = updateServerLocation ?? throw new ArgumentNullException(nameof(updateServerLocation));
            _timeoutDuration = timeoutDuration;
        }

        /// <summary>
        /// Makes a web request for determining if an update is available based on the version provided
        /// </summary>
        /// <param name="currentApplicationVersion">The current version of the application to check for available updates against.  If this method returns an UpdateResponse, that response will have a higher version</param>
        /// <param name="cancellationToken">In the case where an update is being available to the application, if the user cancels before verifying its sha-256 hash, the downloaded file should be considered unusable</param>
        /// <exception cref="CheckForAvailableUpdatesException"></exception>
        public async Task<UpdateResponse> CheckForUpdatesAsync(Version currentApplicationVersion, CancellationToken cancellationToken)
        {
            using HttpClient client = new()
            {
                BaseAddress = _updateServerLocation,
            };

            try
            {
                // If the timeout passes, the client throws TaskCanceledException, which is caught
                // below.
                client.Timeout = _timeoutDuration;
                // Resolved against BaseAddress: a base path '/api/' gives
                // '/api/update?version=1.2.3'. Without the trailing slash, the last path segment
                // is replaced. A null version sends nothing after 'version='.
                var latestUpdatePath = "update?version=" + currentApplicationVersion?.ToString();
                using var response = await client.GetAsync(latestUpdatePath, cancellationToken);
                response.EnsureSuccessStatusCode();

                // A JSON null body yields null, which callers read as no update available.
                var update = await response.Content.ReadFromJsonAsync<UpdateResponse>(cancellationToken: cancellationToken);
                return update;
            } catch( HttpRequestException ex) {
                throw new CheckForAvailableUpdatesException("Unable to complete request to update endpoint " + _updateServerLocation?.ToString(), ex);
            } catch( InvalidOperationException ex) {
                throw new CheckForAvailableUpdatesException("Unable to complete request to update endpoint " + _updateServerLocation?.ToString(), ex);
            } catch( TaskCanceledException ex) {
                throw new CheckForAvailableUpdatesException("Timeout occurred before request could complete against update endpoint " + _updateServerLocation?.ToString(), ex);
            }    
        }
    }
}
