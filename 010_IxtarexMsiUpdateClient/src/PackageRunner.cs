using System.Diagnostics;
using System.IO.Abstractions;

namespace Ixtarex.Msi.Update.Client
{
    /// <summary>
    /// Run an external process as a seperate proccess
    /// </summary>
    public class PackageRunner : IPackageRunner
    {
        /// <summary>
        /// Launch the provided target as a seperate process
        /// </summary>
        /// <param name="target">An existing file to launch</param>
        /// <returns>True if the process was able to start, false if an existing process was reused</returns>
        /// <exception cref="ArgumentNullException">If target parameter is null</exception>
        /// <exception cref="FileNotFoundException">If the file does not exist at the time of the call</exception>
        public bool Run(IFileInfo target)
        {
            if( target == null ) {
                throw new ArgumentNullException(nameof(target));
            }

            // Checked only at call time. The file must already be fully written, e.g. by
            // PackageDownloader.
            if( !target.Exists ) {
                throw new FileNotFoundException("The file " + target.FullName + " could not be found, did you forget to write to it first?", target.FullName);
            }

            var process = new Process() {
                // An .msi is not an executable: the shell opens it with its installer.
                StartInfo = new ProcessStartInfo(target.FullName) { UseShellExecute = true }
            };

            // With shell execute, Start returns false when an already running process handles the
            // file and no new process starts. Run does not wait for the installer to finish.
            return process.Start();
        }
        
    }
}
