namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    using System;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Logging;

    /// <summary>
    /// Timer job for SP_Installer feature
    /// </summary>
    public class CopyContentJob : SPJobDefinition
    {
        /// <summary>
        /// Timer job jobName
        /// </summary>
        private const string TalberenTimerJob = "Talberen Apply Application Content To LocalServer Job";

        /// <summary>
        /// Initializes a new instance of the CopyContentJob class.
        /// </summary>
        public CopyContentJob()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the CopyContentJob class.
        /// </summary>
        /// <param name="jobName">The job jobName.</param>
        /// <param name="service">The service that the job runs as a background scheduled task.</param>
        /// <param name="server">The server the job should run on.</param>
        /// <param name="targetType">Specifies how the job should run on the service.</param>
        public CopyContentJob(string jobName, SPService service, SPServer server, SPJobLockType targetType)
            : base(jobName, service, server, targetType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the CopyContentJob class.
        /// </summary>
        /// <param name="jobName">The job jobName.</param>
        /// <param name="webApplication">The web application the job belongs to.</param>
        public CopyContentJob(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.None)
        {
            // Only this constructor sets Title, and Execute passes Title to DisableTimerJob, which
            // matches it against job Name; the job disables itself only when the name given here
            // equals this constant.
            this.Title = CopyContentJob.TalberenTimerJob;
        }

        /// <summary>
        /// Method which execute timer job
        /// </summary>
        /// <param name="targetInstanceId">The id of the current targe instance.</param>
        public override void Execute(Guid targetInstanceId)
        {
            Logger.Debug("Parameters:  targetInstanceId: " + targetInstanceId.ToString());
            Logger.Debug("Started Timer job Execute method");

            try
            {
                // Pushes application content to the local server; if this throws, the catch below
                // skips the disable step, so the job stays enabled and runs again on its next
                // schedule.
                this.Farm.Services.GetValue<SPWebService>()
                    .ApplyApplicationContentToLocalServer();

                // Disables the timer job after completing the job
                this.DisableTimerJob(this.Title, this.Farm);
            }
            catch (Exception e)
            {
                // Every failure is logged and swallowed, so the timer service never sees the job
                // fail.
                Logger.Error(e.Message, e);
            }
        }

        /// <summary>
        /// To Disable Talberen timer job
        /// </summary>
        /// <param name="jobName">job name</param>
        /// <param name="spFarm">current farm</param>
        private void DisableTimerJob(string jobName, SPFarm spFarm)
        {
            Logger.Debug("Deactivating Talberen timer job Name :-  " + jobName);

            // Changing another job definition needs farm rights, so the search and update run with
            // elevated privileges.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                foreach (SPJobDefinition job in spFarm.TimerService.JobDefinitions)
                {
                    // Match is by Name, not Title; the first matching definition is the only one
                    // changed, even if several share the name.
                    if (job.Name == jobName)
                    {
                        // An already disabled job is left untouched, so no Update call is made.
                        if (job.IsDisabled == true)
                        {
                            return;
                        }

                        job.IsDisabled = true;
                        job.Update();
                        return;
                    }
                }
            });
        }
    }
}
