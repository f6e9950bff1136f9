/*
 * Raw key-to-entry storage with no expiry logic, where Get returns null when the key is absent.
 */
namespace MelriTro.Caching
{
    public interface ICacheStore
    {
        ICacheObject Get(string key);
        void AddOrUpdate(string key, ICacheObject cacheObject);
        void Remove(string key);
        void Clear();
    }
}
