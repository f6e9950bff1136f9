/*
 * Sets up the UG module for the host in two separate passes, with no shared state between them.
 * RegisterServices fills a Unity container with interface-to-class mappings, named IJob
 * implementations and a handler for infrastructure update messages. It also resolves the service
 * bus and opens a subscription while it runs, so it needs a container where IFinxServiceBus is
 * already registered. RegisterOdata adds entity sets and functions to an OData model builder. The
 * functions are bound to the collection of SAPServerConfigurationGetAll, so each is reached under
 * an entity set of that type.
 */
using Microsoft.AspNet.OData.Builder;
using Unity;
using Unity.Injection;
using MelriTro.DAL;
using MelriTro.DAL.IRepositories;
using MelriTro.DAL.Repositories;
using MelriTro.DAL.Repositories.UG;
using MelriTro.Logging;
using MelriTro.QMS.QueueContracts;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.UG.Executor;
using MelriTro.UG.OrderProcessing;
using MelriTro.UG.Services;

namespace MelriTro.UG
{
    /// <summary>
    /// Static holder for the module's two setup calls; the caller supplies the container or builder
    /// each time.
    /// </summary>
    public static class UGServiceRegistration
    {
        /// <summary>
        /// Runs against a container owned by the caller. Registrations without a lifetime manager
        /// use Unity's transient default, so each Resolve builds a new object. Only the bus lookup
        /// and subscription near the end do work at call time; every other line just records a
        /// mapping for later resolution.
        /// </summary>
        public static void RegisterServices(IUnityContainer container)
        {
            #region UG Services Registration
            container.RegisterType<IUGService, UGService>();
            // Named registrations let several IJob classes coexist under one interface. A
            // scheduler must resolve them by exactly these strings, so renaming a string breaks
            // the lookup even though the class still compiles.
            container.RegisterType<IJob, LoggingAuditingJob>("LoggingAuditingJob");
            container.RegisterType<IJob, DeleteResourceExecutor>("DeleteResource");
            container.RegisterType<IUserService, UserService>();
            container.RegisterType<IManagerService, ManagerService>();
            container.RegisterType<IOutOfOfficeDelegationService, OutOfOfficeDelegationService>();
            container.RegisterType<IGroupService, GroupService>();
            container.RegisterType<IPolicyService, PolicyService>();
            container.RegisterType<ITeamSpaceService, TeamSpaceService>();
            container.RegisterType<ITeamSpaceRepository, TeamSpaceRepository>();
            container.RegisterType<IOutOfOfficeDelegationRepository, OutOfOfficeDelegationRepository>();
            container.RegisterType<IUserRepository, UserRepository>();
            container.RegisterType<ITimeZoneRepository, TimeZoneRepository>();
            container.RegisterType<ILocaleRepository, LocaleRepository>();
            container.RegisterType<IMasterDataService, MasterDataService>();
            container.RegisterType<IGroupRepository, GroupRepository>();
            container.RegisterType<IGroupRoleMapRepository, GroupRoleMapRepository>();
            container.RegisterType<IPolicyRepository, PolicyRepository>();
            container.RegisterType<ISAPCredentialsService, SAPCredentialsService>();
            container.RegisterType<ISapCredentialsRepository, SAPCredentialsRepository>();
            container.RegisterType<ISAPService, SAPService>();
            container.RegisterType<ISAPRepository, SAPRepository>();
            container.RegisterType<IActivationCodeRepository, ActivationCodeRepository>();
            container.RegisterType<IActivationCodeService, ActivationCodeService>();
            container.RegisterType<ITenantRepository, TenantRepository>();
            container.RegisterType<IProductRepository, ProductRepository>();
            container.RegisterType<ICapabilityRepository, CapabilityRepository>();
            container.RegisterType<IOrderParser, OrderParser>();
            container.RegisterType<IOrderRepository, OrderRepository>();
            container.RegisterType<ILicenseRepository, LicenseRepository>();
            container.RegisterType<ILicenseMoveLogRepository, LicenseMoveLogRepository>();
            container.RegisterType<ITenantLicConfigurationRepository, TenantLicConfigurationRepository>();
            container.RegisterType<IOrderArchiveRepository, OrderArchiveRepository>();
            container.RegisterType<ISystemConfigurationRepository, SystemConfigurationRepository>();
            container.RegisterType<IOrderItemRepository, OrderItemRepository>();
            container.RegisterType<IProductFamilyRepository, ProductFamilyRepository>();
            container.RegisterType<IFoundationRepository, FoundationRepository>();
            container.RegisterType<ILicenseTypeRepository, LicenseTypeRepository>();
            container.RegisterType<IApplicationDefaultsRepository, ApplicationDefaultsRepository>();
            container.RegisterType<IApplicationDefaultsService, ApplicationDefaultsService>();
            container.RegisterType<IRolesRepository, RolesRepository>();
            container.RegisterType<IRolesService, RolesService>();
            // Property injection sets the serviceFactory property to one ServiceFactory object
            // created here, once, while the container is being configured. Every LicenseService
            // built by Unity therefore gets that same instance, unlike the IServiceFactory mapping
            // below, which yields a fresh object per resolve.
            container.RegisterType<LicenseService>(new InjectionProperty("serviceFactory", new ServiceFactory()));
            // Resolving ILicenseService maps to LicenseService and uses that class's own
            // registration above, so the injected serviceFactory property also applies when
            // callers ask for the interface.
            container.RegisterType<ILicenseService, LicenseService>();
            container.RegisterType<IOrderProcessor, OrderProcessor>();
            // Gives a new ServiceFactory to any constructor that asks for IServiceFactory. This is
            // separate from the single instance injected into LicenseService.
            container.RegisterType<IServiceFactory,ServiceFactory>();
            container.RegisterType<IDepartmentService, DepartmentService>();
            container.RegisterType<IDepartmentRepository, DepartmentRepository>();
            container.RegisterType<ISchedulerService, SchedulerService>();
            container.RegisterType<ITitleService, TitleService>();
            container.RegisterType<ITenantService, TenantService>();
            container.RegisterType<ITitleRepository, TitleRepository>();
            container.RegisterType<ILicenseDetailsRepository, LicenseDetailsRepository>();
            container.RegisterType<IHostDetailsRepository, HostDetailsRepository>();
            container.RegisterType<IHostDetailsService, HostDetailsService>();
            container.RegisterType<IAuthorizationRepository, AuthorizationRepository>();
            container.RegisterType<IApplicationMasterRepository, ApplicationMasterRepository>();
            container.RegisterType<IApplicationMasterService, ApplicationMasterService>();
            // Unity keeps the last mapping for a given type and name, so this line decides what
            // ITenantRepository resolves to. Changing only the earlier mapping to another class
            // would have no effect.
            container.RegisterType<ITenantRepository, TenantRepository>();
            // ApplicationDefaultsService also serves as the email setting store. Because both
            // mappings are transient, resolving IApplicationDefaultsService and IEmailSettingStore
            // yields two separate objects, not one shared instance.
            container.RegisterType<IEmailSettingStore, ApplicationDefaultsService>();
            container.RegisterType<IUserProfileRepository, UserProfileRepository>();
            container.RegisterType<ILibraryRepository, LibraryRepository>();
            container.RegisterType<IFileInfoScriptRepository, FileInfoScriptRepository>();
            container.RegisterType<ITimezoneService, TimezoneService>();
            container.RegisterType<ILocaleService, LocaleService>();
            container.RegisterType<IAuthorizationService, AuthorizationService>();
            container.RegisterType<IDataItemAccessRepository, DataItemAccessRepository>();

            #region Deleted Marked Objects services
            container.RegisterType<IDeletedMarkedObjectsRepository, DeletedMarkedObjectsRepository>();
            // The interface lives in the UG sub-namespace, which the usings do not import, so its
            // full name is spelled out here and on the ROI service line.
            container.RegisterType<MelriTro.SharedInfra.IServices.UG.IDeletedMarkedObjectsService, DeletedMarkedObjectsService>();
            #endregion
            container.RegisterType<IConnectionsService, ConnectionService>();
            container.RegisterType<IExternalWebServicesService, ExternalWebServicesService>();
            container.RegisterType<IExternalWebServiceRepository, ExternalWebServiceRepository>();
            container.RegisterType<ICompanyBrandingService, CompanyBrandingService>();
            container.RegisterType<IUserDirectoryService, UserDirectoryService>();
            container.RegisterType<IInfraService, InfraService>();
            container.RegisterType<IInfraRepository, InfraRepository>();
            container.RegisterType<IInfraNodeRepository, InfraNodeRepository>();
            container.RegisterType<IInfraServiceRepository, InfraServiceRepository>();
            // The string must match the one the job runner resolves, character for character; it
            // is kept exactly as written.
            container.RegisterType<IJob, InfraJobExecutor>("InfraJobExecuter");
            container.RegisterType<IJob, RoiExecutor>("RoiExecutor");

            container.RegisterType<IBulkReassignmentService, BulkReassignmentService>();
            #region ROI Services
            container.RegisterType<IDataModelValidationRepository, DataModelValidationRepository>();
            container.RegisterType<ITransactionRoiRepository, TransactionRoiRepository>();
            container.RegisterType<IQueryRoiRepository, QueryRoiRepository>();
            container.RegisterType<MelriTro.SharedInfra.IServices.UG.IRoiService, RoiService>();
            #endregion

            // Unlike the lines above, this resolves immediately. If IFinxServiceBus has not been
            // registered before RegisterServices runs, Unity throws here and the rest of the
            // method does not execute.
            var serviceBus = container.Resolve<IFinxServiceBus>();

            #region Infra updates
            // Opens the bus subscription for infrastructure updates during startup, before any
            // handler is resolved. Receiving those messages therefore depends on this method
            // having run.
            serviceBus.CreateSubscription(MessageType.InfraUpdate);
            // The handler is registered under the enum member's text, "InfraUpdate" for
            // MessageType.InfraUpdate. Code that resolves receivers by the message type's string
            // finds InfraMessageHandler for that type.
            container.RegisterType<IServiceBusEventReceiver, InfraMessageHandler>(MessageType.InfraUpdate.ToString());
            #endregion
            #endregion
        }

