/*
 * Runs as a scheduled job that keeps a workflow activity open until its process has no child
 * processes left, then completes the assignment as approved. Run copies tenant, teamspace and
 * creator onto the shared FinxContext. It reads the process id, activity tag and argument string
 * from JSON in the job data, and takes an interval argument from the parsed arguments. Inside a
 * transaction scope it counts child processes. A count of zero completes the assignment and
 * commits. Any other count returns a Reschedule response carrying the next run time, one minute by
 * default. Each run is therefore one poll, and polling ends when the count reaches zero or an
 * error response is returned.
 */
using Microsoft.Extensions.Logging;
using MelriTro.DAL;
using MelriTro.Logging;
using MelriTro.Plugins;
using MelriTro.Plugins.PluginHelper;
using MelriTro.QMS;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.IS;
using MelriTro.SVRemotable;
using MelriTro.Workflow;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace MelriTro.WF.Executor
{
    /// <summary>
    /// Built with its dependencies through the constructor; Run is the only working entry point of
    /// its IJob contract.
    /// </summary>
    public class WaitForChildProcessesExecutor : ExecutorCommon, IJob
    {

        private readonly FinxContext finxContext;
        private readonly IProcessService processService;
        private readonly IWFPluginFactory wFPluginFactory;
        private readonly IProcessHandler processHandler;
        private readonly IUserService userService;
        private readonly INewDataItemService newDataItemService;
        private readonly IProcDefService procDefService;
        /// <summary>
        /// Holds the deserialized job payload; every Run call replaces it.
        /// </summary>
        Dictionary<object, object> jobAruguments = new Dictionary<object, object>();
        Dictionary<object, object> jobdata = new Dictionary<object, object>();
        private ILoggerFactory loggerFactory = null;
        /// <summary>
        /// Run writes userService and pluginSync onto this object, so its state reflects the most
        /// recent run.
        /// </summary>
        private PluginCommon pluginCommon = null;
        private readonly ILogger<WaitForChildProcessesExecutor> logger = null;

        public WaitForChildProcessesExecutor(ILoggerFactory loggerFactory, PluginCommon pluginCommon,
               FinxContext finxContext, IProcessService processService, IWFPluginFactory wFPluginFactory, IProcessHandler processHandler, IUserService userService,
            INewDataItemService newDataItemService, IProcDefService procDefService) : base(wFPluginFactory, loggerFactory)
        {
            this.loggerFactory =
                loggerFactory;
            this.pluginCommon = pluginCommon;
            // The typed logger is built from the injected factory rather than injected itself.
            logger = new Logger<WaitForChildProcessesExecutor>(loggerFactory);
            this.finxContext = finxContext;
            this.processService = processService;
            this.wFPluginFactory = wFPluginFactory;
            this.processHandler = processHandler;
            this.userService = userService;
            this.newDataItemService = newDataItemService;
            this.procDefService = procDefService;
        }
        public async Task<JobResponse> Run(JobModel jobModel)
        {
            try
            {
                pluginCommon.userService = userService;
                string interval = string.Empty;
                logger.LogDebug("Entering Run Wait for Child Process");

                #region Creating Context
                // Tenant, teamspace and creator from the job are copied onto the shared context
                // before any lookup below runs.
                finxContext.TenantId = jobModel.TenantId;
                finxContext.TeamspaceId = jobModel.TeamspaceId;
                finxContext.LoggedInUserId = jobModel.CreatedBy;
                var jobDetails = new JobDetail();

                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("TenantId: {0}", tenantId);
                    logger.LogDebug("TeamSpaceId: {0}", teamSpaceId);
                    logger.LogDebug("LoggedInUser: {0}", finxContext.LoggedInUserId);
                }
                #endregion
                // The entry under WFWaitForChildData is JSON text that must hold the keys
                // Arguments, ProcessId and Tag; a missing key throws KeyNotFoundException, which
                // the outer catch turns into Job_Error.
                jobAruguments = JsonConvert.DeserializeObject<Dictionary<object, object>>((jobModel.JobData[Constants.WFWaitForChildData]).ToString());
                string arguments = Convert.ToString(jobAruguments["Arguments"]);
                // new Guid throws FormatException on text that is not a GUID, which also ends in
                // Job_Error.
                Guid processId = new Guid(Convert.ToString(jobAruguments["ProcessId"]));
                int Internaltag = Convert.ToInt32(jobAruguments["Tag"]);

                var theProcess = await processService.GetProcess(processId);

                // Task.Run(...).Result blocks this thread until the definition is loaded.
                var procdefTask = Task.Run(async () => await procDefService.GetProcDef(theProcess.DefId)).Result;
                // Takes the first activity whose InternalTag equals the job's Tag; with no match
                // actdef is null, the next line throws, and the outer catch reports Job_Error.
                var actdef = procdefTask.WFActivityDef.Where(x => x.InternalTag == Internaltag).FirstOrDefault();
                // Records the activity's plugin mode on pluginCommon, as the rename job does.
                pluginCommon.pluginSync = actdef.PluginMode;

                var h = pluginCommon.ParseArguments(arguments, true);
                // Kept as raw text and parsed only if the job has to be rescheduled.
                interval = SVUtility.GetString((string)h["interval"]);

                logger.LogInformation("BRANCH: Should not wait for the process end.");
                var decision = Decision.Approved;

                using (IFinxDBTransactionManager tranScope = processService.BeginTransaction())
                {
                    try
                    {
                        // Counts the child processes of this process; Wait blocks until the count
                        // arrives, and a failure reaches the inner catch as AggregateException.
                        var count = Task.Run(async () =>
                        {
                            return await processService.GetChildProcessCount(theProcess);
                        });
                        count.Wait();
                        // Only a count of exactly zero completes the assignment, and any other
                        // count leads to a reschedule.
                        if (count.Result == 0)
                        {
                            logger.LogInformation("About to complete Assignment");
                            // AssignmentId.Value throws InvalidOperationException when the job has
                            // no assignment id.
                            await processHandler.CompleteAssignment(jobModel.AssignmentId.Value, decision, jobModel.Comments);
                        }
                        else
                        {
                            logger.LogInformation("BRANCH: Running child count is not 0.");
                            logger.LogInformation("About to reschedule.");
                            // A whole number is read as minutes ("5" becomes 00:05:00), anything
                            // else as a TimeSpan ("00:05:00" is five minutes). If both fail it
                            // stays zero and falls through to the default.
                            TimeSpan theTimeSpan = TimeSpan.Zero;
                            if (!String.IsNullOrEmpty(interval))
                            {
                                // For example, "90" gives new TimeSpan(0, 90, 0), which normalizes
                                // to 01:30:00, and "1.02:00:00" gives one day and two hours.
                                try { theTimeSpan = int.TryParse(interval, out int parsedMinutes) ? new TimeSpan(0, parsedMinutes, 0) : TimeSpan.Parse(interval); }
                                catch (Exception e)
                                {
                                    logger.LogWarning("Exception thrown while parsing interval parameter to TimeSpan : {0} - Stack Trace {1} ", e.Message, e.StackTrace);
                                    try
                                    {
                                        // This second attempt also reads the text as whole minutes
                                        // and logs its own warning if it fails.
                                        int theMinutes = Convert.ToInt32(interval);
                                        theTimeSpan = new TimeSpan(0, theMinutes, 0);
                                    }
                                    catch (Exception e2)
                                    {
                                        logger.LogWarning("Exception thrown while converting interval parameter to int : {0} - Stack Trace {1} ", e2.Message, e2.StackTrace);
                                    }
                                }
                            }
                            // Empty text, "0", "00:00:00" and unparseable text all reach this
                            // point as zero and get one minute. A negative value such as "-5" is
                            // not zero and gives a time before now.
                            if (theTimeSpan == TimeSpan.Zero)
                            {
                                theTimeSpan = new TimeSpan(0, 1, 0);
                            }
                            // The next run time is in UTC; for example, 10:00 UTC plus a
                            // five-minute interval gives 10:05 UTC.
                            DateTime theNewDate = DateTime.UtcNow.Add(theTimeSpan);
                            if (logger.IsEnabled(LogLevel.Debug))
                            {
                                logger.LogDebug("Rescheduling to run at: {0}", theNewDate);
                            }
                            // This return leaves the using block before the commit step, so
                            // CommitTran is not called on the reschedule path and the assignment
                            // stays open.
                            return new JobResponse
                            {
                                IsReshedule = true,
                                JobData = jobModel.JobData,
                                JobId = jobModel.JobId,
                                JobMessage = "Rescheduling the job: " + jobModel.AssignmentId.Value.ToString() + " untill: " + theNewDate.ToString(),
                                status = JobStatus.Reschedule,
                                RescheduleTime = theNewDate
                            };
                        }
                        // Commits only when OwnTransaction is true; otherwise this scope does not
                        // commit.
                        if (!(tranScope.OwnTransaction == false))
                        {
                            tranScope.CommitTran();
                        }
                        logger.LogInformation("Assignment completed successfully");
                    }
                    catch (Exception ex)
                    {
                        // Rolls back only when OwnTransaction is true, matching the commit rule
                        // above.
                        if (!(tranScope.OwnTransaction == false))
                        {
                            tranScope.RollbackTran();
                        }
                        logger.LogError("Error Occured: {0}", ex);
                        // A failed count or completion is reported as an error without
                        // rescheduling, so polling stops there.
                        return new JobResponse
                        {
                            IsReshedule = false,
                            JobData = jobModel.JobData,
                            JobId = jobModel.JobId,
                            JobMessage = "Error occured while completing the assignment: " + jobModel.AssignmentId.Value.ToString(),
                            status = JobStatus.Error
                        };
                    }
                }
                // Only the zero-count path reaches this point, after the assignment has been
                // completed.
                return new JobResponse
                {
                    IsReshedule = false,
                    JobData = jobModel.JobData,
                    JobId = jobModel.JobId,
                    JobMessage = "Job_Completed",
                    status = JobStatus.Completed
                };
            }
            catch (Exception ex)
            {
                // Catches failures in payload parsing, process lookup and activity lookup, which
                // happen before the transaction scope is opened.
                logger.LogError("Error Occured: {0}", ex);
                return new JobResponse
                {
                    IsReshedule = false,
                    JobData = jobModel.JobData,
                    JobId = jobModel.JobId,
                    JobMessage = "Job_Error",
                    status = JobStatus.Error
                };
            }
        }

        /// <summary>
        /// The scheduler entry for callbacks always throws NotSupportedException.
        /// </summary>
        public Task<JobResponse> JobCallBack(JobModel jobModel)
        {
            throw new NotSupportedException();
        }
    }
}
