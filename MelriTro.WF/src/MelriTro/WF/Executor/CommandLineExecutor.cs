/*
 * Runs an external command as a scheduled workflow job step, then writes its exit code and
 * captured standard output into named columns of the workflow item's file properties. Run reads a
 * JSON payload from the job data and copies the item, store and library type into the shared
 * PluginCommon. It parses the payload's Arguments string into options and starts the process.
 * After the process exits, it loads the workflow process and its definition to find the activity
 * matching the job's tag, and that activity's PluginMode decides whether the pending assignment is
 * completed here. The property update and the assignment completion share one transaction, and
 * failures are returned as an Error JobResponse rather than thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using MelriTro.DAL;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;
using MelriTro.SharedInfra.Models.IS;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.Workflow;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Interfaces;
using static MelriTro.Workflow.Shared.Constants;

namespace MelriTro.WF.Executor
{
    /// <summary>
    /// Scheduler job whose only working entry point is Run; JobCallBack always throws.
    /// </summary>
    public class CommandLineExecutor : ExecutorCommon, IJob
    {
        private readonly FinxContext finxContext;
        private readonly IProcessService processService;
        private readonly IWFPluginFactory wFPluginFactory;
        private readonly IProcessHandler processHandler;
        private readonly IUserService userService;
        private readonly INewDataItemService newDataItemService;
        private readonly IFilePropertiesService filePropertiesService;
        private readonly IProcDefService procDefService;

        /// <summary>
        /// Job arguments for Command Line executor
        /// </summary>
        private Dictionary<object, object> jobAruguments = new Dictionary<object, object>();

        private Dictionary<object, object> jobdata = new Dictionary<object, object>();
        private ILoggerFactory loggerFactory = null;
        PluginCommon pluginCommon = null;
        private readonly ILogger<CommandLineExecutor> logger = null;
        /// <summary>
        /// Set in Run only when file properties are found; otherwise it keeps its earlier value
        /// (null on a fresh instance), and that value is what the transaction passes to Update.
        /// </summary>
        private FileProperties fileproperty = null;

        /// <summary>
        /// Constructor injection for CommandLineExecutor
        /// </summary>
        public CommandLineExecutor(ILoggerFactory loggerFactory, PluginCommon pluginCommon, FinxContext finxContext, IProcessService processService, IWFPluginFactory wFPluginFactory, IProcessHandler processHandler,
            IUserService userService, INewDataItemService newDataItemService, IFilePropertiesService filePropertiesService, IProcDefService procDefService) : base(wFPluginFactory, loggerFactory)
        {
            this.loggerFactory = loggerFactory;
            this.pluginCommon = pluginCommon;
            this.logger = new Logger<CommandLineExecutor>(loggerFactory);
            this.finxContext = finxContext;
            this.processService = processService;
            this.wFPluginFactory = wFPluginFactory;
            this.processHandler = processHandler;
            this.userService = userService;
            this.newDataItemService = newDataItemService;
            this.filePropertiesService = filePropertiesService;
            this.procDefService = procDefService;
        }

        /// <summary>
        /// Asynchronous method to execute task defined for CommandLineExecutor
        /// Perform schedule job by executing task based on arguments
        /// </summary>
        /// <param name="jobModel">Schedule job containing arguments for task to be executed</param>
        /// <returns>Successful or failure status response</returns>
        public async Task<JobResponse> Run(JobModel jobModel)
        {
            try
            {
                // The shared PluginCommon and FinxContext are filled with this job's services,
                // tenant, teamspace and creator before any lookup, because the file-property calls
                // below receive finxContext.
                pluginCommon.userService = this.userService;
                pluginCommon.filePropertiesService = this.filePropertiesService;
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

                // JobData must be a Dictionary<object, object> holding the WFExecuteCommandLine
                // key, whose value is JSON. A bad cast, a missing key or malformed JSON throws
                // into the outer catch and yields Job_Error.
                jobAruguments = JsonConvert.DeserializeObject<Dictionary<object,object>>(((Dictionary<object, object>)jobModel.JobData)[Constants.WFExecuteCommandLine].ToString());
                String arguments = Convert.ToString(jobAruguments["Arguments"]);
                // The payload must also carry ProcessId, ItemId, ListId, Tag and
                // ProcessDataItemType. The Guid constructor and Convert.ToInt32 throw on malformed
                // values, which ends the job as Job_Error.
                Guid processId = new Guid(Convert.ToString(jobAruguments["ProcessId"]));

                Guid itemId = new Guid(Convert.ToString(jobAruguments["ItemId"]));
                Guid storeId = new Guid(Convert.ToString(jobAruguments["ListId"]));
                int Internaltag = Convert.ToInt32(jobAruguments["Tag"]);
                pluginCommon.ItemId = itemId;
                pluginCommon.StoreId = storeId;
                // Enum.Parse is case-sensitive here and throws on a name that LibraryType does not
                // define.
                pluginCommon.librarytype = (LibraryType)Enum.Parse(typeof(LibraryType), Convert.ToString(jobAruguments["ProcessDataItemType"]));

                // Hashtable returns null for an absent key, so every option read below is optional
                // except command.
                Hashtable h = pluginCommon.ParseArguments(arguments, true);

                string theCommand = (string)h["command"];
                if (string.IsNullOrEmpty(theCommand))
                {
                    // The exception is caught by the outer handler, so an empty command becomes a
                    // Job_Error response, not a crash.
                    throw new FinxException("Inavlid_Command", "Invalid Command.");
                }
                else
                {
                    if (logger.IsEnabled(LogLevel.Debug))
                    {
                        logger.LogDebug("Command: " + "{0}", theCommand);
                    }
                }

                string theArguments = (string)h["arguments"];
                if (theArguments == null)
                {
                    // A missing arguments option becomes an empty string, so the process is
                    // started with no arguments.
                    theArguments = "";
                }

                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("Arguments: " + "{0}", theArguments);
                }

                bool useShellExecute = false;
                string theUseShellExecute = (string)h["useshellexecute"];
		        if (theUseShellExecute != null)
		        {
			        theUseShellExecute = theUseShellExecute.ToLower();
			        // Only yes, true or 1 enable shell execute, compared after lowercasing; for
			        // example "YES" enables it, while "on" leaves it false.
			        if (theUseShellExecute == "yes" || theUseShellExecute == "true" || theUseShellExecute == "1")
			        {
				        useShellExecute = true;
			        }
		        }

		        if (logger.IsEnabled(LogLevel.Debug))
		        {
			        logger.LogDebug("Use Shell Execute: " + "{0}", useShellExecute);
		        }

		        System.Diagnostics.Process p = new System.Diagnostics.Process();
		        p.StartInfo.UseShellExecute = useShellExecute;
		        // Standard output can only be redirected when shell execute is off, so with shell
		        // execute on, output stays empty and the output column receives "".
		        p.StartInfo.RedirectStandardOutput = !useShellExecute;
		        p.StartInfo.FileName = theCommand;
		        p.StartInfo.Arguments = theArguments;
                p.StartInfo.CreateNoWindow = true;
                p.Start();

			    string output = "";
			    if (!useShellExecute)
			    {
			        // All output is read before WaitForExit, so the child never stalls on a full
			        // output pipe while this thread waits for it to exit.
			        output = p.StandardOutput.ReadToEnd();
                    if (logger.IsEnabled(LogLevel.Debug))
                    {
                        logger.LogDebug("Output: " + "{0}", output);
                    }
                }

                // Waiting here makes ExitCode valid when it is written to the exit code column
                // below.
                p.WaitForExit();

                WFProcessModel theProcess = await processService.GetProcess(processId);
                // The definition is fetched on a thread-pool task and the thread blocks on Result
                // until it arrives.
                var procdefTask = Task.Run(async () => await procDefService.GetProcDef(theProcess.DefId));
                WFProcDefModel procdef = procdefTask.Result;
                // Picks the first activity whose InternalTag equals the job's Tag. If none
                // matches, actdef is null and the next line throws into the outer catch.
                var actdef = procdef.WFActivityDef.Where(x => x.InternalTag == Internaltag).FirstOrDefault();
                // A true PluginMode makes the run synchronous, which skips CompleteAssignment in
                // the transaction below.
                pluginCommon.pluginSync = actdef.PluginMode;
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("Process Status: " + "{0}", theProcess.Status);
                    logger.LogDebug("ProcessId: " + "{0}", theProcess.ID);
                }
                logger.LogInformation("BRANCH: Should not wait for the process end.");
                // Every assignment completed by this executor is completed as Approved, whatever
                // the exit code.
                Decision decision = Decision.Approved;
                // Properties are looked up by the process's library id, the library type from the
                // payload and the process's data file id.
                var fileProperties = Task.Run(async () => await filePropertiesService.GetFileProperties(finxContext, theProcess.SolutionId_LibraryId, pluginCommon.librarytype, theProcess.DataFileId));
                if (fileProperties.Result != null)
                {
                    logger.LogInformation("File properties are not null");
                    fileproperty = fileProperties.Result;
                    string theExitCodeColumn = (string)h["exitcodecolumn"];
                    if (!string.IsNullOrEmpty(theExitCodeColumn))
                    {
                        if (theExitCodeColumn.StartsWith("["))
                        {
                            // One leading "[" and one trailing "]" are stripped: "[ExitCode]"
                            // becomes "ExitCode", "ExitCode" is unchanged, and "[[X]]" becomes
                            // "[X]".
                            theExitCodeColumn = theExitCodeColumn.Substring(1);
                        }
                        if (theExitCodeColumn.EndsWith("]"))
                        {
                            theExitCodeColumn = theExitCodeColumn.Substring(0, theExitCodeColumn.Length - 1);
                        }
                        if (logger.IsEnabled(LogLevel.Debug))
                        {
                            logger.LogDebug("Exit Code Column: " + "{0}", theExitCodeColumn);
                        }
                        
                        fileproperty[theExitCodeColumn].Value = p.ExitCode;
                    }

                    string theOutputColumn = (string)h["outputcolumn"];
                    if (!string.IsNullOrEmpty(theOutputColumn))
                    {
                        if (theOutputColumn.StartsWith("["))
                        {
                            theOutputColumn = theOutputColumn.Substring(1);
                        }
                        if (theOutputColumn.EndsWith("]"))
                        {
                            theOutputColumn = theOutputColumn.Substring(0, theOutputColumn.Length - 1);
                        }
                        if (logger.IsEnabled(LogLevel.Debug))
                        {
                            logger.LogDebug("Output Column: " + "{0}", theOutputColumn);
                        }
                        
                        // The column receives the full captured standard output, or an empty
                        // string when shell execute was used.
                        fileproperty[theOutputColumn].Value= output;
                    }
                }
                // Commit and rollback happen only when this manager owns the transaction;
                // otherwise the outer owner decides the outcome.
                using (IFinxDBTransactionManager tran = processService.BeginTransaction())
                {
                    try
                    {
                        // The update is awaited synchronously, so a failure surfaces as an
                        // AggregateException caught by the inner handler, which rolls back.
                        var fileTask = Task.Run(async () => await filePropertiesService.Update(fileproperty, finxContext));
                        fileTask.Wait();
                        logger.LogInformation("File Properties has been updated.");

                        #region Workflow.Complete()
                        if (!pluginCommon.pluginSync)
                        {
                            logger.LogInformation("About to complete Assignment");

                            // The assignment is completed through the process handler inside the
                            // same transaction as the property update, so both are committed
                            // together.
                            await processHandler.CompleteAssignment(jobModel.AssignmentId.Value, decision, jobModel.Comments, null);

                        }
                        if (tran.OwnTransaction)
                            tran.CommitTran();
                        logger.LogInformation("Assignment completed successfully");
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // A failed update or completion rolls back and returns an Error response
                        // naming the assignment, without rescheduling.
                        if (tran.OwnTransaction)
                            tran.RollbackTran();
                        logger.LogError("Error Occured: {0}", ex);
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
                // Success is reported only after the properties were saved and, in non-synchronous
                // mode, the assignment was completed.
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
                // Failures before the transaction, such as bad job data, a missing activity, or a
                // command that cannot start, end here as Job_Error without rescheduling.
                logger.LogError("Error Occured: {0}", ex);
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
            // This executor has no callback phase, so every callback request throws.
            throw new NotSupportedException();
        }
        
    }
}
