/*
 * Queues a PowerShell-plugin job with the scheduler; no script runs in this class. OnWorkFlowEvent
 * gathers the workflow context held in PluginCommon fields into a dictionary of string values.
 * That context covers tenant and teamspace ids, host, list and web identifiers, process and
 * assignment ids, item id, raw arguments, node name and item type. The dictionary goes under the
 * Constants.WFExecutePowershellPlugin key of the job data. That data is wrapped in a JobModel that
 * starts at the current UTC time and names the executor class through
 * Constants.ExecutePowershellPluginExecutor. The job is added through jobManager.AddJob with
 * local-host execution. The method blocks until the task completes and then returns true.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MelriTro.DAL;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.Workflow.Shared;

namespace MelriTro.Plugins
{
    public class ExecutePowershellPlugin : PluginCommon, IWFPluginAction
    {
        private ILogger logger;
        public ExecutePowershellPlugin(ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            logger = new Logger<ExecutePowershellPlugin>(loggerFactory);
        }

        public bool OnWorkFlowEvent()
        {
            logger.LogDebug("Entering");

            // Payload keys must stay unique because Dictionary.Add throws on duplicates; the
            // executor looks these entries up by name.
            Dictionary<object, object> executePowershellPluginDictionary = new Dictionary<object, object>();
            Dictionary<object, object> jobData = new Dictionary<object, object>();

            DateTime scheduledTime = DateTime.UtcNow; //Run Immiediate

            executePowershellPluginDictionary.Add("Executor", Constants.ExecutePowershellPluginExecutor);
            executePowershellPluginDictionary.Add("TenantId", Convert.ToString(TenantId));
            executePowershellPluginDictionary.Add("TeamspaceId", Convert.ToString(TeamSpaceId));
            executePowershellPluginDictionary.Add("HostName", hostName);
            executePowershellPluginDictionary.Add("ListId", Convert.ToString(listId));
            executePowershellPluginDictionary.Add("WebId", webId);
            executePowershellPluginDictionary.Add("ListName", listName);
            executePowershellPluginDictionary.Add("ProcessId", Convert.ToString(processId));
            executePowershellPluginDictionary.Add("ProcessDefId", Convert.ToString(processDefId));
            executePowershellPluginDictionary.Add("AssignmentId", Convert.ToString(assignmentId));
            executePowershellPluginDictionary.Add("Tag", Convert.ToString(internalTag));
            executePowershellPluginDictionary.Add("PluginSync", Convert.ToString(pluginSync));
            executePowershellPluginDictionary.Add("ItemId", Convert.ToString(ItemId));
            // Arguments are passed through unparsed, so interpreting them is left to whatever runs
            // the queued job.
            executePowershellPluginDictionary.Add("Arguments", arguments);
            executePowershellPluginDictionary.Add("NodeName", nodeName);
            executePowershellPluginDictionary.Add("ProcessDataItemType", librarytype);
            executePowershellPluginDictionary.Add("RelativeURL", relativeURL);

            jobData.Add(Constants.WFExecutePowershellPlugin, executePowershellPluginDictionary);


            // Each call generates its own job id, so repeated events for the same item create
            // separate jobs.
            Guid jobId = Guid.NewGuid();
            JobModel job = new JobModel
            {
                JobData = jobData,
                MoreInfo = "",
                StartDate = scheduledTime,
                JobId = jobId,
                Type = Constants.ExecutePowershellPlugin,
                CreatedBy = finxContext.LoggedInUserId,
                ClassName = Constants.ExecutePowershellPluginExecutor,
                AssignmentId = assignmentId,
                TenantId = TenantId,
                TeamspaceId = TeamSpaceId,
                RunnerUserName = "",
                Comments = "",
                CronExpression = "",
                ProcessId = processId,
                ProductType = FR.Constant.ProductType.Process,
                FileId = ItemId,
                FileStoreId=listId,
                JobName = "ExecutePowershellPlugin"
            };

            // add the job to the scheduler.
            var task = Task.Run(async () => await jobManager.AddJob(job, false, (byte)JobExecutionType.LocalHost));
            // The wait turns the async AddJob into a synchronous call; a failure inside it is
            // rethrown here as an AggregateException.
            task.Wait();
            var result = task.Result;
            logger.LogDebug("Exiting");
            // Success is reported once AddJob has completed, independent of its returned value.
            return true;
        }
    }
}
