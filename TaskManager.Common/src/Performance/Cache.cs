/*
 * Caches one value per key with an expiry time, computing it through the caller's factory when the
 * key is missing or expired and storing the result in a concurrent dictionary. The sync and async
 * lookups share the same entries, and Invalidate removes a key so the next lookup recomputes it.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace TaskManager.Common.Performance
{
    public class Cache<TKey, TValue>
    {
        private static readonly Random Random = new();
        private readonly ConcurrentDictionary<TKey, DataEntry> _data;

        public Cache()
        {
            _data = new ConcurrentDictionary<TKey, DataEntry>();
        }

        public TValue GetOrAdd(TKey key, Func<TValue> refreshFunction, TimeSpan cacheTime)
        {
            DataEntry entry = null;
            var now = ApplicationTime.UtcNow;
            // An entry is stale only once now is strictly past ExpiresAt; with a cacheTime of 5
            // minutes stored at time t, a read at exactly t+5min still returns it.
            if (_data.TryGetValue(key, out entry) == false || now > entry.ExpiresAt)
            {
                entry = new DataEntry
                {
                    Data = refreshFunction(),
                    ExpiresAt = now.Add(cacheTime)
                };
                _data.AddOrUpdate(key, entry, (k, old) => entry);
            }
            return entry.Data;
        }

        public async Task<TValue> GetOrAddAsync(TKey key, Func<Task<TValue>> refreshFunction, TimeSpan cacheTime)
        {
            DataEntry entry = null;
            var now = ApplicationTime.UtcNow;
            if (_data.TryGetValue(key, out entry) == false || now > entry.ExpiresAt)
            {
                // Waits 1 to 9 ms, then rechecks using the same now that was read before the wait.
                await Task.Delay(Random.Next(1, 10));
                if (_data.TryGetValue(key, out entry) == false || now > entry.ExpiresAt)
                {
                    entry = new DataEntry
                    {
                        Data = await refreshFunction(),
                        ExpiresAt = now.Add(cacheTime)
                    };
                    _data.AddOrUpdate(key, entry, (k, old) => entry);
                }
            }
            return entry.Data;
        }

        public void Invalidate(TKey userId)
        {
            DataEntry dataEntry;
            _data.TryRemove(userId, out dataEntry);
        }

        private class DataEntry
        {
            public TValue Data { get; set; }
            public DateTime ExpiresAt { get; set; }
        }
    }
}
