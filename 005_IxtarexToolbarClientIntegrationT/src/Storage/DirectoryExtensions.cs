/*
 * Adds directory helpers for opening a file for writing and for finding a file by exact name,
 * built on System.IO.Abstractions so storage code can run against a substitute file system.
 */
using Ardalis.GuardClauses;

using CSharpFunctionalExtensions;

using System.IO.Abstractions;

namespace Ixtarex.Toolbar.Client.Integration.Tpp.Storage;

internal static class DirectoryExtensions
{
    internal static Stream CreateWritableFileStreamHere(this IDirectoryInfo directory, string fileName)
    {
        Guard.Against.Null(directory);
        Guard.Against.NullOrWhiteSpace(fileName);
        Guard.Against.InvalidInput(directory, nameof(directory), x => directory.Exists,
            $"Cannot create a file stream in a directory that does not exist, the directory provided was {directory.FullName}");

        var filePath = Path.Combine(directory.FullName, fileName);
        // FileMode.Create replaces an existing file and truncates its previous contents.
        return directory.FileSystem.FileStream.Create(filePath, FileMode.Create);
    }

    internal static Maybe<IFileInfo> GetFileByName(this IDirectoryInfo directory, string fileName)
    {
        // string.Equals with no comparer is ordinal and case-sensitive.
        var file = directory.GetFiles().FirstOrDefault(x => x.Name.Equals(fileName));
        return file is not null && file.Exists ? Maybe.From(file) : Maybe.None;
    }
}
