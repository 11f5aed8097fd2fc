/*
 * Keyed cache contract: add with an optional lifetime, look up, and invalidate entries.
 */
using System;

namespace ModuleShared;

public interface ICacheProvider<TKey, TValue>
{
    void Add(TKey key, TValue value, TimeSpan? timeSpan = null);
    bool TryGetValue(TKey key, out TValue value);
    void Invalidate(TKey key);
}
