/*
 * Turns incoming job details into stored job records and queue messages, records job progress as
 * workers report back, and carries abort requests to workers or the scheduler. AddTask validates a
 * job and gathers SAP connection, credential, policy and license data, plus system usage and
 * authorization settings for query jobs. It feeds these to the shared DataPreparator singleton,
 * then saves the prepared job through the repository and sends it as a serialized JobDetail queue
 * message; reference data jobs skip the gathering and go through AddReferenceDataTask. UpdateTask
 * writes the reported state onto the stored job and, for finished or aborted jobs, passes run
 * results to the data file service and the scheduler. AbortTask flags every stored job of a
 * process, then either messages the worker running it or reports the abort straight to the
 * scheduler.
 */
namespace Talberen.IntSvr.Server.Services
{
    using AutoMapper;
    using MelriTro.DAL;
    using MelriTro.DAL.Entities.IS;
    using MelriTro.DAL.IRepositories;
    using MelriTro.FR.Constant;
    using MelriTro.QMS;
    using MelriTro.QMS.QueueContracts;
    using MelriTro.SharedInfra;
    using MelriTro.SharedInfra.Enums;
    using MelriTro.SharedInfra.IServices;
    using MelriTro.SharedInfra.IServices.FR;
    using MelriTro.SharedInfra.IServices.IS;
    using MelriTro.SharedInfra.Models;
    using MelriTro.SharedInfra.Models.IS;
    using MelriTro.SharedInfra.Scheduler;
    using Talberen.IntSvr.Business.DataPreparator;
    using Talberen.IntSvr.Business.Validator;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using System.Xml.Linq;

    /// <summary>
    /// Service to handle integration server.
    /// </summary>
    public class IntegrationServerService : IIntegrationServerService
    {
        readonly IJobDetailRepository jobDetailRepository = null;
        readonly IFinxQueueSender<QueueMessage> sender = null;
        /// <summary>
        /// Supplies TeamspaceId and TenantId to every path; both are read through .Value, so they
        /// must be set before any method here runs.
        /// </summary>
        readonly FinxContext finxContext = null;
        private IPolicyService policyService = null;
        private IUserService userService = null;
        private ISAPService sapService = null;
        private ISAPCredentialsService sapCredsService = null;
        private ILicenseService licenseService = null;
        private IInfraService infraService = null;
        readonly IApplicationDefaultsService applicationDefaultsService = null;
        readonly ISolutionService solutionService = null;
        readonly INewDataItemService dataFileService = null;
        readonly IConnectionsService connectionsService = null;
        /// <summary>
        /// Receives each job's run results under the event name AutoRunResponse, from both
        /// UpdateTask and AbortTask.
        /// </summary>
        readonly ISchedulerManager schedulerManager;
        /// <summary>
        /// Used only by AbortTask to turn a process id into its scheduler jobs.
        /// </summary>
        readonly ISchedulerService schedulerService; 
        ILogger<IntegrationServerService> logger = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="IntegrationServerService" /> class.
        /// </summary>
        public IntegrationServerService(IJobDetailRepository jobdetailRepository, IPolicyService policyService, IUserService userService, ISAPService sapService, IFinxQueueSender<QueueMessage> sender, FinxContext finxContext, ISAPCredentialsService sapCredsService, IApplicationDefaultsService applicationDefaultsService, ISolutionService solutionService, ILicenseService licenseService, INewDataItemService dataFileService, IConnectionsService connService, ISchedulerManager schedulerManager, ISchedulerService schedulerService, ILogger<IntegrationServerService> loggerFactory, IInfraService infraService)
        {
            // Each injected dependency is stored as is; the parameter named loggerFactory is
            // already the typed logger.
            this.jobDetailRepository = jobdetailRepository;
            this.userService = userService;
            this.policyService = policyService;
            this.sapService = sapService;
            this.sapCredsService = sapCredsService;
            this.sender = sender;
            this.applicationDefaultsService = applicationDefaultsService;
            this.solutionService = solutionService;
            this.dataFileService = dataFileService;
            this.finxContext = finxContext;
            this.schedulerManager = schedulerManager;
            this.licenseService = licenseService;
            this.schedulerService = schedulerService;
            this.connectionsService = connService;
            this.logger = loggerFactory;
            this.infraService = infraService;
        }

