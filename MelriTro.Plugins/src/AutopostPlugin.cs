/*
 * Builds and submits a scheduled AutoRun job for a workflow's data file. OnWorkFlowEvent reads the
 * plugin arguments through ArgString, ArgInt and ArgBool, loads the file record named by the
 * base-class listId and ItemId, works out a start time and a runner user, and checks that the
 * file's script exists. It then packs these values into a WFAutoRunData dictionary inside a
 * JobModel, which it hands to jobManager.AddJob. A missing file, missing preferences or a script
 * lookup with errors stops the method with a FinxException before any job is added. The mstrRunner
 * and validate fields are set and read within a single OnWorkFlowEvent call.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelriTro.DAL.Entities;
using MelriTro.FR.Constant;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Scheduler;

namespace MelriTro.Plugins
{
    public class AutopostPlugin : PluginCommon, IWFPluginAction
    {
        /// <summary>
        /// Runner node name from the runnernode argument; an empty value makes the swimlane
        /// performer the runner.
        /// </summary>
        private string mstrRunner;
        private readonly ILogger logger;
        /// <summary>
        /// Validate flag from the arguments, passed into the job data unchanged.
        /// </summary>
        private bool validate;

        public AutopostPlugin(ILoggerFactory loggerFactory, FinxContext finxContext)
            : base(loggerFactory, finxContext)
        {
            logger = new Logger<AutopostPlugin>(loggerFactory);
        }

        /// <summary>
        /// Returns true once the job is queued; the failure paths throw rather than return false.
        /// </summary>
        public bool OnWorkFlowEvent()
        {
            logger.LogDebug("Entering");
            Hashtable h;
            // Each Arg helper below turns a missing or malformed value into an empty string, zero
            // or false instead of throwing, so a retries value of "abc" becomes 0.
            h = ParseArguments(arguments, true);
            int Retries = ArgInt(h, "retries");
            int RetryMinutes = ArgInt(h, "retryminutes");
            // Attempts stays 0 unless SystemPost is on but no system account is set up for
            // autorun, in which case it becomes 1 and is stored with the job.
            int Attempts = 0;
            mstrRunner = ArgString(h, "runnernode");
            validate = ArgBool(h, "validate");
            string scriptArg = ArgString(h, "scriptname");

            var scheduleDataWFAutorun = new Dictionary<object, object>();
            var jobData = new Dictionary<object, object>();

            Guid userId = Guid.Empty;
            string userName = "";
            string comment = "";

            logger.LogDebug("About to get the DataFile with Storeid: {0} and FileId: {1}", listId, ItemId);
            // Blocks on the async lookup through .Result and takes the first matching record; the
            // casts expect the service result to be a DataFileProjectionEnt, and a failed lookup
            // surfaces as an AggregateException.
            DataFileWithFileEnt fileInfo = ((DataFileProjectionEnt)((ServiceResponse<object>)dataFileService.GetDataFileByIdAsync(finxContext, listId, ItemId)).Result).DataFile.FirstOrDefault();
            if (fileInfo == null) { logger.LogError("File not found with Id: {0}", ItemId); throw new FinxException("File_NotFound", "Files not found"); }

            // Start time trace: it begins at the current UTC time; for an Autorun or no-review
            // file with an AutoRunTime of 09:00 local it moves to that time in UTC;
            // AutoRunAfterReview then resets it to now.
            DateTime? startDate = DateTime.UtcNow;

            //Set start time(ststing when to start the process) from datafilemodel fileInfo
            if (fileInfo.Autorun != null && Convert.ToBoolean(fileInfo.Autorun) || String.Equals(fileInfo.DataReviewProcess, "No Data Review Process", StringComparison.InvariantCultureIgnoreCase))
            {
                // Applies only when the file's Autorun flag is set or its review process is the
                // "No Data Review Process" value, compared without regard to case. A missing
                // AutoRunTime keeps startDate at the current time.
                startDate = fileInfo.AutoRunTime == null ? startDate : fileInfo.AutoRunTime.Value.ToUniversalTime();
            }

            // Checked after the AutoRunTime step, so a file flagged to run after review starts at
            // once even when an AutoRunTime was set.
            if (fileInfo.AutoRunAfterReview)
            {
                startDate = DateTime.UtcNow;
            }
            
            logger.LogDebug("AutoRunAfterReview: {0}", fileInfo.AutoRunAfterReview);

            logger.LogDebug("SystemPost {0}", fileInfo.SystemPost);
            //if SystemPost is ON, the system will do autorun
            if (Convert.ToBoolean(fileInfo.SystemPost))
            {
                logger.LogDebug("This datafile has SystemPost Enabled");

                // The team space's application preferences decide whether a configured system
                // account runs the job; a non-success status aborts with Preferences_NOT_FOUND.
                var preference = System.Threading.Tasks.Task.Run(async () => await applicationDefaultsService.GetPreferences(TeamSpaceId, (byte)SharedInfra.Enums.EnumResource.App, (byte)SharedInfra.Enums.EnumKeyCategory.Preferences)).Result;
                if ((SharedInfra.ResponseStatus)preference.ResponseStatus != SharedInfra.ResponseStatus.Success)
                {
                    logger.LogError("Preferences Not Found");
                    throw new FinxException("Preferences_NOT_FOUND", "Preferences not found");
                }
                logger.LogDebug("Got the preferences");
                logger.LogDebug("SystemAccountAutorun: {0}", preference.Result.SystemAccountAutorun);
                if (preference.Result.SystemAccountAutorun)
                {
                    logger.LogDebug("About to get the user with userid: {0}", preference.Result.SystemAccountId);
                    // SystemAccountId is parsed by the Guid constructor, so a value that is not a
                    // Guid throws FormatException here.
                    var userInfo = System.Threading.Tasks.Task.Run(async () => await userService.GetById(new Guid(preference.Result.SystemAccountId))).Result;
                    userId = userInfo.Result.UserId;
                    userName = userInfo.Result.UserName;
                }
                else
                {
                    // No runner is chosen on this path: userId stays Guid.Empty and userName stays
                    // empty, because the performer branch below runs only when SystemPost is off.
                    // The job is queued with an empty runner plus this comment.
                    Attempts = Attempts + 1;
                    comment = "System Post(SystemAccountAutorun) not found";
                    logger.LogWarning("System Post(SystemAccountAutorun) not found");
                }

            }

            short fileVersion = fileInfo.Version;

            //if SystemPost is OFF, the particular user will do autorun
            //Get the User ID
            if (!Convert.ToBoolean(fileInfo.SystemPost))
            {
                // An empty runnernode argument means the performer comes from the swimlane, while
                // a named runner node means the most recent actor of that activity.
                logger.LogDebug("mstrRunner: {0}", mstrRunner);
                if (String.IsNullOrEmpty(mstrRunner))
                {
                    logger.LogDebug("About to get the performer from Swimlane");
                    //could not find in a workflow runner node, so use the swimlane performer
                    var user = performerService.GetTopPerformerForSwimlane(internalTag, processId, processDefId);
                    userId = user.UserId;
                    userName = user.Name;
                }
                else
                {
                    logger.LogDebug("About to get the performer from Activity");
                    // Takes the user who most recently acted on the named runner activity of this
                    // process.
                    var user = performerService.GetRecentActorOfActivity(processId, processDefId, mstrRunner);
                    userId = user.UserId;
                    userName = user.Name;
                }
            }

            // The script check runs under a context whose LoggedInUserId is the runner chosen
            // above, which is Guid.Empty when no runner was found.
            var scriptFileInfoTask = System.Threading.Tasks.Task.Run(async () => await (System.Threading.Tasks.Task<ServiceResponse<object>>)scriptFileService.CheckSolutionByNameAsync(
                                                                                            new FinxContext { TeamspaceId = TeamSpaceId, TenantId = TenantId, LoggedInUserId = userId },
                                                                                            fileInfo.ScriptStoreId,
                                                                                            fileInfo.ScriptName));
            scriptFileInfoTask.Wait();
            var scriptFileInfo = scriptFileInfoTask.Result;
            // Any reported error counts as a missing script; a null or empty Errors collection
            // means the lookup succeeded.
            if (scriptFileInfo.Errors != null && scriptFileInfo.Errors.Count() > 0)
            {
                logger.LogError("Error: {0} with ScriptStoreId: {1} and ScriptName: {2}", "ScriptFile Not Found", fileInfo.ScriptStoreId, fileInfo.ScriptName);
                throw new FinxException("ScriptFile_NOT_FOUND", "Script Files not found");
            }
            var scriptFileData = (CheckScriptByName)scriptFileInfo.Result;

            //if sap conntion is available in datafile, then use that sap connection. otherwise use the connection of the script file
            var sapConnName = fileInfo.SapConnectionName;
            // Example: an empty file value with the script's connection set to ERP01 gives ERP01;
            // a non-empty file value is used as is.
            if (String.IsNullOrEmpty(sapConnName))
                sapConnName = scriptFileData.SapConnectionName;


            //Get scheduling data for WFAuto
            scheduleDataWFAutorun.Add("Executor", "TalberenAutorunExecutor");
            // Most values are stored as strings, while Attempts, SystemPost, Validate and the
            // script fields keep their own types. Dictionary.Add throws on a repeated key, so each
            // key must stay unique.
            scheduleDataWFAutorun.Add("TenantId", Convert.ToString(TenantId));
            scheduleDataWFAutorun.Add("TeamspaceId", Convert.ToString(TeamSpaceId));
            scheduleDataWFAutorun.Add("HostName", hostName);
            scheduleDataWFAutorun.Add("ListId", Convert.ToString(listId));
            scheduleDataWFAutorun.Add("WebId", webId);
            scheduleDataWFAutorun.Add("ListName", listName);
            scheduleDataWFAutorun.Add("RelativeUrl", relativeURL);
            scheduleDataWFAutorun.Add("ProcessId", Convert.ToString(processId));
            scheduleDataWFAutorun.Add("ProcessDefId", Convert.ToString(processDefId));
            scheduleDataWFAutorun.Add("AssignmentId", Convert.ToString(assignmentId));
            scheduleDataWFAutorun.Add("Tag", Convert.ToString(internalTag));
            scheduleDataWFAutorun.Add("PluginSync", Convert.ToString(pluginSync));
            scheduleDataWFAutorun.Add("ItemId", Convert.ToString(ItemId));
            scheduleDataWFAutorun.Add("Arguments", arguments);
            scheduleDataWFAutorun.Add("NodeName", nodeName);
            scheduleDataWFAutorun.Add("RunnerNode", mstrRunner);
            scheduleDataWFAutorun.Add("RetryMinutes", Convert.ToString(RetryMinutes));
            scheduleDataWFAutorun.Add("Retries", Convert.ToString(Retries));
            scheduleDataWFAutorun.Add("RunnerId", Convert.ToString(userId));
            scheduleDataWFAutorun.Add("RunnerName", userName);
            // StartDate is written with DateTime.ToString(), which uses the current culture's
            // format, while JobModel.StartDate below keeps the DateTime value.
            scheduleDataWFAutorun.Add("StartDate", startDate.Value.ToString());
            scheduleDataWFAutorun.Add("FileVersion", fileVersion.ToString());
            scheduleDataWFAutorun.Add("SapConnectionName", sapConnName);
            scheduleDataWFAutorun.Add("Attempts", Attempts);
            scheduleDataWFAutorun.Add("SystemPost", Convert.ToBoolean(fileInfo.SystemPost));
            scheduleDataWFAutorun.Add("ScriptName", fileInfo.ScriptName);
            scheduleDataWFAutorun.Add("ScriptId", scriptFileData.FileId);
            scheduleDataWFAutorun.Add("ScriptStoreid", fileInfo.ScriptStoreId);
            scheduleDataWFAutorun.Add("ScriptVersion", fileInfo.ScriptVersion);
            scheduleDataWFAutorun.Add("JobXML", fileInfo.FileInfo);
            scheduleDataWFAutorun.Add("RunTimeScriptName", scriptArg);
            scheduleDataWFAutorun.Add("Validate", validate);
            jobData.Add("WFAutoRunData", scheduleDataWFAutorun);

            //Create scheduling job
            var jobId = Guid.NewGuid();
            // MoreInfo carries only the runner name, as a one-property JSON object.
            var jsonObj = new JObject();
            jsonObj.Add("Runner", userName);
            var moreData = jsonObj.ToString();

            // JobId is a new Guid on every call, so running the plugin twice for the same file
            // adds two separate jobs.
            var job = new JobModel
            {
                JobData = jobData,
                MoreInfo = moreData,
                StartDate = startDate.Value,
                JobId = jobId,
                Type = "AutoRun",
                CreatedBy = userId,
                ClassName = "AutoRunJobExecutor",
                AssignmentId = assignmentId,
                TenantId = TenantId,
                TeamspaceId = TeamSpaceId,
                RunnerUserName = userName,
                Comments = comment,
                CronExpression = "",
                ProcessId = processId,
                FileId = ItemId,
                FileStoreId = listId,
                JobName = fileInfo.Title,
            };

            
            // Only scripts typed FileReporter get that product type; every other script type is
            // filed as DataManager.
            if (scriptFileData.ScriptType == Convert.ToByte(FR.Constant.ScriptType.FileReporter))
            {
                job.ProductType = ProductType.FileReporter;
            }
            else
            {
                job.ProductType = ProductType.DataManager;
            }

            #region Logging
            // The IsEnabled check skips building all these entries when debug logging is off.
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("JobId: {0}", jobId);
                logger.LogDebug("FileVersion: {0}", fileVersion);
                logger.LogDebug("StartDate: {0}", startDate);
                logger.LogDebug("RunnerName: {0}", userName);
                logger.LogDebug("RunnerId: {0}", userId);
                logger.LogDebug("ListName: {0}", listName);
                logger.LogDebug("ListId: {0}", listId);
                logger.LogDebug("ProcessId: {0}", processId);
                logger.LogDebug("ProcessDefId: {0}", processDefId);
                logger.LogDebug("Tag: {0}", internalTag);
                logger.LogDebug("PluginSync: {0}", pluginSync);
                logger.LogDebug("TeamspaceId: {0}", TeamSpaceId);
                logger.LogDebug("TenantId: {0}", TenantId);
                logger.LogDebug("ScriptStoreid: {0}", fileInfo.ScriptStoreId);
                logger.LogDebug("ScriptVersion: {0}", fileInfo.ScriptVersion);
                logger.LogDebug("ScriptName: {0}", fileInfo.ScriptName);
                logger.LogDebug("ScriptId: {0}", scriptFileData.FileId);
                logger.LogDebug("SapConnectionName: {0}", fileInfo.SapConnectionName);
            }
            #endregion

            logger.LogDebug("About to add the AutoRun job in the scheduler");
            // Blocks until AddJob completes; an exception from it surfaces as an
            // AggregateException from Wait.
            var addResult = System.Threading.Tasks.Task.Run(async () => await jobManager.AddJob(job, false, 3));
            addResult.Wait();
            var addKeyResult = addResult.Result;
            logger.LogDebug("Exiting");
            return true;
        }


        /// <summary>
        /// Returns the value for the key as a string, or an empty string when the key is absent,
        /// the value is null, or the value is not a string (the failed cast is caught).
        /// </summary>
        private string ArgString(Hashtable h, string key)
        {
            string val = "";
            try { val = (string)h[key]; }
            catch { }
            return val == null ? "" : val;
        }

        /// <summary>
        /// Parses the text from ArgString; empty, non-numeric or out-of-range text such as
        /// 2147483648 makes Convert.ToInt32 throw, and the caught exception leaves 0.
        /// </summary>
        private int ArgInt(Hashtable h, string key)
        {
            int val = 0;
            string s = ArgString(h, key);
            try { val = Convert.ToInt32(s); }
            catch { }
            return val;
        }

        /// <summary>
        /// True only for "true", "yes" or "1" in any letter case, so " yes" with a space gives
        /// false. A missing key makes ToString throw NullReferenceException, which is caught and
        /// gives false.
        /// </summary>
        private bool ArgBool(Hashtable h, string key)
        {
            bool val = false;
            try
            {
                string s = h[key].ToString().ToLower();
                if (s == "true" || s == "yes" || s == "1")
                {
                    val = true;
                }
            }
            catch { }

            return val;
        }

    }
}
