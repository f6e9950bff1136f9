/*
 * Schedules a form-monitor job instead of doing the work inline: it reads swimlane, owner and
 * start date from the arguments, packs the current item's identifiers into a dictionary nested
 * under Constants.FormMonitorData, and submits a JobModel through jobManager.AddJob. The call
 * blocks until AddJob completes and then returns true, whatever AddJob reported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using System.Xml.XPath;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.Plugins.PluginHelper;
using MelriTro.Workflow.Shared;
using MelriTro.UG;
using System.Threading.Tasks;

namespace MelriTro.Plugins
{
    public class FormMonitorPlugin : PluginCommon, IWFPluginAction
    {
        private ILogger logger;

        public FormMonitorPlugin(ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            logger = loggerFactory.CreateLogger<FormMonitorPlugin>();
        }

        public bool OnWorkFlowEvent()
        {
            logger.LogDebug("Entering");
            Hashtable arg = ParseArguments(this.arguments, true);
            string processName = "";
            string swimlane = (string)arg["swimlane"];
            string owner = (string)arg["owner"];
            string startDate = (string)arg["startdate"];
            // A missing startdate makes DateTime.Parse throw ArgumentNullException, and unreadable
            // text throws FormatException, so no job is created in either case.
            DateTime startDateTime = DateTime.Parse(startDate);

            Dictionary<object, object> data = new Dictionary<object, object>();
            Dictionary<object, object> jobdata = new Dictionary<object, object>();
            data.Add("Executor", Constants.FormMonitorExecutor);
            data.Add("TenantId", Convert.ToString(TenantId));
            data.Add("TeamspaceId", Convert.ToString(TeamSpaceId));
            data.Add("HostName", hostName);
            data.Add("ListId", Convert.ToString(listId));
            data.Add("WebId", webId);
            data.Add("ListName", listName);
            data.Add("ItemId", Convert.ToString(ItemId));
            data.Add("RelativeURL", relativeURL);
            // ProcessName is always sent as an empty string.
            data.Add("ProcessName", processName);
            data.Add("Owner", owner);
            data.Add("SwimLane", swimlane);
            data.Add("ProcessId", Convert.ToString(processId));
            data.Add("ProcessDefId", Convert.ToString(processDefId));

            // The executor reads the item details from this nested dictionary under the
            // FormMonitorData key.
            jobdata.Add(Constants.FormMonitorData, data);
            Guid jobId = Guid.NewGuid();
            JobModel job = new JobModel()
            {
                JobData = jobdata,
                MoreInfo = "",
                StartDate = startDateTime,
                JobId = jobId,
                Type = Constants.FormMonitor,
                CreatedBy = finxContext.LoggedInUserId,
                ClassName = Constants.FormMonitorExecutor,
                AssignmentId = assignmentId,
                TenantId = TenantId,
                TeamspaceId = TeamSpaceId,
                RunnerUserName = "",
                Comments = "",
                CronExpression = "",
                ProcessId = processId,
                ProductType = MelriTro.FR.Constant.ProductType.FinxProcess,
                FileId = ItemId,
                FileStoreId = listId,
                JobName = Constants.FormMonitor
            };

            // Task.Run plus Wait blocks the calling thread until AddJob finishes; any exception
            // from AddJob reaches the caller wrapped in an AggregateException.
            Task<bool> t = Task.Run(async () => await this.jobManager.AddJob(job, false, 3));
            t.Wait();
            bool jobresult = t.Result;

            logger.LogDebug("Exiting");
            return true;
        }
    }
}
