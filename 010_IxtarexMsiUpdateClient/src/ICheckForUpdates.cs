namespace Ixtarex.Msi.Update.Client
{
    /// <summary>
    /// Implementations return null when no newer version exists and wrap request failures in
    /// CheckForAvailableUpdatesException, so callers need to catch only that type.
    /// </summary>
    public interface ICheckForUpdates
    {
        /// <summary>
        /// Makes a web request for determining if an update form the endpoint is available from the version provided
        /// </summary>
        /// <param name="currentApplicationVersion">The current version of the application to check for available updates against.  If this method returns an UpdateResponse, that response will have a higher version</param>
        /// <param name="cancellationToken">In the case where an update is being available to the application, if the user cancels before verifying its sha-256 hash, the downloaded file should be considered unusable</param>
        /// <returns>An UpdateResponse if a new version exists to download or null otherwise</returns>
        /// <exception cref="CheckForAvailableUpdatesException"></exception>
        Task<UpdateResponse> CheckForUpdatesAsync(Version currentApplicationVersion, CancellationToken cancellationToken);
    }
}
