/*
 * Keeps user options in a UTF-8 text file where each line holds a key, a pipe and the Base64 of
 * the value's UTF-8 bytes, and exposes them through the configuration Data dictionary.
 * DelimitedConfigurationSource builds it over a PhysicalFileProvider rooted at the full path of
 * its directory. Load replaces Data with the file's contents and raises a reload. WriteAsync
 * rewrites the whole file from a dictionary and then calls Load, so Data and reload listeners
 * follow every write. A one-slot semaphore keeps a read and a write from using the file at the
 * same time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;
using Ardalis.GuardClauses;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.UserOptions;

/// <summary>
/// A configuration provider implementation for pipe-delimited, base64 encoded files.
/// </summary>
public class DelimitedConfigurationProvider : ConfigurationProvider
{
    private readonly IFileProvider _fileProvider;
    private readonly string _fileName;
    private readonly Encoding _fileEncoding = Encoding.UTF8;
    /// <summary>
    /// Not reentrant: a method holding it must release it before calling another method that waits
    /// on it, which is why WriteAsync calls Load only after its finally block.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

    private const char SplitCharacter = '|';

    /// <summary>
    /// Initializes a new instance with the specified data.
    /// </summary>
    /// <param name="fileProvider">A file provider to use for file access.</param>
    /// <param name="fileName">File name of the configuration data</param>
    public DelimitedConfigurationProvider(IFileProvider fileProvider, string fileName)
    {
        _fileProvider = Guard.Against.Null(fileProvider);
        _fileName = Guard.Against.NullOrWhiteSpace(fileName);
    }

    /// <summary>
    /// Loads the user options from the file system.
    /// </summary>
    public override void Load()
    {
        _semaphore.Wait();
        try
        {
            // Cleared first so keys removed from the file disappear; a missing file leaves Data
            // empty.
            Data.Clear();

            var fileInfo = GetFileInfo();

            if (fileInfo.Exists)
            {
                // Load the user options into a dictionary
                using (var fileStream = fileInfo.CreateReadStream())
                using (var streamReader = new StreamReader(
                    fileStream, _fileEncoding, detectEncodingFromByteOrderMarks: true))
                {
                    while (streamReader.EndOfStream is not true)
                    {
                        var line = streamReader.ReadLine();

                        if (string.IsNullOrWhiteSpace(line) is false)
                        {
                            // Base64 never contains '|', so a valid line splits into exactly two
                            // parts, and lines with no pipe or more than one are skipped. For
                            // example Theme|ZGFyaw== gives key Theme and value dark.
                            var parts = line.Split(SplitCharacter);

                            if (parts.Length == 2)
                            {
                                var key = parts[0];
                                var encodedValue = parts[1];

                                // A value that is not valid Base64 throws FormatException out of
                                // Load after the semaphore is released, and OnReload is not
                                // reached.
                                var value = _fileEncoding.GetString(Convert.FromBase64String(encodedValue));

                                // Add throws if the same key appears twice in the file.
                                Data.Add(key, value);
                            }
                        }
                    }
                }
            }
        }
        finally
        {
            _semaphore.Release();
        }

        // Fires even when the file is missing, so listeners see the cleared Data.
        OnReload();

    }

    /// <summary>
    /// Persist the user options to file.
    /// </summary>
    /// <param name="values">The user options to save.</param>
    public async Task WriteAsync(Dictionary<string, string> values)
    {
        await _semaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            // FileMode.Create truncates an existing file, so any entry absent from values is gone
            // after the write.
            var outputFileStream = new FileStream(GetFileInfo().PhysicalPath, FileMode.Create);
            await using (outputFileStream.ConfigureAwait(false))
            {
                // Encoding.UTF8 writes a byte order mark, which the reader in Load detects and
                // skips.
                var writer = new StreamWriter(outputFileStream, _fileEncoding);
                await using (writer.ConfigureAwait(false))
                {
                    foreach (var (key, value) in values)
                    {
                        // Null, empty or whitespace-only values are not written, so after the
                        // reload those keys no longer exist.
                        if (string.IsNullOrWhiteSpace(value) is false)
                        {
                            var encodedValue = Convert.ToBase64String(_fileEncoding.GetBytes(value?.Trim() ?? String.Empty));

                            // Key and value are trimmed. Keys must not contain '|', or Load skips
                            // their line.
                            var line = $"{key.Trim()}{SplitCharacter}{encodedValue}";

                            await writer.WriteLineAsync(line).ConfigureAwait(false);
                        }
                    }
                    await writer.FlushAsync().ConfigureAwait(false);
                }
            }
        }
        finally
        {
            _semaphore.Release();
        }

        // Re-reads the file just written so Data matches it and change listeners fire.
        Load();
    }

    private IFileInfo GetFileInfo()
        => _fileProvider.GetFileInfo(_fileName!);
}
