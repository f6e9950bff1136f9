/*
 * Sets up the scheduler at start-up. It first registers the scheduler's Unity types, including one
 * SchedulerManager per container and jobs keyed by name, then resolves and initialises the
 * trigger. It then reports this machine to the infra service, subscribes to this node's ISRequest
 * queue, and registers the request handler. The type registrations must come first so the resolves
 * can succeed. A failure in Initialise is not caught, while failures after it are logged and
 * swallowed.
 */
using System;
using Microsoft.Extensions.Logging;
using System.Security.Principal;
using MelriTro.DAL.IRepositories;
using MelriTro.DAL.Repositories;
using MelriTro.FR.Constant;
using MelriTro.SharedInfra.Enums;
using MelriTro.QMS.QueueContracts;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.SharedInfra.Services;
using Talberen.IntSvr.Server.MessageHandler;
using Unity;
using Unity.Lifetime;

namespace MelriTro.Scheduler
{
    public static class SchedulerRegistration
    {
        public static void RegisterServices(IUnityContainer container)
        {
            container.RegisterType<ISchedulerTrigger, WebTrigger>();
            container.RegisterType<IJobManager, JobManager>();
            // ContainerControlledLifetimeManager makes every resolve from this container return
            // the same SchedulerManager; the other types get a new instance per resolve.
            container.RegisterType<ISchedulerManager, SchedulerManager>(new ContainerControlledLifetimeManager());
            // Named registrations let a job be resolved by its string name, for example
            // "DummyJob".
            container.RegisterType<IJob, DummyJob>("DummyJob");
            container.RegisterType<IJob, DummyJob2>("DummyJob2");
            container.RegisterType<ISchedulerJobDetailsRepository, SchedulerJobDetailsRepository>();
            container.RegisterType<IScheduledJobsHistoryRepository, ScheduledJobsHistoryRepository>();

            container.Resolve<ISchedulerTrigger>();
            ISchedulerTrigger schedulerTrigger = container.Resolve<ISchedulerTrigger>();
            schedulerTrigger.Initialise();

            // Any failure from here on is logged and not rethrown, so the scheduler runs even if registration or
            // the subscription fails, and the later handler registrations are then skipped.
            try
            {
                IInfraService infraService = container.Resolve<IInfraService>();
                // Build post model for service registration
                InfraServicePostModel infraServicePostModel = new InfraServicePostModel();
                // Get current node details
                NodeDetails node = new NodeDetails();
                node.NodeName = Environment.MachineName;
                node.OS = Environment.OSVersion.ToString();
                node.IP = Utils.GetIPAddress();
                infraServicePostModel.NodeDetails = node;
                infraServicePostModel.ResourceType = (int)EnumInfraResourceType.Scheduler;
                infraServicePostModel.ServiceName = "Web Server";
                infraServicePostModel.ServiceData1 = "net.msmq://" + node.NodeName + "/private/" + MessageType.ISRequest;
                // Reports the version of this executing assembly, not of the caller.
                infraServicePostModel.Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                infraServicePostModel.ServiceAccount = WindowsIdentity.GetCurrent().Name.ToString();
                // Register the scheduler service now, so that the node ip can be added if not it the DB
                infraService.RegisterService(infraServicePostModel);

                IFinxServiceBus bus = container.Resolve<IFinxServiceBus>();
                bus.CreateSubscription(MessageType.ISRequest, null, infraServicePostModel.ServiceData1);

                #region scheduler message type registration - Activity\Warehouse Sync
                // Both message types resolve to the same RequestCallbackHandler, through
                // registrations named after the message type. They run only once registration and
                // the subscription have succeeded.
                container.RegisterType<IServiceBusEventReceiver, RequestCallbackHandler>(MessageType.ISRequest.ToString());
                #endregion

                #region scheduler message type registration - FX Script Host Request
                container.RegisterType<IServiceBusEventReceiver, RequestCallbackHandler>(MessageType.LocalSAPServiceRequest.ToString());
                #endregion
            }
            catch (Exception ex)
            {
                container.Resolve<ILoggerFactory>().CreateLogger(typeof(SchedulerRegistration).FullName).LogError(ex, "Scheduler service registration or bus subscription failed; message handlers were not registered.");
            }
        }
    }
}
