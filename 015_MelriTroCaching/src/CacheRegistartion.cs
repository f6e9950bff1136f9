using Unity;
using Unity.Lifetime;
using MelriTro.SharedInfra.Scheduler;

namespace MelriTro.Caching
{
    public static class CacheRegistartion
    {
        public static void RegisterWebCachingServices(IUnityContainer container)
        {
            // Singletons, so the service reads configuration once per container.
            container.RegisterType<ICacheService, FinxWebCacheService>( new ContainerControlledLifetimeManager());
            container.RegisterType<ICacheStore, FinxInMemoryCacheStore>(CacheConstants.CacheStore_FinxInMemory, new ContainerControlledLifetimeManager());
            container.RegisterType<ICacheChangeNotifier, JobBasedCacheChangeNotifier>(CacheConstants.CacheChangeNotifier_Job, new ContainerControlledLifetimeManager());
            container.RegisterType<ICacheKeyGenerator, CacheKeyGenerator>(new ContainerControlledLifetimeManager());
            // The name must match the ClassName the notifier puts on the job.
            container.RegisterType<IJob, CacheInvalidationJob>("CacheInvalidationJob");

        }

        public static void RegisterDesktopCachingServices(IUnityContainer container)
        {
            // No lifetime manager here, so each resolve creates a new service.
            container.RegisterType<ICacheService, FinxDesktopCacheService>();
            container.RegisterType<ICacheStore, FinxInMemoryCacheStore>(new ContainerControlledLifetimeManager());
        }
    }
}
