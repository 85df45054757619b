namespace Ixtarex.Msi.Update.Client
{
    /// <summary>
    /// Validation throws instead of returning a result, so a call that returns normally means the
    /// hashes matched.
    /// </summary>
    public interface IValidateDownloadedPackage
    {
        /// <summary>
        /// Compare the hash of the underlying package to the expectedHash for identical values
        /// </summary>
        /// <param name="expectedHash">The expected SHA-256 returns from UpdateResponse.Sha256Hash</param>
        /// <exception cref="PackageValidationException">If the SHA-256 hashes do not exactly match or if the hash could not be calculated properly</exception>
        void ValidateSha256Hash(string expectedHash);
    }
}
