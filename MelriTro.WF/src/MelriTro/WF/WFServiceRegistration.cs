/*
 * Wires the workflow engine into the app at startup. RegisterServices maps workflow, form,
 * data-connection, repository and job interfaces to their classes in a Unity container, and
 * RegisterOdata declares the OData entity sets and collection-bound functions that the workflow
 * endpoints expose. Most registrations carry no lifetime manager, so Unity builds a new object on
 * every resolve; GlobalConfigurationFactory, ConfigurationFactoryDefaultImpl and SVUtility are
 * instead kept once per container. RegisterServices is not purely declarative: midway through, it
 * resolves IFinxServiceBus and creates the workflow callback subscription, so the bus must already
 * be registered when it is called.
 */
using AutoMapper;
using Microsoft.AspNet.OData.Builder;
using Newtonsoft.Json.Converters;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Http.ModelBinding.Binders;
using Unity;
using Unity.Lifetime;
using MelriTro.DAL;
using MelriTro.DAL.IRepositories;
using MelriTro.DAL.Repositories;
using MelriTro.DAL.Repositories.WF;
using MelriTro.EmailService;
using MelriTro.FR.Services;
using MelriTro.Plugins;
using MelriTro.QMS.QueueContracts;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IFinxEmailWrapper;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.IS;
using MelriTro.SharedInfra.IServices.WF;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.WF;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.Workflow;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Services;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Common;
using MelriTro.Workflow.Shared.Interfaces;
using MelriTro.Workflow.Shared.SapPosting;
using MelriTro.WF.Executor;
using MelriTro.WF.Impl;
using MelriTro.WF.Interfaces;
using MelriTro.WF.MessageHandler;
using MelriTro.WF.Services;
using MelriTro.WF.Services.FormControlsRendering;
using Talberen.IntSvr.Server.Services;

