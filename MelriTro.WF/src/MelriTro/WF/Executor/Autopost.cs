using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using MelriTro.DAL;
using MelriTro.FR.Constant;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.CommonFunctions;
using MelriTro.SharedInfra.FinxEmailWrapper;
using MelriTro.SharedInfra.IFinxEmailWrapper;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.IServices.IS;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.MessageResolver;

using scriptService = MelriTro.SharedInfra.IServices.FR.ISolutionService;   
using ApplicationDefaultCategory = MelriTro.UG.ApplicationDefaultCategory;

namespace MelriTro.WF.Executor
{
    /// <summary>
    /// Scheduler job with two entry points: Run submits the work, and JobCallBack finishes it after
    /// the server reports. Per-job values are kept in instance fields that every entry point
    /// reloads from the JobModel rather than passing them between methods.
    /// </summary>
    public class Autopost : IJob
    {
        /// <summary>
        /// Runner node name from the "RunnerNode" argument; in the run-later branch it also becomes
        /// RunnerFullName on the submitted JobDetail.
        /// </summary>
        private string mstrRunner;
        private readonly FinxContext finxContext;
        private readonly IProcessHandler processHandler;
        private readonly INewDataItemService dataFileService;
        private readonly IApplicationDefaultsService applicationDefaultsService;
        private readonly IUserService userService;
        private readonly IIntegrationServerService integrationServerService;
        private scriptService scriptFileService;
        private IFinxEmailWrapper finxEmailWrapper;
        private IAssignmentService assignmentService;
        private IFilePropertiesService filePropertiesService;
        private IProcDefService ProcDefService;
        /// <summary>
        /// Deserialized copy of the "WFAutoRunData" JSON. Run, PostAutoRunExecution and both email
        /// helpers each re-read it from the JobModel, and ReScheduleJob writes the increased
        /// Attempts value back into this same dictionary when Run passes it in.
        /// </summary>
        private Dictionary<object, object> jobAruguments = new Dictionary<object, object>();
        private Dictionary<object, object> jobdata = new Dictionary<object, object>();
        ILoggerFactory loggerFactory = null;
        /// <summary>
        /// Shared helper whose processId, listId, ItemId, StoreId and related properties are filled
        /// from the job arguments before use; the abort actions in PostAutoRunExecution read their
        /// ids from it.
        /// </summary>
        PluginCommon pluginCommon = null;
        private readonly ILogger<Autopost> logger = null;


        /// <summary>
        /// Autopost Job Constructor
        /// </summary>
        /// <param name="loggerFactory"></param>
        /// <param name="pluginCommon"></param>
        /// <param name="integrationServerService"></param>
        /// <param name="finxContext"></param>
        /// <param name="processHandler"></param>
        /// <param name="dataFileService"></param>
        /// <param name="applicationDefaultsService"></param>
        /// <param name="userService"></param>
        /// <param name="scriptFileService"></param>
        /// <param name="finxEmailWrapper"></param>
        /// <param name="assignmentService"></param>
        /// <param name="FilePropertiesService"></param>
        /// <param name="procDefService"></param>
        public Autopost(ILoggerFactory loggerFactory, PluginCommon pluginCommon, IIntegrationServerService integrationServerService, FinxContext finxContext, IProcessHandler processHandler, INewDataItemService dataFileService, IApplicationDefaultsService applicationDefaultsService, IUserService userService, scriptService scriptFileService, IFinxEmailWrapper finxEmailWrapper, IAssignmentService assignmentService, IFilePropertiesService FilePropertiesService, IProcDefService procDefService)
        {
            this.loggerFactory = loggerFactory;
            this.pluginCommon = pluginCommon;
            // The typed logger is built here from the injected factory; it is the only place the
            // readonly field is assigned.
            logger = new Logger<Autopost>(loggerFactory);
            this.integrationServerService = integrationServerService;
            this.finxContext = finxContext;
            this.processHandler = processHandler;
            this.dataFileService = dataFileService;
            this.applicationDefaultsService = applicationDefaultsService;
            this.userService = userService;
            this.scriptFileService = scriptFileService;
            this.finxEmailWrapper = finxEmailWrapper;
            this.assignmentService = assignmentService;
            this.filePropertiesService = FilePropertiesService;
            this.ProcDefService = procDefService;
        }


