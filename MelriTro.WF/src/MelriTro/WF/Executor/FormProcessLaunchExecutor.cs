/*
 * Runs as a scheduled job that starts a new form-based workflow process, optionally seeded with
 * values from an existing form item. Run parses the JSON job arguments into this instance's fields
 * and properties, sets tenant, teamspace and user on the shared FinxContext, then calls
 * StartFormProcess. StartFormProcess resolves the process definition and renders its form XML. It
 * fills that XML by whole-tree sync (CopyFields and InternalCopyField), by XPath field pairs or by
 * literal repeating-section values, then creates a new form item and builds performers from the
 * participant data. It then blocks until the process handler has started the process. Per-job
 * state lives in mutable instance fields that Run overwrites and StartFormProcess reads, so the
 * two must run in that order on one instance.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.SharedInfra.IServices;
using MelriTro.Workflow;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Models.Forms;
using MelriTro.WF.Interfaces;
using Newtonsoft.Json;
using static MelriTro.Workflow.Shared.Constants;
using MelriTro.WF.Services;
using System.Threading.Tasks;

namespace MelriTro.WF.Executor
{
    /// <summary>
    /// Carries the whole job's state in fields rather than parameters, so a single instance is only
    /// consistent while one job runs through Run and StartFormProcess at a time.
    /// </summary>
    public class FormProcessLaunchExecutor : ExecutorCommon,IJob
    {
        /// <summary>
        /// Injected services used while building the form and starting the process; three of them
        /// are also handed to pluginCommon at the start of Run.
        /// </summary>
        private readonly IAssignmentService assignmentservice;
        private readonly FinxContext finxContext;
        private readonly IProcessService processService;
        private readonly IWFPluginFactory wFPluginFactory;
        private readonly IProcessHandler processHandler;
        private readonly IUserService userService;
        private readonly IProcDefService procDefService;
        private readonly IFormRenderingService formRenderingService;
        private readonly IProcessOperationService processOperationService;
        private readonly IFormService formService;
        private readonly WFContextHelper wfContextHelper;

        /// <summary>
        /// Per-job values written by Run; app and library, together with ProcessDefinitionName,
        /// select the process definition that StartFormProcess loads.
        /// </summary>
        private string app;
        private string library;
        private string loginName;
        private string email;
        private string name;
        private string processName;
        private string referenceId;
        private string processDefinitionName;
        private string formName;
        private string swimLane;
        private string participantLoginName;
        private string participantName;
        private string sourceReferenceId;
        private string participantId;
        private int userId;
        /// <summary>
        /// Passed unchanged as ParentProcessId in the start context, so the new process is linked
        /// to the process that launched this job.
        /// </summary>
        private Guid parentProcessId;
        /// <summary>
        /// Replaced on every Run by the parsed argument map; the initial empty dictionary only
        /// matters before the first Run.
        /// </summary>
        Dictionary<object, object> jobAruguments = new Dictionary<object, object>();
        Dictionary<object, object> jobdata = new Dictionary<object, object>();
        private ILoggerFactory loggerFactory = null;
        private PluginCommon pluginCommon = null;
        private readonly ILogger<FormProcessLaunchExecutor> logger = null;
        /// <summary>
        /// Chooses between the two form-building branches in StartFormProcess; Run never sets it
        /// from the job arguments, so it stays false unless CreateItem is assigned before the
        /// process is launched.
        /// </summary>
        private bool createItem = false;
        private bool autoSync = false;
        /// <summary>
        /// Exposed as ResolveSwimlanes and passed as the last argument to
        /// processHandler.StartProcess.
        /// </summary>
        private bool bRunChildParticipantResolvers = false;

        #region "Properties"
        /// <summary>
        /// Comma-separated list; when SwimLane is non-empty, StartFormProcess builds one performer
        /// per entry, in this order.
        /// </summary>
        public string ParticipantLoginName
        {
            get
            {
                return participantLoginName;
            }
            set
            {
                participantLoginName = value;
            }
        }

        /// <summary>
        /// Comma-separated ids matched by position to ParticipantLoginName; every entry must parse
        /// as a Guid, and there must be at least as many ids as login names, or building performers
        /// throws.
        /// </summary>
        public string ParticipantId
        {
            get
            {
                return participantId;
            }
            set
            {
                participantId = value;
            }
        }

        /// <summary>
        /// Comma-separated and matched by position; login names with no matching entry get an empty
        /// email.
        /// </summary>
        public string ParticipantEmail
        {
            get; set;
        }

        /// <summary>
        /// Comma-separated and matched by position; login names with no matching entry use the
        /// login name as display name.
        /// </summary>
        public string ParticipantName
        {
            get
            {
                return participantName;
            }
            set
            {
                participantName = value;
            }
        }

        public string FormName
        {
            get
            {
                return formName;
            }
            set
            {
                formName = value;
            }
        }
        /// <summary>
        /// When non-empty it must equal the Name of one WFPerformerDef in the process definition,
        /// otherwise StartFormProcess throws MissingSwimLane; when null or empty, no single-lane
        /// performers are built.
        /// </summary>
        public string SwimLane
        {
            get
            {
                return swimLane;
            }
            set
            {
                swimLane = value;
            }
        }

        public string App
        {
            get
            {
                return app;
            }
            set
            {
                app = value;
            }
        }

        public string Library
        {
            get
            {
                return library;
            }
            set
            {
                library = value;
            }
        }

        public string LoginName
        {
            get
            {
                return loginName;
            }
            set
            {
                loginName = value;
            }
        }

        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                email = value;
            }
        }

        public int UserId
        {
            get
            {
                return userId;
            }
            set
            {
                userId = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public string ProcessName
        {
            get
            {
                return processName;
            }
            set
            {
                processName = value;
            }
        }

        public string ProcessDefinitionName
        {
            get
            {
                return processDefinitionName;
            }
            set
            {
                processDefinitionName = value;
            }
        }

        public string ReferenceId
        {
            get
            {
                return referenceId;
            }
            set
            {
                referenceId = value;
            }
        }

        public Guid ParentProcessId
        {
            get
            {
                return parentProcessId;
            }
            set
            {
                parentProcessId = value;
            }
        }

        private System.Collections.Generic.Dictionary<object, object> swimLanes;
        /// <summary>
        /// Keys run "string0", "string1" and so on; for each index i the value names a lane, and
        /// the same key in ParticipantLoginNames, ParticipantIds, ParticipantEmails and
        /// ParticipantNames supplies that lane's one performer.
        /// </summary>
        public System.Collections.Generic.Dictionary<object, object> SwimLanes
        {
            get
            {
                return swimLanes;
            }
            set
            {
                swimLanes = value;
            }
        }

        private System.Collections.Generic.Dictionary<object, object> participantLoginNames;
        public System.Collections.Generic.Dictionary<object, object> ParticipantLoginNames
        {
            get
            {
                return participantLoginNames;
            }
            set
            {
                participantLoginNames = value;
            }
        }

        private System.Collections.Generic.Dictionary<object, object> participantIds;
        /// <summary>
        /// Each value must parse as a Guid; it becomes the user id of the performer at the same
        /// "stringN" key.
        /// </summary>
        public System.Collections.Generic.Dictionary<object, object> ParticipantIds
        {
            get
            {
                return participantIds;
            }
            set
            {
                participantIds = value;
            }
        }

        public System.Collections.Generic.Dictionary<object, object> ParticipantEmails { get; set; }

        private System.Collections.Generic.Dictionary<object, object> participantNames;
        public System.Collections.Generic.Dictionary<object, object> ParticipantNames
        {
            get
            {
                return participantNames;
            }
            set
            {
                participantNames = value;
            }
        }

        private string[] sourceSwimlanes;
        public string[] SourceSwimlanes
        {
            get
            {
                return sourceSwimlanes;
            }
            set
            {
                sourceSwimlanes = value;
            }
        }

        private string[] destinationSwimlanes;
        public string[] DestinationSwimlanes
        {
            get
            {
                return destinationSwimlanes;
            }
            set
            {
                destinationSwimlanes = value;
            }
        }

        private string[][] pseudoSwimlanes;
        public string[][] PseudoSwimlanes
        {
            get
            {
                return pseudoSwimlanes;
            }
            set
            {
                pseudoSwimlanes = value;
            }
        }

        private System.Collections.Generic.Dictionary<object, object> sourceFields;
        /// <summary>
        /// Maps "stringN" to a source XPath or bare field name, with the target under the same key
        /// in DestinationFields. Example: {"string0":"Amount"} with {"string0":"Total"} copies the
        /// text of //my:Amount in the source item into //my:Total in the new form.
        /// </summary>
        public System.Collections.Generic.Dictionary<object, object> SourceFields
        {
            get
            {
                return sourceFields;
            }
            set
            {
                sourceFields = value;
            }
        }

        private System.Collections.Generic.Dictionary<object, object> destinationFields;
        public System.Collections.Generic.Dictionary<object, object> DestinationFields
        {
            get
            {
                return destinationFields;
            }
            set
            {
                destinationFields = value;
            }
        }

        /// <summary>
        /// Literal values keyed "stringN"; each is written into the node named by the same key in
        /// repeatingSectionValueDestinationXpath, so both maps must share their keys.
        /// </summary>
        private System.Collections.Generic.Dictionary<object, object> sourceRepeatingSectionFieldValue;
        private System.Collections.Generic.Dictionary<object, object> repeatingSectionValueDestinationXpath;
        /// <summary>
        /// Run fills, and StartFormProcess reads, the private field declared just above, not this
        /// auto-property; values set only through this property are not read anywhere in this
        /// class.
        /// </summary>
        public System.Collections.Generic.Dictionary<object, object> RepeatingSectionValueDestinationXpath
        {
            get; set;
        }

        public string SourceReferenceId
        {
            get
            {
                return sourceReferenceId;
            }
            set
            {
                sourceReferenceId = value;
            }
        }

        public bool CreateItem
        {
            get
            {
                return createItem;
            }
            set
            {
                createItem = value;
            }
        }

        public bool AutoSync
        {
            get
            {
                return autoSync;
            }
            set
            {
                autoSync = value;
            }
        }

        /// <summary>
        /// Named differently from its backing field; it is the flag forwarded to
        /// processHandler.StartProcess.
        /// </summary>
        public bool ResolveSwimlanes
        {
            get
            {
                return bRunChildParticipantResolvers;
            }
            set
            {
                bRunChildParticipantResolvers = value;
            }
        }
        #endregion "Properties"

        /// <summary>
        /// Keeps every dependency and builds a typed logger from loggerFactory; the base class
        /// receives the plugin factory and logger factory.
        /// </summary>
        public FormProcessLaunchExecutor(ILoggerFactory loggerFactory, PluginCommon pluginCommon, FinxContext finxContext, IProcessService processService, IWFPluginFactory wFPluginFactory, IProcessHandler processHandler, IUserService userService, IAssignmentService assignmentservice, IProcDefService procDefService, IFormRenderingService formRenderingService, IProcessOperationService processOperationService, IFormService formService, WFContextHelper wfContextHelper) : base(wFPluginFactory, loggerFactory)
        {
            this.loggerFactory = loggerFactory;
            this.pluginCommon = pluginCommon;
            this.logger = new Logger<FormProcessLaunchExecutor>(loggerFactory);
            this.finxContext = finxContext;
            this.processService = processService;
            this.wFPluginFactory = wFPluginFactory;
            this.processHandler = processHandler;
            this.userService = userService;
            this.assignmentservice = assignmentservice;
            this.procDefService = procDefService;
            this.formRenderingService = formRenderingService;
            this.processOperationService = processOperationService;
            this.formService = formService;
            this.wfContextHelper = wfContextHelper;
        }
        /// <summary>
        /// Unpacks the job arguments, prepares FinxContext and runs StartFormProcess synchronously.
        /// The task always completes with a JobResponse: Completed on success, Error with the
        /// exception message on any failure, and nothing is thrown to the scheduler.
        /// </summary>
        public async Task<JobResponse> Run(JobModel jobModel)
        {
            try
            {
                bool shouldWaitForProcessEnd = false;
                logger.LogDebug("Entering");
                // Gives the injected PluginCommon this executor's user, process and assignment
                // services before any job work begins.
                pluginCommon.userService = userService;
                pluginCommon.processService = processService;
                pluginCommon.assignmentservice = assignmentservice;
                // JobData must be a Dictionary<object, object> holding a JSON string under
                // WFFormProcessLaunchData; with Newtonsoft, nested objects come back as JSON
                // values whose ToString yields JSON text, which is why each optional map below is
                // parsed a second time.
                jobAruguments = JsonConvert.DeserializeObject<Dictionary<object, object>>(((Dictionary<object, object>)jobModel.JobData)[WFFormProcessLaunchData].ToString());
                // Required keys are read through the indexer, so a missing key throws
                // KeyNotFoundException, and an empty or malformed id makes the Guid constructor
                // throw; both end in the catch below with an Error response.
                processId = new Guid(Convert.ToString(jobAruguments["ProcessId"]));
                assignmentId = new Guid(Convert.ToString(jobAruguments["AssignmentId"]));
                internalTag = Convert.ToInt32(Convert.ToString(jobAruguments["Tag"]));
                processDefId = new Guid(Convert.ToString(jobAruguments["ProcessDefId"]));
                listId = new Guid(Convert.ToString(jobAruguments["ListId"]));
                itemId = new Guid(Convert.ToString(jobAruguments["ItemId"]));
                hostname = Convert.ToString(jobAruguments["HostName"]);
                listName = Convert.ToString(jobAruguments["ListName"]);
                relativeURL = Convert.ToString(jobAruguments["RelativeURL"]);
                ProcessDefinitionName = Convert.ToString(jobAruguments["ProcessDefinitionName"]);
                ProcessName = Convert.ToString(jobAruguments["ProcessName"]);
                SwimLane = Convert.ToString(jobAruguments["SwimLane"]);
                FormName = Convert.ToString(jobAruguments["FormName"]);
                ParticipantLoginName = Convert.ToString(jobAruguments["ParticipantLoginName"]);
                ParticipantId = Convert.ToString(jobAruguments["ParticipantId"]);
                ParticipantName = Convert.ToString(jobAruguments["ParticipantName"]);
                ParentProcessId = new Guid(Convert.ToString(jobAruguments["ParentProcessId"]));
                ParticipantEmail = Convert.ToString(jobAruguments["ParticipantEmail"]);
                // Convert.ToBoolean accepts a JSON boolean or a "true"/"false" string; a missing
                // value reads as false.
                AutoSync = Convert.ToBoolean(jobAruguments["AutoSync"]);
                ResolveSwimlanes = Convert.ToBoolean(jobAruguments["ResolveSwimlanes"]);
                // Optional maps are parsed only when their key exists; otherwise the field keeps
                // whatever an earlier Run on this instance left there, or null on a fresh
                // instance.
                if (jobAruguments.ContainsKey("SourceFields"))
                    sourceFields = JsonConvert.DeserializeObject<Dictionary<object, object>>(jobAruguments["SourceFields"].ToString());
                if (jobAruguments.ContainsKey("DestinationFields"))
                    destinationFields = JsonConvert.DeserializeObject<Dictionary<object, object>>(jobAruguments["DestinationFields"].ToString());
                if (jobAruguments.ContainsKey("RepeatingSectionValueDestinationXpath"))
                    repeatingSectionValueDestinationXpath = JsonConvert.DeserializeObject<Dictionary<object, object>>(jobAruguments["RepeatingSectionValueDestinationXpath"].ToString());
                if (jobAruguments.ContainsKey("SourceRepeatingSectionFieldValue"))
                    sourceRepeatingSectionFieldValue = JsonConvert.DeserializeObject<Dictionary<object, object>>(jobAruguments["SourceRepeatingSectionFieldValue"].ToString());
                if (jobAruguments.ContainsKey("SwimLanes"))
                    SwimLanes = JsonConvert.DeserializeObject<Dictionary<object, object>>(jobAruguments["SwimLanes"].ToString());
                if (jobAruguments.ContainsKey("ParticipantLoginNames"))
                    ParticipantLoginNames = JsonConvert.DeserializeObject<Dictionary<object, object>>(jobAruguments["ParticipantLoginNames"].ToString());
                if (jobAruguments.ContainsKey("ParticipantEmails"))
                    ParticipantEmails = JsonConvert.DeserializeObject<Dictionary<object, object>>(jobAruguments["ParticipantEmails"].ToString());
                if (jobAruguments.ContainsKey("ParticipantNames"))
                    ParticipantNames = JsonConvert.DeserializeObject<Dictionary<object, object>>(jobAruguments["ParticipantNames"].ToString());
                if (jobAruguments.ContainsKey("ParticipantIds"))
                    ParticipantIds = JsonConvert.DeserializeObject<Dictionary<object, object>>(jobAruguments["ParticipantIds"].ToString());
                // These two keys are lower-case, unlike the others, and must match exactly.
                App = Convert.ToString(jobAruguments["app"]);
                Library = Convert.ToString(jobAruguments["library"]);
                // StartFormProcess reads TeamspaceId, LoggedInUserId and TenantId through .Value
                // when building the start context, so these must be set here first.
                finxContext.TenantId = jobModel.TenantId;
                finxContext.TeamspaceId = jobModel.TeamspaceId;
                finxContext.LoggedInUserId = jobModel.CreatedBy;
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("TenantId: {0}", tenantId);
                    logger.LogDebug("TeamSpaceId: {0}", teamSpaceId);
                    logger.LogDebug("LoggedInUser: {0}", finxContext.LoggedInUserId);
                }
                // Runs to completion on this thread; any exception it rethrows reaches the catch
                // below.
                StartFormProcess();
                // IsReshedule is false in both outcomes, so the scheduler is not asked to repeat
                // the job; the original JobData is returned unchanged.
                return new JobResponse
                {
                    IsReshedule = false,
                    JobData = (Dictionary<object, object>)jobModel.JobData,
                    JobId = jobModel.JobId,
                    JobMessage = "Job_Completed",
                    status = JobStatus.Completed
                };
            }
            catch (Exception ex)
            {
                // Blocking calls inside StartFormProcess wrap async failures in
                // AggregateException, so ex.Message here may be that wrapper's message rather than
                // the inner cause's.
                logger.LogError("Error Occured: {0}", ex);
                return new JobResponse
                {
                    IsReshedule = false,
                    JobData = (Dictionary<object, object>)jobModel.JobData,
                    JobId = jobModel.JobId,
                    JobMessage = ex.Message,
                    status = JobStatus.Error
                };
            }
        }

        public Task<JobResponse> JobCallBack(JobModel jobModel)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Loads the process definition, builds the new form's XML, creates the form item,
        /// assembles performers and starts the process. Failures are logged and rethrown to Run; an
        /// inner catch logs form-building errors first, so such errors are logged twice.
        /// </summary>
        public void StartFormProcess()
        {
            logger.LogDebug("Entering");
            string processDefinitionIntegrationKey = null;
            string teamSpaceIDStr = null;
            var processInitStatus = "";
            string formXml = null;
            string eFormType = null;
            string reasonPhrase = null;

            try
            {
                var properties = new System.Collections.Hashtable();

                // Looked up by app, library and ProcessDefinitionName; a null result stops the
                // launch with a MissingProcessDefinition error before anything is created.
                var procDefModel = procDefService.GetProcessDefinationByName(app, library, ProcessDefinitionName);

                if (procDefModel == null)
                {
                    var errMsg = string.Format("Could not find a process definition named '{0}'.", ProcessDefinitionName);

                    throw new FinxException("MissingProcessDefinition", errMsg);
                }

                WFPerformerDefModel swimLaneModel = null;
                if (logger.IsEnabled(LogLevel.Debug))
                    logger.LogDebug("Swimlane: {0}", SwimLane);
                if (SwimLane != null && SwimLane.Length > 0)
                {
                    logger.LogInformation(string.Format("Swimlane is non-null."));

                    // Exact, case-sensitive match on the lane name; if several definitions share
                    // the name, the first one wins.
                    swimLaneModel = procDefModel.WFPerformerDef.Where(x => x.Name == SwimLane).FirstOrDefault();
                }

                // Only a named lane that was not found fails here; a null or empty SwimLane leaves
                // swimLaneModel null and carries on.
                if (swimLaneModel == null && SwimLane != null && SwimLane.Length > 0)
                {
                    {
                        var errMsg = string.Format("The swimlane named '{0}' could not be found in the process definition named '{1}'.", SwimLane, ProcessDefinitionName);
                        throw new FinxException("MissingSwimLane", errMsg);
                    }
                }

                string initiatorComments = "FormProcessLaunchExecutor started process on " + DateTime.Now.ToString() + ".";
                teamSpaceIDStr = ProcessDefinitionName;
                processInitStatus = ProcessName;

                FormItemResponseModel formItem = null;
                try
                {
                    string viewName = string.Empty;

                    // When the definition flags a pre-process view, the fixed view name from
                    // WorkflowProps is used; otherwise the definition's default view. The same
                    // viewName is used for rendering, for the template lookup and for the new
                    // item.
                    if (procDefModel.HasZenteVexPreProcessView)
                    {
                        viewName = WorkflowProps.ZenteVexPreProcessView;
                    }
                    else
                    {
                        viewName = procDefModel.DefaultViewName;
                    }
                    // Blocks on the async call; the first Result unwraps the Task, the second
                    // reads the payload of the service's response.
                    FormMarkup formMarkup= Task.Run(async () => await formRenderingService.GetFormMarkup(procDefModel.SolutionId, procDefModel.ID, string.Empty, string.Empty, string.Empty, viewName, "")).Result.Result;

                    formXml = formMarkup.FormXml;
                    // Load XML
                    XmlDocument xmlDoc = new XmlDocument();
                    // Invalid markup makes LoadXml throw XmlException, which the inner catch logs
                    // and rethrows.
                    xmlDoc.LoadXml(formXml);
                    // nsMgr resolves the prefixes used by the XPath queries run against xmlDoc
                    // below; it stays bound to this document until the create-item branch reloads
                    // it.
                    XmlNamespaceManager nsMgr = SVCoreUtility.LoadXmlNamespace(xmlDoc);

                    // With createItem false, the rendered XML is edited in place; the else branch
                    // does the same copies but also reloads the XML before naming the item.
                    if (createItem == false)
                    {
                        logger.LogInformation("BRANCH: Create item is not true.");

                        // The negation means the block runs when AutoSync is true, or SourceFields
                        // is non-empty with DestinationFields present and of equal count, or
                        // repeating-section destinations were supplied. Example: AutoSync false
                        // with three source and two destination fields and no repeating map skips
                        // to the else branch.
                        if (!(AutoSync == false && (SourceFields == null || SourceFields.Count == 0 || DestinationFields == null || SourceFields.Count != DestinationFields.Count) && repeatingSectionValueDestinationXpath == null))
                        {
                            logger.LogInformation("BRANCH: Auto sync is true and/or source fields are non-null.");

                            logger.LogInformation("About to process auto sync and field copy.");

                            // Get the source XML
                            XmlDocument xmlDocSource = null;

                            // The source item is fetched only when something reads it; with only
                            // repeating-section values supplied, xmlDocSource stays null and is
                            // not used.
                            if (AutoSync == true || (SourceFields != null && SourceFields.Count > 0))
                            {
                                logger.LogInformation("BRANCH: Auto sync is true or source fields were specified.");

                                logger.LogInformation("About to get the source XML");

                                var formItemResult = Task.Run(async () => await formRenderingService.GetFormItemByIdAsync(itemId)).Result;
                                // FormXml is read by reflection from the result's runtime type; a
                                // result without that property, or with a null value, throws here.
                                string formContent = formItemResult.GetType().GetProperty("FormXml").GetValue(formItemResult).ToString();
                                logger.LogInformation("Got the FormXml.");

                                xmlDocSource = new XmlDocument();
                                xmlDocSource.LoadXml(formContent);

                                logger.LogInformation("Loaded the source XML.");
                            }

                            if (AutoSync == true)
                            {
                                logger.LogInformation("BRANCH: Auto sync is true.");

                                logger.LogInformation("About to get the Form Zombie.");

                                // The template XML supplies blank copies of repeating sections,
                                // which CopyFields inserts when the new form has fewer instances
                                // than the source.
                                FormFileZombie formZombie = Task.Run(async () => await formService.GetFormZombiebyProcDefIDAsync(procDefModel.ID, "fz", viewName)).Result.Result;
                                logger.LogInformation("Got the Form Zombie.");

                                XmlDocument xmlDocTemplate = new XmlDocument();

                                logger.LogInformation("About to load the template XML.");

                                xmlDocTemplate.LoadXml(formZombie.FormContentZombie.TemplateXml);

                                logger.LogInformation("Loaded the template XML.");

                                // Whole-tree sync runs before the explicit field pairs, so a pair
                                // targeting the same node overwrites the auto-synced value.
                                CopyFields(xmlDocSource, xmlDoc, xmlDocTemplate);

                            }

                            // Pairs are applied only when both maps exist and have equal non-zero
                            // counts; that check also keeps the DestinationFields lookups below
                            // from failing on a missing key.
                            if (SourceFields != null && DestinationFields != null && SourceFields.Count > 0 && SourceFields.Count == DestinationFields.Count)
                            {
                                logger.LogInformation("BRANCH: Source fields are non-null.");

                                logger.LogInformation("About to copy fields.");

                                XmlNamespaceManager xmlDocSourceNsMgr = SVCoreUtility.LoadXmlNamespace(xmlDocSource);

                                for (int j = 0, len = SourceFields.Count; j < len; j++)
                                {
                                    logger.LogInformation("About to process a field.");

                                    // Keys are positional: j = 0 reads "string0", j = 1 reads
                                    // "string1"; a missing key throws KeyNotFoundException.
                                    string sourceXpath = SourceFields["string" + j.ToString()].ToString();
                                    string destinationXpath = DestinationFields["string" + j.ToString()].ToString();
                                    if (logger.IsEnabled(LogLevel.Debug))
                                    {
                                        logger.LogDebug("Source XPath: {0}", sourceXpath);
                                        logger.LogDebug("Destination XPath: {0}", destinationXpath);
                                    }
                                    if (sourceXpath != null && sourceXpath.Length > 0 && destinationXpath != null && destinationXpath.Length > 0)
                                    {
                                        // A value with no "my:" anywhere in it becomes a
                                        // descendant search, for example "Amount" becomes
                                        // "//my:Amount"; any value already containing "my:" is
                                        // used as written.
                                        if (sourceXpath.IndexOf("my:") == -1)
                                        {
                                            sourceXpath = "//my:" + sourceXpath;
                                        }
                                        if (destinationXpath.IndexOf("my:") == -1)
                                        {
                                            destinationXpath = "//my:" + destinationXpath;
                                        }
                                        if (logger.IsEnabled(LogLevel.Debug))
                                        {
                                            logger.LogDebug("Source XPath after mod: {0}", sourceXpath);
                                            logger.LogDebug("Destination XPath after mod: {0}", destinationXpath);
                                        }
                                        // SelectSingleNode takes the first match in document
                                        // order; if either node is missing the pair is skipped
                                        // without error.
                                        XmlNode sourceNode = xmlDocSource.SelectSingleNode(sourceXpath, xmlDocSourceNsMgr);
                                        XmlNode destinationNode = xmlDoc.SelectSingleNode(destinationXpath, nsMgr);

                                        if (sourceNode != null && destinationNode != null)
                                        {
                                            logger.LogInformation("Source and destination nodes were non-null.");

                                            // Setting InnerText replaces all children of the
                                            // destination node with a single text node.
                                            destinationNode.InnerText = sourceNode.InnerText;
                                        }
                                    }
                                }
                                logger.LogInformation("Copied fields.");
                            }
                            // For each "stringN" key in the destination map,
                            // sourceRepeatingSectionFieldValue must exist and hold the same key,
                            // otherwise this loop throws.
                            if (repeatingSectionValueDestinationXpath != null)
                            {
                                for (int a = 0; a < repeatingSectionValueDestinationXpath.Count; a++)
                                {
                                    var sectionValue = sourceRepeatingSectionFieldValue["string" + a.ToString()].ToString();
                                    var sectionNameXpath = repeatingSectionValueDestinationXpath["string" + a.ToString()].ToString();
                                    if (!string.IsNullOrEmpty(sectionNameXpath))
                                    {
                                        logger.LogInformation("BRANCH: Source fields are non-null.");

                                        logger.LogInformation("About to copy fields.");

                                        string destinationXpath = sectionNameXpath;

                                        if (!string.IsNullOrEmpty(sectionNameXpath))
                                        {
                                            // Same prefix rule as the field pairs: a bare name
                                            // such as "Row" becomes "//my:Row".
                                            if (destinationXpath.IndexOf("my:") == -1)
                                            {
                                                destinationXpath = "//my:" + destinationXpath;
                                            }
                                            XmlNode destinationNode = xmlDoc.SelectSingleNode(destinationXpath, nsMgr);

                                            if (destinationNode != null)
                                            {
                                                logger.LogInformation("BRANCH: Source and destination nodes were non-null.");

                                                // Writes the supplied literal value; nothing is read
                                                // from the source item here.
                                                destinationNode.InnerText = sectionValue;
                                            }
                                        }

                                        logger.LogInformation("Copied field value.");
                                    }
                                }
                            }

                            logger.LogInformation("Processed auto sync and field copy.");
                        }
                        else
                        {
                            // Nothing is copied in this branch; the form keeps the freshly
                            // rendered markup.
                            logger.LogInformation("BRANCH: Auto sync is false and source fields are empty.");

                            logger.LogInformation("About to copy parent form fields to the child form.");

                            logger.LogInformation("Copied parent form fields to the child form.");
                        }

                        // The template is fetched again here, even when AutoSync already fetched
                        // it, because the form name is derived from the edited XML plus the
                        // template content and the definition name.
                        FormFileZombie obj = Task.Run(async () => await formService.GetFormZombiebyProcDefIDAsync(procDefModel.ID, "fz", viewName)).Result.Result;
                       
                        formName = formRenderingService.GetFormName(xmlDoc, nsMgr, obj.FormContentZombie, procDefModel.Name);

                        // A plain text search guards the XPath scan, so forms without any
                        // DataConnection text skip it.
                        if (formXml.IndexOf("DataConnection") != -1)
                        {
                            //remove dataconnections node
                            logger.LogInformation("DataConnection text search was positive.");

                            XmlNodeList dataConnectionInstanceNodes = xmlDoc.SelectNodes("//xd:DataConnection", nsMgr);

                            if (dataConnectionInstanceNodes != null && dataConnectionInstanceNodes.Count > 0)
                            {
                                logger.LogInformation("DataConnection nodes were found.");

                                foreach (XmlNode dataConnectionInstanceNode in dataConnectionInstanceNodes)
                                {
                                    if (dataConnectionInstanceNode.ParentNode != null)
                                    {
                                        logger.LogInformation("About to remove DataConnection node.");

                                        // Each xd:DataConnection element is detached from its
                                        // parent, so none is carried into the new form item.
                                        dataConnectionInstanceNode.ParentNode.RemoveChild(dataConnectionInstanceNode);
                                    }
                                }

                                logger.LogInformation("About to get new XML text.");
                                if (logger.IsEnabled(LogLevel.Debug))
                                {
                                    // This serialization runs only for the debug log; the one
                                    // after the block always runs, whether or not anything was
                                    // removed.
                                    formXml = SVCoreUtility.GetString(xmlDoc, false);
                                    logger.LogDebug("Modified XML after removing data connections: {0}", formXml);
                                }
                            }
                        }

                        formXml = SVCoreUtility.GetString(xmlDoc, false);

                        if (logger.IsEnabled(LogLevel.Debug))
                            logger.LogDebug("Modified XML after auto sync and field copy: {0}", formXml);

                        logger.LogInformation("Created a new list item.");

                        // Create form here
                        var draftCreationModel = new FormItemCreationModel();
                        draftCreationModel.FormXml = formXml;
                        draftCreationModel.CurrentViewName = viewName;
                        draftCreationModel.Name = formName;
                        draftCreationModel.BaseUrl = string.Empty;
                        // Creates the new form item from the edited XML under the computed name
                        // and view; its ItemId and ItemName feed the start context below.
                        formItem = Task.Run(async () => await  formRenderingService.CreateNewFormItem(procDefModel.ID,string.Empty, string.Empty, draftCreationModel)).Result.Result;
                    }
                    else
                    {
                        logger.LogInformation("BRANCH: Create item is true.");

                        XmlDocument xmlDocSource = null;
                        // Tracks whether xmlDoc was edited; if not, formXml stays the rendered
                        // markup and is not reserialized.
                        bool xmlDocModified = false;

                        if (AutoSync == true || (SourceFields != null && SourceFields.Count > 0))
                        {
                            logger.LogInformation("BRANCH: Auto sync is true or source fields were specified.");

                            logger.LogInformation("About to get the FormXml.");

                            var formItemResult = Task.Run(async () => await formRenderingService.GetFormItemByIdAsync(itemId)).Result;
                            string formContent = formItemResult.GetType().GetProperty("FormXml").GetValue(formItemResult).ToString();

                            logger.LogInformation("Got the FormXml.");

                            xmlDocSource = new XmlDocument();

                            logger.LogInformation("About to load the source XML.");

                            xmlDocSource.LoadXml(formContent);

                            logger.LogInformation("Loaded the source XML.");
                        }

                        if (AutoSync == true)
                        {
                            logger.LogInformation("BRANCH: Fields are set to auto sync.");

                            logger.LogInformation("About to get the Form Zombie.");

                            FormFileZombie formZombie = Task.Run(async () => await formService.GetFormZombiebyProcDefIDAsync(procDefModel.ID, "fz", viewName)).Result.Result;
                            logger.LogInformation("Got the Form Zombie.");

                            XmlDocument xmlDocTemplate = new XmlDocument();

                            logger.LogInformation("About to load the template XML.");

                            xmlDocTemplate.LoadXml(formZombie.FormContentZombie.TemplateXml);

                            logger.LogInformation("Loaded the template XML.");

                            CopyFields(xmlDocSource, xmlDoc, xmlDocTemplate);

                            xmlDocModified = true;
                        }

                        // Unlike the other branch, counts are not compared here, so
                        // DestinationFields must be non-null and contain every "stringN" key for N
                        // below SourceFields.Count, or the lookup fails.
                        if (SourceFields != null && SourceFields.Count > 0)
                        {
                            logger.LogInformation("BRANCH: Source fields are non-null.");

                            logger.LogInformation("About to copy fields.");

                            XmlNamespaceManager xmlDocSourceNsMgr = SVCoreUtility.LoadXmlNamespace(xmlDocSource);

                            for (int j = 0, len = SourceFields.Count; j < len; j++)
                            {
                                logger.LogInformation("About to process a field.");

                                string sourceXpath = SourceFields["string" + j.ToString()].ToString();
                                string destinationXpath = DestinationFields["string" + j.ToString()].ToString();

                                if (sourceXpath != null && sourceXpath.Length > 0 && destinationXpath != null && destinationXpath.Length > 0)
                                {
                                    if (sourceXpath.IndexOf("my:") == -1)
                                    {
                                        sourceXpath = "//my:" + sourceXpath;
                                    }
                                    if (destinationXpath.IndexOf("my:") == -1)
                                    {
                                        destinationXpath = "//my:" + destinationXpath;
                                    }

                                    XmlNode sourceNode = xmlDocSource.SelectSingleNode(sourceXpath, xmlDocSourceNsMgr);
                                    XmlNode destinationNode = xmlDoc.SelectSingleNode(destinationXpath, nsMgr);

                                    if (sourceNode != null && destinationNode != null)
                                    {
                                        logger.LogInformation("Source and destination nodes were non-null.");

                                        destinationNode.InnerText = sourceNode.InnerText;
                                    }
                                }
                            }

                            logger.LogInformation("Copied fields.");

                            xmlDocModified = true;
                        }

                        // Only an edited document is serialized back; otherwise the rendered
                        // formXml is used as is.
                        if (xmlDocModified == true)
                        {
                            logger.LogInformation("BRANCH: Update is true.");

                            logger.LogInformation("About to get the new XML string.");

                            formXml = SVCoreUtility.GetString(xmlDoc, false);

                            logger.LogInformation("Got the new XML string.");
                        }

                        logger.LogInformation("About to create a new list item.");

                        //Loading Xml after copying the fields from destination to it.
                        xmlDoc = new XmlDocument();
                        // Reparses formXml into a fresh document with its own namespace manager,
                        // so GetFormName sees exactly the text that is stored in the new item.
                        xmlDoc.LoadXml(formXml);
                        nsMgr = LoadXmlNamespace(xmlDoc);

                        FormFileZombie obj = Task.Run(async () => await formService.GetFormZombiebyProcDefIDAsync(procDefModel.ID, "fz", viewName)).Result.Result;
                        formName = formRenderingService.GetFormName(xmlDoc, nsMgr, obj.FormContentZombie, procDefModel.Name);

                        logger.LogInformation("Created a new list item.");

                        // Create form here
                        var draftCreationModel = new FormItemCreationModel();
                        draftCreationModel.FormXml = formXml;
                        draftCreationModel.CurrentViewName = viewName;
                        draftCreationModel.Name = formName;
                        draftCreationModel.BaseUrl = string.Empty;
                        formItem = Task.Run(async () => await formRenderingService.CreateNewFormItem(procDefModel.ID,string.Empty, string.Empty, draftCreationModel)).Result.Result;
                    }

                }
                catch (Exception ex)
                {
                    logger.LogError(string.Format("Exception thrown catch 1: {0}", ex.ToString()));
                    throw;
                }

                // Stays null when neither a single lane nor a SwimLanes map is given; that null
                // list is what StartProcess receives.
                List<WFPerformerModel> lstWFPerformerModel = null;
                if (SwimLane != null && SwimLane.Length > 0)
                {
                    logger.LogInformation("Creating performer for process,case swimlane greater than 0 ");
                    lstWFPerformerModel = new List<WFPerformerModel>();

                    // All four lists are split on commas; an empty value gives one empty entry, so
                    // an empty ParticipantId makes the Guid parse below throw.
                    string[] loginNames = ParticipantLoginName.Split(',');
                    string[] ids = ParticipantId.Split(',');
                    string[] names = ParticipantName.Split(',');
                    string[] emails = ParticipantEmail.Split(',');

                    //loginnames start at 0
                    for (int i = 0, len = loginNames.Length; i < len; i++)
                    {
                        // These locals shadow the fields of the same names; the fields are not
                        // changed here.
                        var loginName = loginNames[i];
                        string displayName = loginName;
                        string email = "";
                        Guid userId = new Guid(Convert.ToString(ids[i]));

                        // Shorter name and email lists are padded by fallbacks. Example: logins
                        // "a,b", ids "g1,g2", names "Ann" gives performer b with display name "b"
                        // and empty email.
                        if (names.Length > i)
                        {
                            displayName = names[i];
                        }
                        if (emails.Length > i)
                        {
                            email = emails[i];
                        }
                        var wfPerformerModelConti = new WFPerformerModel(Guid.Empty, SwimLane, loginName, userId, email, displayName, loginName);

                        // Each performer gets a fresh ID, so running the job twice never reuses
                        // performer records.
                        wfPerformerModelConti.ID = Guid.NewGuid();

                        lstWFPerformerModel.Add(wfPerformerModelConti);
                    }
                }

                // Multi-lane performers are appended after any single-lane ones, so both sources
                // can feed one list; every index needs an entry in all five maps.
                if (SwimLanes != null)
                {
                    for (int i = 0; i < SwimLanes.Count; i++)
                    {
                        if (lstWFPerformerModel == null)
                        {
                            lstWFPerformerModel = new List<WFPerformerModel>();
                        }

                        var loginName = ParticipantLoginNames["string" + i.ToString()].ToString();
                        var wfPerformerModelConti = new WFPerformerModel(Guid.Empty, SwimLanes["string" + i.ToString()].ToString(), loginName, new Guid(ParticipantIds["string" + i.ToString()].ToString()), ParticipantEmails["string" + i.ToString()].ToString(), ParticipantNames["string" + i.ToString()].ToString(), loginName);

                        wfPerformerModelConti.ID = Guid.NewGuid();

                        lstWFPerformerModel.Add(wfPerformerModelConti);
                    }
                }

                // The .Value reads need the FinxContext values Run set, and the LibraryId cast
                // throws if the definition has no library. The new item's name serves as both
                // process name and task title, and assignmentId from the job becomes the parent
                // assignment.
                StartProcessContext processContext = new StartProcessContext()
                {
                    ProcessDefinition = procDefModel,
                    TeamspaceGuid = finxContext.TeamspaceId.Value,
                    ReferenceId = procDefModel.SolutionId,
                    ItemId = formItem.ItemId,
                    CurrentUserId = finxContext.LoggedInUserId.Value,
                    TenantId = finxContext.TenantId.Value,
                    ProcessDataItemType = ProcessDataItemType.FormSolution,
                    ProcessName = formItem.ItemName,
                    ParentProcessId = ParentProcessId,
                    WFSwimlaneParams = new Dictionary<string, string>(),
                    TaskItemTitle = formItem.ItemName,
                    SolutionLibraryId = (Guid)procDefModel.LibraryId,
                    ParentAssignmentId = assignmentId
                };

                logger.LogInformation("Starting Process ");
                // Wait blocks until the process has started; a failure surfaces as
                // AggregateException and is caught below.
                var startProcessTask = Task.Run(async () => await processHandler.StartProcess(processContext, lstWFPerformerModel, ResolveSwimlanes));
                startProcessTask.Wait();

                logger.LogInformation("Set the ZenteVex Process Status in the SharePoint column.");
            }
            catch (Exception ex)
            {
                logger.LogError(string.Format("Exception thrown catch 2 : {0}", ex.ToString()));
                throw;
            }
            logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Walks each top-level child of the source document's root and copies it into the
        /// destination, using the template only for repeating sections the destination lacks. Both
        /// documents are changed in place; nothing is returned.
        /// </summary>
        private void CopyFields(XmlDocument theSourceXmlDocument, XmlDocument theDestinationXmlDocument, XmlDocument theTemplateXmlDocument)
        {
            logger.LogDebug("Entering");
            foreach (XmlNode node in theSourceXmlDocument.DocumentElement.ChildNodes)
            {
                InternalCopyField(node, theDestinationXmlDocument, theTemplateXmlDocument);
            }
            logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Recursive copy of one source node. Elements whose only child is text are copied by their
        /// indexed path; elements with children recurse into those children. A repeated element
        /// (same name as its previous sibling) first makes sure the destination has that instance,
        /// adding template copies when needed. Other nodes are ignored.
        /// </summary>
        private void InternalCopyField(XmlNode theNode, XmlDocument theDestinationXmlDocument, XmlDocument theTemplateXmlDocument)
        {
            logger.LogDebug("Entering");
            // Requires exactly one child and that it be text; an element with text plus
            // attributes-only siblings still qualifies, but mixed content does not.
            if (theNode.NodeType == XmlNodeType.Element && theNode.HasChildNodes == true && theNode.ChildNodes.Count == 1 && theNode.ChildNodes[0].NodeType == XmlNodeType.Text)
            {
                logger.LogInformation("BRANCH: Node is an element with a text child.");

                logger.LogInformation("About to copy the node's text value.");

                // The path built from the source node is looked up in the destination, so values
                // land only where both documents share structure; unmatched paths are skipped.
                string destinationXpath = GetXPath(theNode);
                XmlNamespaceManager destinationNSManager = LoadXmlNamespace(theDestinationXmlDocument);

                XmlNode destinationNode = theDestinationXmlDocument.SelectSingleNode(destinationXpath, destinationNSManager);

                if (destinationNode != null)
                {
                    logger.LogInformation("BRANCH: Destination node is non-null.");

                    destinationNode.InnerText = theNode.InnerText;
                }

                logger.LogInformation("Copied the node's text value.");
            }
            else
            {
                logger.LogInformation("BRANCH: Node does not have a text child.");
                if (theNode.HasChildNodes == true)
                {
                    logger.LogInformation("BRANCH: Node has children.");

                    bool copyFlag = true;

                    // Only the second and later instances of a repeated element take this path;
                    // the first instance falls through with copyFlag true and is copied field by
                    // field.
                    if (theNode.PreviousSibling != null && theNode.Name == theNode.PreviousSibling.Name)
                    {
                        logger.LogInformation("BRANCH: Previous sibling is non-null and the name matches.");

                        logger.LogInformation("About to process a repeating section.");

                        string destinationXpath = GetXPath(theNode);
                        XmlNamespaceManager destinationNSManager = LoadXmlNamespace(theDestinationXmlDocument);

                        logger.LogInformation("About to select the destination node.");

                        XmlNode destinationNode = theDestinationXmlDocument.SelectSingleNode(destinationXpath, destinationNSManager);

                        logger.LogInformation("Selected the destination node.");

                        if (destinationNode == null)
                        {
                            logger.LogInformation("BRANCH: Destination node was null.");

                            XmlNamespaceManager xmlDocTemplateNsMgr = LoadXmlNamespace(theTemplateXmlDocument);

                            // The template is searched without positional indexes, since it holds
                            // a single blank instance of each repeating section.
                            string templateXpath = GetXPath(theNode, false);

                            logger.LogInformation("About to select the template node.");

                            XmlNode templateNode = theTemplateXmlDocument.SelectSingleNode(templateXpath, xmlDocTemplateNsMgr);

                            logger.LogInformation("Selected the template node.");

                            if (templateNode != null)
                            {
                                logger.LogInformation("BRANCH: Template node was non-null.");

                                templateXpath = GetXPath(theNode);

                                logger.LogInformation("About to modify indexed XPath.");

                                // Drops the last bracketed predicate. Example: "/r/s[3]" has i at
                                // the '[' and j at the final ']', j + 1 equals the length, so the
                                // result is "/r/s", matching any instance.
                                int i = templateXpath.LastIndexOf("[");
                                if (i != -1)
                                {
                                    int j = templateXpath.LastIndexOf("]");
                                    if (j != -1)
                                    {
                                        templateXpath = templateXpath.Substring(0, i) + (j + 1 < templateXpath.Length ? templateXpath.Substring(j + 1) : "");
                                    }
                                }

                                logger.LogInformation("Modified indexed XPath.");

                                // Each pass appends one template copy after the last same-named
                                // sibling and retries the indexed path, so the destination grows
                                // one instance per pass until that path resolves; the loop also
                                // stops when no instance exists to insert after.
                                do
                                {
                                    logger.LogInformation("About to iterate to find the destination node.");

                                    XmlNode destinationInsertNode = theDestinationXmlDocument.SelectSingleNode(templateXpath, destinationNSManager);

                                    if (destinationInsertNode == null)
                                    {
                                        logger.LogInformation("BRANCH: Destination insert node was null.  Breaking.");

                                        break;
                                    }

                                    logger.LogInformation("About to iterate through the destination siblings.");

                                    // Walks forward over adjacent siblings with the same name, so
                                    // the new copy goes after the last existing instance rather
                                    // than the first.
                                    while (destinationInsertNode.NextSibling != null && destinationInsertNode.NextSibling.Name == theNode.Name)
                                    {
                                        destinationInsertNode = destinationInsertNode.NextSibling;
                                    }

                                    logger.LogInformation("Iterated through the destination siblings.");

                                    logger.LogInformation("About to import the node.");

                                    // ImportNode with deep set to true copies the whole template
                                    // subtree into the destination document, which is required
                                    // before it can be inserted there.
                                    XmlNode importNode = theDestinationXmlDocument.ImportNode(templateNode, true);

                                    logger.LogInformation("Imported the node.");

                                    logger.LogInformation("About to insert the node.");

                                    destinationInsertNode.ParentNode.InsertAfter(importNode, destinationInsertNode);

                                    logger.LogInformation("Inserted the node.");

                                    logger.LogInformation("About to select the node.");

                                    destinationNode = theDestinationXmlDocument.SelectSingleNode(destinationXpath, destinationNSManager);

                                    logger.LogInformation("Selected the node.");

                                    logger.LogInformation("Iterated to find the destination node.");
                                }
                                while (destinationNode == null);
                            }
                        }

                        logger.LogInformation("Processed a repeating section.");

                        // If no instance could be created, the children of this repeated element
                        // are skipped rather than written somewhere else.
                        if (destinationNode == null)
                        {
                            logger.LogInformation("BRANCH: Destination node was null.  Setting copy flag to false.");

                            copyFlag = false;
                        }
                    }

                    // Recursion copies this element's children, so nested sections are handled by
                    // the same rules at every level.
                    if (copyFlag == true)
                    {
                        logger.LogInformation("BRANCH: Copy flag was true.");

                        foreach (XmlNode childNode in theNode.ChildNodes)
                        {
                            InternalCopyField(childNode, theDestinationXmlDocument, theTemplateXmlDocument);
                        }
                    }
                }
            }
            logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Thin wrapper so CopyFields and the create-item branch build namespace managers the same
        /// way as the rest of the class.
        /// </summary>
        private XmlNamespaceManager LoadXmlNamespace(XmlDocument xmlDoc)
        {
            return SVCoreUtility.LoadXmlNamespace(xmlDoc);
        }
        /// <summary>
        /// Defaults to indexed paths; passing false gives the index-free form used for template
        /// lookups.
        /// </summary>
        private string GetXPath(XmlNode theNode, bool useIndexes = true)
        {
            return SVCoreUtility.GetXPath(theNode, useIndexes);
        }
    }
}
