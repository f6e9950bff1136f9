/*
 * Queues a due-date update as a background job instead of doing the work inline. OnWorkFlowEvent
 * copies the workflow context inherited from PluginCommon into a string-keyed dictionary. That
 * context covers the tenant, teamspace, list, process, assignment, item, arguments and node. The
 * dictionary is nested under a single job-data key and wrapped in a JobModel whose start time is
 * the current UTC time. The job goes to jobManager.AddJob, and the call blocks until that task
 * completes before the method reports success.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Scheduler;
using Microsoft.Extensions.Logging;
using MelriTro.SharedInfra;
using MelriTro.Workflow.Shared;
using MelriTro.Plugins.PluginHelper;

namespace MelriTro.Plugins
{
    public class DeferredUpdateDueDate : PluginCommon, IWFPluginAction
    {
        private ILogger logger;

        public DeferredUpdateDueDate(ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            logger = new Logger<DeferredCopyDocumentPlugin>(loggerFactory);
        }

        #region IWFPluginAction Members

        public bool OnWorkFlowEvent()
        {
            logger.LogDebug("Entering");

            // The inner dictionary is the payload the executor reads back by key name;
            // Dictionary.Add throws on a repeated key, so each key may appear only once.
            Dictionary<object, object> UpdateDueDateDictionary = new Dictionary<object, object>();
            Dictionary<object, object> jobData = new Dictionary<object, object>();

            DateTime scheduledTime = DateTime.UtcNow; //Run Immiediate

            UpdateDueDateDictionary.Add("Executor", Constants.UpdateDueDateExecutor);
            UpdateDueDateDictionary.Add("TenantId", Convert.ToString(TenantId));
            UpdateDueDateDictionary.Add("TeamspaceId", Convert.ToString(TeamSpaceId));
            UpdateDueDateDictionary.Add("HostName", hostName);
            UpdateDueDateDictionary.Add("ListId", Convert.ToString(listId));
            UpdateDueDateDictionary.Add("WebId", webId);
            UpdateDueDateDictionary.Add("ListName", listName);
            UpdateDueDateDictionary.Add("ProcessId", Convert.ToString(processId));
            UpdateDueDateDictionary.Add("ProcessDefId", Convert.ToString(processDefId));
            UpdateDueDateDictionary.Add("AssignmentId", Convert.ToString(assignmentId));
            UpdateDueDateDictionary.Add("Tag", Convert.ToString(internalTag));
            UpdateDueDateDictionary.Add("PluginSync", Convert.ToString(pluginSync));
            UpdateDueDateDictionary.Add("ItemId", Convert.ToString(ItemId));
            UpdateDueDateDictionary.Add("Arguments", arguments);
            UpdateDueDateDictionary.Add("NodeName", nodeName);
            UpdateDueDateDictionary.Add("ProcessDataItemType", librarytype);
            UpdateDueDateDictionary.Add("RelativeURL", relativeURL);

            // Nesting the payload under one constant key lets the executor find its own entry
            // inside the job data.
            jobData.Add(Constants.WFUpdateDueDateData, UpdateDueDateDictionary);


            // A new GUID on every call means each workflow event queues a separate job, even when
            // the same item triggers it twice.
            Guid jobId = Guid.NewGuid();
            JobModel job = new JobModel
            {
                JobData = jobData,
                MoreInfo = "",
                StartDate = scheduledTime,
                JobId = jobId,
                Type = Constants.UpdateDueDate,
                CreatedBy = finxContext.LoggedInUserId,
                ClassName = Constants.UpdateDueDateExecutor,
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
                JobName = "UpdateDueDate"
            };

            // add the job to the scheduler.
            var task = Task.Run(async () => await jobManager.AddJob(job, false, (byte)JobExecutionType.LocalHost));
            // Waiting on Task.Run keeps OnWorkFlowEvent synchronous; an exception thrown by AddJob
            // surfaces here wrapped in an AggregateException and propagates to the caller.
            task.Wait();
            var result = task.Result;

            logger.LogDebug("Exiting");
            // True is returned whenever AddJob completes without throwing, whatever value it
            // produced.
            return true;
        }

        #endregion IWFPluginAction Members

    }
}
