using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO.Abstractions;

namespace Ixtarex.Msi.Update.Client
{
    /// <summary>
    /// Standard implementation of the IPackageDownloader to fetch UpdateResponse.Location and write its contents to a local file
    /// </summary>
    public class PackageDownloader : IPackageDownloader
    {
        /// <summary>
        /// Copy the contents at UpdateResponse.Location to the provided Stream
        /// </summary>
        /// <param name="updateResponse">A valid update that contains a valid Location</param>
        /// <param name="destination">The destination of the download, note the caller is reponsible for opening and closing this Stream</param>
        /// <param name="cancellationToken">Cancellation of the web request</param>
        public async Task DownloadLatestAsync(UpdateResponse updateResponse, Stream destination, CancellationToken cancellationToken)
        {
            if( updateResponse == null ) {
                throw new ArgumentNullException(nameof(updateResponse));
            }

            if( destination == null ) {
                throw new ArgumentNullException(nameof(destination));
            }

            // Checked before any request, so a read-only stream fails at once with
            // ArgumentException instead of after the download starts.
            if( destination.CanWrite == false ) {
                throw new ArgumentException($"The provided Stream cannot be written to", nameof(destination));
            }

            // Every failure here, cancellation through cancellationToken included, surfaces as
            // DownloadPackageException with the original as inner exception. The argument checks
            // above sit outside, so they throw unwrapped.
            try {
                using( var httpClient = new HttpClient() ) {
                    Stream readStream = await httpClient.GetStreamAsync(updateResponse.Location, cancellationToken);
                    await readStream.CopyToAsync(destination, cancellationToken);
                }
            } catch (Exception ex) {
                throw new DownloadPackageException($"Failed to write the content from {updateResponse.Location} to the provided stream", ex);
            }
        }

        /// <summary>
        /// Copy the contents at UpdateResponse.Location to a location on disk.  File.Name will contain the 
        /// name of the file retreived from UpdateResponse.Location
        /// </summary>
        /// <param name="updateResponse">A valid update that contains a valid Location</param>
        /// <param name="destination">The destination of the download, the file will be placed here with its downloaded name</param>
        /// <param name="cancellationToken">Cancellation of the web request</param>
        public async Task<IFileInfo> DownloadLatestAsync(UpdateResponse updateResponse, IDirectoryInfo destination, CancellationToken cancellationToken)
        {
            if( updateResponse == null ) {
                throw new ArgumentNullException(nameof(updateResponse));
            }

            if( destination == null ) {
                throw new ArgumentNullException(nameof(destination));
            }

            try {
                using( var httpClient = new HttpClient() ) {
                    Stream readStream = await httpClient.GetStreamAsync(updateResponse.Location, cancellationToken);
                    // The final path segment without the query, e.g. '/releases/app.msi' gives
                    // 'app.msi'.
                    string fileName = updateResponse.Location.Segments.Last();
                    string fullFilePath = Path.Combine(destination.FullName, fileName);
                    var filesystem = destination.FileSystem;

                    // FileMode.Create overwrites an existing file of the same name. The stream is
                    // disposed when the block ends, so the file is closed before the caller gets
                    // it.
                    await using var fileStream = filesystem.FileStream.New(fullFilePath, FileMode.Create);
                    
                    await readStream.CopyToAsync(fileStream, cancellationToken);

                    return new FileInfoWrapper(filesystem, new FileInfo(fullFilePath));
                }
            } catch (Exception ex) {
                throw new DownloadPackageException($"Failed to write the content from {updateResponse.Location} to {destination.FullName}", ex);
            }
        }

    }
}
