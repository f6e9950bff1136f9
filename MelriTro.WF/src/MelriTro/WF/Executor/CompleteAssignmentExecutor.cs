/*
 * Runs a scheduled job that completes a workflow assignment with an Approved decision. Run reads
 * the library type from JSON arguments in the job data, copies the job's tenant, teamspace and
 * creator onto the shared context, and opens a workflow context from it. A job without an
 * assignment id stops there and reports success. Otherwise the process for the assignment gets
 * variables and disposition implementations, default context implementations are registered, and
 * the process handler completes the assignment. The callback entry point is not supported.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.Workflow;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static System.Enum;

namespace MelriTro.WF.Executor
{
    public class CompleteAssignmentExecutor : IJob
    {
        private readonly ILogger<CompleteAssignmentExecutor> logger = null;
        private readonly IProcessHandler processHandler;
        private readonly IUserService userService;
        private readonly ILoggerFactory loggerFactory;
        private readonly FinxContext finxContext;
        private readonly WFContextHelper wfContextHelper = null;
        private readonly IFilePropertiesService filePropertiesService;
        private readonly IProcessService processService;
        /// <summary>
        /// Replaced on each Run by the dictionary parsed from the job's JSON arguments; only its
        /// LibraryType entry is read.
        /// </summary>
        private Dictionary<object, object> jobAruguments = new Dictionary<object, object>();
        private Dictionary<object, object> jobdata = new Dictionary<object, object>();

        public CompleteAssignmentExecutor(
            ILoggerFactory loggerFactory,
            IUserService userService,
            FinxContext finxContext,
            IFilePropertiesService filePropertiesService,
            WFContextHelper wfContextHelper,
            IProcessService processService,
            IProcessHandler processHandle
            )
        {
            this.logger = new Logger<CompleteAssignmentExecutor>(loggerFactory);
            this.userService = userService;
            this.loggerFactory = loggerFactory;
            this.finxContext = finxContext;
            this.filePropertiesService = filePropertiesService;
            this.wfContextHelper = wfContextHelper;
            this.processService = processService;
            this.processHandler = processHandle;
        }
        public Task<JobResponse> JobCallBack(JobModel jobModel)
        {
            // A caller that invokes the callback on this job gets NotSupportedException instead of
            // a response.
            throw new NotSupportedException();
        }

        /// <summary>
        /// JobData must be a Dictionary&lt;object, object&gt; with a CompleteAssignmentExecutorData
        /// entry whose string form is a JSON object. Otherwise the cast, the lookup or the
        /// deserialization throws before any work is done.
        /// </summary>
        public async Task<JobResponse> Run(JobModel jobModel)
        {
            //Setting the variables for the job.
            this.jobAruguments = JsonConvert.DeserializeObject<Dictionary<object, object>>(((Dictionary<object, object>)jobModel.JobData)["CompleteAssignmentExecutorData"].ToString());
            //Get Library type.
            LibraryType libraryType;
            // The bool result is ignored, so an unparseable value leaves libraryType at
            // default(LibraryType). A missing LibraryType key throws KeyNotFoundException.
            TryParse(Convert.ToString(this.jobAruguments["LibraryType"]), out libraryType);

            // setting variable impl.
            this.logger.LogInformation("About to set the variables implementation.");
            // These must be set before GetOpenContext and the variables implementation receive
            // this context; the job's creator acts as the logged-in user.
            this.finxContext.TenantId = jobModel.TenantId;
            this.finxContext.TeamspaceId = jobModel.TeamspaceId;
            this.finxContext.LoggedInUserId = jobModel.CreatedBy;
            WFContext theContext = this.wfContextHelper.GetOpenContext(this.finxContext);
            // The workflow context is already open here, but no process is loaded; the job still
            // reports success.
            if ((jobModel.AssignmentId == null) || (jobModel.AssignmentId == Guid.Empty))
            {
                return new JobResponse()
                {
                    JobId = jobModel.JobId,
                    status = (JobStatus)1,
                    JobData = (Dictionary<object, object>)jobModel.JobData,
                    JobMessage = "Job_Completed_Successfully"
                };
            }
            // Each nullable id on the job is cast to Guid, so a missing teamspace, tenant, file
            // or file store id throws here.
            IWFVariables theVariables = new VariablesFRImpl((Guid)jobModel.TeamspaceId, (Guid)jobModel.TenantId, (Guid)jobModel.FileId, (Guid)jobModel.FileStoreId,
                theContext, this.filePropertiesService, libraryType, this.finxContext, this.userService, new Logger<VariablesFRImpl>(this.loggerFactory));
            // The loaded process receives the variables and disposition implementations set below;
            // CompleteAssignment is later called with the assignment id, not this object.
            WFProcessModel theProcess = await this.processService.GetProcessByAssignmentId((Guid)jobModel.AssignmentId);
            theProcess.IVariablesImpl = theVariables;
            this.logger.LogInformation("Set the variables implementation.");

            // Disposition impl
            this.logger.LogInformation("About to set the disposition impl.");
            theProcess.IDispositionImpl = new DispositionImpl(2, new Logger<DispositionImpl>(this.loggerFactory));
            this.logger.LogInformation("Set the disposition impl.");

            // xml source
            this.logger.LogInformation("About to set the XML source.");
            this.logger.LogInformation("Set the XML source.");

            // Finx context implementations.
            SVUtility.AddDefaultContextImplementations(theContext);

            if ((jobModel.AssignmentId != null) && (jobModel.AssignmentId != Guid.Empty))
            {
                this.logger.LogDebug("AssignmentId is not null");
                this.logger.LogDebug("AssignmentId {0}", jobModel.AssignmentId);

                Decision decision = Decision.Approved;
                // The decision is always Approved, the job's comments are passed through, and the
                // last argument is null.
                await processHandler.CompleteAssignment((Guid)jobModel.AssignmentId, decision, jobModel.Comments, null);
            }
            // Uses the same status and message as the early return, so the response does not show
            // whether an assignment was completed.
            return new JobResponse()
            {
                JobId = jobModel.JobId,
                status = (JobStatus)1,
                JobData = (Dictionary<object, object>)jobModel.JobData,
                JobMessage = "Job_Completed_Successfully"
            };

        }
    }
}
