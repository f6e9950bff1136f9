/*
 * Sets up Web API for the server: a Unity container holding every module's services, the logger
 * factory writing under the bin folder, the exception filter, attribute routes and one OData route
 * at odata/v1. Program.CreateServer calls Register once and then adds HostPipeline in front. The
 * OData model is put together from the UG, WF and FR modules, with count, filter, orderby, expand
 * and select enabled and no $top limit. The route resolves names without their namespace and
 * case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Http;
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.AspNet.OData.Routing.Conventions;
using Microsoft.OData;
using Microsoft.OData.UriParser;
using MelriTro.Caching;
using MelriTro.DAL;
using MelriTro.EmailService;
using MelriTro.FR;
using MelriTro.Logging;
using MelriTro.QMS;
using MelriTro.QMS.QueueContracts;
using MelriTro.Scheduler;
using MelriTro.UG;
using MelriTro.WF;
using Talberen.Core.ServerInfrastructure.Helpers;
using Talberen.IntSvr.Server;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Encryption;
using Microsoft.Extensions.Logging;
using Unity;
using Unity.Lifetime;

namespace MelriTro.Server
{
    /// <summary>
    /// Configures Web API for the FinX server: the Unity container with every module's services,
    /// the attribute routes (api/v1/...), one OData route (odata/v1) and the global filters.
    /// </summary>
    public static class WebApiConfig
    {
        public static IUnityContainer Register(HttpConfiguration config)
        {
            var container = new UnityContainer();
            var loggerFactory = FinxLoggerConfiguration.Config(s => s.FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin")).Build();
            container.RegisterInstance<ILoggerFactory>(loggerFactory);
            container.RegisterType(typeof(ILogger<>), typeof(Logger<>));
            // One FinxContext per container scope: because UnityResolver.BeginScope creates a
            // child container for each request, each request gets its own instance.
            container.RegisterType<FinxContext>(new HierarchicalLifetimeManager());
            container.RegisterType<IEncryption, FinxEncrypt>();
            container.RegisterType<IAuditLog, AuditLog>();
            // Queue sender registrations come before the module registrations that may resolve
            // them.
            FinxQueueSenderRegistration.RegisterServices<QueueMessage>(container);
            RegisterServices(container);
            config.DependencyResolver = new UnityResolver(container);
            // The filter gets its logger from the factory built above, not from the container.
            config.Filters.Add(new FinxExceptionFilterAttribute(loggerFactory.CreateLogger<FinxExceptionFilterAttribute>()));

            config.MapHttpAttributeRoutes();

            var builder = new ODataConventionModelBuilder();
            RegisterOdata(builder);
            // MaxTop(null) removes the upper bound on $top; these options apply to the OData route
            // mapped below.
            config.Count().Filter().OrderBy().Expand().Select().MaxTop(null);
            // Must run before MapODataServiceRoute, which uses the per-route service container it
            // enables.
            config.EnableDependencyInjection();
            var model = builder.GetEdmModel();
            config.MapODataServiceRoute("odata", "odata/v1", b => b
                .AddService(ServiceLifetime.Singleton, sp => model)
                .AddService<IEnumerable<IODataRoutingConvention>>(ServiceLifetime.Singleton, sp => ODataRoutingConventions.CreateDefaultWithAttributeRouting("odata", config))
                .AddService<ODataUriResolver>(ServiceLifetime.Singleton, sp => new UnqualifiedODataUriResolver { EnableCaseInsensitive = true }));
            // The container is returned as well as being set as the resolver, so the caller can
            // resolve from it.
            return container;
        }

        /// <summary>
        /// Each module's registration, in the order the modules need (DAL, shared infrastructure, caching,
        /// queue, e-mail, UG, WF, FR, IS, scheduler last).
        /// </summary>
        private static void RegisterServices(IUnityContainer container)
        {
            // These registrations run outside Start, so an exception in any of them stops Register
            // altogether.
            DALRegistration.RegisterServices(container);
            SharedInfraServiceRegistration.RegisterServices(container);
            CacheRegistartion.RegisterWebCachingServices(container);
            FinxQueueServiceRegistration.RegisterServices(container);
            EmailServiceRegistration.RegisterServices(container);
            Start(container, "UG", UGServiceRegistration.RegisterServices);
            Start(container, "WF", WFServiceRegistration.RegisterServices);
            Start(container, "FR", FRServiceRegistration.RegisterServices);
            ISServiceRegistration.RegisterServices(container);
            // Runs after the IS registration and before the scheduler starts.
            ClientCompositionHelper.AssembleComponents();
            Start(container, "Scheduler", SchedulerRegistration.RegisterServices);
        }

        /// <summary>
        /// Runs a module's registration whose last steps read FinxDB (the bus subscription, the scheduler's settings);
        /// without the database the failure is logged and the server still serves requests.
        /// </summary>
        private static void Start(IUnityContainer container, string module, Action<IUnityContainer> registerServices)
        {
            try
            {
                // A failure may leave the module partly registered; the registrations already made
                // stay in the container.
                registerServices(container);
            }
            catch (Exception ex)
            {
                // Relies on ILoggerFactory having been registered before RegisterServices runs.
                container.Resolve<ILoggerFactory>().CreateLogger("MelriTro.Server").LogError(ex, module + " registration not completed");
            }
        }

        /// <summary>
        /// Each module adds its entity sets to the one shared builder before GetEdmModel is called.
        /// </summary>
        private static void RegisterOdata(ODataModelBuilder builder)
        {
            UGServiceRegistration.RegisterOdata(builder);
            WFServiceRegistration.RegisterOdata(builder);
            FRServiceRegistration.RegisterOdata(builder);
        }
    }
}
