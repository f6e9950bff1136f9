/*
 * Web cache service that sets itself up when constructed, from system configuration rows keyed
 * "CacheStore", "CacheLifeInMinutes" and "CacheChangeNotifier". The constructor reads all three
 * rows in one repository query. SettingCachingComponents then sets the lifetime and resolves the
 * store and notifier from the Unity container by name. When a row is missing or blank it falls
 * back to 20 minutes and to the names in CacheConstants.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using Unity;
using MelriTro.DAL;

namespace MelriTro.Caching
{
    public class FinxWebCacheService : FinxCacheService
    {
        private ICacheChangeNotifier _cacheChangeNotifier;
        private ICacheStore _cacheStore;
        private int _cacheLifeInMinutes;
        private ILogger _cacheLogger;
        public override ICacheChangeNotifier CacheChangeNotifier { get => _cacheChangeNotifier; set => _cacheChangeNotifier = value ; }
        public override ICacheStore CacheStore { get => _cacheStore; set => _cacheStore = value; }
        public override int CacheLifeInMinutes { get => _cacheLifeInMinutes; set => _cacheLifeInMinutes = value; }
        public override ILogger Logger { get => _cacheLogger; set => _cacheLogger = value; }


        public FinxWebCacheService(ISystemConfigurationRepository configurationRepo, IUnityContainer container,ILogger<FinxWebCacheService> logger)
        {
            Logger = logger;
            logger.LogInformation("Entering FinxWebCacheService constructor.");

            // ToList runs the query once, and the three lookups below work on that in-memory list.
            var systemConfigs = configurationRepo.Get(x => x.ConfigKey == "CacheStore" ||
                x.ConfigKey == "CacheLifeInMinutes" || x.ConfigKey == "CacheChangeNotifier").ToList();

            logger.LogInformation("Fetched cache key from database");


            // SingleOrDefault returns null when a key has no row and throws
            // InvalidOperationException when it has more than one.
            var cacheStore = systemConfigs.Where(x => x.ConfigKey == "CacheStore").SingleOrDefault();
            var cacheLifeInMinutes = systemConfigs.Where(x => x.ConfigKey == "CacheLifeInMinutes").SingleOrDefault();
            var cacheChangeNotifier = systemConfigs.Where(x => x.ConfigKey == "CacheChangeNotifier").SingleOrDefault();

            SettingCachingComponents(container, logger, cacheStore, cacheLifeInMinutes, cacheChangeNotifier);

        }

        private void SettingCachingComponents(IUnityContainer container, ILogger<FinxWebCacheService> logger, SystemConfiguration cacheStore, SystemConfiguration cacheLifeInMinutes, SystemConfiguration cacheChangeNotifier)
        {

            logger.LogInformation("Setting CacheStore, CachelifeInMinutes and CacheChangeNotifier.");

            // This value stays when the row is missing or blank.
            CacheLifeInMinutes = 20; //default 

            if (cacheLifeInMinutes != null && !string.IsNullOrWhiteSpace(cacheLifeInMinutes.ConfigValue))
            {
                logger.LogDebug("Cache minutes {0}", cacheLifeInMinutes.ConfigValue);
                // A value that is not an integer makes Convert.ToInt32 throw FormatException,
                // which escapes the constructor; "30" gives entries a 30-minute default life.
                _cacheLifeInMinutes = Convert.ToInt32(cacheLifeInMinutes.ConfigValue);
            }

            if (cacheStore != null && !string.IsNullOrWhiteSpace(cacheStore.ConfigValue))
            {
                logger.LogDebug("Cache store used {0}", cacheStore.ConfigValue);
                // The config value is a Unity registration name and is trimmed first. A name with
                // no registration makes Resolve fail.
                _cacheStore = container.Resolve<ICacheStore>(cacheStore.ConfigValue.Trim());
            }
            else
            {
                logger.LogDebug("Setting cache store to deafult value {0}", CacheConstants.CacheStore_FinxInMemory);
                _cacheStore = container.Resolve<ICacheStore>(CacheConstants.CacheStore_FinxInMemory);
            }

            if (cacheChangeNotifier != null && !string.IsNullOrWhiteSpace(cacheChangeNotifier.ConfigValue))
            {
                logger.LogDebug("CacheChangeNotifier used {0}", cacheChangeNotifier.ConfigValue);
                // Unlike the store name, this one is not trimmed, so it must match the
                // registration name exactly.
                CacheChangeNotifier = container.Resolve<ICacheChangeNotifier>(cacheChangeNotifier.ConfigValue);
            }
            else
            {
                logger.LogDebug("Setting cache cahnge notifier to deafult value {0}", CacheConstants.CacheChangeNotifier_Job);
                CacheChangeNotifier = container.Resolve<ICacheChangeNotifier>(CacheConstants.CacheChangeNotifier_Job);
            }
            logger.LogInformation("Exiting Cache Components settings");

        }
    }
}
