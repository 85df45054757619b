/*
 * Keeps string key/value pairs in one JSON file under the local application data folder. The whole
 * file is read once, on first access, into an in-memory dictionary, and the whole dictionary is
 * written back on every SetValue. Reads and writes take the same lock, so only one caller at a
 * time touches the dictionary or the file. A missing or unreadable file gives an empty dictionary
 * instead of an error. A failed write is logged and swallowed, and the in-memory change made just
 * before it stays in place.
 */
using System.IO;
using System.IO.Abstractions;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;

namespace Ixtarex.Toolbar.Client.UserInterface.Services;

public class LocalJsonFileUserStoredData(
    IFileSystem fileSystem,
    ILogger<LocalJsonFileUserStoredData> logger) : IUserDataStore
{
    public static string DirectoryPath =>
        Path.Combine(Syroot.Windows.IO.KnownFolders.LocalAppData.Path, "Dalrirel", "Toolbar");

    public static string FileName => "UserStoredData.json";
    public static string FullPath => Path.Combine(DirectoryPath, FileName);
    private readonly object _lock = new();

    /// <summary>
    /// Built on the first Value access, which both callers make inside the lock. A missing,
    /// unreadable or malformed file yields an empty dictionary, so the next SetValue overwrites the
    /// file with just the values set since.
    /// </summary>
    private readonly Lazy<Dictionary<string, string>> _values = new(() =>
    {
        try
        {
            if (!fileSystem.File.Exists(FullPath))
            {
                // no values stored, this is normal
                logger.LogDebug("UserStoredData.json file not found, returning empty data set - " +
                                "this may be fine if no data has ever been written to the store");

                return [];
            }

            using var stream = fileSystem.File.OpenRead(FullPath);

            // A file holding the JSON literal null deserializes to null, which the line below
            // replaces with an empty dictionary.
            var storedData = JsonSerializer.Deserialize<Dictionary<string, string>>(stream);

            logger.LogDebug("Read a total of {Count} values from {Path}", storedData?.Count, FullPath);

            var data = storedData ?? [];

            foreach (var pair in data)
            {
                logger.LogDebug("Found key {Key} with value {Value}", pair.Key, pair.Value);
            }

            return data;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Error reading from `{FilePath}`, setting a value may clear this error", FullPath);

            return [];
        }
    });

    public bool TryGetValue(string key, out string? value)
    {
        value = null;

        lock (this._lock)
        {
            var dict = this._values.Value;
            logger.LogDebug("Looking for value matching key {Key} in dictionary of {Count} items",
                            key, dict.Count);

            if (dict.TryGetValue(key, out var storedValue))
            {
                logger.LogDebug("Found matching value {Value} for key {Key}", storedValue, key);

                value = storedValue;
            }
            else
            {
                logger.LogDebug("No matching value found for key {Key}", key);
            }
        }

        // Returns false both when the key is absent and when the stored value is null.
        return value != null;
    }

    public void SetValue(string key, string? value)
    {
        lock (this._lock)
        {
            var dict = this._values.Value;

            try
            {
                // A null value deletes the key, so this method never stores null. Setting "theme"
                // to null removes "theme" from the dictionary and then from the rewritten file.
                if (value is null)
                {
                    dict.Remove(key);
                }
                else
                {
                    dict[key] = value;
                }

                // Creates the folder tree on the first write. CreateDirectory does nothing if the
                // folder already exists.
                fileSystem.Directory.CreateDirectory(DirectoryPath);

                // FileMode.Create truncates any existing file, so the file always holds exactly
                // the current dictionary.
                using var stream = fileSystem.FileStream.New(FullPath, FileMode.Create);
                using var writer = new StreamWriter(stream);
                writer.Write(JsonSerializer.Serialize(dict));
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex,
                                  "Failed to set key `{Key}` with value `{Value}` in UserStoredData.json", key, value);
            }
        }
    }
}
