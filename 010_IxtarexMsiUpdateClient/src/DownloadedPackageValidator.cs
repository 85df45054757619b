/*
 * Checks a downloaded package file against an expected SHA-256 hash and throws
 * PackageValidationException on a mismatch. The file is given once at construction and read again
 * on each validation call.
 */
using System.Security.Cryptography;
using System.IO.Abstractions;

namespace Ixtarex.Msi.Update.Client
{
    public class DownloadedPackageValidator : IValidateDownloadedPackage
    {
        private readonly IFileInfo _file;

        public DownloadedPackageValidator(IFileInfo file)
        {
            ArgumentNullException.ThrowIfNull(file, nameof(file));
            _file = file;
        }

        public void ValidateSha256Hash(string expectedHash)
        {
            if( string.IsNullOrEmpty(expectedHash) ) {
                throw new ArgumentException($"Parameter {nameof(expectedHash)} expected to have a value but was provided as '{expectedHash}'");
            }

            using( var fileStream = _file.OpenRead()) {
                // The hex digest has its dashes removed, so "AB-CD" becomes "ABCD" and can be
                // compared with a plain hex string.
                string hash = BitConverter.ToString(SHA256.Create().ComputeHash(fileStream)).Replace("-", string.Empty);
                // Case is ignored, so a lowercase expected hash still matches the uppercase digits
                // BitConverter produces.
                if( !string.Equals(expectedHash, hash, StringComparison.OrdinalIgnoreCase) ) {
                    throw new PackageValidationException($"The SHA-256 hash of the file {_file.Name} calculated as {hash} did not match the expected value {expectedHash}");
                }
            }
        }
    }
}
