/*
 * Registers the caching services in a Unity container for either a web host or a desktop host. The
 * web setup makes the cache service, store, notifier and key generator container-wide singletons.
 * It registers the store and notifier under the names that FinxWebCacheService resolves by
 * default. The desktop setup wires a cache service with no notifier over an unnamed singleton
 * store.
 */
using Microsoft.Extensions.Logging;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using MelriTro.SharedInfra.Scheduler;

namespace MelriTro.Caching
{
    public static class CacheRegistartion
    {
        public static void RegisterWebCachingServices(IUnityContainer container)
        {
            container.RegisterType<ICacheService, FinxWebCacheService>( new ContainerControlledLifetimeManager());
            container.RegisterType<ICacheStore, FinxInMemoryCacheStore>(CacheConstants.CacheStore_FinxInMemory, new ContainerControlledLifetimeManager());
            container.RegisterType<ICacheChangeNotifier, JobBasedCacheChangeNotifier>(CacheConstants.CacheChangeNotifier_Job, new ContainerControlledLifetimeManager());
            container.RegisterType<ICacheKeyGenerator, CacheKeyGenerator>(new ContainerControlledLifetimeManager());
            // This has no lifetime manager, so each resolve creates a new job, and its name is the
            // same one the job notifier sets as its ClassName.
            container.RegisterType<IJob, CacheInvalidationJob>("CacheInvalidationJob");

        }

        public static void RegisterDesktopCachingServices(IUnityContainer container)
        {
            // No lifetime manager here, so each resolve creates a new service.
            // No change notifier on the desktop; the lifetime is the web service's default of 20 minutes.
            container.RegisterType<ICacheService, FinxDesktopCacheService>(new InjectionConstructor(new InjectionParameter<ICacheChangeNotifier>(null),
                new ResolvedParameter<ICacheStore>(), 20, new ResolvedParameter<ILogger<FinxDesktopCacheService>>()));
            // This unnamed registration is what the ResolvedParameter<ICacheStore> above resolves.
            container.RegisterType<ICacheStore, FinxInMemoryCacheStore>(new ContainerControlledLifetimeManager());
        }
    }
}
