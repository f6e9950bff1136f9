/*
 * Queues a command-line execution as a job instead of running the command during the step.
 * OnWorkFlowEvent copies the workflow context into a string map: tenant, teamspace, list, process,
 * assignment, item, node and the raw arguments. It nests that map under the command-line key and
 * adds a JobModel with a fresh id to jobManager, waiting for the add to finish.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelriTro.FR.Constant;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.Workflow.Shared;

namespace MelriTro.Plugins
{
    public class DeferredCommandLinePlugin : PluginCommon, IWFPluginAction
    {
        private ILogger logger;
        Dictionary<string, string> _fileMetaData = new Dictionary<string, string>();

        public DeferredCommandLinePlugin(ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            logger = new Logger<DeferredCommandLinePlugin>(loggerFactory);
        }

        public bool OnWorkFlowEvent()
        {
            logger.LogDebug("Entering");

            Dictionary<object, object> WFCommands = new Dictionary<object, object>();
            Dictionary<object, object> theWFendCommands = new Dictionary<object, object>();
            DateTime dtCurrent = DateTime.UtcNow;
            // The executor name is recorded in the job data and again as the job's ClassName, both
            // taken from Constants.CommandLineExecutor.
            WFCommands.Add("Executor", Constants.CommandLineExecutor);
            WFCommands.Add("TenantId", Convert.ToString(TenantId));
            WFCommands.Add("TeamspaceId", Convert.ToString(TeamSpaceId));
            WFCommands.Add("HostName", hostName);
            WFCommands.Add("ListId", Convert.ToString(listId));
            WFCommands.Add("WebId", webId);
            WFCommands.Add("ListName", listName);
            WFCommands.Add("ProcessId", Convert.ToString(processId));
            WFCommands.Add("ProcessDefId", Convert.ToString(processDefId));
            WFCommands.Add("AssignmentId", Convert.ToString(assignmentId));
            WFCommands.Add("Tag", Convert.ToString(internalTag));
            WFCommands.Add("PluginSync", Convert.ToString(pluginSync));
            WFCommands.Add("ItemId", Convert.ToString(ItemId));
            // The argument string is neither parsed nor substituted here, so the job data holds
            // the step's configuration exactly as written.
            WFCommands.Add("Arguments", this.arguments);
            WFCommands.Add("NodeName", nodeName);
            WFCommands.Add("ProcessDataItemType", librarytype);
            WFCommands.Add("RelativeURL", relativeURL);

            theWFendCommands.Add(Constants.WFExecuteCommandLine, WFCommands);
            Guid g = Guid.NewGuid();

            // JobId is a new Guid on each call, so running the step twice queues two separate
            // jobs. FileId and FileStoreId carry the item id and list id.
            JobModel job = new JobModel()
            {
                JobData = theWFendCommands,
                MoreInfo = "",
                StartDate = dtCurrent,
                JobId = g,
                Type = Constants.ExecuteCommandLine,
                CreatedBy = this.finxContext.LoggedInUserId,
                ClassName = Constants.CommandLineExecutor,
                AssignmentId = assignmentId,
                TenantId = TenantId,
                TeamspaceId = TeamSpaceId,
                RunnerUserName = "",
                Comments = "",
                CronExpression = "",
                ProcessId = processId,
                ProductType = MelriTro.FR.Constant.ProductType.AnalyticsRealTime,
                FileId = ItemId,
                FileStoreId = listId,
                JobName = "Execute Command Line"
            };

            // The step returns only after AddJob completes. The returned value is unused, and a
            // failure comes back through Wait as an AggregateException.
            var task = Task.Run(async () => await jobManager.AddJob(job));
            task.Wait();
            var result = task.Result;

            logger.LogDebug("Exiting");
            return true;
        }
    }
}
