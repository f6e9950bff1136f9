/*
 * Base cache service that stores values with an expiry and reads them back while they are still
 * valid. Storage is handed to CacheStore and change notification to CacheChangeNotifier.
 * Subclasses supply those two, the default lifetime and the logger through the abstract
 * properties. Each method treats a null store as a miss or does nothing. Invalidate removes the
 * key locally and then notifies, while Remove touches only the local store.
 */
using System;
using Microsoft.Extensions.Logging;

namespace MelriTro.Caching
{
    public abstract class FinxCacheService : ICacheService
    {
        abstract public ICacheChangeNotifier CacheChangeNotifier { get; set; }

        abstract public ICacheStore CacheStore { get; set; }

        abstract public int CacheLifeInMinutes { get; set; }
        abstract public ILogger Logger { get; set; }



        public bool GetValue<T>(string key, out T result)
        {
            Logger.LogInformation("Entering get value for key {0}", key);
            if (CacheStore == null)
            {
                Logger.LogDebug("Cache Store is null");
                result = default(T);
                return false;
            }
            else
            {
                Logger.LogDebug("Calling cache store to get key. ");
                var cachedObject = CacheStore.Get(key);
                // The comparison is strict: an entry added at time t with a 20-minute life is a
                // hit until just before t+20 and a miss from t+20 on. Expired entries stay in the
                // store and are only treated as misses.
                if (cachedObject != null && DateTime.UtcNow < cachedObject.TimeStamp)
                {
                    Logger.LogDebug("Cache Object is valid.");
                    // The cast throws InvalidCastException if the stored value is not a T. A miss
                    // returns default(T), so callers must check the bool and not the result.
                    result = (T)cachedObject.CachedValue;
                    return true;
                }
                else
                {
                    Logger.LogDebug("Cache Object is invalid or null, returning defaut value.");
                    result = default(T);
                    return false;
                }
            }
        }
        public void AddOrUpdate(string key, object value, int cacheLifeInMinutes)
        {
            try
            {
                Logger.LogInformation("Entering AddOrUpdate for key {0}", key);
                if (CacheStore != null)
                {
                    Logger.LogDebug("CacheStore is not null and cache key is valid for {0} minutes", cacheLifeInMinutes);
                    // TimeStamp is set to the absolute UTC expiry, so a lifetime of 0 or less
                    // makes an entry that GetValue already treats as expired.
                    var cachedObject = new CacheObject
                    {
                        CachedValue = value,

                        TimeStamp = DateTime.UtcNow.AddMinutes(cacheLifeInMinutes)
                    };
                    Logger.LogDebug("Calling cache store AddorUpdate");
                    CacheStore.AddOrUpdate(key, cachedObject);
                    Logger.LogDebug("Cache key {0} added to cache store", key);
                }
            }
            catch(OverflowException ex)
            {
                // An OverflowException while building or storing the entry clears the whole store
                // instead of failing only this key. Other exceptions reach the caller.
                Logger.LogError(ex, "Cache store overflow..");
                Logger.LogInformation("Calling clear of cache store");
                CacheStore.Clear();
            }
        }
        public void AddOrUpdate(string key, object value)
        {
            Logger.LogInformation("Entering AddOrUpdate with default cacheLifeInMinutes key {0}", key);
            // The lifetime comes from the subclass's CacheLifeInMinutes.
            AddOrUpdate(key, value, CacheLifeInMinutes);
            Logger.LogInformation("Cache key added successfully");
        }

        public void Remove(string key)
        {
            Logger.LogInformation("Entering remove for key : {0}",key);
            if (CacheStore != null)
            {
                Logger.LogDebug("Calling remove cache store : {0}",key);
                CacheStore.Remove(key);

            }
        }

        public void Invalidate(string key)
        {
            Logger.LogInformation("Entering invalidate for key {0}",key);
            // The local copy is removed even when no notifier is set.
            Remove(key);
            Logger.LogDebug("Key {0} removed successfully.",key);

            if (CacheChangeNotifier != null)
            {
                Logger.LogDebug("Calling notify of invalidator");
                CacheChangeNotifier.Notify(key);
                Logger.LogDebug("Invalidator notified successfully for key:{0}",key);
            }
        }

        public void Clear()
        {
            Logger.LogInformation("Entering clear cache");
            if (CacheStore != null)
            {
                CacheStore.Clear();
                Logger.LogInformation("Cache cleared successfully");
            }
        }
    }
}
