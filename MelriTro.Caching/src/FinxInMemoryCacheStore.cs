/*
 * In-process cache store backed by one static ConcurrentDictionary, so every instance shares the
 * same entries. A null key is ignored by AddOrUpdate and Remove, and Get returns null for it. A
 * missing key also gives null, which the cache service treats as a miss.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;

namespace MelriTro.Caching
{
    public class FinxInMemoryCacheStore : ICacheStore
    {
       public static ConcurrentDictionary<string,ICacheObject> cache = new ConcurrentDictionary<string, ICacheObject>();
       public ILogger Logger { get; set; }

        public FinxInMemoryCacheStore(ILogger<FinxInMemoryCacheStore> logger)
        {
            Logger =  logger;
        }

        public void AddOrUpdate(string key, ICacheObject cacheObject)
        {
            if (key != null)
            {
                Logger.LogInformation("Adding key to cache store , key:{0}", key);
                // Last write wins: an existing entry is replaced by the new object, not merged
                // with it.
                cache.AddOrUpdate(key, cacheObject, (x, y) => cacheObject);
                Logger.LogInformation("Key added to cache store , key:{0}", key);

            }
        }

        public ICacheObject Get(string key)
        {
            if (key != null)
            {
                Logger.LogInformation("Get key from cache store , key :{0}", key);
                ICacheObject cacheObject;
                cache.TryGetValue(key, out cacheObject);
                return cacheObject;
            }
            return null;
        }

        public void Remove(string key)
        {
            if (key != null)
            {
                Logger.LogInformation("Removing key from cache store key : {0}",key);
                 ICacheObject cacheObject;
                // Removing a key that is not there does nothing.
                cache.TryRemove(key, out cacheObject);
                Logger.LogInformation("Removed key from cache store key : {0}",key);
            }
        }

        public void Clear()
        {
            Logger.LogInformation("Calling clear cache store");
            // This clears the shared dictionary, so entries seen through any other instance are
            // gone as well.
            cache.Clear();
            Logger.LogInformation("Cache store cleared");
        }
    }
}
