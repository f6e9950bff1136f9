/*
 * Registers the content-copy timer jobs when the feature is activated on a web application, and
 * removes the recurring job when the feature is deactivated. Activation runs with elevated
 * privileges and handles two job names. For each name it either creates a CopyContentJob under the
 * farm timer service or re-enables the existing definition. One is a yearly job that starts
 * disabled, and the other is a one-time job due five minutes later. The private helpers each scan
 * the farm's timer job definitions by exact name.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.Features.ResourceDeployment
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("6cea2f00-712f-489a-a669-ba6dcb8dd5ce")]
    public class ResourceDeploymentEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Errors are logged and rethrown, so a failure here makes activation fail.
        /// </summary>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            SPSecurity.CodeToRunElevated codeToRunElevated = null;
            try
            {
                Logger.Debug("TimerJobsFeatureReciever FeatureActivated invoked");

                if (codeToRunElevated == null)
                {
                    // The delegate captures properties and reads the feature's parent only when
                    // RunWithElevatedPrivileges invokes it, under the application pool account
                    // rather than the current user.
                    codeToRunElevated = delegate
                    {
                        // The cast assumes a web-application-scoped feature; any other parent
                        // throws InvalidCastException, which the outer catch logs and rethrows.
                        SPWebApplication webApp = (SPWebApplication)properties.Feature.Parent;

                        // The name check keeps a repeated activation from adding a second
                        // definition with the same name; an existing one is only re-enabled.
                        if (!IsJobExistsOnFarm("Talberen Apply Application Content To LocalServer Job", webApp.Farm))
                        {
                            CopyContentJob job = new CopyContentJob("Talberen Apply Application Content To LocalServer Job",
                           webApp.Farm.TimerService, null, SPJobLockType.None);
                            job.Title = "Talberen Apply Application Content To LocalServer Job";

                            SPYearlySchedule schedule = new SPYearlySchedule();
                            schedule.BeginDay = System.DateTime.Now.Day;
                            schedule.BeginMonth = System.DateTime.Now.Month;
                            schedule.BeginHour = System.DateTime.Now.Hour;
                            // Each field reads DateTime.Now separately, and the minute is taken
                            // five minutes ahead without carrying into the hour, so activating at
                            // 10:58 gives BeginHour 10 and BeginMinute 3.
                            schedule.BeginMinute = System.DateTime.Now.AddMinutes(5).Minute;
                            schedule.BeginSecond = System.DateTime.Now.Second;

                            job.Schedule = schedule;
                            // The yearly job is saved disabled; a later activation that finds it
                            // enables it through EnableIfJobIsDisabledOnFarm.
                            job.IsDisabled = true;
                            job.Update();
                            Logger.Debug("objTalberenCopyContentJob created.");
                        }
                        else
                        {
                            EnableIfJobIsDisabledOnFarm("Talberen Apply Application Content To LocalServer Job", webApp.Farm);
                        }

                        if (!IsJobExistsOnFarm("Talberen Apply Application Content To LocalServer Job one time", webApp.Farm)) {

                            CopyContentJob job = new CopyContentJob("Talberen Apply Application Content To LocalServer Job one time",
                                webApp.Farm.TimerService, null, SPJobLockType.None);
                            job.Title = "Talberen Apply Application Content To LocalServer Job one time";

                            // The one-time job runs once, five minutes after activation, by the
                            // server's local clock.
                            job.Schedule = new SPOneTimeSchedule(DateTime.Now.AddMinutes(5));

                            job.Update();
                            Logger.Debug("objTalberenCopyContentJob created.");
                        }
                        else
                        {
                            EnableIfJobIsDisabledOnFarm("Talberen Apply Application Content To LocalServer Job one time", webApp.Farm);
                        }
                    };
                }
                // Elevate the privilege
                SPSecurity.RunWithElevatedPrivileges(codeToRunElevated);

                Logger.Debug("Exiting TimerJobsFeatureReciever FeatureActivated");

            }
            catch (Exception ex)
            {
                Logger.Error("Error while activating TimerJobsFeatureReciever feature", ex);
                throw ex;
            }
        }


        /// <summary>
        /// Only the recurring job's name is deleted here; failures are logged but not rethrown, so
        /// deactivation still completes.
        /// </summary>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                Logger.Debug("TimerJobsFeatureReciever FeatureUninstalling invoked");

                SPWebApplication webApp = (SPWebApplication)properties.Feature.Parent;

                SPFarm spfarm = webApp.Farm;
                DeleteTimerJobOnFarm("Talberen Apply Application Content To LocalServer Job", spfarm);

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


        /// <summary>
        /// Linear scan using case-sensitive ordinal string equality; returns true at the first
        /// definition whose Name matches, and false for an empty collection.
        /// </summary>
        private bool IsJobExistsOnFarm(string jobName, SPFarm spFarm)
        {
            bool bResult = false;
            Logger.Debug("Check Talberen timer job Name exists :-  " + jobName);
            foreach (var job in spFarm.TimerService.JobDefinitions)
            {
                if (job.Name == jobName)
                {
                    bResult = true;
                    return bResult;
                } 
            }
            return bResult;
        }

        /// <summary>
        /// Acts on the first definition with the name and calls Update only when it was disabled,
        /// so an enabled job is left unchanged; no match does nothing.
        /// </summary>
        private void EnableIfJobIsDisabledOnFarm(string jobName, SPFarm spFarm)
        {
            Logger.Debug("Enable Talberen timer job, Name =  " + jobName);
            foreach (var job in spFarm.TimerService.JobDefinitions)
            {
                if (job.Name == jobName)
                {
                    if (job.IsDisabled)
                    {
                        job.IsDisabled = false;
                        job.Update();
                    }
                    return;
                }
            }
        }
        /// <summary>
        /// Unlike the other helpers it keeps scanning after a match, so every definition with the
        /// name is deleted; no match only logs.
        /// </summary>
        private void DeleteTimerJobOnFarm(string jobName, SPFarm spFarm)
        {
            // Delete Talberen timer job, if it exist
            Logger.Debug("Delete Talberen timer job, Name =  " + jobName);
            foreach (var job in spFarm.TimerService.JobDefinitions)
            {
                if (job.Name == jobName)
                {
                    job.Delete();
                    Logger.Debug("Job successfully Deleted =  " + jobName);
                }
            }
        }

    }
}
