/*
 * Keeps each value as a JSON string keyed by storage type, so every read deserializes a new object
 * through Newtonsoft.Json and an unset key reads as the type's default. The store counts as dirty
 * once an issue id has been set.
 */
using Newtonsoft.Json;
using TyckTill.Helpers;
using TyckTill.Services;

namespace TyckTill.Tests;

/// <summary>Local storage in memory, with the JSON round trip of the app's own.</summary>
public class MemoryStorage : ILocalStorage
{
    private readonly Dictionary<StorageType, string> _values = new();

    public Task SetValue(StorageType type, object value)
    {
        _values[type] = JsonConvert.SerializeObject(value);
        return Task.CompletedTask;
    }

    public T GetValue<T>(StorageType type) =>
        _values.TryGetValue(type, out var json) ? JsonConvert.DeserializeObject<T>(json) : default;

    public void Clear() => _values.Clear();

    public void ClearFiles()
    {
    }

    public bool IsDirty() => _values.ContainsKey(StorageType.IssueId);
}
