/*
 * Registers the shared-infrastructure services in a Unity container, mapping each interface to its
 * implementation.
 */
using MelriTro.DAL;
using MelriTro.SharedInfra.IServices;
using Unity;

namespace MelriTro.SharedInfra
{
    public static class SharedInfraServiceRegistration
    {
        public static void RegisterServices(IUnityContainer container)
        {
            // RegisterType without a lifetime manager is transient, so each resolve creates a new
            // instance.
            container.RegisterType<IDatabaseConnectionManager, DatabaseConnectionManager>();

            container.RegisterType<IConnectionRepository, ConnectionRepository>();

            container.RegisterType<IImpersonator, Impersonator>();
        }
    }
}
