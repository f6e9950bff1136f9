/*
 * Runs as a scheduled job that renames a workflow process and, for activities whose plugin is not
 * synchronous, then completes the waiting assignment as approved. Run copies tenant, teamspace and
 * creator from the job onto the shared FinxContext. It reads the process id, activity tag and
 * argument string from JSON in the job data, then finds the matching activity definition to learn
 * the plugin mode. The rename and the assignment completion run inside one transaction scope. Each
 * outcome comes back as a JobResponse that is not rescheduled, and JobCallBack is not supported.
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
    public class RenameProcessExecutor : ExecutorCommon, IJob
    {
        private readonly FinxContext finxContext;
        private readonly IProcessService processService;
        private readonly IWFPluginFactory wFPluginFactory;
        private readonly IProcessHandler processHandler;
        private readonly IUserService userService;
        private readonly INewDataItemService newDataItemService;
        private readonly IProcDefService procDefService;
        /// <summary>
        /// Holds the deserialized job payload; every Run call replaces it, so nothing carries over
        /// between runs.
        /// </summary>
        Dictionary<object, object> jobAruguments = new Dictionary<object, object>();
        Dictionary<object, object> jobdata = new Dictionary<object, object>();
        private ILoggerFactory loggerFactory = null;
        /// <summary>
        /// Run writes userService and pluginSync onto this object, so its state reflects the most
        /// recent run.
        /// </summary>
        private PluginCommon pluginCommon = null;
        private readonly ILogger<RenameProcessExecutor> logger = null;

        public RenameProcessExecutor(ILoggerFactory loggerFactory, PluginCommon pluginCommon,
               FinxContext finxContext, IProcessService processService, IWFPluginFactory wFPluginFactory, IProcessHandler processHandler, IUserService userService,
            INewDataItemService newDataItemService, IProcDefService procDefService) : base(wFPluginFactory, loggerFactory)
        {
            this.loggerFactory =
                loggerFactory;
            this.pluginCommon = pluginCommon;
            // The typed logger is built from the injected factory rather than injected itself.
            logger = new Logger<RenameProcessExecutor>(loggerFactory);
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
                string name = string.Empty;
                logger.LogDebug("Entering Run AutoPost");

                #region Creating Context
                // The job carries tenant, teamspace and creator, and they are copied onto the
                // shared context before any lookup below runs.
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
                // The entry under WFRenameProcessData is JSON text that must hold the keys
                // Arguments, ProcessId and Tag; a missing key throws KeyNotFoundException, which
                // the outer catch turns into Job_Error.
                jobAruguments = JsonConvert.DeserializeObject<Dictionary<object, object>>((jobModel.JobData[Constants.WFRenameProcessData]).ToString());
                string arguments = Convert.ToString(jobAruguments["Arguments"]);
                // new Guid throws FormatException on text that is not a GUID, which also ends in
                // Job_Error.
                Guid processId = new Guid(Convert.ToString(jobAruguments["ProcessId"]));
                int Internaltag = Convert.ToInt32(jobAruguments["Tag"]);

                var theProcess = await processService.GetProcess(processId);

                // Task.Run(...).Result blocks this thread until the definition is loaded, unlike
                // the awaited GetProcess call above.
                var procdefTask = Task.Run(async () => await procDefService.GetProcDef(theProcess.DefId)).Result;
                // Takes the first activity whose InternalTag equals the job's Tag; with no match
                // actdef is null, the next line throws, and the outer catch reports Job_Error.
                var actdef = procdefTask.WFActivityDef.Where(x => x.InternalTag == Internaltag).FirstOrDefault();
                // When PluginMode is true the assignment is not completed by this job; see the
                // check before CompleteAssignment.
                pluginCommon.pluginSync = actdef.PluginMode;

                // The parsed arguments are read by key, and only "name" is used here.
                var h = pluginCommon.ParseArguments(arguments, true);
                var libraryType = Enum.Parse(typeof(LibraryType), Convert.ToString(jobAruguments["ProcessDataItemType"]));
                name = SVUtility.GetString((string)h["name"]);

                logger.LogInformation("BRANCH: Should not wait for the process end.");
                // The decision is fixed, so this job can only approve.
                var decision = Decision.Approved;

                using (IFinxDBTransactionManager tranScope = processService.BeginTransaction())
                {
                    try
                    {
                        // A null or empty name skips the rename, but the assignment may still be
                        // completed below.
                        if (!string.IsNullOrEmpty(name))
                        {
                            var response = Task.Run(async () =>
                            {
                                return await processService.UpdateProcessAndDatafileName(theProcess, name, LibraryType.DataFile);
                            });
                            // Wait blocks until the rename finishes; a failure arrives wrapped in
                            // AggregateException and is handled by the inner catch.
                            response.Wait();
                        }
                        if (!pluginCommon.pluginSync)
                        {
                            logger.LogInformation("About to complete Assignment");
                            // AssignmentId.Value throws InvalidOperationException when the job has
                            // no assignment id.
                            await processHandler.CompleteAssignment(jobModel.AssignmentId.Value, decision, jobModel.Comments);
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
                        // Errors inside the transaction report the assignment id, while earlier
                        // failures fall to the outer catch with the shorter Job_Error message.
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
