/*
 * Runs the workflow step that calls the UpdateDueDate plug-in for a process, then completes the
 * waiting assignment when pluginSync is false. Run first puts its user, process and assignment
 * services on the shared PluginCommon and IWFPluginFactory, sets tenant, teamspace and user on
 * FinxContext, and decodes the WFUpdateDueDateData job entry. It loads the process and its
 * definition to find the activity whose InternalTag matches the job's Tag. It copies that
 * activity's PluginMode into pluginCommon.pluginSync and runs the plug-in through ExecutorCommon.
 * Completion happens in a transaction that this code commits or rolls back only when it owns it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using MelriTro.Plugins.PluginHelper;
using System.Data.Entity;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models.IS;
using MelriTro.SharedInfra.Scheduler;
using System.Threading.Tasks;
using MelriTro.Workflow.Interfaces;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;
using Newtonsoft.Json;
using MelriTro.SVRemotable;
using System.Data;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra.Services;
using System.Web;
using MelriTro.SharedInfra;
using System.Linq;
using System.Net.Http;
using MelriTro.WF.Interfaces;

namespace MelriTro.WF.Executor
{
    public class UpdateDueDateExecutor : ExecutorCommon, IJob
    {
        private readonly IAssignmentService assignmentservice;
        private readonly FinxContext finxContext;
        private readonly IProcessService processService;
        private readonly IWFPluginFactory wFPluginFactory;
        private readonly IProcessHandler processHandler;
        private readonly IUserService userService;
        private readonly IProcDefService procDefService;
        private Dictionary<object, object> jobAruguments = new Dictionary<object, object>();
        private Dictionary<object, object> jobdata = new Dictionary<object, object>();
        private ILoggerFactory loggerFactory = null;
        private PluginCommon pluginCommon = null;
        private readonly ILogger<UpdateDueDateExecutor> logger = null;
        /// <summary>
        /// PluginCommon is stored here but receives its service references only when Run executes.
        /// </summary>
        public UpdateDueDateExecutor(ILoggerFactory loggerFactory, PluginCommon pluginCommon, FinxContext finxContext,
            IProcessService processService, IWFPluginFactory wFPluginFactory, IProcessHandler processHandler,
            IUserService userService, IAssignmentService assignmentservice, IProcDefService procDefService) : base(wFPluginFactory, loggerFactory)
        {
            this.loggerFactory = loggerFactory;
            this.pluginCommon = pluginCommon;
            logger = new Logger<UpdateDueDateExecutor>(loggerFactory);
            this.finxContext = finxContext;
            this.processService = processService;
            this.wFPluginFactory = wFPluginFactory;
            this.processHandler = processHandler;
            this.userService = userService;
            this.assignmentservice = assignmentservice;
            this.procDefService = procDefService; 
        }
        public async Task<JobResponse> Run(JobModel jobModel)
        {
            try
            {
                // These assignments run on every job and replace whatever services an earlier job
                // left on the shared PluginCommon and plug-in factory.
                pluginCommon.userService = userService;
                pluginCommon.processService = processService;
                pluginCommon.assignmentservice = assignmentservice;
                wFPluginFactory.assignmentservice = assignmentservice;
                wFPluginFactory.processService = processService;
                logger.LogDebug("Entering Run UpdateDueDate");
                finxContext.TenantId = jobModel.TenantId;
                finxContext.TeamspaceId = jobModel.TeamspaceId;
                finxContext.LoggedInUserId = jobModel.CreatedBy;
                JobDetail jobDetails = new JobDetail();

                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("TenantId: {0}", tenantId);
                    logger.LogDebug("TeamSpaceId: {0}", teamSpaceId);
                    logger.LogDebug("LoggedInUser: {0}", finxContext.LoggedInUserId);
                }

                // The WFUpdateDueDateData entry must hold JSON with Arguments, ProcessId and Tag.
                // A missing key or a malformed value throws, and the outer catch turns it into
                // JobStatus.Error.
                jobAruguments = JsonConvert.DeserializeObject<Dictionary<object, object>>(jobModel.JobData[Workflow.Shared.Constants.WFUpdateDueDateData].ToString());
                string arguments = Convert.ToString(jobAruguments["Arguments"]);
                Guid processId = new Guid(Convert.ToString(jobAruguments["ProcessId"]));
                int Internaltag = Convert.ToInt32(jobAruguments["Tag"]);
                Hashtable h = pluginCommon.ParseArguments(arguments, true);
                WFProcessModel theProcess = await processService.GetProcess(processId);

                // Blocks on the definition lookup through .Result, so an exception arrives wrapped
                // in AggregateException.
                Task<WFProcDefModel> procdefTask = Task.Run(async () => await procDefService.GetProcDef(theProcess.DefId));
                // Takes the first activity whose InternalTag equals the job Tag. If none matches,
                // actdef is null and the next line throws, which gives an Error response.
                WFActivityDefModel actdef = procdefTask.Result.WFActivityDef.Where(x => x.InternalTag == Internaltag).FirstOrDefault();

                // Set before ExecutePlugin runs, and read again below to decide whether the
                // assignment is completed here.
                pluginCommon.pluginSync = actdef.PluginMode;

                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("Process Status: {0}", theProcess.Status);
                    logger.LogDebug("ProcessId: {0}", theProcess.ID);
                }

                logger.LogInformation("About to call ExecutePlugin: UpdateDueDate");
                // An exception from the plug-in skips the transaction and ends in the outer catch
                // with JobStatus.Error.
                ExecutePlugin("UpdateDueDate", jobAruguments);
                logger.LogInformation("UpdateDueDate Completed");

                Decision decision = Decision.Approved;
                using (var trans = processService.BeginTransaction())
                {
                    try
                    {
                        // When pluginSync is true the assignment is not completed here, yet the
                        // transaction is still committed and Waiting is returned.
                        if (!pluginCommon.pluginSync)
                        {
                            logger.LogInformation("About to complete Assignment");

                            await processHandler.CompleteAssignment(jobModel.AssignmentId.Value, decision, jobModel.Comments);
                        }
                        // Commit and rollback happen only when the wrapper reports OwnTransaction;
                        // otherwise this code leaves the transaction untouched.
                        if (trans.OwnTransaction)
                        {
                            trans.CommitTran();
                        }

                        logger.LogInformation("Assignment completed successfully");
                    }
                    catch (Exception ex)
                    {
                        if (trans.OwnTransaction)
                        {
                            trans.RollbackTran();
                        }
                        logger.LogError("Error Occured: {0}", ex);
                        // The error message includes the assignment id, and the using block still
                        // disposes the transaction on this early return.
                        return new JobResponse { IsReshedule = false, JobData = jobModel.JobData, JobId = jobModel.JobId, JobMessage = "Error occured while completing the assignment: " + jobModel.AssignmentId.Value.ToString(), status = JobStatus.Error };
                    }
                }
                // Success returns Waiting with Job_Completed; IsReshedule is false on every path.
                return new JobResponse { IsReshedule = false, JobData = jobModel.JobData, JobId = jobModel.JobId, JobMessage = "Job_Completed", status = JobStatus.Waiting };

            }


            catch (Exception ex)
            {
                logger.LogError("Error Occured: {0}", ex);
                return new JobResponse { IsReshedule = false, JobData = jobModel.JobData, JobId = jobModel.JobId, JobMessage = "Job_Error", status = JobStatus.Error };
            }
        }

        /// <summary>
        /// Does no work and completes at once with a null JobResponse.
        /// </summary>
        public Task<JobResponse> JobCallBack(JobModel jobModel)
        {
            return Task.FromResult<JobResponse>(null);
        }
    }
}
