using System.IO.Abstractions;

namespace Ixtarex.Msi.Update.Client
{
    /// <summary>
    /// Run only checks that the file exists, so validate the package hash before launching it.
    /// </summary>
    public interface IPackageRunner
    {
        /// <summary>
        /// Launch the provided target as a seperate process
        /// </summary>
        /// <param name="target">An existing file to launch</param>
        /// <returns>True if the process was able to start, false if an existing process was reused</returns>
        /// <exception cref="ArgumentNullException">If target parameter is null</exception>
        /// <exception cref="FileNotFoundException">If the file does not exist at the time of the call</exception>
        bool Run(IFileInfo target);
    }
}
