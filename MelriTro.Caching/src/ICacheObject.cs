/*
 * A cached value together with its UTC expiry moment.
 */
using System;

namespace MelriTro.Caching
{
    public interface ICacheObject
    {
        object CachedValue { get; set; }
        DateTime TimeStamp { get; set; }
    }
}
