/*
 * Queues a rename for the current workflow process as a background job instead of renaming inline.
 * The plugin's context fields (tenant, teamspace, list, web, item, process, assignment, node,
 * arguments and related values) are copied into a job-data dictionary, wrapped under a single key
 * and handed to the job manager in a JobModel that runs on the local host. The method blocks until
 * the job manager's call completes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelriTro.FR.Constant;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.Workflow.Shared;
using Microsoft.Extensions.Logging;
using Constants = MelriTro.Workflow.Shared.Constants;


namespace MelriTro.Plugins
{
    public class RenameProcessPlugin : PluginHelper.PluginCommon, IWFPluginAction
    {
        private ILogger logger;
        public RenameProcessPlugin(ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            this.logger = new Logger<RenameProcessPlugin>(loggerFactory);
        }
        private System.Collections.Generic.Dictionary<string, string> _fileMetaData =
            new System.Collections.Generic.Dictionary<string, string>();

        public bool OnWorkFlowEvent()
        {
            logger.LogDebug("Entering");
            // jobdata holds the flat fields and is nested inside data under
            // Constants.WFRenameProcessData, so the executor finds them all in that one entry.
            Dictionary<object, object> jobdata = new Dictionary<object, object>();
            var data = new Dictionary<object, object>();
            // The start time is the current UTC time, so the job is due at once.
            DateTime scheduleTime = DateTime.UtcNow;


            jobdata.Add("Executor", Constants.RenameProcessExecutor);

            // Ids and flags go through Convert.ToString so the job data carries strings; WebId,
            // names, arguments and URL are added as they are.
            jobdata.Add("TenantId", Convert.ToString(TenantId));
            jobdata.Add("TeamspaceId", Convert.ToString(TeamSpaceId));
            jobdata.Add("HostName", hostName);
            jobdata.Add("ListId", Convert.ToString(listId));
            jobdata.Add("WebId", webId);
            jobdata.Add("ListName", listName);
            jobdata.Add("ProcessId", Convert.ToString(processId));
            jobdata.Add("ProcessDefId", Convert.ToString(processDefId));
            jobdata.Add("AssignmentId", Convert.ToString(assignmentId));
            jobdata.Add("Tag", Convert.ToString(internalTag));
            jobdata.Add("PluginSync", Convert.ToString(pluginSync));
            jobdata.Add("ItemId", Convert.ToString(ItemId));
            jobdata.Add("Arguments", arguments);
            jobdata.Add("NodeName", nodeName);
            jobdata.Add("ProcessDataItemType", librarytype);
            jobdata.Add("RelativeURL", relativeURL);
            data.Add(Constants.WFRenameProcessData, jobdata);

            var jobId = Guid.NewGuid();
            JobModel job = new JobModel
            {
                JobData = data,
                MoreInfo = "",
                StartDate = scheduleTime,
                JobId = jobId,
                Type = Constants.RenameProcess,
                CreatedBy = finxContext.LoggedInUserId,
                ClassName = Constants.RenameProcessExecutor,
                AssignmentId = assignmentId,
                TenantId = TenantId,
                TeamspaceId = TeamSpaceId,
                RunnerUserName = "",
                Comments = "",
                CronExpression = "",
                ProcessId = processId,
                ProductType = ProductType.FormRunner,
                FileId = ItemId,
                FileStoreId = listId,
                JobName = "Rename Process"
            };

            // Task.Run followed by Wait turns the async AddJob into a blocking call; an exception
            // from AddJob surfaces from Wait as an AggregateException.
            var isAdded = System.Threading.Tasks.Task.Run(async () => await jobManager.AddJob(job, false, (byte)JobExecutionType.LocalHost));
            isAdded.Wait();
            var result = isAdded.Result;
            logger.LogDebug("Exiting");
            // True is returned once AddJob completes without throwing.
            return true;
        }




    }
}
