/*
 * Exception for a failed package download: PackageDownloader wraps failures during the transfer in
 * it, and hash mismatches use its subclass PackageValidationException.
 */
namespace Ixtarex.Msi.Update.Client
{
    public class DownloadPackageException : Exception
    {
        public DownloadPackageException()
        {

        }

        public DownloadPackageException(string message) : base(message)
        {

        }

        public DownloadPackageException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