namespace MelriTro.WF
{
    public static class WFServiceRegistration
    {
        /// <summary>
        /// Registers WF Services
        /// </summary>
        /// <param name="container">The container.</param>
        public static void RegisterServices(IUnityContainer container)
        {
            // A RegisterType call with no lifetime manager uses Unity's default transient
            // lifetime, so every resolve, including each constructor dependency, gets a fresh
            // object. A class that must share state has to be registered with a lifetime manager,
            // as SVUtility is further down.
            container.RegisterType<IWFService, WFService>();
            container.RegisterType<IAttachmentControlService, AttachmentControlService>();
            container.RegisterType<IFormNameControlService, FormNameControlService>();
            container.RegisterType<ICommentControlService, CommentControlService>();
            container.RegisterType<ICurrentUserControlService, CurrentUserControlService>();
            container.RegisterType<IAssignmentControlService, AssignmentControlService>();
            container.RegisterType<IProcessControlService, ProcessControlService>();
            container.RegisterType<IProcessHistoryControlService, ProcessHistoryControlService>();
            container.RegisterType<IParticipantControlService, ParticipantControlService>();
            container.RegisterType<IDraftsService, DraftsService>();
            container.RegisterType<IDataConnectionReferenceDataService, DataConnectionReferenceDataService>();
            container.RegisterType<IDataConnectionSqlService, DataConnectionSqlService>();
            container.RegisterType<IFormRenderingService, FormRenderingService>();
            container.RegisterType<IDataConnectionProcessor, DataConnectionProcessor>();
            container.RegisterType<IArgumentProcessor, ArgumentProcessor>();
            container.RegisterType<INameTemplateRepository, NameTemplateRepository>();
            container.RegisterType<IWorkflowService, WorkflowService>();
            container.RegisterType<IAppUsersControlService, AppUsersControlService>();
            container.RegisterType<IAppUsersMapControlService, AppUsersMapControlService>();

            container.RegisterType<ITaskService, TaskService>();
            container.RegisterType<IComposerPackageService, ComposerPackageService>();

            container.RegisterType<IProcDefRepository, ProcDefRepository>();
            container.RegisterType<IServerConfigurationRepository, ServerConfigurationRepository>();
            container.RegisterType<IProcessLifeCycleRepository, ProcessLifeCycleRepository>();
            container.RegisterType<IAssignmentLifeCycleRepository, AssignmentLifeCycleRepository>();
            container.RegisterType<IProcessRepository, ProcessRepository>();

            container.RegisterType<IPerformerResolutionManagerFactory, PerformerResolutionManagerFactoryImpl>();

            container.RegisterType<IProcDefService, ProcDefService>();
            container.RegisterType<IProcessService, ProcessService>();
            container.RegisterType<IProcessQueryService, ProcessQueryService>();
            container.RegisterType<IProcessQueryRepository, ProcessQueryRepository>();
            container.RegisterType<ITaskQueryRepository,TaskQueryRepository>();

            container.RegisterType<ISVNameGenService, SVNameGenService>();
            container.RegisterType<IEvaluatorFactory, WFEvaluatorFactory>();

            // IProcessRepository and IPerformerResolutionManagerFactory were already mapped above
            // to these same classes. Unity keeps the last unnamed registration for each interface,
            // so these repeats leave the result unchanged, but changing either mapping means
            // changing this later line too.
            container.RegisterType<IProcessRepository, ProcessRepository>();
            container.RegisterType<IAssignmentService, AssignmentService>();
            container.RegisterType<IAssignmentRepository, AssignmentRepository>();
            container.RegisterType<IPerformerResolutionManagerFactory, PerformerResolutionManagerFactoryImpl>();
            container.RegisterType<IPerformerService, PerformerService>();
            container.RegisterType<IPerformerRepository, PerformerRepository>();
            // IProcessHandler and IProcess both map to ProcessHandler, but through separate
            // transient registrations, so a class that asks for both gets two different
            // ProcessHandler objects rather than one shared instance.
            container.RegisterType<IProcessHandler, ProcessHandler>();
            container.RegisterType<IProcess, ProcessHandler>();
            container.RegisterType<IWFPluginFactory, WFPluginFactory>();

            container.RegisterType<IXmlSource, XmlSourceProcessImpl>();
            container.RegisterType<IFinxEmailWrapper, FinxEmailWrapper>();
            container.RegisterType<IWorkflowListener, WorkflowListenerTaskListImpl>();
            container.RegisterType<IServerConfiguration, ServerConfig>();
            // This maps ITaskService to TaskService a second time; as the later unnamed
            // registration it is the one Unity keeps.
            container.RegisterType<ITaskService, TaskService>();
            container.RegisterType<IServerConfigurationService, ServerConfigurationService>();
            container.RegisterType<IWFTypeLookupRepository, WFTypeLookupRepository>();
            container.RegisterType<IWFEmail, WFEmailWrapper>();
            // With ContainerControlledLifetimeManager the container creates SVUtility on the first
            // resolve and returns that same object afterwards, for as long as the container lives.
            container.RegisterType<SVUtility>(new ContainerControlledLifetimeManager());

            //To consume callback messages from QMS
            container.RegisterType<IServiceBusEventReceiver, WorkflowCallbackHandler>(MessageType.WorkFlowCallback.ToString());

            //Register the topic subscription for mapping only message types handled in wf engine
            var _wfservicebus = container.Resolve<IFinxServiceBus>();
            // The resolve just above needs IFinxServiceBus to be registered before
            // RegisterServices runs, otherwise Unity cannot build the interface and throws. The
            // subscription is created at once, as a side effect of registration, for the same
            // WorkFlowCallback enum value whose name text keys the WorkflowCallbackHandler
            // receiver registered above.
            _wfservicebus.CreateSubscription(MessageType.WorkFlowCallback);
            // The two configuration factories are singletons held by the container, while
            // IGlobalConfiguration maps to a transient GlobalConfigurationDefaultImpl, so each
            // resolve of the interface gets a new object even though the factories are shared.
            container.RegisterType<GlobalConfigurationFactory>(new ContainerControlledLifetimeManager());
            container.RegisterType<ConfigurationFactoryDefaultImpl>(new ContainerControlledLifetimeManager());
            container.RegisterType<IGlobalConfiguration, GlobalConfigurationDefaultImpl>();
            // Mapping WFParms to itself only makes the transient lifetime explicit; Unity could
            // build the concrete class without this line.
            container.RegisterType<WFParms, WFParms>();
            container.RegisterType<IActDefService, ActDefService>();
            // The job executors all share the IJob interface and are told apart only by their
            // registration name, so a resolve by name such as "SendEmail" returns a new
            // SendEmailExecutor. Renaming a string changes which lookup finds the job, and the
            // names need not match the classes: Autopost is under "AutoRunJobExecutor".
            // ResolveAll<IJob> returns every one of these named registrations.
            container.RegisterType<IJob, Autopost>("AutoRunJobExecutor");
            container.RegisterType<IJob, SetFormDataExecutor>("SetFormDataExecutor");
            container.RegisterType<IJob, SendEmailExecutor>("SendEmail");
            container.RegisterType<IJob, CopyDocumentExecutor>("CopyDocumentExecutor");
            container.RegisterType<IJob, UpdateDueDateExecutor>("UpdateDueDateExecutor");
            container.RegisterType<IJob, DeferredColumnUpdateExecutor>("DeferredColumnUpdateExecutor");
            container.RegisterType<IJob, RenameProcessExecutor>("RenameProcessExecutor");
            container.RegisterType<IJob, ExecutePowershellPluginExecutor>("ExecutePowershellPluginExecutor");
            container.RegisterType<IJob, CommandLineExecutor>("CommandLineExecutor");
            container.RegisterType<IJob, CompleteAssignmentExecutor>("CompleteAssignmentExecutor");
            container.RegisterType<IJob, FormProcessLaunchExecutor>("FormProcessLaunchExecutor");
            container.RegisterType<IJob, WaitForChildProcessesExecutor>("WaitForChildProcessesExecutor");
            container.RegisterType<IJob, ArchiveData>("ArchiveData");

            container.RegisterType<IFormFileService, FormFileService>();
            container.RegisterType<IDataStoreService, DataStoreService>();
            // FormMonitorExecutor is another named IJob. It sits among the form services rather
            // than with the other jobs, and its position makes no difference to Unity.
            container.RegisterType<IJob, FormMonitorExecutor>("FormMonitorExecutor");
            container.RegisterType<IFormService, FormService>();
            container.RegisterType<IFormFileRepository, FormFileRepository>();
            container.RegisterType<IFormPackageing, FormPackageing>();
            container.RegisterType<IImportService, ImportService>();
            container.RegisterType<IWSDLService, WsdlService>();
            container.RegisterType<IPublishWebService, PublishWebService>();
            container.RegisterType<IWFDataPostingManager, WFDataPostingManager>();
            container.RegisterType<IDataPostingService, DataPostingService>();



            
            container.RegisterType<IProcessOperationService, ProcessOperationService>();
            container.RegisterType<IDraftsRepository, DraftsRepository>();
            container.RegisterType<IWFDataConnectionSql, WFDataConnectionSql>();
            container.RegisterType<IActDefRepository, ActDefRepository>();



            // Because the last unnamed registration wins, any RegisterType for
            // IWorkflowXmlDataSource made after this method runs would replace this WF
            // implementation.
            container.RegisterType<IWorkflowXmlDataSource, WorkflowXmlDataSourceWFImpl>();
        }

