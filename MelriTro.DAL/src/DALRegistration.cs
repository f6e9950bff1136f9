/*
 * Registers the database context type with a Unity container.
 */
using Unity;
using Unity.Lifetime;

namespace MelriTro.DAL
{
    public static class DALRegistration
    {
        public static void RegisterServices(IUnityContainer container)
        {
            // Shares one context within each resolve call, with a new one for each call.
            container.RegisterType<FinxDbContext, FinxDbContext>(new PerResolveLifetimeManager());
        }
    }
}
