/*
 * Runs a scheduled job that fires the "Set Column" workflow plugin for one process activity and
 * then decides whether the activity's assignment can be closed. Run first scopes the shared
 * FinxContext to the job's tenant, teamspace and creator. It then reads the serialized argument
 * dictionary from the job data and loads the process and its definition to find the activity by
 * internal tag. That activity's plugin mode is copied into the shared PluginCommon, and
 * ExecutorCommon.ExecutePlugin raises the plugin event through the plugin factory. Depending on
 * the process status, the job either approves the assignment inside a transaction or asks the
 * scheduler to run it again two seconds later.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.IS;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.WF.Executor;
using MelriTro.Workflow;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;

namespace MelriTro.WF.Executor
{
    /// <summary>
    /// DeferredColumnUpdateExecutor Executor
    /// </summary>
    /// <seealso cref="ExecutorCommon" />
    /// <seealso cref="IJob" />
    public class DeferredColumnUpdateExecutor : ExecutorCommon, IJob
    {        
        /// <summary>
        /// The assignment service event
        /// </summary>
        private readonly IAssignmentService assignmentservice;
        /// <summary>
        /// The job aruguments
        /// </summary>
        Dictionary<object, object> jobAruguments = new Dictionary<object, object>();
        /// <summary>
        /// The jobdata
        /// </summary>
        Dictionary<object, object> jobdata = new Dictionary<object, object>();
        /// <summary>
        /// The bradador context
        /// </summary>
        private readonly FinxContext bradadorContext;
        /// <summary>
        /// The logger factory
        /// </summary>
        ILoggerFactory loggerFactory = null;
        /// <summary>
        /// The process service
        /// </summary>
        private readonly IProcessService processService;
        /// <summary>
        /// The plugin common
        /// </summary>
        PluginCommon pluginCommon = null;
        /// <summary>
        /// The process handler
        /// </summary>
        private readonly IProcessHandler processHandler;
        /// <summary>
        /// The w f plugin factory
        /// </summary>
        private readonly IWFPluginFactory wFPluginFactory;
        /// <summary>
        /// The executing user service event
        /// </summary>
        private readonly MelriTro.SharedInfra.IServices.IUserService userService;
        /// <summary>
        /// The logger
        /// </summary>
        private readonly ILogger<DeferredColumnUpdateExecutor> logger = null;
        /// <summary>
        /// The process definition service
        /// </summary>
        private readonly IProcDefService procDefService;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeferredColumnUpdateExecutor" /> class.
        /// </summary>
        /// <param name="loggerFactory">The logger factory.</param>
        /// <param name="pluginCommon">The plugin common.</param>
        /// <param name="bradadorContext">The bradador context.</param>
        /// <param name="processService">The process service.</param>
        /// <param name="wFPluginFactory">The w f plugin factory.</param>
        /// <param name="processHandler">The process handler.</param>
        /// <param name="userService">The user service.</param>
        /// <param name="assignmentservice">The assignmentservice.</param>
        /// <param name="procDefService">The proc definition service.</param>
        public DeferredColumnUpdateExecutor(ILoggerFactory loggerFactory, PluginCommon pluginCommon, MelriTro.SharedInfra.FinxContext bradadorContext, MelriTro.Workflow.IProcessService processService, MelriTro.Workflow.IWFPluginFactory wFPluginFactory, MelriTro.Workflow.Interfaces.IProcessHandler processHandler, MelriTro.SharedInfra.IServices.IUserService userService, IAssignmentService assignmentservice, IProcDefService procDefService) : base(wFPluginFactory, loggerFactory)
        {
            // The logger is built from the factory here rather than injected, and the same factory
            // is passed to the base class, which builds its own logger.
            this.loggerFactory = loggerFactory;
            this.pluginCommon = pluginCommon;
            logger = new Logger<DeferredColumnUpdateExecutor>(loggerFactory);
            this.bradadorContext = bradadorContext;
            this.processService = processService;
            this.wFPluginFactory = wFPluginFactory;
            this.processHandler = processHandler;
            this.userService = userService;
            this.assignmentservice = assignmentservice;
            this.procDefService = procDefService;
        }

        #region IJob Implementation

        /// <summary>
        /// Runs the specified job model.
        /// </summary>
        /// <param name="jobModel">The job model.</param>
        /// <returns>
        /// <see cref="JobResponse" />
        /// </returns>
        public async Task<JobResponse> Run(JobModel jobModel)
        {            
            try
            {
                // PluginCommon is an injected helper that Run mutates, so the services it needs
                // are assigned on every run before any of its methods are used.
                pluginCommon.userService = userService;
                pluginCommon.processService = processService;
                pluginCommon.assignmentservice = assignmentservice;                
                logger.LogDebug($"Entering Run DeferredColumnUpdate");
                // The context must carry the job's tenant, teamspace and creator before any
                // service call below, because the services receive this shared context.
                bradadorContext.TenantId = jobModel.TenantId;
                bradadorContext.TeamspaceId = jobModel.TeamspaceId;
                bradadorContext.LoggedInUserId = jobModel.CreatedBy;
                JobDetail jobDetails = new JobDetail();                
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("TenantId: {0}", tenantId);
                    logger.LogDebug("TeamSpaceId: {0}", teamSpaceId);
                    logger.LogDebug("LoggedInUser: {0}", bradadorContext.LoggedInUserId);
                }
                // JobData must be a Dictionary<object, object> whose entry under the
                // deferred-column-update key renders, through ToString, as a JSON object. That
                // object must hold Arguments, ProcessId and Tag, and ExecutePlugin later reads
                // many more keys from it. A missing key throws KeyNotFoundException, and a bad
                // Guid throws FormatException; both end in the outer catch as Job_Error.
                jobAruguments = JsonConvert.DeserializeObject<Dictionary<object, object>>(((Dictionary<object, object>)jobModel.JobData)[MelriTro.Workflow.Shared.Constants.WFDeferredColumnUpdateData].ToString());                
                var arguments = Convert.ToString(jobAruguments["Arguments"]);
                var processId = new Guid(Convert.ToString(jobAruguments["ProcessId"]));
                var Internaltag = Convert.ToInt32(jobAruguments["Tag"]);                
                var h = pluginCommon.ParseArguments(arguments, true);                
                WFProcessModel theProcess = await processService.GetProcess(processId);
                // Task.Run(...).Result blocks until the definition is loaded. A failure surfaces
                // as an AggregateException, which the outer catch turns into Job_Error.
                WFProcDefModel procdefTask = Task.Run(async () => await procDefService.GetProcDef(theProcess.DefId)).Result;
                // The first activity whose InternalTag equals the job's Tag is used. If none
                // matches, actdef is null, and the next line throws into the outer catch.
                WFActivityDefModel actdef = procdefTask.WFActivityDef.Where(x => x.InternalTag == Internaltag).FirstOrDefault();
                // The activity's plugin mode decides below whether a PauseError status still lets
                // the assignment be completed.
                pluginCommon.pluginSync = actdef.PluginMode;                
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("Process Status: {0}", theProcess.Status);
                    logger.LogDebug("ProcessId: {0}", theProcess.ID);
                }                
                logger.LogInformation("About to call ExecutePlugin: SetColumn");
                // ExecutePlugin either returns true or throws, and its result is not checked. Any
                // exception it raises, including a missing argument key, ends in the outer catch
                // with Job_Error.
                ExecutePlugin("Set Column", jobAruguments);


                logger.LogInformation("DeferredColumnUpdate Completed");
                // The status tested here is the one loaded at the start of Run, before the plugin
                // fired. For example, a Completed process is approved at once. A PauseError
                // process is approved only when the activity's plugin mode is false. Any other
                // status falls to the reschedule branch.
                if (theProcess.Status == WFProcessState.Completed || (theProcess.Status == WFProcessState.PauseError && !pluginCommon.pluginSync))
                {                   
                    var decision = Decision.Approved;
                    // Completing the assignment runs inside a process transaction. Commit and
                    // rollback are issued only when OwnTransaction is set on it.
                    using (var tran = processService.BeginTransaction())
                    {
                        try
                        {
                            logger.LogInformation("About to complete Assignment");
                            // The cast requires jobModel.AssignmentId to have a value. The
                            // decision is always Approved, and the job's comments are passed
                            // through.
                            await processHandler.CompleteAssignment((Guid)jobModel.AssignmentId, decision, jobModel.Comments);
                            if (tran.OwnTransaction)
                                tran.CommitTran();
                            logger.LogInformation("Assignment completed successfully");
                        }
                        catch (Exception ex)
                        {
                            // On failure, the owned transaction is rolled back and the job is
                            // reported as an error without rescheduling, naming the assignment in
                            // the message.
                            if (tran.OwnTransaction)
                                tran.RollbackTran();
                            logger.LogError("Error Occured: {0}", ex);
                            return new JobResponse()
                            {
                                IsReshedule = false,
                                JobData = (Dictionary<object, object>)jobModel.JobData,
                                JobId = jobModel.JobId,
                                JobMessage = "Error occured while completing the assignment: " + jobModel.AssignmentId.Value.ToString(),
                                status = JobStatus.Error
                            };
                        }
                    }
                }
                else
                {
                    // JobData is handed back unchanged, so the rerun two seconds later reads the
                    // same arguments, fires the plugin again and retests the process status.
                    return new JobResponse()
                    {
                        IsReshedule = true,
                        JobData = (Dictionary<object, object>)jobModel.JobData,
                        JobId = jobModel.JobId,
                        JobMessage = "Job_Rescheduled",
                        status = JobStatus.Reschedule,
                        RescheduleTime = DateTime.UtcNow.AddMilliseconds(2000),
                    };
                }

                // Reached only after the assignment was completed and committed without error.
                return new JobResponse()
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
                // Any failure outside the transaction block, from parsing the arguments through
                // raising the plugin, is logged and reported as Job_Error with no reschedule.
                logger.LogError("Error Occured: {0}", ex);
                return new JobResponse()
                {
                    IsReshedule = false,
                    JobData = (Dictionary<object, object>)jobModel.JobData,
                    JobId = jobModel.JobId,
                    JobMessage = "Job_Error",
                    status = JobStatus.Error
                };
            }
        }

        /// <summary>
        /// Jobs the call back.
        /// </summary>
        /// <param name="jobModel">The job model.</param>
        /// <returns>
        /// <see cref="JobResponse" />
        /// </returns>
        /// <exception cref="NotSupportedException"></exception>
        public Task<JobResponse> JobCallBack(JobModel jobModel)
        {
            // Callbacks are not supported for this job type, so every call fails with
            // NotSupportedException.
            throw new NotSupportedException();
        }

        #endregion
    }
}