        /// <summary>
        /// Run method to send the Job to IS
        /// </summary>
        /// <param name="jobModel"></param>
        /// <returns></returns>
        public async Task<JobResponse> Run(JobModel jobModel)
        {
            logger.LogDebug("Entering Run AutoPost");
            // The caller context is set before any service call, so tenant- and teamspace-scoped
            // services act for the job's creator rather than for whoever ran the previous job on
            // this shared context.
            finxContext.TenantId = jobModel.TenantId;
            finxContext.TeamspaceId = jobModel.TeamspaceId;
            finxContext.LoggedInUserId = jobModel.CreatedBy;
            var jobDetails = new SharedInfra.Models.IS.JobDetail();
            // The arguments arrive as a JSON string under WFAutoRunData. This line and the
            // preference lookup below sit outside the try, so a missing key or an unparsable value
            // here propagates out of Run instead of becoming a Job_Error response.
            this.jobAruguments = JsonConvert.DeserializeObject<Dictionary<object, object>>(jobModel.JobData["WFAutoRunData"].ToString());

            // Retry bookkeeping. Attempts counts earlier submissions and is compared with Retries
            // at each recoverable failure. For example, with Retries=3 and Attempts=2 the job is
            // rescheduled because 2<3, ReScheduleJob stores 3, and the next recoverable failure
            // completes the job with error.
            int Retries = Convert.ToInt32(jobAruguments["Retries"]);
            int RetryMinutes = Convert.ToInt32(jobAruguments["RetryMinutes"]);
            int Attempts = Convert.ToInt32(jobAruguments["Attempts"]);

            // Reads the teamspace defaults for the FR category and DataFile input type. An entry
            // with KeyName "preference" must exist, because FirstOrDefault().KeyValue is
            // dereferenced directly; only the two completed-library keys are extracted from it.
            var appDefaults = await applicationDefaultsService.GetTeamSpaceDefault(jobModel.TeamspaceId.Value, (byte)ApplicationDefaultCategory.FR, (byte)ScriptInputType.DataFile);
            var PreferencesList = CommonFunctions.GetByKeysFromPreferences(appDefaults.Result.Where(x => x.KeyName == "preference").FirstOrDefault().KeyValue, new List<string> { "MoveToRunCompletedDocLibQuery", "MoveToRunCompletedDocLib" });

            // Library that completed runs are moved to. new Guid throws FormatException unless the
            // preference holds a GUID string. The run-later branch may replace this value with the
            // query variant.
            Guid MoveToRunCompletedDocLib = new Guid(PreferencesList["MoveToRunCompletedDocLib"]);

            try
            {
                // The presence of ScheduleJobDetail picks the path. Without it, this is a workflow
                // auto-run whose values sit flat in the arguments. With it, this is a run-later
                // job whose details are one embedded JSON object.
                if (!this.jobAruguments.ContainsKey("ScheduleJobDetail"))
                {
                    logger.LogDebug("This is an AutoRun Job");
                    string comments = "";
                    // Workflow identifiers are copied into the shared pluginCommon for the process
                    // check below. Every Guid key must hold a GUID string, otherwise the catch at
                    // the end turns the job into Job_Error with no retry.
                    this.pluginCommon.processId = new Guid(Convert.ToString(jobAruguments["ProcessId"]));
                    this.pluginCommon.arguments = Convert.ToString(jobAruguments["Arguments"]);
                    this.pluginCommon.hostName = Convert.ToString(jobAruguments["HostName"]);
                    this.pluginCommon.relativeURL = Convert.ToString(jobAruguments["RelativeUrl"]);
                    this.pluginCommon.listName = Convert.ToString(jobAruguments["ListName"]);
                    this.pluginCommon.listId = new Guid(Convert.ToString(jobAruguments["ListId"]));
                    this.pluginCommon.ItemId = new Guid(Convert.ToString(jobAruguments["ItemId"]));
                    this.pluginCommon.userService = this.userService;
                    Guid TenantId = new Guid(Convert.ToString(jobAruguments["TenantId"]));
                    Guid TeamSpaceId = new Guid(Convert.ToString(jobAruguments["TeamspaceId"]));
                    Guid RunnerId = new Guid(Convert.ToString(jobAruguments["RunnerId"]));
                    DateTime StartDate = Convert.ToDateTime(jobAruguments["StartDate"]);
                    string FileVersion = Convert.ToString(jobAruguments["FileVersion"]);
                    this.mstrRunner = Convert.ToString(jobAruguments["RunnerNode"]);
                    Hashtable h = this.pluginCommon.ParseArguments(pluginCommon.arguments, true);
                    DateTime theRescheduleDateTime = DateTime.UtcNow.AddMinutes(RetryMinutes);
                    string sapConnectionName;
                    bool systemPost;
                    string username;
                    Guid userId;
                    string FileInfo;
                    Guid ScriptId;
                    Guid ScriptStoreid;
                    string ScriptName;
                    string runTimeScriptName;
                    bool validate;
                    sapConnectionName = Convert.ToString(jobAruguments["SapConnectionName"]);
                    systemPost = Convert.ToBoolean(jobAruguments["SystemPost"]);
                    username = Convert.ToString(jobAruguments["RunnerName"]);
                    // username and userId start as the runner's values and are replaced by the
                    // system account's when a system post is configured. username later becomes
                    // RunnerFullName on the JobDetail.
                    userId = RunnerId;
                    // JobXML holds inner XML only; it is wrapped in a RunInfoXML element when the
                    // JobDetail is built.
                    FileInfo = Convert.ToString(jobAruguments["JobXML"]);
                    ScriptId = new Guid(Convert.ToString(jobAruguments["ScriptId"]));
                    ScriptStoreid = new Guid(Convert.ToString(jobAruguments["ScriptStoreid"]));
                    ScriptName = Convert.ToString(jobAruguments["ScriptName"]);
                    runTimeScriptName = Convert.ToString(jobAruguments["RunTimeScriptName"]);
                    validate = Convert.ToBoolean(jobAruguments["Validate"]);

                    logger.LogDebug("SystemPost is: {0}", systemPost);

                    // If the workflow process is no longer running, the job ends with an error
                    // and nothing is passed to AddTask.
                    if (this.processHandler.IsProcessRunning(this.pluginCommon.listId, this.pluginCommon.ItemId))
                    {


                        // A system post needs teamspace preferences that name a system account.
                        // Missing preferences and a disabled SystemAccountAutorun are both treated
                        // as recoverable and go through the same retry rule.
                        if (systemPost)
                        {
                            // The preference read is blocked on with Task.Run(...).Result inside
                            // this async method; a failed status is handled by the branch below
                            // rather than by an exception.
                            var preference = Task.Run(async () => await applicationDefaultsService.GetPreferences(TeamSpaceId, (byte)ApplicationDefaultCategory.FR, (byte)ScriptInputType.DataFile)).Result;
                            if (preference.ResponseStatus != ResponseStatus.Success)
                            {
                                comments = "Preferences not found.";
                                logger.LogWarning("Preferences not found.");
                                logger.LogDebug("Attempts: {0}", Attempts);
                                logger.LogDebug("Retries: {0}", Retries);

                                // While Attempts < Retries, the job is returned as Waiting and is
                                // not submitted. The new time is jobModel.StartDate plus
                                // RetryMinutes, measured from the scheduled start and not from
                                // now; for example, a start of 10:00 with RetryMinutes=15 gives
                                // 10:15.
                                if (Attempts < Retries)
                                {
                                    logger.LogDebug("About to Rechedule the Job");
                                    return ReScheduleJob(Attempts, Retries, jobModel.StartDate.AddMinutes(RetryMinutes), jobAruguments, jobModel.JobId, comments, jobModel);
                                }
                                else
                                {
                                    logger.LogError("Attempts has exceeded the retries, about to complete the job with error");
                                    // Called with isAutoRunSuccess=false and, normally, no
                                    // AutoRunResponse yet. This lands in PostAutoRunExecution's
                                    // error branch, which marks the job Error and, for transaction
                                    // products, marks the data file Error.
                                    var response = await PostAutoRunExecution(jobModel, false);
                                    return new JobResponse { JobId = jobModel.JobId, status = response.status, JobData = jobModel.JobData, JobMessage = response.JobMessage };
                                }
                            }
                            else
                            {
                                logger.LogDebug("SystemAccountAutorun: {0}", preference.Result.SystemAccountAutorun);
                                if (preference.Result.SystemAccountAutorun)
                                {
                                    logger.LogDebug("About to get the user having SystemAccountId: {0}", preference.Result.SystemAccountId);
                                    // SystemAccountId must parse as a GUID and the lookup must
                                    // return a user. The system account's id and name then replace
                                    // the runner's for this submission.
                                    var user = Task.Run(async () => await this.userService.GetById(Guid.Parse(preference.Result.SystemAccountId))).Result;
                                    userId = user.Result.UserId;
                                    username = user.Result.UserName;
                                }
                                else
                                {
                                    comments = "System Post(SystemAccountAutorun) not found";
                                    logger.LogWarning("System Post(SystemAccountAutorun) not found");
                                    logger.LogDebug("Attempts: {0}", Attempts);
                                    logger.LogDebug("Retries: {0}", Retries);

                                    if (Attempts < Retries)
                                    {
                                        logger.LogDebug("About to Rechedule the Job");
                                        // Same retry rule as the missing-preferences case, with a
                                        // different comment that becomes the JobMessage of the
                                        // Waiting response.
                                        return ReScheduleJob(Attempts, Retries, jobModel.StartDate.AddMinutes(RetryMinutes), jobAruguments, jobModel.JobId, comments, jobModel);
                                    }
                                    else
                                    {
                                        logger.LogError("Attempts has exceeded the retries, about to complete the job with error");
                                        var response = await PostAutoRunExecution(jobModel, false);
                                        return new JobResponse { JobId = jobModel.JobId, status = response.status, JobData = jobModel.JobData, JobMessage = response.JobMessage };
                                    }
                                }
                            }
                        }

                        // To set the status of WFProcess 'inprocess'
                        var updateProcessSubstatus = Task.Run(async () => await this.processHandler.UpdateProcessSubStatus(this.pluginCommon.processId, WFProcessSubState.BackgroundProcessing)).Result;
                        // A failed BackgroundProcessing sub-status update is only logged; the job
                        // is still submitted.
                        if (updateProcessSubstatus.ResponseStatus != ResponseStatus.Success)
                        {
                            logger.LogWarning("Error in updating Process sub status, {0}.", updateProcessSubstatus.Errors);
                        }


                        // Post data to IS.
                        if (logger.IsEnabled(LogLevel.Debug))
                        {
                            logger.LogDebug("JobId: {0}", jobModel.JobId);
                            logger.LogDebug("ProcessId: {0}", this.pluginCommon.processId);
                            logger.LogDebug("ListName: {0}", this.pluginCommon.listName);
                            logger.LogDebug("ListId: {0}", this.pluginCommon.listId);
                            logger.LogDebug("ItemId: {0}", this.pluginCommon.ItemId);
                            logger.LogDebug("Runnernode: {0}", this.mstrRunner);
                            logger.LogDebug("Retries: {0}", Retries);
                            logger.LogDebug("RetryMinutes: {0}", RetryMinutes);
                            logger.LogDebug("RunnerId: {0}", RunnerId);
                            logger.LogDebug("TenantId: {0}", TenantId);
                            logger.LogDebug("TeamspaceId: {0}", TeamSpaceId);
                            logger.LogDebug("username: {0}", username);
                            logger.LogDebug("userid: {0}", userId);
                            logger.LogDebug("runTimeScriptName: {0}", runTimeScriptName);
                            logger.LogDebug("Validate: {0}", validate);
                        }

                        // RunTimeScriptName is sent to the server as a run property instead of as
                        // a JobDetail field.
                        var runProperties = new Dictionary<string, object>();
                        runProperties.Add("RunTimeScriptName", runTimeScriptName);
                        // Auto-run JobDetail. RunnerId comes from jobModel.CreatedBy, which must
                        // have a value, while RunnerFullName is username, which may be the system
                        // account's name. The script store id fills both SolutionLibraryId and
                        // DataFileLibraryId.
                        jobDetails = new SharedInfra.Models.IS.JobDetail
                        {
                            Id = jobModel.JobId,
                            RunnerId = jobModel.CreatedBy.Value,
                            ProductType = jobModel.ProductType.Value,
                            SapConnectionName = sapConnectionName,
                            DataFileId = this.pluginCommon.ItemId,
                            DataFileSolutionId = this.pluginCommon.listId,
                            RunInfoXML = "<RunInfoXML>" + FileInfo + "</RunInfoXML>",
                            RunnerFullName = username,
                            JobType = FR.Constant.JobType.AutoRun,
                            DataFileName = jobModel.JobName,
                            SolutionId = ScriptId,
                            SolutionLibraryId = ScriptStoreid,
                            ScriptFileName = ScriptName,
                            DestinationStoreRefID = MoveToRunCompletedDocLib,
                            DataFileLibraryId = ScriptStoreid,
                            RunProperties = runProperties,
                            SolutionType = jobModel.SolutionType,
                            Validate = validate
                        };
                    }
                    else
                    {
                        // A process that is no longer running ends the job with Job_Error at once,
                        // with no retry and no call to PostAutoRunExecution, so the data file
                        // status is left as it was.
                        logger.LogWarning("Workflow process is not running.");
                        return new JobResponse { JobId = jobModel.JobId, status = JobStatus.Error, JobData = jobModel.JobData, JobMessage = "Job_Error" };
                    }
                }
                else
                {
                    logger.LogDebug("This is a Runer Later Server Auto Run");
                    // This is a RC Auto Run Job
                    var scheduleJobDetail = JsonConvert.DeserializeObject<ScheduleJobDetail>(jobAruguments["ScheduleJobDetail"].ToString());
                    mstrRunner = jobAruguments["RunnerNode"].ToString();

                    // Query products complete into their own library, so
                    // MoveToRunCompletedDocLibQuery overrides the default. It too must be a GUID
                    // string.
                    if (scheduleJobDetail.ProductType == FR.Constant.ProductType.Query)
                        MoveToRunCompletedDocLib = new Guid(PreferencesList["MoveToRunCompletedDocLibQuery"]);

                    // Unlike the auto-run detail, RunnerFullName here is the runner node name and
                    // no RunProperties or Validate value is set.
                    jobDetails = new SharedInfra.Models.IS.JobDetail
                    {
                        Id = jobModel.JobId,
                        RunnerId = jobModel.CreatedBy.Value,
                        ProductType = scheduleJobDetail.ProductType ,
                        SapConnectionName = scheduleJobDetail.SAPConnectionName,
                        DataFileId = scheduleJobDetail.DataFileId,
                        DataFileSolutionId = scheduleJobDetail.FileStoreRefId,
                        RunInfoXML = scheduleJobDetail.RunInfoXML,
                        RunnerFullName = mstrRunner,
                        SolutionId = scheduleJobDetail.ScriptId,
                        SolutionLibraryId = scheduleJobDetail.ScriptStoreId,
                        JobType = scheduleJobDetail.JobType,
                        DataFileName = scheduleJobDetail.DataFileName,
                        ScriptFileName = scheduleJobDetail.ScriptFileName,
                        DestinationStoreRefID = MoveToRunCompletedDocLib,
                        DataFileLibraryId = scheduleJobDetail.ScriptStoreId,
                        SolutionType = jobModel.SolutionType
                    };

                    if (logger.IsEnabled(LogLevel.Debug))
                    {
                        logger.LogDebug("JobId: {0}", jobModel.JobId);
                        logger.LogDebug("RunnerId: {0}", jobDetails.RunnerId);
                        logger.LogDebug("ProductType: {0}", jobDetails.ProductType);
                        logger.LogDebug("SapConnectionName: {0}", jobDetails.SapConnectionName);
                        logger.LogDebug("DataFileId: {0}", jobDetails.DataFileId);
                        logger.LogDebug("DataFileStorerefId: {0}", jobDetails.DataFileSolutionId);
                        logger.LogDebug("RunInfoXML: {0}", jobDetails.RunInfoXML);
                        logger.LogDebug("RunnerFullName: {0}", jobDetails.RunnerFullName);
                        logger.LogDebug("ScriptId: {0}", jobDetails.SolutionId);
                        logger.LogDebug("ScriptStorerefId: {0}", jobDetails.SolutionLibraryId);
                        logger.LogDebug("JobType: {0}", jobDetails.JobType);
                        logger.LogDebug("DataFileName: {0}", jobDetails.DataFileName);
                        logger.LogDebug("ScriptFileName: {0}", jobDetails.ScriptFileName);
                    }
                }

                logger.LogDebug("About to send the job to Manager.");
                // AddTask hands the job to the integration server. Any error list with at least
                // one entry counts as failure, and only the code of the first entry decides what
                // happens next.
                var serviceResponse = await this.integrationServerService.AddTask(jobDetails);
                if (serviceResponse.Errors != null && serviceResponse.Errors.Count() > 0)
                {
                    // These four codes are treated as setup conditions that may clear later, so
                    // they are retried under the same Attempts < Retries rule. Any other code
                    // completes the job with error at once.
                    if (serviceResponse.Errors[0].ErrorCode == "SAP_NotFound" || serviceResponse.Errors[0].ErrorCode == "NO_Roles_Exists" || serviceResponse.Errors[0].ErrorCode == "LicenseNotFoundInDB" || serviceResponse.Errors[0].ErrorCode == "SAP_ConnectionDetails_DoesNotExist")
                    {
                        if (Attempts < Retries)
                        {
                            // The server's error code becomes the JobMessage of the Waiting
                            // response.
                            return ReScheduleJob(Attempts, Retries, jobModel.StartDate.AddMinutes(RetryMinutes), jobAruguments, jobModel.JobId, serviceResponse.Errors[0].ErrorCode, jobModel);
                        }
                        else
                        {
                            logger.LogError("Attempts has exceeded the retries, about to complete the job with error");
                            var response = await PostAutoRunExecution(jobModel, false);
                            return new JobResponse { JobId = jobModel.JobId, status = response.status, JobData = jobModel.JobData, JobMessage = response.JobMessage };
                        }
                    }
                    else
                    {
                        // A non-retryable server error is logged with its message and then goes
                        // through PostAutoRunExecution as a failure, just as an exhausted retry
                        // does.
                        logger.LogError("IS Error: {0}", serviceResponse.Errors[0].Message);
                        var response = await PostAutoRunExecution(jobModel, false);
                        return new JobResponse { JobId = jobModel.JobId, status = response.status, JobData = jobModel.JobData, JobMessage = response.JobMessage };
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception inside the try, such as a malformed GUID argument or a throwing
                // service call, ends the job as Job_Error. It is not retried, and the workflow and
                // data file are left as they were.
                logger.LogError("Error: {0}", ex.Message);
                return new JobResponse { JobId = jobModel.JobId, status = JobStatus.Error, JobData = jobModel.JobData, JobMessage = "Job_Error" };
            }
            logger.LogDebug("Completed Run AutoPost, Job Send to IS Server.");
            // Waiting here only means the server accepted the task; the final status is decided
            // later when the server's callback reaches JobCallBack.
            return new JobResponse { JobId = jobModel.JobId, status = JobStatus.Waiting, JobData = jobModel.JobData, JobMessage = "Job_Submitted_To_IS" };
        }


        /// <summary>
        /// Job Call Back method to Update status after job execution completes
        /// </summary>
        /// <param name="jobModel"></param>
        /// <returns></returns>
        public async Task<JobResponse> JobCallBack(JobModel jobModel)
        {
            // The callback after the server finishes delegates with isAutoRunSuccess left at its
            // default of true, so the AutoRunResponse in JobData decides the job and data-file
            // statuses.
            logger.LogDebug("Entering JobCallBack");
            var response = await PostAutoRunExecution(jobModel);
            return new JobResponse { JobId = jobModel.JobId, status = response.status, JobData = jobModel.JobData, JobMessage = response.JobMessage };
        }


        /// <summary>
        /// Post Autorun Execute method called by JobCallBack
        /// </summary>
        /// <param name="jobModel"></param>
        /// <param name="isAutoRunSuccess"></param>
        /// <returns></returns>
        private async Task<JobStatusAndMesage> PostAutoRunExecution(JobModel jobModel, bool isAutoRunSuccess = true)
        {
            // The product type chooses both the data-file completion and the email path. Only
            // Transaction and Query products get status or email handling below.
            var product = jobModel.ProductType;
            logger.LogDebug("Entering PostAutoRunExecution");
            var ownTransaction = false;
            var isAbort = false;

            // An AutoRunResponse that has an IsAborted key, whatever its value, switches to abort
            // handling. This also skips the normal status and email processing further down.
            if (jobModel.JobData.ContainsKey("AutoRunResponse") && jobModel.JobData["AutoRunResponse"] != null)
            {
                var isResponse = JsonConvert.DeserializeObject<Dictionary<string, object>>(jobModel.JobData["AutoRunResponse"].ToString());
                if (isResponse.ContainsKey("IsAborted"))
                {
                    isAbort = true;
                }
            }

            // WFAutoRunData is parsed again here, so this method does not rely on Run having
            // executed on this instance. For auto-run jobs pluginCommon is refilled, including
            // StoreId, which only the abort actions use.
            jobAruguments = JsonConvert.DeserializeObject<Dictionary<object, object>>(jobModel.JobData["WFAutoRunData"].ToString());
            if (!jobAruguments.ContainsKey("ScheduleJobDetail"))
            {
                logger.LogDebug("This is an AutoRun Job");
                string comments = "";
                pluginCommon.processId = new Guid(Convert.ToString(jobAruguments["ProcessId"]));
                pluginCommon.arguments = Convert.ToString(jobAruguments["Arguments"]);
                pluginCommon.hostName = Convert.ToString(jobAruguments["HostName"]);
                pluginCommon.relativeURL = Convert.ToString(jobAruguments["RelativeUrl"]);
                pluginCommon.listName = Convert.ToString(jobAruguments["ListName"]);
                pluginCommon.listId = new Guid(Convert.ToString(jobAruguments["ListId"]));
                pluginCommon.ItemId = new Guid(Convert.ToString(jobAruguments["ItemId"]));
                pluginCommon.StoreId = new Guid(Convert.ToString(jobAruguments["ScriptStoreid"]));
            }
            // Workflow and data-file updates share one transaction. It is committed or rolled back
            // only when BeginTran reports OwnTransaction, so a surrounding transaction is left for
            // its owner to finish.
            using (var tran = this.processHandler.BeginTran())
            {
                try
                {
                    logger.LogDebug("Entering PostAutoRunExecution");
                    finxContext.TenantId = jobModel.TenantId;
                    finxContext.TeamspaceId = jobModel.TeamspaceId;
                    finxContext.LoggedInUserId = jobModel.CreatedBy;
                    logger.LogDebug("Entering PostAutoRunExecution");
                    logger.LogDebug("JobId: {0}", jobModel.JobId);
                    logger.LogDebug("TenantId: {0}", jobModel.TenantId);
                    logger.LogDebug("TeamspaceId: {0}", jobModel.TeamspaceId);
                    logger.LogDebug("CreatedBy: {0}", jobModel.CreatedBy);
                    logger.LogDebug("isAutoRunSuccess: {0}", isAutoRunSuccess);
                    // The outcome defaults to Completed with ReadyForReview. A caller-reported
                    // failure starts from Error for both, and the server's response below can
                    // override either value.
                    var jobStatus = JobStatus.Completed;
                    var dataFileStatus = DataFileStatus.ReadyForReview;
                    if (!isAutoRunSuccess)
                    {
                        jobStatus = JobStatus.Error;
                        dataFileStatus = DataFileStatus.Error;
                    }

                    logger.LogDebug("ownTransaction: {0}", ownTransaction);

                    // Abort handling: RequestStatus is parsed into a ProcessAction. An unparsable
                    // value leaves the enum's default value, and a value matching no case does
                    // nothing. RequestMessage, when present, becomes the note.
                    if (isAbort)
                    {
                        var isResponse = JsonConvert.DeserializeObject<Dictionary<string, object>>(jobModel.JobData["AutoRunResponse"].ToString());
                        if (isResponse.ContainsKey("RequestStatus"))
                        {
                            ProcessAction abortStatus;
                            Enum.TryParse(isResponse["RequestStatus"].ToString(), out abortStatus);
                            string note = isResponse.ContainsKey("RequestMessage") ? isResponse["RequestMessage"].ToString() : "";
                            switch (abortStatus)
                            {
                                case ProcessAction.Abort:
                                        // The abort actions take their ids from pluginCommon and
                                        // from jobModel.FileId. FileId must have a value,
                                        // otherwise .Value throws, the transaction rolls back, and
                                        // the result is Job_Error.
                                        await processHandler.CancelProcess(pluginCommon.StoreId, pluginCommon.listId, jobModel.FileId.Value, pluginCommon.processId, note);
                                    break;

                                case ProcessAction.ForceCompleteWithApprove:
                                        // ForcedComplete runs with true for the approve variant
                                        // and with false for the cancel variant just below; both
                                        // pass the same ids and note.
                                        await processHandler.ForcedComplete(pluginCommon.StoreId, pluginCommon.listId, jobModel.FileId.Value, pluginCommon.processId, true, note);
                                    break;
                                case ProcessAction.ForceCompleteWithCancel:
                                        await processHandler.ForcedComplete(pluginCommon.StoreId, pluginCommon.listId, jobModel.FileId.Value, pluginCommon.processId, false, note);
                                    break;
                                case ProcessAction.ForceTimerTrigger:
                                    // A forced timer trigger approves the job's pending
                                    // assignment, if there is one, with the job's comments, the
                                    // same way a normal completion does.
                                    var assignment = jobModel.AssignmentId;
                                    if (assignment != null && assignment != Guid.Empty)
                                    {
                                        logger.LogDebug("AssignmentId is not null");
                                        logger.LogDebug("AssignmentId {0}", jobModel.AssignmentId);
                                        var dec = Decision.Approved;
                                        await processHandler.CompleteAssignment(jobModel.AssignmentId.Value, dec, jobModel.Comments);
                                    }
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // WF Assignment Completion
                        var assignment = jobModel.AssignmentId;
                        // Normal path: a job tied to a workflow assignment approves it whatever
                        // the run's outcome; the result of the run is recorded on the data file
                        // instead.
                        if (assignment != null && assignment != Guid.Empty)
                        {
                            logger.LogDebug("AssignmentId is not null");
                            logger.LogDebug("AssignmentId {0}", jobModel.AssignmentId);
                            var dec = Decision.Approved;
                            await processHandler.CompleteAssignment(jobModel.AssignmentId.Value, dec, jobModel.Comments);
                        }
                    }

                    // The server response is processed only for jobs that were not aborted and
                    // that carry an AutoRunResponse.
                    if (jobModel.JobData.ContainsKey("AutoRunResponse") && jobModel.JobData["AutoRunResponse"] != null && !isAbort)
                    {
                        var isResponse = JsonConvert.DeserializeObject<Dictionary<string, object>>(jobModel.JobData["AutoRunResponse"].ToString());

                        AutoRunStatus autoRunStatus;
                        // AutoRunStatus must be present as a key. An unparsable value leaves the
                        // enum's default value, which then goes through the success branch below
                        // unless it equals Failure.
                        Enum.TryParse(Convert.ToString(isResponse["AutoRunStatus"]), out autoRunStatus);

                        logger.LogDebug("autoRunStatus: {0}", autoRunStatus);
                        // A failed run still completes the job. The failure is recorded on the
                        // data file as AutorunFailure and reported by email.
                        if (autoRunStatus == AutoRunStatus.Failure)
                        {
                            logger.LogDebug("AssignmentId {0}", jobModel.AssignmentId);
                            dataFileStatus = DataFileStatus.AutorunFailure;
                            jobStatus = JobStatus.Completed;

                            if (product == ProductType.Transaction)
                            {
                                sendTransactionAutorunEmail(jobModel, "AutoPostFailed");
                            }
                            else
                            {
                                // A failed non-transaction run expects a ScheduleJobDetail whose
                                // DataTemplateId has a value. Otherwise .Value throws, the
                                // transaction rolls back, Job_Error is returned, and no email is
                                // sent.
                                jobAruguments = JsonConvert.DeserializeObject<Dictionary<object, object>>(jobModel.JobData["WFAutoRunData"].ToString());
                                var scheduleJobDetail = JsonConvert.DeserializeObject<ScheduleJobDetail>(jobAruguments["ScheduleJobDetail"].ToString());
                                var DataTemplateId = scheduleJobDetail.DataTemplateId.Value;
                                var isQuery = true;
                                sendQueryAutorunEmail(jobModel, "QueryRunFailed");
                            }
                        }
                        else
                        {
                            if (product == ProductType.Transaction)
                            {
                                // ErrorRows must be present and numeric. For example, ErrorRows=3
                                // gives CompletedWithErrors and the AutoPostWithErrors template,
                                // while ErrorRows=0 gives ReadyForReview and AutoPostSuccessful. A
                                // successful Query run sets no status here.
                                int totalErrorRows = Convert.ToInt32(isResponse["ErrorRows"].ToString());
                                logger.LogDebug("TotalErrorRows: {0}", totalErrorRows);
                                if (totalErrorRows > 0)
                                {
                                    logger.LogDebug("totalErrorRows {0}", totalErrorRows);
                                    dataFileStatus = DataFileStatus.CompletedWithErrors;
                                    jobStatus = JobStatus.Completed;
                                    logger.LogDebug("DataFileStatus {0}", dataFileStatus);
                                    logger.LogDebug("JobStatus {0}", jobStatus);
                                    sendTransactionAutorunEmail(jobModel, "AutoPostWithErrors");
                                }
                                else
                                {
                                    dataFileStatus = DataFileStatus.ReadyForReview;
                                    jobStatus = JobStatus.Completed;
                                    logger.LogDebug("DataFileStatus {0}", dataFileStatus);
                                    logger.LogDebug("JobStatus {0}", jobStatus);
                                    sendTransactionAutorunEmail(jobModel, "AutoPostSuccessful");
                                }
                            }
                        }

                        logger.LogDebug("ProductType: {0}", jobModel.ProductType);
                        // A transaction data file is completed in the job's FileStoreId under the
                        // DataFileId from the response. The call uses a fresh context that carries
                        // only the tenant and teamspace.
                        if (product == ProductType.Transaction)
                        {
                            logger.LogDebug("About to call CompleteTransactionDataFileOperation");
                            var dataFileId = new Guid(isResponse["DataFileId"].ToString());
                            logger.LogDebug("DataFileStatus: {0}", dataFileStatus);
                            logger.LogDebug("DataFileId: {0}", dataFileId);

                            await this.dataFileService.CompleteTransactionDataFileOperation(new FinxContext { TeamspaceId = jobModel.TeamspaceId, TenantId = jobModel.TenantId }, jobModel.FileStoreId.Value, dataFileId, dataFileStatus);
                        }
                        else if (product == ProductType.Query)
                        {
                            logger.LogDebug("ProductType: {0}", ProductType.Query);
                            // Query output is completed only on success; a failed query has
                            // already sent its email above and leaves the data file alone.
                            if (AutoRunStatus.Success == autoRunStatus)
                            {
                                logger.LogDebug("AutoRunStatus: {0}", ProductType.Query);
                                if (isResponse["DataFileId"] != null)
                                {
                                    logger.LogDebug("About to call CompleteTransactionDataFileOperation");
                                    var dataFileId = new Guid(isResponse["DataFileId"].ToString());
                                    // A query's output file lives in the store named by StoreRefId
                                    // in the response, not in the job's FileStoreId. The success
                                    // email is sent even when DataFileId is null.
                                    var storeId = new Guid(Convert.ToString(isResponse["StoreRefId"]));

                                    logger.LogDebug("DataFileId: {0}", dataFileId);
                                    logger.LogDebug("StoreId: {0}", storeId);
                                    logger.LogDebug("DataFileStatus: {0}", dataFileStatus);
                                    await dataFileService.CompleteTransactionDataFileOperation(new FinxContext { TeamspaceId = jobModel.TeamspaceId, TenantId = jobModel.TenantId }, storeId, dataFileId, dataFileStatus);
                                }
                                sendQueryAutorunEmail(jobModel, "QueryRunSuccessful");
                            }
                        }
                    }
                    else
                    {
                        // With no usable response, or an aborted one, a caller-reported failure
                        // marks the job Error. Only a non-aborted transaction job also marks its
                        // own FileId data file Error.
                        if (!isAutoRunSuccess)
                        {
                            if (!isAbort)
                            {
                                logger.LogDebug("isAutoRunSuccess: {0}", isAutoRunSuccess);
                                jobStatus = JobStatus.Error;
                                logger.LogDebug("JobStatus: {0}", jobStatus);

                                if (product == ProductType.Transaction)
                                {
                                    logger.LogDebug("ProductType: {0}", ProductType.Transaction);
                                    var dataFileId = jobModel.FileId.Value;
                                    logger.LogDebug("DataFileId: {0}", dataFileId);
                                    logger.LogDebug("DataFileStatus: {0}", dataFileStatus);
                                    await this.dataFileService.CompleteTransactionDataFileOperation(new FinxContext { TeamspaceId = jobModel.TeamspaceId, TenantId = jobModel.TenantId }, jobModel.FileStoreId.Value, dataFileId, dataFileStatus);
                                }
                            }

                        }
                    }

                    logger.LogDebug("JobStatus: {0}", jobStatus);
                    logger.LogDebug("About to commit the Transaction");
                    // The computed status is returned with Job_Completed_Successfully even when
                    // that status is Error; the message only means that no exception occurred.
                    if (tran.OwnTransaction) tran.CommitTran();
                    return new JobStatusAndMesage { status = jobStatus, JobMessage = "Job_Completed_Successfully" };
                }
                catch (Exception ex)
                {
                    // Any exception undoes every workflow and data-file change made in this call
                    // when the transaction is owned here, and the job becomes Job_Error.
                    if (tran.OwnTransaction) tran.RollbackTran();
                    logger.LogDebug("Error: {0}", ex.Message);
                    return new JobStatusAndMesage { status = JobStatus.Error, JobMessage = "Job_Error"};
                }
            }
        }

        /// <summary>
        /// Builds and sends the transaction auto-run email to the job's creator. Every failure,
        /// including missing keys and failed lookups, is logged and swallowed, so the email never
        /// changes the job's outcome or the transaction.
        /// </summary>
        private void sendTransactionAutorunEmail(JobModel jobModel, string TemplateName)
        {
            try
            {
                bool genAutorunSuccessEmail = false;
                this.jobAruguments = JsonConvert.DeserializeObject<Dictionary<object, object>>(jobModel.JobData["WFAutoRunData"].ToString());
                var isResponse = JsonConvert.DeserializeObject<Dictionary<string, object>>(jobModel.JobData["AutoRunResponse"].ToString());
                AutoRunStatus autoRunStatus;
                Enum.TryParse(Convert.ToString(isResponse["AutoRunStatus"]), out autoRunStatus);


                // ScriptId and ScriptStoreid are read from the flat auto-run arguments.
                // CheckAttachmentAsync, called without await, returns a bool that decides whether
                // the data file goes with the mail.
                var scriptId = new Guid(Convert.ToString(jobAruguments["ScriptId"]));
                var scriptStoreid = new Guid(Convert.ToString(jobAruguments["ScriptStoreid"]));
                bool checkForAttachments = scriptFileService.CheckAttachmentAsync(finxContext, scriptStoreid, scriptId);

                // The creator's record supplies the recipient address. It is fetched with a
                // blocking wait, as are the assignment and the process definition after it.
                var createdByIdUser = Task.Run(async () => await this.userService.GetById(jobModel.CreatedBy.Value));
                createdByIdUser.Wait();
                ServiceResponse<UserModel> createdByUser = createdByIdUser.Result;
                UserModel createdBy = createdByUser.Result;

                EmailModel finxEmail = new EmailModel();

                logger.LogDebug("About to get Assignment");

                // AssignmentId must have a value. The assignment's WFProcess and its definition
                // feed the ProcessResolver, which resolves workflow-related placeholders.
                var assignmentTask = Task.Run(async () => await this.assignmentService.GetAssignmentByID(jobModel.AssignmentId.Value));
                assignmentTask.Wait();
                var assignment = assignmentTask.Result;
                var processModel = assignment.WFProcess;

                var workflowTask = Task.Run(async () => await this.ProcDefService.GetProcDef(processModel.DefId));
                workflowTask.Wait();
                var workflow = workflowTask.Result;

                logger.LogDebug("About to get Email template");

                // The template is looked up by the caller's name with a fixed locale argument; its
                // Value is the body and its Subject is the subject, both resolved below.
                var appEmailTemplate = finxEmailWrapper.GetTemplate(1033, TemplateName);
                logger.LogDebug(" Email Template" + appEmailTemplate.CodeName);
                var emailBody = appEmailTemplate.Value;
                var emailSubject = appEmailTemplate.Subject;


                var resolve = new Dictionary<string, string>();

                // Placeholder map. [SuccessRows] is TotalRows minus ErrorRows, for example 100 and
                // 7 give 93. Optional keys are added only when present and non-null.
                resolve.Add("[JobApprovalDate]", DateTime.Now.ToString());
                if (autoRunStatus == AutoRunStatus.Failure)
                {
                    // On failure the ErrorMessage key must exist, because the indexer is used
                    // without a ContainsKey check; a missing key drops the email through the outer
                    // catch.
                    if (isResponse["ErrorMessage"] != null)
                    {
                        resolve.Add("[ApprovalError]", isResponse["ErrorMessage"].ToString());
                    }
                }
                resolve.Add("[Runner]", jobModel.RunnerUserName);

                if (isResponse.ContainsKey("TotalRows") && isResponse["TotalRows"] != null)
                {
                    resolve.Add("[TotalRows]", isResponse["TotalRows"].ToString());
                }

                if (isResponse.ContainsKey("TotalRows") && isResponse.ContainsKey("ErrorRows") && isResponse["TotalRows"] != null && isResponse["ErrorRows"] != null)
                {
                    resolve.Add("[SuccessRows]", (Convert.ToInt32(isResponse["TotalRows"]) - Convert.ToInt32(isResponse["ErrorRows"])).ToString());
                }

                if (isResponse.ContainsKey("ErrorRows") && isResponse["ErrorRows"] != null)
                {
                    resolve.Add("[ErrorRows]", isResponse["ErrorRows"].ToString());
                }

                if (isResponse.ContainsKey("DataFileName") && isResponse["DataFileName"] != null)
                {
                    resolve.Add("[Title]", isResponse["DataFileName"].ToString());
                }

                // Both resolvers are registered on the shared wrapper before the body and subject
                // are resolved against them.
                ProcessResolver pr = new ProcessResolver(finxContext, assignment, workflow, filePropertiesService);
                DictionaryResolver dr = new DictionaryResolver(resolve);
                finxEmailWrapper.RegisterMessageResolver(dr);
                finxEmailWrapper.RegisterMessageResolver(pr);
                emailBody = finxEmailWrapper.ResolveMessage(emailBody);
                emailSubject = finxEmailWrapper.ResolveMessage(emailSubject);

                logger.LogDebug("About to read email preference");
                var preference = Task.Run(async () => await this.applicationDefaultsService.GetPreferences(jobModel.TeamspaceId.Value, (byte)ApplicationDefaultCategory.FR, (byte)ScriptInputType.DataFile)).Result;
                // Sending depends on the teamspace preference GenAutorunSuccessEmail. A failed
                // preference read leaves it false, so nothing is sent, and this flag gates the
                // failure and with-errors templates as well as the success one.
                if (preference.ResponseStatus == ResponseStatus.Success)
                {
                    genAutorunSuccessEmail = preference.Result.GenAutorunSuccessEmail;
                }

                logger.LogDebug("Email autorun successs preference" + genAutorunSuccessEmail.ToString());

                // When the script allows attachments, the job's transaction data file is attached
                // by FileId and FileStoreId, both of which must have values.
                if (checkForAttachments && genAutorunSuccessEmail)
                {
                    finxEmail.ToAddresses = new string[] { createdBy.Email.ToString() };
                    finxEmail.Body = emailBody;
                    finxEmail.Subject = emailSubject;

                    finxEmail.EmailType = MelriTro.SharedInfra.Enums.EmailType.AUTORUN;

                    MailAttachment attachment = new MailAttachment();
                    attachment.FileId = jobModel.FileId.Value;
                    attachment.StoreId = jobModel.FileStoreId.Value;
                    attachment.LibraryType = MelriTro.SharedInfra.Constant.LibraryType.Transaction;
                    MailAttachment[] attachments = { attachment };
                    finxEmail.Attachments = attachments;
                    try {
                        // Send errors are caught here so they are logged at this point instead of
                        // reaching the outer handler.
                        finxEmailWrapper.SendEMail(finxEmail, finxContext.TeamspaceId.Value, finxContext.TenantId.Value);
                    } catch (Exception ex)
                    {
                        logger.LogError("Error in sending email", ex);
                    }
                    
                }
                else if (genAutorunSuccessEmail)
                {
                    finxEmail.ToAddresses = new string[] { createdBy.Email.ToString() };
                    finxEmail.Body = emailBody;
                    finxEmail.Subject = emailSubject;

                    finxEmail.EmailType = MelriTro.SharedInfra.Enums.EmailType.AUTORUN;
                    try {
                        finxEmailWrapper.SendEMail(finxEmail, finxContext.TeamspaceId.Value, finxContext.TenantId.Value);
                    } catch (Exception ex)
                    {
                        logger.LogError("Error in sending email", ex);
                    }
                }


                
            }
            catch (Exception ex)
            {
                logger.LogError("Error in sending email", ex);
            }

        }

        /// <summary>
        /// Send Query Autorun Email
        /// </summary>
        /// <param name="jobModel"></param>
        /// <param name="TemplateName"></param>
        private void sendQueryAutorunEmail(JobModel jobModel, string TemplateName)
        {
            try
            {
                int totalRows = 0;
                List<string> ROI = null;
                // Unlike the transaction email, this one is not gated by any preference; it is
                // attempted whenever the steps before it succeed.
                var isResponse = JsonConvert.DeserializeObject<Dictionary<string, object>>(jobModel.JobData["AutoRunResponse"].ToString());

                AutoRunStatus autoRunStatus;
                Enum.TryParse(Convert.ToString(isResponse["AutoRunStatus"]), out autoRunStatus);

                // ROI is a JSON array of XML strings. [TotalRows] adds TotalProcessedSuccess and
                // ErroredRuns over every entry; for example, entries of 40+2 and 10+0 give 52.
                // Each entry needs exactly one of each element, otherwise the outer catch drops
                // the email.
                if (isResponse.ContainsKey("ROI") && isResponse["ROI"] != null) {
                    ROI = JsonConvert.DeserializeObject<List<string>>(isResponse["ROI"].ToString());
                    foreach (string roi in ROI)
                    {
                        XDocument doc = XDocument.Parse(roi);
                        totalRows += (int.Parse(doc.Descendants().Where(x => x.Name == (XName) "TotalProcessedSuccess").SingleOrDefault().Value) + int.Parse(doc.Descendants().Where(x => x.Name == (XName)"ErroredRuns").SingleOrDefault().Value));

                    }
                }

                var appEmailTemplate = finxEmailWrapper.GetTemplate(1033, TemplateName);
                var emailBody = appEmailTemplate.Value;
                var emailSubject = appEmailTemplate.Subject;


                // The creator's user record supplies both the recipient address and the [Runner]
                // value, unlike the transaction email, which uses jobModel.RunnerUserName.
                var createdByid = Task.Run(async () => await this.userService.GetById(jobModel.CreatedBy.Value));
                createdByid.Wait();
                ServiceResponse<UserModel> result = createdByid.Result;
                var createdBy = result.Result;


                var resolve = new Dictionary<string, string>();

                resolve.Add("[JobApprovalDate]", DateTime.Now.ToString());
                if (autoRunStatus == AutoRunStatus.Failure)
                {
                    if (isResponse["ErrorMessage"] != null)
                    {
                        resolve.Add("[ApprovalError]", isResponse["ErrorMessage"].ToString());
                    }
                }


                // The query email needs ScheduleJobDetail in the arguments, which the run-later
                // path provides; its ScriptFileName becomes [QueryTitle].
                this.jobAruguments = JsonConvert.DeserializeObject<Dictionary<object, object>>(jobModel.JobData["WFAutoRunData"].ToString());
                var scheduleJobDetail = JsonConvert.DeserializeObject<ScheduleJobDetail>(jobAruguments["ScheduleJobDetail"].ToString());
                var DataTemplateId = scheduleJobDetail.DataTemplateId;

                // query title for both & title for advance run
                if (DataTemplateId != null || AutoRunStatus.Success == autoRunStatus)  
                {
                    resolve.Add("[Title]", isResponse["DataFileName"].ToString());
                }
                resolve.Add("[TotalRows]", Convert.ToString(totalRows));
                resolve.Add("[QueryTitle]", Convert.ToString(scheduleJobDetail.ScriptFileName));
                resolve.Add("[Runner]", createdBy.UserName);

                // On success the first ROI entry supplies the server, the duration and the run
                // time. Errors in this optional block are ignored, so the email still goes out
                // without those placeholders.
                if (AutoRunStatus.Success == autoRunStatus)
                {
                    try
                    {
                        if (ROI != null)
                        {
                            XDocument doc = XDocument.Parse(ROI[0]);
                            var erpServerNode = doc.Descendants().Where(x => x.Name == (XName)"ErpServer").FirstOrDefault();
                            var timeToExecute = doc.Descendants().Where(x => x.Name == (XName)"TimeToExecute").FirstOrDefault();
                            var runDateTime = doc.Descendants().Where(x => x.Name == (XName)"DateTimeofRun").FirstOrDefault();
                            if (erpServerNode != null)
                            {
                                resolve.Add("[SapSystemId]", erpServerNode.Value.ToString());
                            }
                            if (timeToExecute != null)
                            {
                                resolve.Add("[TimeToExecute]", timeToExecute.Value.ToString());
                            }
                            if (runDateTime != null)
                            {
                                resolve.Add("[AutoRunTime]", Convert.ToDateTime(runDateTime.Value).ToString());
                            }
                        }
                    }
                    catch (Exception) {
                    }
                }

                
                
                

                // Placeholders are resolved in both the body and the subject before the mail is
                // addressed to the creator.
                DictionaryResolver dr = new DictionaryResolver(resolve);
                finxEmailWrapper.RegisterMessageResolver(dr);
                emailBody = finxEmailWrapper.ResolveMessage(emailBody);
                emailSubject = finxEmailWrapper.ResolveMessage(emailSubject);

                EmailModel finxEmail = new EmailModel();
                finxEmail.ToAddresses = new string[] { createdBy.Email.ToString() };
                finxEmail.Body = emailBody;
                finxEmail.EmailType = MelriTro.SharedInfra.Enums.EmailType.AUTORUN;
                finxEmail.Subject = emailSubject;
                try
                {
                    finxEmailWrapper.SendEMail(finxEmail, finxContext.TeamspaceId.Value, finxContext.TenantId.Value);
                } catch (Exception ex)
                {
                    // A send failure is logged at Debug level here, while failures earlier in the
                    // method reach the outer handler and are logged as errors.
                    logger.LogDebug("Error in sending Email", ex);
                }


                
            }
            catch (Exception ex)
            {
                logger.LogError("error in sending email", ex);
            }
        }

        /// <summary>
        /// ReScheduleJob method to be called if any error in sending Job To IS
        /// </summary>
        /// <param name="attempts"></param>
        /// <param name="retries"></param>
        /// <param name="reschedule"></param>
        /// <param name="jobData"></param>
        /// <param name="JobId"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private JobResponse ReScheduleJob(int attempts, int retries, DateTime reschedule, Dictionary<object, object> jobData, Guid JobId, string error, JobModel jobModel)
        {
            // Increments the attempt count inside the argument dictionary and returns a Waiting
            // response flagged IsReshedule, with the given time and message. Retries is only
            // logged here; the decision to retry was made by the caller.
            logger.LogDebug("Entering ReScheduleJob");
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("About to reschedule the job");
                logger.LogDebug("Attempts: {0}", attempts);
                logger.LogDebug("Retries: {0}", retries);
            }
            // Run passes its jobAruguments here, so the count rises in that same dictionary; for
            // example, Attempts 2 becomes 3.
            jobData["Attempts"] = attempts = attempts + 1;
            // The WFAutoRunData entry is replaced with the updated dictionary object, so the
            // returned JobData carries the new attempt count into the next run.
            jobModel.JobData["WFAutoRunData"] = jobData;
            logger.LogDebug("Completed ReScheduleJob");
            return new JobResponse { JobId = JobId, status = JobStatus.Waiting, JobData = jobModel.JobData, IsReshedule = true, JobMessage = error, RescheduleTime = reschedule };
        }
    }
}
