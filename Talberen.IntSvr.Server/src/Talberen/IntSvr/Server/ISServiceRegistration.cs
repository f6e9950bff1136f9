/*
 * Registers the integration server's repository and service implementations with a Unity container
 * and then resolves the service bus.
 */
using Unity;
using MelriTro.DAL;
using MelriTro.QMS.QueueContracts;
using MelriTro.DAL.Repositories.IS;
using MelriTro.SharedInfra.IServices.IS;
using MelriTro.DAL.IRepositories;

// This wrapper classes to Register and Resolving dependencies for ISServices
namespace Talberen.IntSvr.Server
{
    public class ISServiceRegistration
    {
        public static void RegisterServices(IUnityContainer container)
        {
            container.RegisterType<ISystemConfigurationRepository, SystemConfigurationRepository>();
            container.RegisterType<IIntegrationServerService, Talberen.IntSvr.Server.Services.IntegrationServerService>();
            // global:: is needed because inside Talberen.IntSvr.Server a bare Services would
            // resolve to Talberen.IntSvr.Server.Services, not the root namespace this class lives
            // in.
            container.RegisterType<IReferenceDataSolutionService, global::Services.ReferenceDataSolutionService>();
            container.RegisterType<IPingService, Talberen.IntSvr.Server.Services.PingService>();
            container.RegisterType<IWSDLService, Talberen.IntSvr.Server.Services.WsdlService>();
            container.RegisterType<IJobDetailRepository, MelriTro.DAL.Repositories.IS.JobDetailRepository>();
            container.RegisterType<IServiceDataRepository, MelriTro.DAL.Repositories.IS.ServiceDataRepository>();
            // Resolving makes Unity build IFinxServiceBus during registration, so a missing or
            // failing registration for it throws here rather than on first use.
            container.Resolve<IFinxServiceBus>();
            var clsBus = container.Resolve<IFinxServiceBus>();
        }
    }
}
