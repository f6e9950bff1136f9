using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using MelriTro.Workflow.Shared;

namespace MelriTro.Plugins
{
    /// <summary>
    /// Moves the due date of an assignment, a process or both, either to a fixed date or by a
    /// timespan applied in business time.
    /// </summary>
    public class UpdateDueDate : PluginCommon, IWFPluginAction
    {
        private ILogger logger = null;
        private ILoggerFactory loggerFactory;

        public UpdateDueDate(ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            logger = new Logger<UpdateDueDate>(loggerFactory);
            this.loggerFactory = loggerFactory;
        }

        public bool OnWorkFlowEvent()
        {
            this.logger.LogDebug("Entering");

            SVConfigurationContext configurationContext = new SVConfigurationContext(this.finxContext, this.loggerFactory);

            var values = ParseArguments(arguments, true);

            var assignmentid = ArgString(values, "assignmentid");
            var strDate = ArgString(values, "date");
            var processid = ArgString(values, "processid");
            var strTimeSpan = ArgString(values, "timespan");

            if (this.logger.IsEnabled(LogLevel.Debug))
            {
                this.logger.LogDebug("Assignment ID: {0}", assignmentid);
                this.logger.LogDebug("Date: {0}", strDate);
                this.logger.LogDebug("Process ID: {0}", processid);
                this.logger.LogDebug("Time Span: {0}", strTimeSpan);
            }

            // Setting the initial values
            DateTime theNewDate = DateTime.MinValue;
            TimeSpan timeSpan = TimeSpan.MinValue;

            // Check if the argument "date" is valid
            if (!String.IsNullOrEmpty(strDate))
            {
                // The date is parsed with the current culture and converted from local time to
                // UTC.
                theNewDate = DateTime.Parse((string)values["date"]);
                theNewDate = theNewDate.ToUniversalTime();
            }
            else if (!String.IsNullOrEmpty(strTimeSpan))
            {
                timeSpan = TimeSpan.Parse((string)values["timespan"]);
            }

            // Validate the value updated in the date or timespan
            if (theNewDate != DateTime.MinValue || timeSpan != TimeSpan.MinValue)
            {
                if (!String.IsNullOrEmpty(assignmentid))
                {
                    Task updateDueDateTask;

                    // If the timeSpan is not set then no need to update the due date to the one 
                    // based on the timespan provided
                    if (timeSpan != TimeSpan.MinValue)
                    {
                        // get the assignment from the assignment id
                        Task<WFAssignmentModel> assignmentWithIdTask = Task.Run<WFAssignmentModel>(async () => await this.assignmentservice.GetAssignmentByID(assignmentId));
                        assignmentWithIdTask.Wait();

                        WFAssignmentModel assignment = assignmentWithIdTask.Result;

                        // With a timespan, theNewDate is replaced here, so the process update
                        // below recomputes from its own due date instead of reusing this value.
                        theNewDate = wfDateTime.addBusinessDays(assignment.DueDate.Value, (int)timeSpan.TotalHours, configurationContext);
                    }

                    updateDueDateTask = Task.Run(async () =>
                    {

                        // update dadte the assignment with the new due date
                        await this.assignmentservice.UpdateDueDate(Guid.Parse(assignmentid), theNewDate);
                    });

                    updateDueDateTask.Wait();

                }

                if (!String.IsNullOrEmpty(processid))
                {
                    // Current running task, get the process by id and update due date.
                    Task<bool> updateDueDateProcessTask;

                    // If the timeSpan is not set then no need to update the due date to the one 
                    // based on the timespan provided
                    if (timeSpan != TimeSpan.MinValue)
                    {
                        Task<WFProcessModel> updateDueDataProcessTask = Task.Run<WFProcessModel>(async () => await this.processService.GetProcess(Guid.Parse(processid)));
                        updateDueDataProcessTask.Wait();

                        WFProcessModel process = updateDueDataProcessTask.Result;

                        theNewDate = wfDateTime.addBusinessDays(process.DueDate.Value, (int)timeSpan.TotalHours, configurationContext);
                    }

                    updateDueDateProcessTask = Task.Run<bool>(async () => await this.processService.UpdateDueDate(Guid.Parse(processid), theNewDate));
                    updateDueDateProcessTask.Wait();
                }

            }

            this.logger.LogDebug("Exiting");
            return true;
        }
    }
}
