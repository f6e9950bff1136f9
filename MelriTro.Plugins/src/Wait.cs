/*
 * Schedules a job whose start time comes from the plugin's until argument. OnWorkFlowEvent first
 * reads that argument as a time span added to the current UTC time, and if that fails, as an
 * absolute date and time. When either parse works, it adds a job naming CompleteAssignmentExecutor
 * as its class to the job manager, with that start time. If a serviceidcolumn argument is also
 * given, the new job id is then written into that column of the item's file properties. The method
 * returns true on every path that does not throw, including when nothing was scheduled.
 */
namespace MelriTro.Plugins
{
    using Microsoft.Extensions.Logging;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using MelriTro.Plugins.PluginHelper;
    using MelriTro.SharedInfra;
    using MelriTro.SharedInfra.Constant;
    using MelriTro.SharedInfra.Models.UG;
    using MelriTro.SharedInfra.Scheduler;
    using MelriTro.Workflow.Shared;

    public class Wait : PluginCommon, IWFPluginAction
    {
        private ILogger logger;

        /// <summary>
        /// This constructor matches the signature that WFPluginFactory invokes through
        /// Activator.CreateInstance.
        /// </summary>
        public Wait(ILoggerFactory loggerFactory, FinxContext finxContext)
         : base(loggerFactory, finxContext)
        {
            this.logger = new Logger<Wait>(loggerFactory);
        }

