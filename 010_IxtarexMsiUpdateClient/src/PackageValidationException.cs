namespace Ixtarex.Msi.Update.Client
{
    /// <summary>
    /// A failure thrown when validating a downloaded package
    /// </summary>
    public class PackageValidationException : DownloadPackageException
    {
        /// <summary>
        /// Being a DownloadPackageException, one catch covers both a failed download and a hash
        /// mismatch.
        /// </summary>
        public PackageValidationException()
        {
        }

        public PackageValidationException(string message) : base(message)
        {
        }

        public PackageValidationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
