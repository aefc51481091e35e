/*
 * Keyed store of typed values, with default fallback, add, remove, clear and lookup.
 */
namespace Pridavex.Core.Misc.MvvmCross;

public interface IMvxNavigationCache
{
    T GetValueOrDefault<T>(string key, T defaultValue = default);

    bool AddValue<T>(string key, T value);

    void Remove(string key);

    void Clear();

    bool Contains(string key);
}
