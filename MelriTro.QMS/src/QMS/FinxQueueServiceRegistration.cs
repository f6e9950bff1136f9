/*
 * Registers FinxServiceBus as a container-controlled singleton, so every resolve, including the
 * receiver's, shares one table of open hosts.
 */
using Unity;
using Unity.Lifetime;
using MelriTro.QMS.QueueContracts;

namespace MelriTro.QMS
{
    public static class FinxQueueServiceRegistration
    {
        public static void RegisterServices(IUnityContainer container)
        {
            container.RegisterType<IFinxServiceBus, FinxServiceBus>(new ContainerControlledLifetimeManager());
        }
    }
}
