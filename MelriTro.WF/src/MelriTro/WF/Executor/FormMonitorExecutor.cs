/*
 * Runs as a scheduled job that starts a workflow process on a newly created form item. Run first
 * reads form-monitor arguments from the job's data and sets the shared context's tenant, teamspace
 * and user from the job model. It then loads the process definition and checks the requested
 * swimlane. Finally it renders the definition's form markup, creates a form item from it, and
 * starts a process on that item. Each async service call is blocked on with Task.Run(...).Result.
 * A missing definition or swimlane throws to the caller, while failures during form creation or
 * process start are reported as an error job response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.WF.Interfaces;
using MelriTro.Workflow;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Models.Forms;
using Constant = MelriTro.SharedInfra.Constant;

namespace MelriTro.WF.Executor
{
    /// <summary>
    /// Scheduler entry point: Run does all the work, and the response it builds never asks for
    /// rescheduling.
    /// </summary>
    public class FormMonitorExecutor : ExecutorCommon, IJob
    {
        private readonly FinxContext bradadorContext;
        private readonly IWFPluginFactory wFPluginFactory;
        private readonly IProcessService processService;
        private readonly IUserService userService;
        private readonly IAssignmentService assignmentService;
        private readonly IProcessHandler processHandler;
        private readonly IProcDefService procDefService;
        private readonly IFormRenderingService formRenderingService;
        private readonly IProcessOperationService processOperationService;
        private readonly WF.IFormService formService;
        /// <summary>
        /// Replaced on each Run by the deserialized form-monitor arguments.
        /// </summary>
        private Dictionary<object, object> jobAruguments = new Dictionary<object, object>();
        private Dictionary<object, object> jobdata = new Dictionary<object, object>();
        private ILoggerFactory loggerFactory = null;
        private readonly ILogger<FormMonitorExecutor> logger = null;
        private PluginCommon pluginCommon = null;

        public FormMonitorExecutor(ILoggerFactory loggerFactory, FinxContext bradadorContext, PluginCommon pluginCommon, IWFPluginFactory wFPluginFactory, IProcessService processService, IUserService userService,
                                     MelriTro.WF.IFormService formService, IAssignmentService assignmentService, IProcessHandler processHandler, IProcDefService procDefService, IFormRenderingService formRenderingService, IProcessOperationService processOperationService)
            : base(wFPluginFactory, loggerFactory)
        {
            this.loggerFactory = loggerFactory;
            this.logger = new Logger<FormMonitorExecutor>(loggerFactory);
            this.bradadorContext = bradadorContext;
            this.pluginCommon = pluginCommon;

            this.processService = processService;
            this.userService = userService;
            this.assignmentService = assignmentService;
            this.processHandler = processHandler;
            this.procDefService = procDefService;
            this.formRenderingService = formRenderingService;
            this.processOperationService = processOperationService;
            this.formService = formService;
        }

        public async Task<JobResponse> Run(JobModel jobModel)
        {
            // Copies this executor's user, process and assignment services onto the shared
            // PluginCommon instance before any other work runs.
            pluginCommon.userService = this.userService;
            pluginCommon.processService = this.processService;
            pluginCommon.assignmentservice = assignmentService;
            // JobData must be a Dictionary<object, object> holding a FormMonitorData entry whose
            // string form is JSON. Otherwise the cast throws InvalidCastException, or the indexer
            // throws KeyNotFoundException.
            jobAruguments = JsonConvert.DeserializeObject<Dictionary<object, object>>(((Dictionary<object, object>)jobModel.JobData)[Constants.FormMonitorData].ToString());
            // Each argument is read through the indexer, so a missing key throws
            // KeyNotFoundException before any service is called.
            string executor = Convert.ToString(jobAruguments["Executor"]);
            string hostName = Convert.ToString(jobAruguments["HostName"]);
            string listName = Convert.ToString(jobAruguments["ListName"]);
            string relativeURL = Convert.ToString(jobAruguments["RelativeURL"]);
            string processName = Convert.ToString(jobAruguments["ProcessName"]);
            string swimLane = Convert.ToString(jobAruguments["SwimLane"]);
            string owner = Convert.ToString(jobAruguments["Owner"]);
            // new Guid throws FormatException when the argument text is not in a Guid format, so
            // every id argument must be present and well formed.
            Guid webId = new Guid(Convert.ToString(jobAruguments["WebId"]));
            Guid tenantId = new Guid(Convert.ToString(jobAruguments["TenantId"]));
            Guid teamspaceId = new Guid(Convert.ToString(jobAruguments["TeamspaceId"]));
            Guid listId = new Guid(Convert.ToString(jobAruguments["ListId"]));
            Guid itemId = new Guid(Convert.ToString(jobAruguments["ItemId"]));
            Guid processId = new Guid(Convert.ToString(jobAruguments["ProcessId"]));
            Guid processDefId = new Guid(Convert.ToString(jobAruguments["ProcessDefId"]));

            // The context ids come from the job model, not from the tenantId and teamspaceId
            // arguments parsed above. The debug lines below log the argument values, which can
            // therefore differ from what the services use.
            bradadorContext.TenantId = jobModel.TenantId;
            bradadorContext.TeamspaceId = jobModel.TeamspaceId;
            bradadorContext.LoggedInUserId = jobModel.CreatedBy;
            bool status = false;
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("TenantId: {0}", tenantId);
                logger.LogDebug("TeamSpaceId: {0}", teamspaceId);
                logger.LogDebug("LoggedInUser: {0}", bradadorContext.LoggedInUserId);
            }
            // Runs outside the try block, so an exception here reaches the scheduler wrapped in an
            // AggregateException instead of becoming an error response.
            WFProcDefModel procDefModel = Task.Run(async () => await procDefService.GetProcDef(processDefId)).Result;
            if (procDefModel == null)
            {
                string theExceptionMessage = string.Format("Could not find a process definition named '{0}'.", processName);
                throw new FinxException("MissingProcessDefinition", theExceptionMessage);
            }
            WFPerformerDefModel performerDef = null;
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Swimlane: {0}", swimLane);

            }
            // The swimlane is looked up only when one was given; the first performer whose name
            // matches exactly is taken. A null or empty swimlane skips the check entirely.
            if (swimLane != null && swimLane.Length > 0)
            {
                logger.LogInformation("Swimlane is non-null.");
                performerDef = procDefModel.WFPerformerDef.Where(x => x.Name == swimLane).FirstOrDefault();
            }
            // Throws only when a swimlane was requested but no performer of that name exists in
            // the definition.
            if (performerDef == null && swimLane != null && swimLane.Length > 0)
            {
                string theExceptionMessage = string.Format(
                    "The swimlane named '{0}' could not be found in the process definition named '{1}'.",
                    swimLane, processName);
                throw new FinxException("MissingSwimLane", theExceptionMessage);
            }
            try
            {
                var viewName = string.Empty;
                // A definition flagged with the pre-process view renders that view; any other
                // definition uses its default view name.
                if (procDefModel.HasZenteVexPreProcessView)
                    viewName = SharedInfra.Constant.WorkflowProps.ZenteVexPreProcessView;
                else
                    viewName = procDefModel.DefaultViewName;

                // The first Result waits for the task, and the second reads the Result property of
                // the service's response object. The returned FormXml is then parsed below.
                var formMarkup = Task.Run(async () => await formRenderingService.GetFormMarkup(procDefModel.SolutionId, procDefModel.ID, string.Empty, string.Empty, string.Empty, viewName, "")).Result.Result;
                var theXmlText = formMarkup.FormXml;
                var theXmlDocument = new System.Xml.XmlDocument();
                // LoadXml throws XmlException on malformed markup, which the catch below turns
                // into an error status.
                theXmlDocument.LoadXml(theXmlText);
                var nm = SVCoreUtility.LoadXmlNamespace(theXmlDocument);
                var draftCreationModel = new FormItemCreationModel();
                draftCreationModel.FormXml = theXmlText;
                draftCreationModel.CurrentViewName = viewName;
                draftCreationModel.Name = "";
                draftCreationModel.BaseUrl = string.Empty;
                // Creates the form item whose ItemId and ItemName identify the process started
                // next.
                var response = Task.Run(async () => await formRenderingService.CreateNewFormItem(procDefModel.ID, string.Empty, string.Empty, draftCreationModel)).Result.Result;


                // Each .Value throws InvalidOperationException if that nullable id is null. The
                // context ids were assigned from the job model above, and LibraryId comes from the
                // definition.
                StartProcessContext processContext = new StartProcessContext
                {
                    ProcessDefinition = procDefModel,
                    TeamspaceGuid = bradadorContext.TeamspaceId.Value,
                    ReferenceId = procDefModel.SolutionId,
                    ItemId = response.ItemId,
                    CurrentUserId = bradadorContext.LoggedInUserId.Value,
                    TenantId = bradadorContext.TenantId.Value,
                    ProcessDataItemType = Constant.ProcessDataItemType.FormSolution,
                    ProcessName = response.ItemName,
                    ParentProcessId = Guid.Empty,
                    WFSwimlaneParams = new Dictionary<string, string>(),
                    TaskItemTitle = response.ItemName,
                    SolutionLibraryId = procDefModel.LibraryId.Value
                };


                // status holds whatever StartProcess reports, so a false return also yields
                // Job_Error.
                status = Task.Run(async () => await processHandler.StartProcess(processContext, null, true)).Result;


            }
            catch (Exception)
            {
                // Any exception raised in the try block, including those wrapped by .Result, is
                // discarded without logging and only recorded as a false status.
                status = false;
            }
            // The job's original data is returned unchanged, and status alone selects between the
            // Completed and Error outcomes.
            return new JobResponse
            {
                IsReshedule = false,
                JobData = (Dictionary<object, object>)jobModel.JobData,
                JobId = jobModel.JobId,
                JobMessage = status == true ? "Job_Completed" : "Job_Error",
                status = status == true ? JobStatus.Completed : JobStatus.Error
            };
        }

        public Task<JobResponse> JobCallBack(JobModel jobModel)
        {
            // The callback path is not implemented, so a scheduler that invokes it receives
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
