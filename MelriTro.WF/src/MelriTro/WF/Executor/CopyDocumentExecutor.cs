/*
 * Runs a scheduled copy-document step of a workflow: it reads the step's arguments and process id
 * from the job data, runs the "Copy Document" plugin, and reports back to the scheduler. If the
 * arguments ask it to wait for the process end and the process is still running, it does nothing
 * and asks to be rescheduled two seconds later. Otherwise it runs the plugin. When no waiting was
 * requested, it also completes the job's workflow assignment as Approved inside a transaction. Any
 * exception is logged and reported as an error response rather than thrown.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.IS;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.Workflow;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Interfaces;
using static MelriTro.Workflow.Shared.Constants;

namespace MelriTro.WF.Executor
{
    /// <summary>
    /// Scheduler job that is also an ExecutorCommon, whose ExecutePlugin runs the named plugin;
    /// JobCallBack is not supported.
    /// </summary>
    public class CopyDocumentExecutor : ExecutorCommon, IJob
    {
        private readonly FinxContext finxContext;
        private readonly IProcessService processService;
        private readonly IWFPluginFactory wFPluginFactory;
        private readonly IProcessHandler processHandler;
        private readonly IUserService userService;
        /// <summary>
        /// Job arguments for copy document executor
        /// </summary>
        private Dictionary<object, object> jobAruguments = new Dictionary<object, object>();

        private Dictionary<object, object> jobdata = new Dictionary<object, object>();
        private ILoggerFactory loggerFactory = null;
        PluginCommon pluginCommon = null;
        private readonly ILogger<CopyDocumentExecutor> logger = null;

        /// <summary>
        /// Constructor injection for CopyDocumentExecutor
        /// </summary>
        public CopyDocumentExecutor(ILoggerFactory loggerFactory, PluginCommon pluginCommon, FinxContext finxContext, IProcessService processService, IWFPluginFactory wFPluginFactory, IProcessHandler processHandler,
            IUserService userService) : base(wFPluginFactory, loggerFactory)
        {
            this.loggerFactory = loggerFactory;
            this.pluginCommon = pluginCommon;
            // The logger is built from the injected factory, not injected directly.
            this.logger = new Logger<CopyDocumentExecutor>(loggerFactory);
            this.finxContext = finxContext;
            this.processService = processService;
            this.wFPluginFactory = wFPluginFactory;
            this.processHandler = processHandler;
            this.userService = userService;
        }

        /// <summary>
        /// Asynchronous method to execute task defined for CopyDocumentExecutor
        /// Perform schedule job by executing task based on arguments
        /// </summary>
        /// <param name="jobModel">Schedule job containing arguments for task to be executed</param>
        /// <returns>Successful or failure status response</returns>
        public async Task<JobResponse> Run(JobModel jobModel)
        {
            try
            {
                // Hands this job's user service to the shared plugin helper before the plugin
                // runs.
                pluginCommon.userService = this.userService;
                bool shouldWaitForProcessEnd = false;
                logger.LogDebug("Entering Run AutoPost");
                // The tenant, teamspace and user from the job are set on the context before the
                // process lookup, plugin run and assignment completion.
                this.finxContext.TenantId = jobModel.TenantId;
                this.finxContext.TeamspaceId = jobModel.TeamspaceId;
                this.finxContext.LoggedInUserId = jobModel.CreatedBy;
                JobDetail jobDetails = new JobDetail();
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("TenantId: " + "{0}", this.tenantId);
                    logger.LogDebug("TeamSpaceId: " + "{0}", this.teamSpaceId);
                    logger.LogDebug("LoggedInUser: " + "{0}", finxContext.LoggedInUserId);
                }

                // JobData must be a Dictionary<object, object> whose WFCopyDocumentData entry's
                // string form is a JSON object with "Arguments" and "ProcessId" keys. A missing
                // key, bad JSON or a non-GUID ProcessId throws here and ends in the outer catch as
                // Job_Error.
                jobAruguments = JsonConvert.DeserializeObject<Dictionary<object, object>>(((Dictionary<object, object>)jobModel.JobData)[Constants.WFCopyDocumentData].ToString());
                String arguments = Convert.ToString(jobAruguments["Arguments"]);
                Guid processId = new Guid(Convert.ToString(jobAruguments["ProcessId"]));
                
                // The argument string is parsed only when it contains the exact lowercase text
                // "waitforprocessend". Without it, shouldWaitForProcessEnd stays false.
                if (arguments.IndexOf("waitforprocessend") != -1)
                {
                    Hashtable h = pluginCommon.ParseArguments(arguments, true);
                    shouldWaitForProcessEnd = SVUtility.IsAffirmative((string)h["waitforprocessend"]);
                }
                
                WFProcessModel theProcess = await processService.GetProcess(processId);

                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("shouldWaitForProcessEnd: " + "{0}", shouldWaitForProcessEnd);
                    logger.LogDebug("Process Status: " + "{0}", theProcess.Status);
                    logger.LogDebug("ProcessId: " + "{0}", theProcess.ID);
                }
                // Three outcomes. No wait flag: run the plugin and complete the assignment. Wait
                // flag set and process not Running: run the plugin and return Completed without
                // touching the assignment. Wait flag set and process Running: skip the plugin and
                // reschedule.
                if (!shouldWaitForProcessEnd || (theProcess.Status != WFProcessState.Running))
                {
                    logger.LogInformation("About to call ExecutePlugin: Copy Document");

                    ExecutePlugin("Copy Document",jobAruguments);

                    logger.LogInformation("Copy Document Completed");

                    if (!shouldWaitForProcessEnd)
                    {
                        logger.LogInformation("BRANCH: Should not wait for the process end.");
                        
                        Decision decision = Decision.Approved;
                        // The transaction manager is disposed when this block ends, whether the
                        // assignment completes or fails.
                        using (IFinxDBTransactionManager tran = processService.BeginTransaction())
                        {
                            try
                            {
                                logger.LogInformation("About to complete Assignment");

                                // Requires jobModel.AssignmentId to have a value. The assignment
                                // is completed as Approved with the job's comments.
                                await processHandler.CompleteAssignment(jobModel.AssignmentId.Value, decision, jobModel.Comments, null);
                                // Commit and rollback happen only when this manager reports
                                // OwnTransaction; otherwise the transaction is left as it is.
                                if (tran.OwnTransaction)
                                    tran.CommitTran();
                                logger.LogInformation("Assignment completed successfully");
                            }
                            catch (Exception ex)
                            {
                                if (tran.OwnTransaction)
                                    tran.RollbackTran();

                                logger.LogError("Error Occured: {0}", ex);
                                // A failed assignment completion is returned as an error naming
                                // the assignment id. The plugin has already run by this point and
                                // is not undone here.
                                return new JobResponse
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
                    // Reached after the plugin runs, both with and without the assignment
                    // completion above.
                    return new JobResponse
                    {
                        IsReshedule = false,
                        JobData = (Dictionary<object, object>)jobModel.JobData,
                        JobId = jobModel.JobId,
                        JobMessage = "Job_Completed",
                        status = JobStatus.Completed
                    };
                }
                else
                {
                    // Asks the scheduler to run the job again with the same JobData, so the next
                    // run re-reads the arguments and rechecks the process status.
                    return new JobResponse
                    {
                        IsReshedule = true,
                        JobData = (Dictionary<object, object>)jobModel.JobData,
                        JobId = jobModel.JobId,
                        JobMessage = "Job_Rescheduled",
                        status = JobStatus.Reschedule,
                        RescheduleTime = DateTime.UtcNow.AddMilliseconds(Convert.ToDouble("2000"))
                    };
                }
            }
            catch (Exception ex)
            {
                logger.LogError("Error Occured: {0}", ex);
                // Catches failures from argument parsing, the process lookup and the plugin call.
                // The job is not rescheduled.
                return new JobResponse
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
        /// Callback method
        /// </summary>
        public Task<JobResponse> JobCallBack(JobModel jobModel)
        {
            // This job supports no callback, so any caller of JobCallBack gets a
            // NotSupportedException.
            throw new NotSupportedException();
        }

        
    }
}
