namespace Ixtarex.Msi.Update.Client
{
    /// <summary>
    /// Reply of the update endpoint, read from JSON by UpdateChecker. The properties are init-only,
    /// so a response cannot change after it is read.
    /// </summary>
    public class UpdateResponse
    {
        /// <summary>
        /// Defines if an update is required to the application in order to continue to run
        /// </summary>
        public bool UpdateRequired {get; init;}

        /// <summary>
        /// The version of the update, this value should be downloaded and compared to the application version
        /// to ensure it it considered a new version
        /// </summary>
        public string Version { get; init;}

        /// <summary>
        /// Location of the downloadable update
        /// </summary>
        public Uri Location {get; init;}

        /// <summary>
        /// The expected SHA-256 hash of the downloadable update, if this value does not match the hash of the Location the file should be discarded
        /// </summary>
        public string Sha256Hash {get;init;}
    }
}