        /// <summary>
        /// Registers the odata.
        /// </summary>
        /// <param name="builder">The builder.</param>
        public static void RegisterOdata(ODataModelBuilder builder)
        {
            // Each EntitySet name becomes the URL segment that clients use. "OdataWF" exposes
            // TaskModel, and both "OdataForm" and "DraftSolutionModel" expose DraftSolutionModel,
            // so renaming one changes a public route.
            builder.EntitySet<TaskModel>("OdataWF");
            builder.EntitySet<DraftSolutionModel>("OdataForm");
            // Functions declared on TaskModel's collection are bound to that entity type's
            // collection. They are therefore called on a TaskModel entity set such as OdataWF
            // rather than at the service root, and as OData functions they are requested with GET.
            builder.EntityType<TaskModel>().Collection.Function("GetMyAppTasks").Returns<TaskModel>();
            builder.EntitySet<ExcelSolutionModel>("ExcelSolutionModel");
            builder.EntityType<TaskModel>().Collection.Function("GetExcelSolutions").Returns<ExcelSolutionModel>();
            builder.EntitySet<WFServerConfigurationModel>("WFServerConfigurationModel");
            builder.EntitySet<DraftSolutionModel>("DraftSolutionModel");
            builder.EntitySet<FormSolutionModel>("FormSolutionModel");
            builder.EntityType<TaskModel>().Collection.Function("GetPluginsConfig").Returns<WFServerConfigurationModel>();
            builder.EntityType<TaskModel>().Collection.Function("getallprocesses").Returns<ProcessModelOData>();
            // Parameters added after Returns become named arguments of the function call, for
            // example getsolutionprocesses(libraryId='L1',solutionid='S1'). The names are used
            // exactly as written here, casing included.
            var solutionProcesses = builder.EntityType<TaskModel>().Collection.Function("getsolutionprocesses").Returns<ProcessModelOData>();
            solutionProcesses.Parameter<string>("libraryId");
            solutionProcesses.Parameter<string>("solutionid");
            builder.EntityType<TaskModel>().Collection.Function("GetWorkflowConfigKeyDetails").Returns<WFServerConfigurationModel>();
            // These two functions are bound to FormTileModel's collection instead of TaskModel's,
            // so they hang off a different entity type.
            builder.EntityType<FormTileModel>().Collection.Function("GetDrafts").Returns<DraftSolutionModel>();
            builder.EntityType<FormTileModel>().Collection.Function("GetFormSolutions").Returns<FormSolutionModel>();
            var manageAssignments = builder.EntityType<TaskModel>().Collection.Function("GetManageAssignmentsByProcessId").Returns<AssignmentViewModel>();
            manageAssignments.Parameter<string>("processid");
            manageAssignments.Parameter<string>("dataitemid");
            // The bulk-reassignment functions take the user as a single string parameter; the
            // Operations variants further down take TeamspaceId as well.
            var userAssignments = builder.EntityType<TaskModel>().Collection.Function("GetAllUserAssignmentForBulkReassignment").Returns<AssignmentViewModel>();
            userAssignments.Parameter<string>("UserId");
            var runningProcesses = builder.EntityType<TaskModel>().Collection.Function("GetAllRunningProcessOfUserForBulkReassignment").Returns<BulkReassignmentProcessModel>();
            runningProcesses.Parameter<string>("UserId");
            // GetTasksForOperations declares no parameters, while its WithDetails variant just
            // below requires both TeamspaceId and UserId.
            builder.EntityType<TaskModel>().Collection.Function("GetTasksForOperations").Returns<TaskForOperationsModel>();
            var tasksWithDetails = builder.EntityType<TaskModel>().Collection.Function("GetTasksForOperationsWithDetails").Returns<TaskModel>();
            tasksWithDetails.Parameter<string>("TeamspaceId");
            tasksWithDetails.Parameter<string>("UserId");
            var operationsAssignments = builder.EntityType<TaskModel>().Collection.Function("GetAllUserOperationsAssignmentForBulkReassignment").Returns<AssignmentViewModel>();
            operationsAssignments.Parameter<string>("UserId");
            operationsAssignments.Parameter<string>("TeamspaceId");
            var runningOperationsProcesses = builder.EntityType<TaskModel>().Collection.Function("GetAllRunningOperationsProcessOfUserForBulkReassignment").Returns<BulkReassignmentProcessModel>();
            runningOperationsProcesses.Parameter<string>("UserId");
            runningOperationsProcesses.Parameter<string>("TeamspaceId");
            // GetProcessWithDueDates also takes no parameters and returns ProcessDueDateCountModel
            // items instead of TaskModel.
            builder.EntityType<TaskModel>().Collection.Function("GetProcessWithDueDates").Returns<ProcessDueDateCountModel>();
            // The site variant of getallprocesses takes three parameters, spelled SolutionId,
            // LibraryId and teamSpaceId, which differ in casing from the libraryId and solutionid
            // of getsolutionprocesses above.
            var siteProcesses = builder.EntityType<TaskModel>().Collection.Function("getallprocessesForSolutionForSite").Returns<ProcessModelOData>();
            siteProcesses.Parameter<string>("SolutionId");
            siteProcesses.Parameter<string>("LibraryId");
            siteProcesses.Parameter<string>("teamSpaceId");
            // The admin version of the assignment lookup adds appId in front of the same processid
            // and dataitemid parameters that GetManageAssignmentsByProcessId uses.
            var adminAssignments = builder.EntityType<TaskModel>().Collection.Function("GetManageAssignmentsByProcessIdForAdmin").Returns<AssignmentViewModel>();
            adminAssignments.Parameter<string>("appId");
            adminAssignments.Parameter<string>("processid");
            adminAssignments.Parameter<string>("dataitemid");
        }
    }
}
