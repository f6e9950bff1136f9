/*
 * Cache operations: typed reads that report a hit or miss, writes with a default or explicit
 * lifetime, removal, invalidation and clearing.
 */
namespace MelriTro.Caching
{
    public interface ICacheService
    {
        bool GetValue<T>(string key, out T result);
        void AddOrUpdate(string key, object value, int cacheExpiryMinutes);
        void AddOrUpdate(string key, object value);
        void Remove(string key);
        void Invalidate(string key);
        void Clear();
    }
}
