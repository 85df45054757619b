using System.Collections.Concurrent;
using Ixtarex.Toolbar.Client;

namespace Ixtarex.Tests.Shared;

/// <summary>The program's user data store kept in memory, so hosts of one test run don't share a file.</summary>
public sealed class MemoryUserDataStore : IUserDataStore
{
    private readonly ConcurrentDictionary<string, string> _values = new();

    public bool TryGetValue(string key, out string? value) => _values.TryGetValue(key, out value);

    public void SetValue(string key, string value) => _values[key] = value;
}
