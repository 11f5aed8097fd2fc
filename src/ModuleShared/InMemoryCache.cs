/*
 * Keeps values in a thread-safe dictionary, each paired with an absolute UTC expiry time. Add
 * stamps an entry with a per-call lifetime or the default of five minutes. TryGetValue treats
 * expired entries as missing and removes them as it finds them. A timer sweeps out expired entries
 * once a minute, so entries that are never read again are still removed. Dispose stops that timer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ModuleShared;

public class InMemoryCache<TKey, TValue> : IDisposable, ICacheProvider<TKey, TValue>
{
    private readonly TimeSpan _defaultTimeSpan;
    private readonly Timer _scrubberTimer;
    private readonly ConcurrentDictionary<TKey, CacheItem> _cache = new();
    private bool _disposed = false;

    public InMemoryCache(TimeSpan? defaultTimeSpan = null)
    {
        _defaultTimeSpan = defaultTimeSpan ?? TimeSpan.FromMinutes(5);
        _scrubberTimer = new Timer(ScrubCache, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
    }

    public void Add(TKey key, TValue value, TimeSpan? timeSpan = null)
    {
        var expirationTime = DateTime.UtcNow.Add(timeSpan ?? _defaultTimeSpan);
        var cacheItem = new CacheItem(value, expirationTime);
        // Overwrites any existing entry for the key, which also resets its expiry.
        _cache[key] = cacheItem;
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
        if (_cache.TryGetValue(key, out var cacheItem))
        {
            if (cacheItem.ExpirationTime > DateTime.UtcNow)
            {
                value = cacheItem.Value;
                return true;
            }

            // Removes the entry only if the stored item is still this expired one, so a fresh
            // value that Add stored concurrently under the same key is kept.
            _cache.TryRemove(new KeyValuePair<TKey, CacheItem>(key, cacheItem));
        }
        value = default;
        return false;
    }

    public void Invalidate(TKey key)
    {
        _cache.TryRemove(key, out _);
    }

    private void ScrubCache(object state)
    {
        // Expired pairs are collected into a list before any removal; this runs on a timer thread
        // while other threads may be reading or adding.
        var expiredItems = _cache.Where(kvp => kvp.Value.ExpirationTime <= DateTime.UtcNow).ToList();
        foreach (var item in expiredItems)
        {
            // Uses the same key-and-item removal, so an entry replaced after the snapshot survives
            // the sweep.
            _cache.TryRemove(item);
        }
    }

    private sealed class CacheItem
    {
        public TValue Value { get; }
        public DateTime ExpirationTime { get; }

        public CacheItem(TValue value, DateTime expirationTime)
        {
            Value = value;
            ExpirationTime = expirationTime;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _scrubberTimer?.Dispose();
            }
            _disposed = true;
        }
    }

    ~InMemoryCache()
    {
        Dispose(false);
    }
}
