/*
 * Supplies the base cache service with its change notifier, store, lifetime and logger through
 * overridden properties backed by private fields, which the constructor fills and the setters can
 * replace later.
 */
using Microsoft.Extensions.Logging;

namespace MelriTro.Caching
{
    public class FinxDesktopCacheService : FinxCacheService
    {
        /// <summary>
        /// Null when built through RegisterDesktopCachingServices, which injects no notifier.
        /// </summary>
        private ICacheChangeNotifier _cacheChangeNotifier;
        private ICacheStore _cacheStore;
        /// <summary>
        /// The desktop registration passes 20 here.
        /// </summary>
        private int _cacheLifeInMinutes;
        private ILogger _cacheLogger;
        public override ICacheChangeNotifier CacheChangeNotifier { get => _cacheChangeNotifier; set => _cacheChangeNotifier = value ; }
        public override ICacheStore CacheStore { get => _cacheStore; set => _cacheStore = value; }
        public override int CacheLifeInMinutes { get => _cacheLifeInMinutes; set => _cacheLifeInMinutes = value; }
        public override ILogger Logger { get => _cacheLogger ; set => _cacheLogger = value; }

        /// <summary>
        /// Built by the container with the values given in RegisterDesktopCachingServices.
        /// </summary>
        public FinxDesktopCacheService(ICacheChangeNotifier cacheChangeNotifier, ICacheStore cacheStore, int cacheLifeInMinutes,ILogger logger)
        {
            // Goes through the property setter, which only stores the field, so it has the same
            // effect as the direct field writes below.
            Logger = logger;
            _cacheChangeNotifier = cacheChangeNotifier;
            _cacheLifeInMinutes = cacheLifeInMinutes;
            _cacheStore = cacheStore;
        }
    }
}
