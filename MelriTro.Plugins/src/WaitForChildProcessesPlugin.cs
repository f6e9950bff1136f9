/*
 * Queues a job that names Constants.WaitForChildProcessesExecutor as its class and carries a
 * snapshot of the plugin's context. OnWorkFlowEvent copies the ids, names, arguments and library
 * type into a dictionary and nests it under Constants.WFWaitForChildData. It then adds the job
 * through the job manager, blocks until AddJob finishes, and returns true.
 */
namespace MelriTro.Plugins
{
    using Microsoft.Extensions.Logging;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using MelriTro.Plugins.PluginHelper;
    using MelriTro.SharedInfra;
    using MelriTro.SharedInfra.Scheduler;
    using MelriTro.Workflow.Shared;

    public class WaitForChildProcessesPlugin : PluginCommon, IWFPluginAction
    {
        private ILogger logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="WaitForChildProcessesPlugin"/> class.
        /// </summary>
        public WaitForChildProcessesPlugin(ILoggerFactory loggerFactory, FinxContext finxContext)
            : base(loggerFactory, finxContext)
        {
            this.logger = new Logger<WaitForChildProcessesPlugin>(loggerFactory);
        }

        public bool OnWorkFlowEvent()
        {
            this.logger.LogDebug("Entering");
            // Most values are stored as strings through Convert.ToString, so whatever reads this
            // data must parse them back; librarytype is stored as the enum value itself.
            var jobData = new Dictionary<object, object>();
            var dataDict = new Dictionary<object, object>();
            // StartDate is the UTC time at which the plugin runs, not a later time.
            var entryTime = DateTime.UtcNow;

            // The executor name appears both in the job data under "Executor" and as the job's
            // ClassName.
            jobData.Add("Executor", Constants.WaitForChildProcessesExecutor);
            jobData.Add("TenantId", Convert.ToString(this.TenantId));
            jobData.Add("TeamspaceId", Convert.ToString(this.TeamSpaceId));
            jobData.Add("HostName", hostName);
            jobData.Add("ListId", Convert.ToString(listId));
            jobData.Add("WebId", webId);
            jobData.Add("ListName", listName);
            jobData.Add("ProcessId", Convert.ToString(processId));
            jobData.Add("ProcessDefId", Convert.ToString(processDefId));
            jobData.Add("AssignmentId", Convert.ToString(assignmentId));
            jobData.Add("Tag", Convert.ToString(internalTag));
            jobData.Add("PluginSync", Convert.ToString(pluginSync));
            jobData.Add("ItemId", Convert.ToString(ItemId));
            jobData.Add("Arguments", arguments);
            jobData.Add("NodeName", nodeName);
            jobData.Add("ProcessDataItemType", librarytype);
            jobData.Add("RelativeURL", relativeURL);

            dataDict.Add(Constants.WFWaitForChildData, jobData);

            Guid jobGuid = Guid.NewGuid();

            JobModel job = new JobModel
            {
                JobData = dataDict,
                MoreInfo = "",
                StartDate = entryTime,
                JobId = jobGuid,
                Type = Constants.WaitForChildProcesses,
                CreatedBy = this.finxContext.LoggedInUserId,
                ClassName = Constants.WaitForChildProcessesExecutor,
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
                JobName = "Wait For Child Processes"
            };

            // Blocks until the job is added; an exception from AddJob arrives as an
            // AggregateException from Wait.
            Task<bool> task = Task.Run(async () => await this.jobManager.AddJob(job));

            task.Wait();

            this.logger.LogDebug("Exiting");
            return true;
        }
    }
}