        /// <summary>
        /// Each EntitySet name becomes a route segment for that model type. Each Function call
        /// declares an operation bound to the collection of SAPServerConfigurationGetAll, so the
        /// builder must already know that type as an entity type. The "OdataUG" set declared first
        /// ensures that.
        /// </summary>
        public static void RegisterOdata(ODataModelBuilder builder)
        {

            // Registers SAPServerConfigurationGetAll as an entity type; every collection-bound
            // function below hangs off it.
            builder.EntitySet<SAPServerConfigurationGetAll>("OdataUG");
            builder.EntitySet<SapCredsGet>("SapCred");
            builder.EntitySet<GetPolicyModelForOdata>("GetPolicyModelForOdata");
            builder.EntitySet<GetLicenseModel>("GetLicenseModel");
            builder.EntitySet<TeamSpaceModel>("GetTeamspaces");
            builder.EntitySet<OdataUserModel>("GetUsers");
            builder.EntitySet<GetActivationCodeModel>("GetActivationCodes");
            builder.EntitySet<ODataGroupModel>("GetGroups");
            builder.EntitySet<Department_Model>("GetDepartments");
            builder.EntitySet<Title_Model>("GetJobTitles");
            builder.EntitySet<TimeZoneModel>("GetTimeZone");
            builder.EntitySet<DatabaseModel>("GetDatabases");
            builder.EntitySet<ExternalWebServiceModel>("GetWebServices");
            // One model type can back several sets. ExternalWebServiceModel is served under two
            // names here, and DatabaseModel likewise below, each as its own route.
            builder.EntitySet<ExternalWebServiceModel>("GetWebServicesTeamspace");
            builder.EntitySet<OdataOutOfOfficeDelegationModel>("GetDelegations");
            builder.EntitySet<DatabaseModel>("GetDatabasesTeamspace");
            // The OData builder returns the existing set when a name is reused with the same
            // entity type, so this line leaves the model unchanged. Reusing the name with a
            // different type would throw instead.
            builder.EntitySet<OdataOutOfOfficeDelegationModel>("GetDelegations");
            builder.EntitySet<OdataOutOfOfficeDelegationModel>("GetDelegationsForAdmin");
            builder.EntitySet<GetWorkflowDefaults>("GetDefaultsOfWorkflowOdata");
            builder.EntitySet<SharedInfra.Models.UG.GetInfraServicedetails>("getAllServices");
            builder.EntitySet<SharedInfra.Models.UG.SystemJobDetailsGet>("getAllSystemJobs");

            // This is the only function with a parameter: a Guid named teamSpaceID that callers
            // pass in the function call URL. Renaming the parameter changes the URL contract.
            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                        .Function("GetPolicies")
                         .Returns<GetPolicyModelForOdata>()
                         .Parameter<System.Guid>("teamSpaceID");

            // Parameterless functions like this take nothing from the URL. Each declares a single
            // return of the given type via Returns, not a collection bound to an entity set.
            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                        .Function("GetMyPolicies")
                         .Returns<GetPolicyModelForOdata>();

            // AppRoleModel has no entity set of its own in this method; it appears in the model
            // only as this function's return type.
            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                        .Function("GetMyRole")
                         .Returns<AppRoleModel>();

            // Here the function returns the same type it is bound to.
            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                        .Function("GetSap")
                         .Returns<SAPServerConfigurationGetAll>();


            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                        .Function("GetSapTeamspace")
                         .Returns<SAPServerConfigurationGetAll>();

            // SAPProjection, like AppRoleModel and LocaleModel, enters the model only through a
            // function's return type.
            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                        .Function("GetConnectionNames")
                        .Returns<SAPProjection>();

            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                        .Function("GetLicenses")
                         .Returns<GetLicenseModel>();


            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                      .Function("GetCreds")
                       .Returns<SapCredsGet>();

            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                                    .Function("GetCredsTeamspaces")
                                     .Returns<SapCredsGet>();


            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                      .Function("GetTeamspaces")
                       .Returns<TeamSpaceModel>();


            // The function name matches the "GetUsers" entity set but stays a separate operation
            // bound to the SAPServerConfigurationGetAll collection; the two do not conflict in the
            // model.
            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                      .Function("GetUsers")
                       .Returns<OdataUserModel>();


            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                      .Function("GetActivationCodes")
                       .Returns<GetActivationCodeModel>();


            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                      .Function("GetGroups")
                       .Returns<ODataGroupModel>();


            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                      .Function("GetDepartments")
                       .Returns<Department_Model>();


            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                    .Function("GetDelegations")
                     .Returns<OdataOutOfOfficeDelegationModel>();


            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                      .Function("GetDelegationsForAdmin")
                       .Returns<OdataOutOfOfficeDelegationModel>();


            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                     .Function("GetJobTitles")
                      .Returns<Title_Model>();




            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                     .Function("GetDefaultsOfWorkflowOdata")
                      .Returns<GetWorkflowDefaults>();

            // These two names start in lowercase to match their entity sets; callers must use the
            // same spelling.
            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                    .Function("getAllServices")
                     .Returns<SharedInfra.Models.UG.GetInfraServicedetails>();


            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                    .Function("getAllSystemJobs")
                     .Returns<SharedInfra.Models.UG.SystemJobDetailsGet>();

            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                      .Function("GetTimeZone")
                       .Returns<TimeZoneModel>();


            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                     .Function("GetLocale")
                      .Returns<LocaleModel>();


            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                      .Function("GetDatabases")
                       .Returns<DatabaseModel>();

            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                       .Function("GetWebServices")
                        .Returns<ExternalWebServiceModel>();

            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                       .Function("GetWebServicesTeamspace")
                        .Returns<ExternalWebServiceModel>();
            // ODataGroupListModel differs from the ODataGroupModel used by the "GetGroups" set and
            // function.
            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                     .Function("GetGroupsList")
                      .Returns<ODataGroupListModel>();
            // The last declaration pairs with the "GetDatabasesTeamspace" entity set, returning
            // the same DatabaseModel type.
            builder.EntityType<SAPServerConfigurationGetAll>().Collection
                     .Function("GetDatabasesTeamspace")
                      .Returns<DatabaseModel>();

        }
    }
}
