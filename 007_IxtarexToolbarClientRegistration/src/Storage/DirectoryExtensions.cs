using System.IO.Abstractions;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;

namespace Ixtarex.Toolbar.Client.Registration.Storage;

internal static class DirectoryExtensions
{
    /// <summary>
    /// Attempts to create a writable file stream using <see cref="FileMode.Create"/> as the mode.
    ///
    /// In case the file name already exists, the file is replaced with the content of this stream.
    /// </summary>
    internal static Stream CreateWritableFileStreamHere(this IDirectoryInfo directory, string fileName)
    {
        Guard.Against.Null(directory);
        Guard.Against.NullOrWhiteSpace(fileName);

        // The directory is never created here; callers must ensure it exists or this throws.
        Guard.Against.InvalidInput(directory, nameof(directory), x => directory.Exists, "Cannot create a file stream in a directory that does not exist, the directory provided was " + directory.FullName);

        var path = Path.Combine(directory.FullName, fileName);

        // FileMode.Create truncates an existing file, so storing always replaces earlier
        // credentials.
        return directory.FileSystem.FileStream.Create(path, FileMode.Create);
    }

    /// <summary>
    /// Gets the <see cref="IFileInfo"/> found inside the current directory that matches the provided filename, if any file was found
    /// otherwise an empty <see cref="Maybe{T}"/> instance is returned.
    /// </summary>
    internal static Maybe<IFileInfo> GetFileByName(this IDirectoryInfo directory, string fileName)
    {
        // Name comparison is ordinal and case-sensitive, so a file differing only in case is not
        // found even on case-insensitive file systems.
        var file = directory.GetFiles().FirstOrDefault(x => x.Name.Equals(fileName));

        if (file is not null && file.Exists)
        {
            return Maybe<IFileInfo>.From(file);
        }

        return Maybe<IFileInfo>.None;
    }
}
