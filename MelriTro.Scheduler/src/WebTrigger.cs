using System.Web;
using System.Timers;
using Microsoft.Extensions.Logging;
using MelriTro.SharedInfra.Scheduler;

namespace MelriTro.Scheduler
{
    /// <summary>
    /// Class for starting web trigger
    /// </summary>
    public class WebTrigger : ISchedulerTrigger
    {
        /// <summary>
        /// The Logger 
        /// </summary>
        private readonly ILogger<WebTrigger> Logger;
        /// <summary>
        /// The scheduler manager instance
        /// </summary>
        private readonly ISchedulerManager schedulerManager;

        /// <summary>
        /// The HTTP context instance
        /// </summary>
        private static HttpContext WebHttpContext;

        public WebTrigger(ILogger<WebTrigger> Logger,
            ISchedulerManager schedulerManager)
        {
            this.Logger = Logger;
            this.schedulerManager = schedulerManager;
        }

        /// <summary>
        /// Initializes the web trigger object with Timer.
        /// </summary>
        public bool Initialise()
        {
            // Runs the scheduler once straight away so the first run does not wait a full
            // interval.
            schedulerManager.Execute();
            // 60000 ms, so the scheduler runs every minute after the first run.
            var SCHEDULER_WAIT_TIME = 60000;

            // The timer is held only by this local; the Elapsed handler runs on a thread-pool
            // thread, so a long Execute can overlap the next tick.
            var timer = new System.Timers.Timer(SCHEDULER_WAIT_TIME);
            timer.Elapsed += new ElapsedEventHandler((sender, e) => timer_Elapsed(sender, e));
            timer.Enabled = true;
            return true;
        }
        /// <summary>
        /// Executes the Scheduler manager at specific intervals.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            schedulerManager.Execute();
        }
    }
}
