/*
 * Looks up a workflow plugin by name, creates it and runs it. EventRaised first calls
 * GetPlugInDesc, which searches a static list of plugin configurations and sets the class name
 * used next. That list is fetched from the workflow service on the first call and then shared by
 * all factory instances. EventRaised then finds the class in the currently executing assembly and
 * creates it with the logger factory and context. It copies the positional source and assignment
 * arguments, the ids from the variable model and the factory's services onto the instance, calls
 * one of its OnWorkFlowEvent overloads and returns that result.
 */
namespace MelriTro.Plugins
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Data;
    using System.Threading.Tasks;
    using MelriTro.SharedInfra;
    using MelriTro.SharedInfra.Constant;
    using MelriTro.SharedInfra.IServices;
    using MelriTro.SharedInfra.IServices.FR;
    using MelriTro.SharedInfra.IServices.WF;
    using MelriTro.Workflow;
    using MelriTro.Workflow.Shared;
    using MelriTro.Workflow.Shared.Models;
    using Microsoft.Extensions.Logging;
    using MelriTro.SharedInfra.Models;
    using MelriTro.SharedInfra.Scheduler;
    using MelriTro.EmailService;
    using Newtonsoft.Json;
    using MelriTro.UG;

    public class WFPluginFactory : IWFPluginFactory
    {
        private readonly Microsoft.Extensions.Logging.ILogger<WFPluginFactory> logger = null;
        private readonly FinxContext finxContext = null;
        private readonly IWorkflowService workflowService;

        /// <summary>
        /// _className and _assemblyName hold the result of the most recent GetPlugInDesc call on
        /// this instance, and EventRaised reads them right after that call.
        /// </summary>
        private string _className;
        private string _assemblyName;
        /// <summary>
        /// A static cache shared by every factory instance; it stays null until the first
        /// GetPlugInDesc call fills it, and nothing in this class refreshes it afterwards.
        /// </summary>
        private static List<ServerConfigurationModel> _plugins = null;
        private WFDateTime wfDateTime;
        private ILibraryService libraryService;

        public Guid TenantId { get; set; }
        public IFileProcessingService fileProcessingService { get; set; }
        public IPerformerService perfService { get; set; }
        public INewDataItemService dataFileService { get; set; }
        public Guid StoreId { get; set; }
        public Guid ItemId { get; set; }
        public ILoggerFactory loggerFactory { get; set; }
        public IJobManager jobManager { get; set; }
        public Guid TeamSpaceId { get; set; }
        public Guid AssignmentId { get; set; }
        public IApplicationDefaultsService applicationDefaultsService { get; set; }
        public IUserService userService { get; set; }
        public ISolutionService scriptFileService { get; set; }
        public MelriTro.SharedInfra.Constant.LibraryType LibraryType { get; set; }
        public Guid LibraryId { get; set; }
        public MelriTro.SharedInfra.Constant.LibraryType libraryType { get; set; }
        public IFilePropertiesService filePropertiesService { get; set; }
        public IDataStoreService dataStoreService { get; set; }
        public ITemplateService templateService { get; set; }
        public IEmailService emailservice { get; set; }
        public IAuthorizationService authorizationService { get; set; }
        public IAssignmentService assignmentservice { get; set; }
        public IProcessService processService { get; set; }
        public IGroupService groupService { get; set; }
        public ITeamSpaceService teamSpaceService { get; set; }
        public ISVNameGenService nameTemplateService { get; set; }
        public IProcDefService procDefService { get; set; }
        public IDatabaseConnectionManager connectionsService { get; set; }
        public IEncryption _encryption { get; set; }

        /// <summary>
        /// Stores each injected dependency; assignmentservice and processService are not among the
        /// parameters, so they hold whatever is set through their properties, or null by default.
        /// </summary>
        public WFPluginFactory(WFDateTime wFDateTime, FinxContext finxContext, ILoggerFactory loggerFactory, Microsoft.Extensions.Logging.ILogger<WFPluginFactory> logger, IWorkflowService workflowService,
                                     ITemplateService templateService, IEmailService emailservice, IFilePropertiesService filePropertiesService, IApplicationDefaultsService applicationDefaultsService,
                            INewDataItemService dataFileService, ISolutionService scriptFileService, IFileProcessingService fileProcessingService, IUserService userService, IJobManager jobManager,
                            IPerformerService perfService, IAuthorizationService authorizationService, IGroupService groupService, ITeamSpaceService teamSpaceService,ISVNameGenService nameTemplatesService,
                            IProcDefService procDefService, IDatabaseConnectionManager connectionsService, IEncryption encryption,ILibraryService libraryService,IDataStoreService dataStoreService)

        {

            this.dataStoreService = dataStoreService;
            this.logger = logger;
            this.workflowService = workflowService;
            this.loggerFactory = loggerFactory;
            this.finxContext = finxContext;
            this.templateService = templateService;
            this.emailservice = emailservice;
            this.filePropertiesService = filePropertiesService;
            this.applicationDefaultsService = applicationDefaultsService;
            this.dataFileService = dataFileService;
            this.scriptFileService = scriptFileService;
            this.fileProcessingService = fileProcessingService;
            this.userService = userService;
            this.jobManager = jobManager;
            this.perfService = perfService;
            this.authorizationService = authorizationService;
            this.groupService = groupService;
            this.teamSpaceService = teamSpaceService;
            this.wfDateTime = wFDateTime;
            this.nameTemplateService = nameTemplatesService;
            this.procDefService = procDefService;
            this._encryption = encryption;
            this.connectionsService = connectionsService;
            this.libraryService = libraryService;
            this.dataStoreService = dataStoreService;
        }


        /// <summary>
        /// sourceArgs must hold at least five entries and assignArgs at least ten, because both are
        /// read by fixed position; theXml decides which OnWorkFlowEvent overload runs, and the
        /// plugin's boolean result is returned unchanged.
        /// </summary>
        public bool EventRaised(string pluginName, object[] sourceArgs, object[] assignArgs, string theXml,WFPluginFactoryVariableModel wfVarModel)
        {
            logger.LogInformation("About to get the plugin description.");
            if (logger.IsEnabled(LogLevel.Debug))
                logger.LogDebug("Plugin Name: {0}", pluginName);
            // Sets _className from the configuration; an unknown name throws here, before the try
            // block, so the catch below does not log that failure.
            GetPlugInDesc(pluginName);
            this.logger.LogInformation("Got the plugin description.");

            try
            {
                logger.LogInformation("About to load Assembly.");
                logger.LogInformation("Getting the executing assembly.");
                // The plugin type is looked up only in the assembly that holds this factory; the
                // configured assembly name is only written to the debug log.
                Assembly xecutingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                this.logger.LogInformation("Loaded Assembly.");
                if (xecutingAssembly == null && this.logger.IsEnabled(LogLevel.Error))
                {
                    if (this.logger.IsEnabled(LogLevel.Error))
                        this.logger.LogError("Returned Assembly was null.");

                    string Message = "Plugin.WFPluginFactory.executingAssembly is null";
                    throw new System.Exception(Message);
                }

                if (this.logger.IsEnabled(LogLevel.Debug))
                {
                    this.logger.LogDebug("Assembly Name: " + this._assemblyName);
                    this.logger.LogDebug("Assembly: " + xecutingAssembly);
                }

                logger.LogInformation("About to get type.");
                // Assembly.GetType needs the full name including the namespace, for example
                // MelriTro.Plugins.Wait, and returns null instead of throwing when no such type
                // exists; the check below turns that null into an exception.
                Type theType = xecutingAssembly.GetType(_className);
                this.logger.LogInformation("Got type.");

                if (this.logger.IsEnabled(LogLevel.Debug))
                {
                    this.logger.LogDebug("Classname: " + this._className);
                    this.logger.LogDebug("Type: " + theType);
                }

                if (theType == null)
                {
                    if (this.logger.IsEnabled(LogLevel.Error))
                        this.logger.LogError("Returned Type was null.");

                    string Message = "Plugin.WFPluginFactory.plugintype is null";
                    throw new System.Exception(Message);
                }

                logger.LogInformation("About to create instance.");
                // The plugin class needs a public constructor taking exactly an ILoggerFactory and
                // a FinxContext, as Wait and WaitForChildProcessesPlugin have; otherwise
                // CreateInstance throws MissingMethodException, and the cast throws
                // InvalidCastException for a type that does not implement IWFPluginAction.
                object[] constructorParams = new object[] { loggerFactory, finxContext };
                IWFPluginAction pluginInstance = (IWFPluginAction)Activator.CreateInstance(theType, constructorParams);
                logger.LogInformation("Created instance.");

                if (this.logger.IsEnabled(LogLevel.Debug))
                    this.logger.LogDebug("IWFPluginAction instantiated: " + pluginInstance);

                if (pluginInstance == null)
                {
                    if (this.logger.IsEnabled(LogLevel.Error))
                        this.logger.LogError("Created IWFPluginAction was null.");

                    string Message = "Plugin.WFPluginFactory.pluginInstance is null";
                    throw new System.Exception(Message);
                }

                logger.LogInformation("About to call OnWorkFlowEvent().");

                // Source arguments are read by position: 0 relative URL, 1 web id, 2 list name and
                // 4 host name; Convert.ToString turns a null entry into an empty string.
                pluginInstance.relativeURL = Convert.ToString(sourceArgs[0]);
                pluginInstance.webId = Convert.ToString(sourceArgs[1]);
                pluginInstance.listName = Convert.ToString(sourceArgs[2]);
                pluginInstance.hostName = Convert.ToString(sourceArgs[4]);

                // Assignment arguments are unboxed with direct casts, so each slot must already
                // hold the exact type: Guids at 0, 1 and 6, the process history DataTable at 3 and
                // the assignment history at 4, an int at 5 and a bool at 7; a boxed string or long
                // in one of these slots throws InvalidCastException.
                pluginInstance.processId = (Guid)assignArgs[0];
                pluginInstance.assignmentId = (Guid)assignArgs[1];
                pluginInstance.arguments = Convert.ToString(assignArgs[2]);
                pluginInstance.assignmentHistory = (DataTable)assignArgs[4];
                pluginInstance.processHistory = (DataTable)assignArgs[3];
                pluginInstance.internalTag = (int)assignArgs[5];
                pluginInstance.processDefId = (Guid)assignArgs[6];
                pluginInstance.pluginSync = (Boolean)assignArgs[7];
                pluginInstance.nodeName = Convert.ToString(assignArgs[8]);
                // The library type taken from position 9 is replaced further down by
                // wfVarModel.LibraryType, so the plugin ends up with the value from the variable
                // model.
                pluginInstance.librarytype = (LibraryType)Convert.ToInt32(assignArgs[9]);
                // listId and StoreId both receive the store id from the variable model.
                pluginInstance.listId = pluginInstance.StoreId = wfVarModel.StoreId;
                pluginInstance.ItemId = wfVarModel.ItemId;
                pluginInstance.TenantId = wfVarModel.TenantId;
                pluginInstance.TeamSpaceId = wfVarModel.TeamSpaceId;
                pluginInstance.LibraryId = wfVarModel.LibraryId;
                pluginInstance.StoreId = wfVarModel.StoreId;
                pluginInstance.fileProcessingService = this.fileProcessingService;
                pluginInstance.applicationDefaultsService = this.applicationDefaultsService;
                pluginInstance.userService = this.userService;
                pluginInstance.performerService = this.perfService;
                pluginInstance.loggerFactory = this.loggerFactory;
                pluginInstance.dataFileService = this.dataFileService;
                pluginInstance.scriptFileService = this.scriptFileService;
                pluginInstance.jobManager = this.jobManager;
                pluginInstance.filePropertiesService = this.filePropertiesService;
                pluginInstance.nameTemplateService = this.nameTemplateService;
                pluginInstance.connectionsService = this.connectionsService;
                pluginInstance.procDefService = this.procDefService;
                pluginInstance.templateService = this.templateService;
                pluginInstance.emailService = this.emailservice;
                pluginInstance.librarytype = wfVarModel.LibraryType;
                pluginInstance.authorizationService = this.authorizationService;
                pluginInstance.groupService = this.groupService;
                pluginInstance.teamSpaceService = this.teamSpaceService;
                pluginInstance.assignmentservice = this.assignmentservice;
                pluginInstance.processService = this.processService;
                pluginInstance.wfDateTime = this.wfDateTime;
                pluginInstance.encryption = this._encryption;
                pluginInstance.dataStoreService = this.dataStoreService;
                pluginInstance.libraryService = this.libraryService;
                
                bool result;
                // A null theXml calls the parameterless overload; any non-null string, including
                // an empty one, goes to the string overload.
                if (theXml != null)
                {
                    result = pluginInstance.OnWorkFlowEvent(theXml);
                    logger.LogInformation("Called OnWorkFlowEvent(String).");
                }
                 
                else
                {
                    result = pluginInstance.OnWorkFlowEvent();
                    logger.LogInformation("Called OnWorkFlowEvent().");
                }
                    

                return result;
            }
            catch(Exception ex)
            {
                logger.LogError("Something went wrong with plugin execution."+ex);
                // Logs the exception text and passes it on to the caller, so a plugin failure
                // reaches the caller as an exception and not as a false result.
                throw ex;
            }
        }

        /// <summary>
        /// Finds the configuration entry for the requested plugin name and stores its assembly and
        /// class names; it throws when no entry matches.
        /// </summary>
        void GetPlugInDesc(string name)
        {
            if (_plugins == null)
            {
                // Runs the asynchronous GetPlugins call on the thread pool and blocks on Result,
                // so the first lookup waits for the service, and any failure arrives wrapped in an
                // AggregateException; the list inside the response becomes the shared cache.
                Task<ServiceResponse<List<ServerConfigurationModel>>> taskPlugins = Task.Run(async ()
                     => await workflowService.GetPlugins());

                _plugins = taskPlugins.Result.Result;
            }

            // The comparison ignores case and trims the requested name but not the stored names: a
            // request for " Wait " finds an entry named "wait", while an entry stored as "Wait "
            // does not match. When several entries match, Find returns the first one.
            ServerConfigurationModel plugin = _plugins.Find(x => x.Name.ToLower() == name.Trim().ToLower());
            if (plugin != null)
            {
                this._assemblyName = plugin.Assembly;
                this._className = plugin.Class;
            }
            else
            {
                string Message = "Plugin.WFPluginFactory.PluginNotFound";
                throw new System.Exception(Message);
            }
        }
    }
}
