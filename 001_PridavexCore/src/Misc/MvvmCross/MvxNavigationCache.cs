using System.Collections.Concurrent;

namespace Pridavex.Core.Misc.MvvmCross;

/// <summary>
/// Thread-safe store of values handed between view models during navigation.
/// </summary>
public class MvxNavigationCache : IMvxNavigationCache
{
    private readonly ConcurrentDictionary<string, object> values = new();

    /// <summary>
    /// Returns the stored value when it is a T, otherwise defaultValue.
    /// </summary>
    public T GetValueOrDefault<T>(string key, T defaultValue = default)
    {
        return values.TryGetValue(key, out var value) && value is T t ? t : defaultValue;
    }

    /// <summary>
    /// Stores the value, replacing any value already stored under the key.
    /// </summary>
    public bool AddValue<T>(string key, T value)
    {
        values[key] = value;
        return true;
    }

    public void Remove(string key)
    {
        values.TryRemove(key, out _);
    }

    public void Clear()
    {
        values.Clear();
    }

    public bool Contains(string key)
    {
        return values.ContainsKey(key);
    }
}
