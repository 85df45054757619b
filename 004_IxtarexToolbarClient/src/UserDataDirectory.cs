/*
 * Wraps a directory that must already exist: construction rejects null and throws
 * ArgumentException naming the full path when the directory is missing.
 */
using Ardalis.GuardClauses;
using System.IO.Abstractions;

namespace Ixtarex.Toolbar.Client
{
    public sealed class UserDataDirectory
    {
        public IDirectoryInfo DirectoryInfo { get; }

        public UserDataDirectory(IDirectoryInfo directory)
        {
            DirectoryInfo = Guard.Against.Null(directory);

            if (!directory.Exists)
            {
                throw new ArgumentException($"No directory could be found at {directory.FullName}");
            }
        }
    }
}