        public bool OnWorkFlowEvent()
        {
            this.logger.LogDebug("Entering");
            Dictionary<object, object> dataDict = new Dictionary<object, object>();
            Dictionary<object, object> jobdata = new Dictionary<object, object>();
            // Argument keys are read in lower case, as "until" and "serviceidcolumn"; a missing
            // key gives null from the Hashtable.
            Hashtable table = this.ParseArguments(arguments, false);
            string until = this.ProcessArgumentSubstitutions((string)table["until"], FormXml);
            if (this.logger.IsEnabled(LogLevel.Debug))
                this.logger.LogDebug("until argument: {0}", until);

            // With no until value no job is added, and the method still returns true.
            if (until != null)
            {
                LoggerExtensions.LogInformation(this.logger, "About to process.");
                DateTime startDate = DateTime.UtcNow;
                bool success = false;
                try
                {
                    LoggerExtensions.LogInformation(this.logger, "About to parse the TimeSpan.");
                    // The time span is tried first and is counted from the UTC moment captured
                    // above: "01:30:00" gives a start 90 minutes from now, and "2.00:00:00" gives
                    // a start two days from now.
                    TimeSpan ts = TimeSpan.Parse(until);
                    LoggerExtensions.LogInformation(this.logger, "Parsed the TimeSpan.");
                    startDate = startDate.Add(ts);
                    success = true;
                }
                catch (Exception)
                {
                    LoggerExtensions.LogInformation(this.logger, "Parsing the TimeSpan was unsuccessful.");
                    try
                    {
                        LoggerExtensions.LogInformation(this.logger, "About to parse the DateTime.");
                        // This runs only when the text is not a time span; the parsed date and
                        // time replaces the UTC-based start date entirely.
                        startDate = DateTime.Parse(until);
                        LoggerExtensions.LogInformation(this.logger, "Parsed the DateTime.");
                        success = true;
                    }

                    catch (Exception)
                    {
                        // If neither parse works, success stays false and no job is added.
                        LoggerExtensions.LogWarning(this.logger, "Parsing the DateTime was unsuccessful.");
                        this.logger.LogWarning("until argument: {0}", until);
                    }
                }

                if (success)
                {
                    // This Guid serves both as the job id and as the value later written to the
                    // service id column.
                    Guid guid = Guid.NewGuid();
                    dataDict.Add("LibraryType", this.librarytype);
                    jobdata.Add("CompleteAssignmentExecutorData", dataDict);
                    // CreatedBy reads LoggedInUserId.Value, so the context must carry a logged-in
                    // user id, or this throws InvalidOperationException; FileStoreId comes from
                    // listId, which the factory sets to the variable model's store id.
                    JobModel job = new JobModel
                    {
                        JobData = jobdata,
                        MoreInfo = "",
                        StartDate = startDate,
                        JobId = guid,
                        Type = "WaitPlugin",
                        CreatedBy = this.finxContext.LoggedInUserId.Value,
                        ClassName = "CompleteAssignmentExecutor",
                        AssignmentId = this.assignmentId,
                        TenantId = this.TenantId,
                        TeamspaceId = this.TeamSpaceId,
                        RunnerUserName = "",
                        Comments = "",
                        CronExpression = "",
                        ProcessId = this.processId,
                        ProductType = 0,
                        FileId = this.ItemId,
                        FileStoreId = this.listId,
                        JobName = "WaitPlugin"
                    };

                    if (this.logger.IsEnabled(LogLevel.Debug))
                    {
                        this.logger.LogDebug("JobId: {0}", guid);
                        this.logger.LogDebug("StartDate: {0}", startDate);
                        this.logger.LogDebug("ListName: {0}", this.listName);
                        this.logger.LogDebug("ListId: {0}", this.listId);
                        this.logger.LogDebug("ProcessId: {0}", this.processId);
                        this.logger.LogDebug("ProcessDefId: {0}", this.processDefId);
                        this.logger.LogDebug("Tag: {0}", this.internalTag);
                        this.logger.LogDebug("PluginSync: {0}", this.pluginSync);
                        this.logger.LogDebug("TeamSpaceId: {0}", job.TeamspaceId);
                        this.logger.LogDebug("TenantId: {0}", job.TenantId);
                        this.logger.LogDebug("FileId/ItemId: {0}", job.FileId);
                        this.logger.LogDebug("FileStoreId: {0}", job.FileStoreId);
                        this.logger.LogDebug("Type: {0}", job.Type);
                        this.logger.LogDebug("ClassName: {0}", job.ClassName);
                        this.logger.LogDebug("CreatedBy: {0}", job.CreatedBy);
                        this.logger.LogDebug("AssignmentId: {0}", job.AssignmentId);
                        this.logger.LogDebug("ProcessId: {0}", job.ProcessId);
                    }

                    // The job is added synchronously before any file property update, so the
                    // column is written only after AddJob completes; a failure arrives as an
                    // AggregateException from Wait.
                    Task task = Task.Run(async () => await jobManager.AddJob(job));
                    task.Wait();

                    // The id column is written only when the argument is present and non-empty.
                    if (table["serviceidcolumn"] != null && ((string)table["serviceidcolumn"]).Length > 0)
                    {
                        string column = this.StripBrackets((string)table["serviceidcolumn"]);
                        this.logger.LogDebug("Column: {0}", column);
                        this.logger.LogDebug("About to get the file properties");
                        Task<FileProperties> taskFileProps = Task.Run(async ()
                        => await filePropertiesService.GetFileProperties(this.finxContext, listId, this.librarytype, this.ItemId));

                        // If no file properties come back, the job still exists but no column is
                        // written.
                        if (taskFileProps.Result != null)
                        {
                            this.logger.LogInformation("File properties are not null");
                            FileProperties fileProps = taskFileProps.Result;
                            // set column for identification number
                            this.logger.LogInformation("About to set the value in the column: {0} with value: {1}", column, guid);
                            // The column is looked up by its bracket-stripped name, and the job id
                            // is stored as text before the properties are saved.
                            fileProps[column].Value = guid.ToString();
                            Task<bool> taskUpdate = Task.Run(async ()
                            => await filePropertiesService.Update(fileProps, this.finxContext));
                            taskUpdate.Wait();
                            LoggerExtensions.LogInformation(this.logger, "File Properties has been updated.");
                        }
                    }
                }
            }

            this.logger.LogDebug("Exiting");
            return true;
        }
    }
}
