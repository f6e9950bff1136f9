/*
 * Runs a scheduled job that executes a PowerShell command taken from a workflow activity's
 * arguments, and can write the script's text output into a column of the process's data file. Run
 * scopes the FinxContext to the job, then loads the process, its definition and the activity
 * matched by internal tag. It parses the command, arguments and outputcolumn options through
 * PluginCommon. PowerShellExecute runs the script in a fresh runspace and returns its output as
 * text. The file properties are fetched and changed in memory first, held in the fileproperty and
 * updated fields, and saved only inside the transaction that also completes the assignment for
 * non-synchronous plugins.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Threading.Tasks;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.IS;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.WF.Executor;
using MelriTro.Workflow;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;

namespace MelriTro.WF.Executor
{
    /// <summary>
    /// Execute Powershell Executor
    /// </summary>
    /// <seealso cref="ExecutorCommon" />
    /// <seealso cref="IJob" />
    public class ExecutePowershellPluginExecutor : ExecutorCommon, IJob
    {
        /// <summary>
        /// The file properties service event
        /// </summary>
        private readonly IFilePropertiesService filePropertiesService;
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
        /// The new data item service event
        /// </summary>
        private readonly MelriTro.SharedInfra.IServices.INewDataItemService newDataItemService;
        /// <summary>
        /// The logger
        /// </summary>
        private readonly ILogger<ExecutePowershellPluginExecutor> logger = null;
        /// <summary>
        /// The process definition service
        /// </summary>
        private readonly IProcDefService procDefService;
        /// <summary>
        /// The fileproperty
        /// </summary>
        private FileProperties fileproperty = null;
        /// <summary>
        /// The updated
        /// </summary>
        private bool updated = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutePowershellPluginExecutor" /> class.
        /// </summary>
        /// <param name="loggerFactory">The logger factory.</param>
        /// <param name="pluginCommon">The plugin common.</param>
        /// <param name="bradadorContext">The bradador context.</param>
        /// <param name="processService">The process service.</param>
        /// <param name="wFPluginFactory">The w f plugin factory.</param>
        /// <param name="processHandler">The process handler.</param>
        /// <param name="userService">The user service.</param>
        /// <param name="newDataItemService">The new data item service.</param>
        /// <param name="procDefService">The proc definition service.</param>
        /// <param name="filePropertiesService">The file properties service.</param>
        public ExecutePowershellPluginExecutor(ILoggerFactory loggerFactory, PluginCommon pluginCommon, MelriTro.SharedInfra.FinxContext bradadorContext, MelriTro.Workflow.IProcessService processService, MelriTro.Workflow.IWFPluginFactory wFPluginFactory, MelriTro.Workflow.Interfaces.IProcessHandler processHandler, MelriTro.SharedInfra.IServices.IUserService userService, MelriTro.SharedInfra.IServices.INewDataItemService newDataItemService, IProcDefService procDefService, IFilePropertiesService filePropertiesService) : base(wFPluginFactory, loggerFactory)
        {
            // Only the logger factory is used to build this class's logger; the base class
            // receives the same factory and plugin factory.
            this.loggerFactory = loggerFactory;
            this.pluginCommon = pluginCommon;
            logger = new Logger<ExecutePowershellPluginExecutor>(loggerFactory);
            this.bradadorContext = bradadorContext;
            this.processService = processService;
            this.wFPluginFactory = wFPluginFactory;
            this.processHandler = processHandler;
            this.userService = userService;
            this.newDataItemService = newDataItemService;
            this.procDefService = procDefService;
            this.filePropertiesService = filePropertiesService;
        }


        /// <summary>
        /// Runs the specified power shell.
        /// </summary>
        /// <param name="Cmd">The command.</param>
        /// <returns>
        /// System.String.
        /// </returns>
        private string PowerShellExecute(string Cmd)
        {
            // The runspace is declared outside the try so the finally block can dispose it. If
            // CreateRunspace itself throws, it is still null, which the null-conditional call
            // handles.
            Runspace runSpace = null;
            try
            {
                //Create the runspace for the powershell to use
                runSpace = RunspaceFactory.CreateRunspace();

                //Open the runspace for querying
                runSpace.Open();

                // A new runspace and pipeline are created on each call, so nothing defined by one
                // script is visible to the next.
                Pipeline pipeLine = runSpace.CreatePipeline();

                //Add the script to the pipeline for exection
                pipeLine.Commands.AddScript(Cmd);

                //Execute the script synchronously.  
                System.Collections.ObjectModel.Collection<PSObject> psObjects = pipeLine.Invoke();

                //Convert the output of the script to a string.
                StringBuilder stringBuilder = new StringBuilder();
                // This flag records whether any line was written, so the trailing blank line is
                // added only when there is output.
                bool rtrn = false;
                foreach (PSObject psObject in psObjects)
                {
                    // Null results and results whose text is empty are dropped. For example,
                    // outputs "a", "" and "b" give "a", newline, "b", newline, and then one extra
                    // newline. No output at all gives an empty string.
                    if (psObject != null && psObject.ToString().Length > 0)
                    {
                        stringBuilder.AppendLine(psObject.ToString());
                        rtrn = true;
                    }
                }
                if (rtrn)
                {
                    stringBuilder.AppendLine();
                }

                return stringBuilder.ToString();
            }
            catch (Exception ex)
            {
                // A script or runspace failure is logged and rethrown unchanged, so Run's outer
                // catch reports it as Job_Error.
                logger.LogError("Error Occured: {0}", ex);
                throw;
            }
            finally
            {
                // This runs on success and on failure, so every runspace opened here is released.
                runSpace?.Dispose();
            }
        }
        #region IJob Implementation

        /// <summary>
        /// Runs the specified job model.
        /// </summary>
        /// <param name="jobModel">The job model.</param>
        /// <returns>
        /// <see cref="JobResponse" />
        /// </returns>
        /// <exception cref="FinxException">ExecutePowershellPlugin_Command_Parameter_Missing, "Missing command parameter in ExecutorPowerShell plugin"</exception>
        public async Task<JobResponse> Run(JobModel jobModel)
        {
            // An error from any step outside the transaction makes Run return Job_Error from the
            // outer catch. Errors while reading or writing the output column are the one
            // exception: they are only logged as warnings.
            try
            {
                // Only the user service is injected into the shared PluginCommon here, before its
                // parsing helpers are used.
                pluginCommon.userService = userService;
                var name = string.Empty;
                logger.LogDebug($"Entering Run Execute PowerShell Plugin Executor");
                // The context is set to the job's tenant, teamspace and creator before the
                // services below are called, since the file-properties calls receive it directly.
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
                // JobData must be a Dictionary<object, object> whose entry under the PowerShell
                // plugin key renders as a JSON object. That object must hold ProcessId, Tag,
                // ProcessDataItemType and Arguments; a missing key throws KeyNotFoundException
                // into the outer catch.
                jobAruguments = JsonConvert.DeserializeObject<Dictionary<object, object>>(((Dictionary<object, object>)jobModel.JobData)[MelriTro.Workflow.Shared.Constants.WFExecutePowershellPlugin].ToString());
                var processId = new Guid(Convert.ToString(jobAruguments["ProcessId"]));
                var Internaltag = Convert.ToInt32(jobAruguments["Tag"]);                
                WFProcessModel theProcess = await processService.GetProcess(processId);
                // The call blocks on Task.Run(...).Result. A failure arrives as an
                // AggregateException, and an unmatched tag leaves actdef null, so the next line
                // throws. Both end as Job_Error.
                WFProcDefModel procdefTask = Task.Run(async () => await procDefService.GetProcDef(theProcess.DefId)).Result;
                WFActivityDefModel actdef = procdefTask.WFActivityDef.Where(x => x.InternalTag == Internaltag).FirstOrDefault();
                // The plugin mode copied here decides at the end whether this job completes the
                // assignment itself.
                pluginCommon.pluginSync = actdef.PluginMode;
                jobAruguments = JsonConvert.DeserializeObject<Dictionary<object, object>>(((Dictionary<object, object>)jobModel.JobData)[MelriTro.Workflow.Shared.Constants.WFExecutePowershellPlugin].ToString());
                // Enum.Parse accepts either a LibraryType member name or its numeric value as
                // text. Any other text throws ArgumentException into the outer catch.
                pluginCommon.librarytype = (LibraryType)Enum.Parse(typeof(LibraryType), Convert.ToString(jobAruguments["ProcessDataItemType"]));
                var arguments = Convert.ToString(jobAruguments["Arguments"]);                
                var h = pluginCommon.ParseArguments(arguments, true);                
                // The options are read by name from the parsed arguments: "arguments" is appended
                // to the script, "command" is required, and "outputcolumn" is optional.
                string theArguments = pluginCommon.ArgString(h, "arguments");
                string theCommand = pluginCommon.ArgString(h, "command");
                string theOutputColumn = pluginCommon.ArgString(h, "outputcolumn");
                if (string.IsNullOrEmpty(theCommand))
                {
                    //a command must be provided
                    throw new FinxException("ExecutePowershellPlugin_Command_Parameter_Missing", "Missing command parameter in ExecutorPowerShell plugin");
                }
                // A missing arguments option becomes an empty string, so the script is the command
                // followed by one space. For example, command "Get-Date" with no arguments runs
                // "Get-Date ".
                if (theArguments == null)
                {
                    theArguments = "";
                }                
                // The command runs synchronously before any transaction is opened. A script
                // failure propagates from here to the outer catch as Job_Error.
                string output = PowerShellExecute(theCommand + " " + theArguments);
                // The output is written only when an output column is named. Without one, the
                // script's text is discarded, and the job still goes on to the assignment step.
                if (!string.IsNullOrEmpty(theOutputColumn))
                {
                    try
                    {
                        // The file properties are looked up by the process's library id, the
                        // parsed library type and the process's data file id. The lookup is
                        // blocked on through Result.
                        Task<FileProperties> fileProperties = Task.Run(async () => {
                            return await filePropertiesService.GetFileProperties(bradadorContext, theProcess.SolutionId_LibraryId, pluginCommon.librarytype, theProcess.DataFileId);
                        });
                        if (fileProperties.Result != null)
                        {
                            // may or may not be wrapped in []
                            if (theOutputColumn.StartsWith("["))
                            {
                                // At most one leading "[" and one trailing "]" are removed, so
                                // "[Status]" becomes "Status". "Status" is left as it is.
                                theOutputColumn = theOutputColumn.Substring(1);
                            }
                            if (theOutputColumn.EndsWith("]"))
                            {
                                theOutputColumn = theOutputColumn.Substring(0, theOutputColumn.Length - 1);
                            }
                            fileproperty = fileProperties.Result;
                            // Only the in-memory copy is changed here. The change is saved later,
                            // inside the transaction, when updated is true.
                            fileproperty[theOutputColumn].Value = output;
                            updated = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the lookup or the column assignment is only logged. In
                        // that case updated is not set here, and the job carries on to the
                        // transaction.
                        logger.LogWarning("Exception thrown (continuing): {0}", ex);
                    }


                }

                // The file update and the assignment completion share this transaction. Commit and
                // rollback are issued only when OwnTransaction is set on it.
                using (var tran = processService.BeginTransaction())
                {
                    try
                    {
                        var decision = Decision.Approved;

                        if (updated)
                        {
                            // Saving blocks through Wait. A failure arrives as an
                            // AggregateException, which the catch below turns into an error
                            // response.
                            var fileTask = Task.Run(async () => await filePropertiesService.Update(fileproperty, bradadorContext));
                            fileTask.Wait();
                            logger.LogInformation("File Properties has been updated.");
                        }

                        logger.LogInformation("About to complete Assignment");
                        // A synchronous plugin leaves the assignment open here. Otherwise the
                        // assignment is approved with the job's comments, and the cast requires
                        // AssignmentId to have a value.
                        if (!pluginCommon.pluginSync)
                        {
                            await processHandler.CompleteAssignment((Guid)jobModel.AssignmentId, decision, jobModel.Comments);
                        }
                        if (tran.OwnTransaction)
                            tran.CommitTran();
                        logger.LogInformation("Assignment completed successfully");
                    }
                    catch (Exception ex)
                    {
                        // A failed save or completion rolls back the owned transaction and reports
                        // an error without rescheduling, naming the assignment in the message.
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
            catch (Exception ex)
            {
                return new JobResponse()
                {
                    IsReshedule = false,
                    JobData = (Dictionary<object, object>)jobModel.JobData,
                    JobId = jobModel.JobId,
                    JobMessage = "Job_Error",
                    status = JobStatus.Error
                };
            }
            // Reached only when neither catch returned, that is, after the transaction was
            // committed.
            return new JobResponse()
            {
                IsReshedule = false,
                JobData = (Dictionary<object, object>)jobModel.JobData,
                JobId = jobModel.JobId,
                JobMessage = "Job_Completed",
                status = JobStatus.Completed
            };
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
