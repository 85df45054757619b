/*
 * Downloads an update package into a stream supplied by the caller, off the UI thread, once the
 * window has loaded. The window then closes itself whether the download worked, failed or timed
 * out.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Ixtarex.Toolbar.Client.UserInterface.Views.Dialogs;

public partial class DownloadingUpdateDialog : Window
{
    public DownloadingUpdateDialog(Uri packageSource, Stream saveLocation, TimeSpan maximumDuration)
    {
        InitializeComponent();

        // The download starts on Loaded, so the window is visible while it runs.
        Loaded += async (sender, args) =>
        {
            try
            {
                await Task.Run(async () =>
                {
                    // One time limit covers both the request and the copy. The caller's stream is
                    // written to but never disposed here.
                    var cancellationTokenSource = new CancellationTokenSource(maximumDuration);
                    var cancellationToken = cancellationTokenSource.Token;

                    using var httpClient = new HttpClient();
                    using var response = await httpClient.GetAsync(packageSource, cancellationToken);

                    // A non-success status throws HttpRequestException, which the filter below
                    // catches.
                    response.EnsureSuccessStatusCode();

                    var stream = await response.Content.ReadAsStreamAsync(cancellationToken);

                    await stream.CopyToAsync(saveLocation, cancellationToken);
                }).ConfigureAwait(true);
            }
            catch (Exception ex) when (ex is HttpRequestException or OperationCanceledException or IOException)
            {
                // A failed or timed-out download still closes the window; saveLocation may be incomplete.
            }
            
            Close();
        };
    }
}
