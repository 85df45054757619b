using System.IO.Abstractions;

namespace Ixtarex.Msi.Update.Client
{
    /// <summary>
    /// One overload writes into a Stream the caller owns. The other creates the file in a
    /// directory, names it after the last segment of Location and returns it. Neither checks the
    /// hash, so run IValidateDownloadedPackage afterwards.
    /// </summary>
    public interface IPackageDownloader
    {
        /// <summary>
        /// Copy the contents at UpdateResponse.Location to the provided Stream
        /// </summary>
        /// <param name="updateResponse">A valid update that contains a valid Location</param>
        /// <param name="destination">The destination of the download, note the caller is reponsible for opening and closing this Stream</param>
        /// <param name="cancellationToken">Cancellation of the web request</param>
        Task DownloadLatestAsync(UpdateResponse updateResponse, Stream destination, CancellationToken cancellationToken);


        /// <summary>
        /// Copy the contents at UpdateResponse.Location to a location on disk.  File.Name will contain the 
        /// name of the file retreived from UpdateResponse.Location
        /// </summary>
        /// <param name="updateResponse">A valid update that contains a valid Location</param>
        /// <param name="destination">The destination of the download, the file will be placed here with its downloaded name</param>
        /// <param name="cancellationToken">Cancellation of the web request</param>
        Task<IFileInfo> DownloadLatestAsync(UpdateResponse updateResponse, IDirectoryInfo destination, CancellationToken cancellationToken);
    }
}