        /// <summary>
        /// Saves and queues a reference data job without gathering any per-job data. It reads
        /// whatever ExecutionInfo and ServerParams the DataPreparator singleton holds at that
        /// moment, because this method does not call PrepareServerParams itself.
        /// </summary>
        public async Task<MelriTro.SharedInfra.ServiceResponse<bool>> AddReferenceDataTask(JobDetail jobDetail)
        {
            MelriTro.SharedInfra.ServiceResponse<bool> serviceResponse = new MelriTro.SharedInfra.ServiceResponse<bool>();
            serviceResponse.Result = false;
            try
            {
                // Builds the worker-side job entity from the request, the singleton's prepared
                // data and the context ids.
                var wJobEntity = AutoRunData.PrepareJobData(jobDetail, DataPreparator.Instance.ExecutionInfo, finxContext.TeamspaceId.Value, finxContext.TenantId.Value, DataPreparator.Instance.ServerParams);
                var job_Dal = ISMap.mapper.Map<Core.ServerHelper.JobDetail, IS_JobDetail>(wJobEntity);
                // The entity returned by Add replaces the mapped one, and saving happens before
                // the send, so the stored row exists when the message is queued; if saving throws,
                // no message is sent.
                job_Dal = jobDetailRepository.Add(job_Dal);
                await jobDetailRepository.SaveChangesAsync();
                // Push job in to the queue
                QueueMessage qmsg = new QueueMessage();
                // The message carries the whole worker-side entity as JSON under the key
                // JobDetail, not the DAL entity.
                qmsg.MessageProperties.Add("JobDetail", JsonConvert.SerializeObject(wJobEntity));
                this.sender.Send(MessageType.SchedulerPoison, qmsg);
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                serviceResponse.Result = true;
            }
            catch (FinxException fex)
            {
                // Each error inside the FinxException becomes its own error entry with status
                // Fail, and the method returns without logging Exiting.
                foreach(var error in fex.Errors)
                {
                    serviceResponse.AddError(error.ErrorCode, error.Message).ResponseStatus = ResponseStatus.Fail;
                }
                return serviceResponse;
            }
            catch (Exception ex)
            {
                // Any other exception collapses into a single Error_While_Adding_Job entry holding
                // the exception message; Result stays false.
                serviceResponse.AddError("Error_While_Adding_Job", ex.Message).ResponseStatus = ResponseStatus.Fail;
            }
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Entry point for new jobs; Result is true only after the job has been saved and queued. A
        /// job that fails AutoRunJobValidator returns ValidationFailed before any service is
        /// called.
        /// </summary>
        public async Task<MelriTro.SharedInfra.ServiceResponse<bool>> AddTask(JobDetail jobDetail)
        {
            logger.LogDebug("Entering");
            MelriTro.SharedInfra.ServiceResponse<bool> serviceResponse = new MelriTro.SharedInfra.ServiceResponse<bool>();
            serviceResponse.Result = false;

            var validateData = new AutoRunJobValidator().Validate(jobDetail);
            if(!validateData.IsValid)
            {
                logger.LogError("Validation failed for job detail : Error Code : "+ validateData.ErrorCode+" Error Message : "+ validateData.ErrorMessage);
                serviceResponse.AddError(validateData.ErrorCode, validateData.ErrorMessage).ResponseStatus = ResponseStatus.ValidationFailed;
                return serviceResponse;
            }
            // Policy type is 1 for every product except Query, which uses 2; the value is used
            // only for GetPoliciesForUser.
            byte policyType = 1;
            if(jobDetail.ProductType == ProductType.Query)
            {
                policyType = 2;
            }
            if (jobDetail.ProductType == ProductType.ReferenceData)
            {
                // The reference data response replaces the one built here and is returned
                // unchanged.
                serviceResponse = await AddReferenceDataTask(jobDetail);
            }
            else
            {
                logger.LogInformation("Setting policy type as :" + policyType.ToString());
                // SapConnectionName must be non-null because it is trimmed here; the credential
                // and policy lookups below receive it untrimmed.
                var sapData = await this.sapService.GetByConnectionNameSAPRunner(jobDetail.SapConnectionName.Trim(), finxContext.TeamspaceId.Value);
                logger.LogDebug("fetched sapdata for connection name : " + jobDetail.SapConnectionName);
                var sapCredsData = await this.sapCredsService.GetCredsByUserID(jobDetail.RunnerId, jobDetail.SapConnectionName);
                logger.LogDebug("fetched sapCredsData for RunnerId : " + jobDetail.RunnerId.ToString());
                // The same lookup with a null connection name returns the runner's credentials
                // that are passed on as Windows credentials.
                var windowsCreds = await this.sapCredsService.GetCredsByUserID(jobDetail.RunnerId, null);
                logger.LogDebug("fetched windowsCreds for RunnerId : " + jobDetail.RunnerId.ToString());
                var policyResponse = await policyService.GetPoliciesForUser(finxContext.TeamspaceId.Value, jobDetail.RunnerId, policyType, jobDetail.SapConnectionName);
                logger.LogDebug("fetched policyData for RunnerId : " + jobDetail.RunnerId.ToString());
                logger.LogDebug("fetched policyData for TeamspaceId : " + finxContext.TeamspaceId.Value.ToString());

                // The license data for the runner is passed into PrepareServerParams; like the
                // other responses, only its Result is used and its status is not checked.
                var licenseServiceResponse = await licenseService.MyLicenseInfo(jobDetail.RunnerId);
                logger.LogDebug("fetched licenseData for RunnerId : " + jobDetail.RunnerId.ToString());

                // Both stay null for non-query jobs and are passed to PrepareServerParams as null.
                XElement sulElement = null;
                string authDataXml = null;
                if (jobDetail.ProductType == ProductType.Query)
                {
                    logger.LogDebug("Product for autorun is query ");
                    // The teamspace default keyed systemusage holds XML that lists the defined
                    // usage levels.
                    var systemUsageLevel = await this.applicationDefaultsService.GetTeamSpaceDefaultByKey(finxContext.TeamspaceId.Value, (byte)0, (byte)3, "systemusage");
                    // This parse runs outside the try block below, so malformed run info XML
                    // throws to the caller instead of becoming an error response.
                    var runInfo = XElement.Parse(jobDetail.RunInfoXML);
                    var sulEl = runInfo.Elements().Where(x => x.Name == "SystemUsageLevel");
                    // The first direct child named SystemUsageLevel supplies the level name to
                    // match; with no such child the job is rejected as ValidationFailed.
                    string scriptSUL = "Low";
                    if (sulEl != null && sulEl.Count() > 0)
                    {
                        scriptSUL = sulEl.ElementAt(0).Value;
                        logger.LogInformation("System usage level in runinfoxml is : " + scriptSUL);
                    }
                    else
                    {
                        logger.LogError("System usage level is not present runinfoxml");
                        serviceResponse.AddError("System_Usage_Level_Not_Defined", "Query script cannot run without System usage Level information").ResponseStatus = ResponseStatus.ValidationFailed;
                        return serviceResponse;
                    }
                    // The first Name element anywhere under the root's children whose text equals
                    // the script level, for example Low, is found, and its parent becomes the
                    // level element passed on.
                    var systemUsageDoc = XDocument.Parse(systemUsageLevel.Result.KeyValue);
                    if (systemUsageDoc.Root != null && systemUsageDoc.Root.Elements().Count() > 0)
                        sulElement = systemUsageDoc.Root.Elements().Descendants().Where(x => x.Name == "Name" && x.Value == scriptSUL).First().Parent;

                    // The level element stays null when the defaults document has no root
                    // children, which is reported as NoRecordsFound.
                    if (sulElement == null)
                    {
                        serviceResponse.AddError("System_Usage_Level_Not_Defined", "No System Usage Defined in system").ResponseStatus = ResponseStatus.NoRecordsFound;
                        return serviceResponse;
                    }

                    // The authorizationfields default is passed on as raw XML text without being
                    // parsed here.
                    var authData = await this.applicationDefaultsService.GetTeamSpaceDefaultByKey(finxContext.TeamspaceId.Value, (byte)0, (byte)3, "authorizationfields");
                    logger.LogDebug("fetched authData for TeamspaceId : " + finxContext.TeamspaceId.Value.ToString());
                    authDataXml = authData.Result.KeyValue;

                    //fetch sql connection details from connection name stored in job's run info XML
                    if (runInfo.Elements("DataSourceConnectionDetails").Any())
                    {
                        logger.LogDebug("Entering section if job contains SQL connection Details");
                        // Takes the first DataSourceConnectionDetails block and its first
                        // ConnectionDoc child, whose ConnectionName names a stored connection.
                        var DataSourceDoc = runInfo.Elements().Where(x => x.Name == "DataSourceConnectionDetails").FirstOrDefault();
                        var ConnectionDoc = DataSourceDoc.Elements("ConnectionDoc").FirstOrDefault();
                        if (ConnectionDoc.Elements("ConnectionName").Any())
                        {
                            string connectionName = ConnectionDoc.Elements("ConnectionName").FirstOrDefault().Value.ToString();
                            logger.LogDebug("fetching SQLConnection details for connection name  : " + connectionName);
                            // Current connection details are fetched by name so the run info
                            // carries stored values; when none are found, the run info is left
                            // unchanged.
                            var connectionData = await this.connectionsService.GetConnectionDetails(connectionName);
                            if (connectionData != null)
                            {
                                logger.LogDebug("Refreshing the run info xml sql connection details");
                                // Values go into the first child of the block; SetElementValue
                                // adds each element if it is missing and replaces it otherwise.
                                var xConnDetails = DataSourceDoc.Elements().FirstOrDefault();
                                xConnDetails.SetElementValue("Server", connectionData.ServerName);
                                xConnDetails.SetElementValue("Catalog", connectionData.DatabaseName);
                                xConnDetails.SetElementValue("IsWindowsAuth", connectionData.AuthenticationType != 1);
                                string UserName = (connectionData.AuthenticationType == 1) ? connectionData.Username : connectionData.Domain + "\\" + connectionData.Username;
                                xConnDetails.SetElementValue("Password", connectionData.Password);
                                xConnDetails.SetElementValue("Username", UserName);
                                logger.LogDebug("Updating job detail run info details after refreshing sql connection details");
                                // Writing the refreshed XML back is what lets PrepareServerParams
                                // and PrepareJobData see the updated connection details.
                                jobDetail.RunInfoXML = runInfo.ToString();
                            }
                        }
                    }
                }

                try
                {
                    // Fills the singleton's ExecutionInfo and ServerParams, which PrepareJobData
                    // reads on the next line, so these two calls must stay in this order.
                    DataPreparator.Instance.PrepareServerParams(policyResponse.Result, sulElement, jobDetail.RunnerFullName, sapData.Result, sapCredsData.Result, licenseServiceResponse.Result, jobDetail.RunInfoXML, authDataXml, finxContext.TeamspaceId.Value, windowsCreds.Result, jobDetail.Validate);
                    var wJobEntity = AutoRunData.PrepareJobData(jobDetail, DataPreparator.Instance.ExecutionInfo, finxContext.TeamspaceId.Value, finxContext.TenantId.Value, DataPreparator.Instance.ServerParams);
                    // From here on the steps match AddReferenceDataTask: map, save, then queue.
                    var job_Dal =  ISMap.mapper.Map<Core.ServerHelper.JobDetail, IS_JobDetail>(wJobEntity);
                    job_Dal = jobDetailRepository.Add(job_Dal);
                    await jobDetailRepository.SaveChangesAsync();

                    // Push job in to the queue
                    QueueMessage qmsg = new QueueMessage();
                    qmsg.MessageProperties.Add("JobDetail", JsonConvert.SerializeObject(wJobEntity));
                    this.sender.Send(MessageType.SchedulerPoison, qmsg);
                    serviceResponse.ResponseStatus = ResponseStatus.Success;
                    serviceResponse.Result = true;
                }
                catch (FinxException fex)
                {
                    foreach (var error in fex.Errors)
                    {
                        serviceResponse.AddError(error.ErrorCode, error.Message).ResponseStatus = ResponseStatus.Fail;
                    }
                    return serviceResponse;
                }
                catch (Exception ex)
                {
                    serviceResponse.AddError("Error_While_Adding_Job", ex.Message).ResponseStatus = ResponseStatus.Fail;
                }
                logger.LogDebug("Exiting");
            }

            return serviceResponse;
        }

        /// <summary>
        /// Method to update task
        /// </summary>
        /// <param name="jobData">Job Data</param>
        /// <returns>Returns true/false</returns>
        public async Task<MelriTro.SharedInfra.ServiceResponse<bool>> UpdateTask(UpdateServerTaskData jobData)
        {
            logger.LogDebug("Entering");
            MelriTro.SharedInfra.ServiceResponse<bool> response = new MelriTro.SharedInfra.ServiceResponse<bool>();
            // Result starts true and is set false only when the stored job is flagged aborted
            // while the report says Processing.
            bool result = true;

            if (jobData != null)
            {
                logger.LogDebug("JobID: {0}", jobData.JobID);
                // The stored row must exist; otherwise the caller gets No_Job_ID with
                // NoRecordsFound.
                var jobDal = this.jobDetailRepository.GetJobDetail(jobData.JobID);
                if (jobDal == null)
                {
                    logger.LogError("No Job ID Exists in DB :");
                    response.AddError("No_Job_ID", "No Job ID Exists in DB").ResponseStatus = ResponseStatus.NoRecordsFound;
                    return response;
                }

                if (!string.IsNullOrEmpty(jobData.WorkerId))
                {
                    logger.LogDebug("Job is picked by worker name :" + jobData.WorkerId);
                    // WorkerId must be GUID text, or Guid.Parse throws FormatException before any
                    // state is saved.
                    jobDal.WorkerId = Guid.Parse(jobData.WorkerId);
                }

                logger.LogDebug("jobData is not null");

                // The reported state is saved before results are handled, so a failure further on
                // does not undo the state change.
                jobDal.CurrentState = (byte)jobData.JobStatus;
                this.jobDetailRepository.Update(jobDal);
                logger.LogDebug("jobstatus: {0}", jobData.JobStatus);
                await this.jobDetailRepository.SaveChangesAsync();

                // Result handling runs only for Finished reports that carry at least one run
                // result.
                if (jobData.JobStatus == EnumJobStatus.Finished && jobData.RunResult != null && jobData.RunResult.Count > 0)
                {
                    // new Guid() is Guid.Empty, which is what gets passed on when DataFileId or
                    // StoreRefId is absent.
                    Guid dataFileID = new Guid();
                    Guid storeRefId = new Guid();
                    string autoRunMessage = string.Empty;
                    string errorCode = string.Empty;
                    Dictionary<string, string> metaData = new Dictionary<string, string>();
                    // Keys are matched exactly, entries with null values are skipped and unknown
                    // keys are ignored; DataFileId and StoreRefId must be GUID text.
                    foreach (var item in jobData.RunResult)
                    {
                        if (item.Value != null)
                        {
                            switch (item.Key)
                            {
                                case "DataFileId":
                                    dataFileID = Guid.Parse(item.Value.ToString());
                                    break;
                                case "StoreRefId":
                                    storeRefId = Guid.Parse(item.Value.ToString());
                                    break;
                                case "AutoRunStatus":
                                    logger.LogInformation("AutoRunStatus: {0}", item.Value.ToString());
                                    metaData.Add("AutoRunStatus", item.Value.ToString());
                                    break;
                                case "AutoRunMessage":
                                    logger.LogInformation("AutoRunMessage: {0}", item.Value.ToString());
                                    autoRunMessage = item.Value.ToString();
                                    break;
                                case "TotalRows":
                                    metaData.Add("TotalRows", item.Value.ToString());
                                    break;
                                case "ErrorRows":
                                    metaData.Add("ErrorRows", item.Value.ToString());
                                    break;
                                case "ErrorCode":
                                    logger.LogInformation("ErrorCode: {0}", item.Value.ToString());
                                    errorCode = item.Value.ToString();
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(autoRunMessage))
                    {
                        // The stored message is prefixed with the error code, for example code E1
                        // and message failed give E1:failed, and with no code it becomes :failed.
                        metaData.Add("AutoRunMessage", errorCode + ":" + autoRunMessage);
                    }

                    // When AbortTask has flagged the job, its abort details are added to the run
                    // results before they go to the scheduler.
                    if (jobDal.IsAborted == 1)
                    {
                        jobData.RunResult.Add("IsAborted", true);
                        jobData.RunResult.Add("RequestStatus", jobDal.SubStatus);
                        jobData.RunResult.Add("RequestMessage", jobDal.Note);
                    }
                    logger.LogDebug("About to invoke UpdateTaskDataFileMetadata");
                    // Task.Run with .Result blocks this call until the metadata update finishes.
                    var newItemResult = Task.Run(() => dataFileService.UpdateTaskDataFileMetadata(storeRefId, dataFileID, metaData, true)).Result;
                    logger.LogDebug("About to invoke SchedulerInvoke");
                    // The scheduler receives the job id and the full run results under the event
                    // AutoRunResponse, again blocking until it answers.
                    var scheduleInvokeResult= Task.Run(() =>  schedulerManager.SchedulerInvoke(jobData.JobID, "AutoRunResponse", jobData.RunResult)).Result;

                    if (scheduleInvokeResult)
                    {
                        result = true;
                    }
                }

                // Aborted reports always reach the scheduler, even with no run results, since an
                // empty dictionary is created when none came in.
                if (jobData.JobStatus == EnumJobStatus.Aborted)
                {
                    if (jobData.RunResult == null)
                    {
                        jobData.RunResult = new Dictionary<string, object>();
                    }
                    // Abort details come from the stored row, where AbortTask set SubStatus and
                    // Note.
                    jobData.RunResult.Add("IsAborted", true);
                    jobData.RunResult.Add("RequestStatus", jobDal.SubStatus);
                    jobData.RunResult.Add("RequestMessage", jobDal.Note);

                    var scheduleInvokeResult = Task.Run(() => schedulerManager.SchedulerInvoke(jobData.JobID, "AutoRunResponse", jobData.RunResult)).Result;

                    if (scheduleInvokeResult)
                    {
                        result = true;
                    }
                }

                // This is the only case that returns Result false while still reporting Success.
                if (jobDal.IsAborted == 1 && jobData.JobStatus == EnumJobStatus.Processing)
                {
                    result = false;
                }

                response.Result = result;
                response.ResponseStatus = ResponseStatus.Success;
                jobDal = null;

            }
            else
            {
                // A null request gets the same No_Job_ID error as a missing row.
                logger.LogError("No Job ID Exists in DB :");
                response.AddError("No_Job_ID", "No Job ID Exists in DB").ResponseStatus = ResponseStatus.NoRecordsFound;
            }

            logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Flags every stored job of the given process for abort; Result is true once at least one
        /// stored job has been flagged.
        /// </summary>
        public async Task<MelriTro.SharedInfra.ServiceResponse<bool>> AbortTask(Guid processId, string Note, byte ProcessActions)
        {
             MelriTro.SharedInfra.ServiceResponse<bool> abortRequested = new ServiceResponse<bool> ();
            abortRequested.Result = false;
            // Blocks on the scheduler service and unwraps both the task and the service response;
            // the list it returns must not be null.
            List<MelriTro.DAL.Entities.SchedulerJobDetails> schedulerJobDetails = this.schedulerService.GetJobsFromProcessId(processId).Result.Result;
           
            foreach (MelriTro.DAL.Entities.SchedulerJobDetails schedulerJob in schedulerJobDetails)
            {
                // Scheduler job ids double as stored job ids; scheduler jobs with no stored row
                // are skipped.
                IS_JobDetail _jobDal = await jobDetailRepository.GetSingle(x=>x.Id == schedulerJob.ID);
                var jobDal = _jobDal;
                if (jobDal != null)
                {
                    // IsAborted, SubStatus and Note are saved first because UpdateTask later reads
                    // them from the stored row.
                    jobDal.IsAborted = 1;
                    jobDal.SubStatus = ProcessActions;
                    jobDal.Note = Note;
                    jobDetailRepository.SaveChanges();
                    abortRequested.Result = true;
                    // A job in state 2 with a recorded worker gets an abort message on that
                    // worker's queue; a job in any other state is reported to the scheduler at
                    // once.
                    if (jobDal.CurrentState == 2)
                    {
                        if (jobDal.WorkerId != Guid.Empty && !string.IsNullOrEmpty(jobDal.WorkerId.ToString()))
                        {
                            // Push job to worker
                            QueueMessage qmsg = new QueueMessage();
                            var wJobEntity = new Core.ServerHelper.JobDetail();
                            wJobEntity.JobId = schedulerJob.ID.ToString();
                            logger.LogDebug("Sending job to abort to worker");
                            // The abort message carries only the job id, under the key AbortJob.
                            qmsg.MessageProperties.Add("AbortJob", wJobEntity.JobId);
                            // The worker's service details are looked up by its id, and
                            // ServiceData1 from them is used as the queue destination.
                            var workerObj = Task.Run(async () => await this.infraService.GetServiceDetailsById(jobDal.WorkerId)).Result;
                            if (workerObj != null)
                                this.sender.Send(MessageType.WorkerQueue, workerObj.Result.ServiceData1, qmsg);
                        }
                    }
                    else
                    {
                        // Builds the same abort keys UpdateTask adds, plus zero row counts and
                        // status 0, so the scheduler gets a complete result for a job not in state
                        // 2.
                        Dictionary<string, object> RunResult = new Dictionary<string, object>();
                        RunResult.Add("IsAborted", true);
                        RunResult.Add("RequestStatus", jobDal.SubStatus);
                        RunResult.Add("RequestMessage", jobDal.Note);
                        RunResult.Add("TotalRows", 0);
                        RunResult.Add("ErrorRows", 0);
                        RunResult.Add("AutoRunStatus", 0);

                        var scheduleInvokeResult = Task.Run(async () => await this.schedulerManager.SchedulerInvoke(jobDal.Id, "AutoRunResponse", RunResult)).Result;
                    }
                }
            }
            return abortRequested;
        }

    }
}
