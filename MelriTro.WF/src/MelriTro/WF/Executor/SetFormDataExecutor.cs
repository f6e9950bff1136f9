/*
 * Runs a scheduled workflow job that applies form data to a process by executing the "Set Form
 * Data" plugin. It reads the process id, activity tag and plugin arguments from the job data, then
 * loads the process and its definition. It runs the plugin only when the process state or the
 * activity's plugin mode allows it. Otherwise it asks the scheduler to retry two seconds later.
 * When the plugin mode is not synchronous, it also completes the job's assignment as Approved
 * inside a database transaction.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Resolution;
using MelriTro.DAL;
using MelriTro.Plugins;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.IS;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.Workflow;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;

namespace MelriTro.WF.Executor
{
    /// <summary>
    /// Scheduler job executor. Only Run does work; JobCallBack always throws.
    /// </summary>
    public class SetFormDataExecutor : ExecutorCommon, IJob
    {
        private readonly FinxContext finxContext;
        private readonly IAssignmentService assignmentservice;
        private readonly IProcessService processService;
        private readonly IWFPluginFactory wFPluginFactory;
        private readonly IProcessHandler processHandler;
        private readonly IUserService userService;
        private readonly IProcDefService procDefService;
        /// <summary>
        /// Replaced on every Run with the dictionary deserialized from the job data, so values from
        /// an earlier run do not survive into the next one.
        /// </summary>
        Dictionary<object, object> jobAruguments = new Dictionary<object, object>();
        Dictionary<object, object> jobdata = new Dictionary<object, object>();

        ILoggerFactory loggerFactory = null;
        PluginCommon pluginCommon = null;

        readonly ILogger<CopyDocumentExecutor> logger = null;

        /// <summary>
        /// Stores the injected services and passes the plugin factory and logger factory to
        /// ExecutorCommon, which supplies ExecutePlugin.
        /// </summary>
        public SetFormDataExecutor(ILoggerFactory loggerFactory, PluginCommon pluginCommon, FinxContext finxContext, IProcessService processService, IProcDefService procDefService, IWFPluginFactory wFPluginFactory,IAssignmentService assignmentservice,IProcessHandler processHandler, IUserService userService) : base(wFPluginFactory, loggerFactory)
        {
            this.loggerFactory = loggerFactory;
            this.pluginCommon = pluginCommon;
            logger = new Logger<CopyDocumentExecutor>(loggerFactory);
            this.finxContext = finxContext;
            this.processService = processService;
            this.wFPluginFactory = wFPluginFactory;
            this.processHandler = processHandler;
            this.userService = userService;
            this.assignmentservice = assignmentservice;
            this.procDefService = procDefService;
        }

        /// <summary>
        /// Produces one of four responses: Completed, Reschedule, an Error naming the assignment
        /// when completion fails, or Job_Error for any other exception.
        /// </summary>
        public async Task<JobResponse> Run(JobModel jobModel)
        {
            try
            {
                // The shared plugin helper and factory get these services before ExecutePlugin is
                // called, so the plugin works with the same instances this job uses.
                pluginCommon.userService = this.userService;
                pluginCommon.processService = processService;
                pluginCommon.assignmentservice = assignmentservice;
                wFPluginFactory.assignmentservice = assignmentservice;
                wFPluginFactory.processService = processService;
                logger.LogDebug("Entering Run SetFormData");
                // Tenant, teamspace and user come from the job, so the service calls below run in
                // the context of whoever created the job.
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
                // The entry is a JSON string with keys Arguments, ProcessId and Tag. If a key is
                // missing or the id is not a valid Guid, an exception is thrown and the outer
                // catch turns it into Job_Error.
                jobAruguments = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<object, object>>(jobModel.JobData[MelriTro.Workflow.Shared.Constants.WFExecuteSetFormData].ToString());
                string arguments = Convert.ToString(jobAruguments["Arguments"]);
                Guid processId = new Guid(Convert.ToString(jobAruguments["ProcessId"]));
                int Internaltag = Convert.ToInt32(jobAruguments["Tag"]);
                Hashtable h = pluginCommon.ParseArguments(arguments, true);
                WFProcessModel theProcess = await processService.GetProcess(processId);
                WFProcDefModel procdefTask = Task.Run(async () => await procDefService.GetProcDef(theProcess.DefId)).Result;
                // Selects the activity definition whose InternalTag equals the job's Tag. If
                // several match, the first one wins.
                WFActivityDefModel actdef = procdefTask.WFActivityDef.Where(x => x.InternalTag == Internaltag).FirstOrDefault();
                // This flag decides both whether the plugin may run in a Suspended or Terminated
                // process and whether the assignment is completed below.
                pluginCommon.pluginSync = actdef.PluginMode;
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("Process Status: {0}", theProcess.Status);
                    logger.LogDebug("ProcessId: {0}", theProcess.ID);
                }
                // The plugin runs when the process is neither Suspended nor Terminated, or when the
                // activity definition was found and its plugin mode is not synchronous. In every
                // other case the job is rescheduled rather than run.
                if (((theProcess.Status != WFProcessState.Suspended) && (theProcess.Status != WFProcessState.Terminated)) || ((actdef != null) && (!pluginCommon.pluginSync)))
                {
                    logger.LogInformation("About to call ExecutePlugin: SetFormData");
                    // The plugin gets the whole argument dictionary and runs before the
                    // transaction below is opened.
                    ExecutePlugin("Set Form Data", jobAruguments);
                    logger.LogInformation("SetFormData Completed");
                    // The assignment is always completed as Approved.
                    SharedInfra.Models.Decision decision = Decision.Approved;

                    // The transaction is committed or rolled back here only when OwnTransaction is
                    // true. Otherwise that decision is left to whoever owns the transaction.
                    using (var dbTransaction = processService.BeginTransaction())
                    {
                        try
                        {
                            // In synchronous plugin mode, no assignment is completed by this job.
                            if (!pluginCommon.pluginSync)
                            {
                                logger.LogInformation("About to complete Assignment");
                                // If AssignmentId is null, the cast throws and control passes to
                                // the catch below.
                                await processHandler.CompleteAssignment((Guid)jobModel.AssignmentId, decision, jobModel.Comments, null);
                            }
                            if (dbTransaction.OwnTransaction) dbTransaction.CommitTran(); //Commit Transaction if we own it.
                            logger.LogInformation("Assignment completed successfully");
                        }
                        catch (Exception ex)
                        {
                            // After a rollback the job is not rescheduled; it reports Error.
                            if (dbTransaction.OwnTransaction) dbTransaction.RollbackTran();

                            logger.LogError("Error Occured: {0}", ex);
                            return new JobResponse { IsReshedule = false, JobData = jobModel.JobData, JobId = jobModel.JobId, JobMessage = "Error occured while completing the assignment: " + jobModel.AssignmentId.Value.ToString(), status = JobStatus.Error };
                        }
                    }
                    return new JobResponse { IsReshedule = false, JobData = jobModel.JobData, JobId = jobModel.JobId, JobMessage = "Job_Completed", status = JobStatus.Completed };
                }
                else
                {
                    // Example: a Suspended process whose activity runs in synchronous mode is
                    // retried at the current UTC time plus 2000 ms. The unchanged JobData goes
                    // back to the scheduler, so the retry reads the same arguments.
                    return new JobResponse { IsReshedule = true, JobData = jobModel.JobData, JobId = jobModel.JobId, JobMessage = "Job_Rescheduled", status = JobStatus.Reschedule, RescheduleTime = DateTime.UtcNow.AddMilliseconds(2000) };
                }
            }
            catch (Exception ex)
            {
                // Failures while parsing, loading or running the plugin end the job as Job_Error,
                // with no retry.
                logger.LogError("Error Occured: {0}", ex);
                return new JobResponse { IsReshedule = false, JobData = jobModel.JobData, JobId = jobModel.JobId, JobMessage = "Job_Error", status = JobStatus.Error };
            }
        }

        /// <summary>
        /// This executor supports no callback path, so any call to this method raises
        /// NotSupportedException.
        /// </summary>
        public Task<JobResponse> JobCallBack(JobModel jobModel)
        {

            throw new NotSupportedException();
        }


    }
}
