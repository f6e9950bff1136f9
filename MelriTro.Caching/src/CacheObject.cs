/*
 * Stored cache entry, where TimeStamp holds the UTC moment of expiry, not the time it was
 * inserted.
 */
using System;

namespace MelriTro.Caching
{
    public class CacheObject : ICacheObject
    {
        public object CachedValue { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
