using System;
using Microsoft.SharePoint.Administration;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    /// <summary>
    /// Job definition responsible for synchronizing the server log
    /// </summary>
    public class TalberenServerLogTimerJob : SPJobDefinition
    {

        /// <summary>
        /// Default ctor for SPTimerJob
        /// </summary>
        public TalberenServerLogTimerJob() { }

        /// <summary>
        /// Default ctor for SPTimerJob
        /// </summary>
        /// <param name="jobName"></param>
        /// <param name="service"></param>
        /// <param name="server"></param>
        /// <param name="targetType"></param>
        public TalberenServerLogTimerJob(String jobName, SPService service, SPServer server, SPJobLockType targetType) :
            base(jobName, service, server, targetType) { }

        /// <summary>
        /// Ctor to create Job for scheduling in a web application
        /// </summary>
        /// <param name="jobName"></param>
        /// <param name="webApplication"></param>
        public TalberenServerLogTimerJob(String jobName, SPWebApplication webApplication) :
            base(jobName, webApplication, null, SPJobLockType.ContentDatabase)
        {
            // Title is set so the job shows under its own name in the timer job list; only this
            // constructor sets it.
            this.Title = jobName;
        }

        /// <summary>
        /// Called by the SharePoint execution timer to execute the content of the job instance.
        /// </summary>
        /// <param name="targetInstanceId">Id of the instance to execute</param>
        public override void Execute(Guid targetInstanceId)
        {
            // The lock type chosen at construction decides how many servers run this method; with
            // ContentDatabase one run happens per content database.
            Talberen.ralneDor.Logging.Logger.Debug("Parameters:  targetInstanceId: " + targetInstanceId.ToString());

            //Call Synchronize method of Server Log Manager
            TalberenServerLogManager server = new TalberenServerLogManager();            
            // Any exception from Synchronize leaves this method, so the final debug line is not
            // written and the timer service records the failure.
            server.Synchronize();

            Talberen.ralneDor.Logging.Logger.Debug("Started Timer job Execute method");
        }
    }    
}
