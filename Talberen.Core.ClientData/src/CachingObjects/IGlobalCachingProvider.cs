/*
 * Contract for storing an object under a string key and reading it back.
 */
using System.Runtime.Caching;

namespace CachingObjects
{
    public interface IGlobalCachingProvider
    {
        void AddItem(string key, object value);

        object GetItem(string key);
    }
}
