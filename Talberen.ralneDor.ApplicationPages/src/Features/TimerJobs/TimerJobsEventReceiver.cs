/*
 * Manages the web application's timer jobs when the feature is activated and deactivated.
 * Activation runs under elevated rights and does its work only when the TimerJobIntervalMints app
 * setting exists. It then removes any "Talberen Server TRANSACTION" job and either creates the
 * central job on a minute schedule or re-enables it. It does the same for the daily server log
 * job. Deactivation deletes both jobs by name. All private helpers find jobs by scanning
 * webApp.JobDefinitions for an exact Name match.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;

using Talberen.ralneDor.Configuration;


using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.Features.TimerJobs
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("8eb0ad5c-a375-4990-897e-968fa77925f7")]
    public class TimerJobsEventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            SPSecurity.CodeToRunElevated objElevated = null;
            try
            {
                Logger.Debug("TimerJobsFeatureReciever FeatureActivated invoked");
                // objElevated is still null at this point, so the delegate is always built.
                if (objElevated == null)
                {
                    objElevated = new SPSecurity.CodeToRunElevated(delegate
                    {
                        // The cast assumes the feature is scoped to a web application.
                        SPWebApplication webApp = (SPWebApplication)properties.Feature.Parent;
                        // Without this setting, the whole block is skipped. No job is created,
                        // deleted or enabled, yet activation completes without error.
                        if (ConfigurationSettings.AppSettings["TimerJobIntervalMints"] != null)
                        {

                            // A non-numeric value throws a FormatException, which the outer catch
                            // logs and rethrows.
                            int data = Convert.ToInt32(ConfigurationSettings.AppSettings["TimerJobIntervalMints"]);
                            // Any job named "Talberen Server TRANSACTION" is removed before the
                            // central job is set up, so the two never run side by side.
                            DeleteTimerJob("Talberen Server TRANSACTION", webApp);
                            // Existence is checked by name, so reactivation never creates a second
                            // central job. An existing job keeps its old schedule; only its
                            // disabled flag is cleared.
                            if (!IsJobExists("Talberen CENTRAL Jobs", webApp))
                            {
                                Logger.Debug("creating Talberen timer job ");
                                TimerJob job = new TimerJob("Talberen CENTRAL Jobs", webApp);
                                // With an Interval of data minutes, a setting of "5" runs the job
                                // every five minutes. The 0–59 second window lets each run start
                                // anywhere within its minute.
                                job.Schedule = new SPMinuteSchedule() { BeginSecond = 0, EndSecond = 59, Interval = data };
                                job.Title = "Talberen CENTRAL Jobs";
                                job.Update();
                                Logger.Debug("Talberen timer job created.");
                            }
                            else
                            {
                                EnableIfJobIsDisabled("Talberen CENTRAL Jobs", webApp);
                            }

                            Logger.Debug("TalberenServerLogTimerJob creating.");
                            if (!IsJobExists("Talberen Server Log Job", webApp))
                            {
                                // The log job is created only when the hour setting exists. If the
                                // job is missing and the setting is absent, nothing happens, not
                                // even a log line.
                                if (ConfigurationSettings.AppSettings["TalberenServerLogJobHour"] != null)
                                {

                                    int logJobHour = Convert.ToInt32(ConfigurationSettings.AppSettings["TalberenServerLogJobHour"]);
                                    // The minutes setting has no null check. Convert.ToInt32 turns
                                    // a missing value into 0, so hour "2" with no minutes gives
                                    // 02:00:00.
                                    int logJobMins = Convert.ToInt32(ConfigurationSettings.AppSettings["TalberenServerLogJobMints"]);
                                    TalberenServerLogTimerJob TalberenServerLogTimerJob = new TalberenServerLogTimerJob("Talberen Server Log Job", webApp);
                                    TalberenServerLogTimerJob.Title = "Talberen Server Log Job";
                                    // Begin and End are equal, so the daily window is a single
                                    // instant and the job runs at exactly that time each day.
                                    TalberenServerLogTimerJob.Schedule = new SPDailySchedule() { BeginHour = logJobHour, BeginMinute = logJobMins, BeginSecond = 0, EndHour = logJobHour, EndMinute = logJobMins, EndSecond = 0 };
                                    TalberenServerLogTimerJob.Update();
                                    Logger.Debug("TalberenServerLogTimerJob created.");
                                }
                            }
                            else
                            {
                                EnableIfJobIsDisabled("Talberen Server Log Job", webApp);
                            }
                        }
                    });
                }
                // Creating, updating and deleting job definitions all happen inside this elevated
                // delegate, under the application pool identity.
                SPSecurity.RunWithElevatedPrivileges(objElevated);
                Logger.Debug("Exiting TimerJobsFeatureReciever FeatureActivated");
            }
            catch (Exception ex)
            {
                Logger.Error("Error while activating TimerJobsFeatureReciever feature", ex);
                // Rethrowing marks the activation as failed.
                throw ex;
            }
        }



        /// <summary>
        /// Errors are logged but not rethrown, so deactivation completes even if a delete fails.
        /// </summary>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                Logger.Debug("TimerJobsFeatureReciever FeatureUninstalling invoked");

                SPWebApplication webApp = (SPWebApplication)properties.Feature.Parent;
                // The removal uses DeleteTimerJob, which deletes every job with the matching name.
                DeleteTimerJob("Talberen CENTRAL Jobs", webApp);
           

                DeleteTimerJob("Talberen Server Log Job", webApp);

              
                Logger.Debug("TimerJobsFeatureReciever FeatureUninstalling Existing");
            }
            catch (Exception ex)
            {
                Logger.Error("Error while FeatureUninstalling TimerJobsFeatureReciever feature", ex);
            }
        }

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }

        #region Disable & Enable TimerJob
        /// <summary>
        /// Disable timer job.
        /// </summary>
        /// <param name="jobName">string jobName</param>
        /// <param name="webApp">reference of  SPWebApplication</param>
        private void DisableTimerJob(string jobName, SPWebApplication webApp)
        {
            Logger.Debug("Deactivating Talberen timer job Name :-  " + jobName);
            SPSecurity.RunWithElevatedPrivileges(delegate
            {
                foreach (SPJobDefinition job in webApp.JobDefinitions)
                {
                    if (job.Name == jobName)
                    {
                        // An already disabled job is left untouched. The return only leaves the
                        // delegate, so the method itself ends normally.
                        if (job.IsDisabled)
                        {
                            return;
                        }
                        job.IsDisabled = true;
                        job.Update();
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// To check timer job exixts in the WebApplication or not.
        /// </summary>
        /// <param name="jobName">string jobName</param>
        /// <param name="webApp">reference of  SPWebApplication</param>
        /// <returns>Returns true if the timer job exists.</returns>
        private bool IsJobExists(string jobName, SPWebApplication webApp)
        {
            bool report = false;

            Logger.Debug("Check Talberen timer job Name exists :-  " + jobName);

            // The scan stops at the first match; false is returned only when no job has this name.
            foreach (SPJobDefinition job in webApp.JobDefinitions)
            {
                if (job.Name == jobName)
                {
                    return report = true;
                }
            }

            return report;
        }

        /// <summary>
        /// To enable timer job.
        /// </summary>
        /// <param name="jobName">string jobName</param>
        /// <param name="webApp">reference of  SPWebApplication</param>
        private void EnableIfJobIsDisabled(string jobName, SPWebApplication webApp)
        {
            Logger.Debug("Enable Talberen timer job, Name =  " + jobName);
            foreach (SPJobDefinition job in webApp.JobDefinitions)
            {
                if (job.Name == jobName)
                {
                    // Only the first job with the name is considered. An enabled job is left
                    // without calling Update, and both branches stop the scan.
                    if (job.IsDisabled)
                    {
                        job.IsDisabled = false;
                        job.Update();
                        break;
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// To delete timer job.
        /// </summary>
        /// <param name="jobName">string jobName</param>
        /// <param name="webApp">reference of  SPWebApplication</param>
        private void DeleteTimerJob(string jobName, SPWebApplication webApp)
        {
            Logger.Debug("Delete Talberen timer job, Name =  " + jobName);
            // There is no break, so every job with this name is deleted, not only the first.
            foreach (SPJobDefinition job in webApp.JobDefinitions)
            {
                if (job.Name == jobName)
                {
                    job.Delete();
                    Logger.Debug("Job successfully Deleted =  " + jobName);
                }
            }
        }
        #endregion

    }
}
