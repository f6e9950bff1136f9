/*
 * Defines a SharePoint timer job that, when it runs, posts work for three products, along with
 * helpers that queue jobs and make sure the job is available for a site. Execute calls
 * AutoPost.ExecuteAutoPost for the Transaction, Query and CentralAdmin products in turn, each
 * scoped by the web application ID. AddUpdateJobToQueue stores one job row through
 * TimerJobQueueing and then writes a history entry. For Query jobs it first reads the file item's
 * data source to choose the job type and, for Excel sources, to build the path of the result file.
 * ValidateTimerJob checks the job and its feature for a site, activates the feature when needed,
 * and reports the outcome as a two-element list.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Runtime.Remoting;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    /// <summary>
    /// Represents the Talberen Timer job
    /// </summary>
    public class TimerJob : SPJobDefinition
    {
        /// <summary>
        /// Title of the timer job
        /// </summary>
        private const string TalberenTimerJob = "Talberen CENTRAL Jobs";

        /// <summary>
        /// Initializes a new instance of the <see cref="TimerJob"/> class.
        /// </summary>
        public TimerJob()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimerJob"/> class.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="service">The service.</param>
        /// <param name="server">The server.</param>
        /// <param name="targetType">Type of the target.</param>
        public TimerJob(string jobName, SPService service, SPServer server, SPJobLockType targetType)
            : base(jobName, service, server, targetType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimerJob"/> class.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="webApplication">The web application.</param>
        public TimerJob(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.ContentDatabase)
        {
            // Only this constructor sets the title; the other two constructors leave Title to the
            // base class. This one also binds the job to a web application with a content-database
            // lock and no server.
            this.Title = TalberenTimerJob;
        }

        /// <summary>
        /// To implement timer job execution, need to override Execute method of SPJobDefinition
        /// </summary>
        public override void Execute(Guid targetInstanceId)
        {
            Logger.Debug("Parameters:  targetInstanceId: " + targetInstanceId);
            Logger.Debug("Started Timer job Execute method");

            try
            {
                // The base implementation runs first. The three product posts then share one try
                // block, so an exception in one skips the products after it.
                base.Execute(targetInstanceId);
                AutoPost objAutoPost = new AutoPost();
                objAutoPost.ExecuteAutoPost((int)ProductId.Transaction, this.WebApplication.Id.ToString());
                objAutoPost.ExecuteAutoPost((int)ProductId.Query, this.WebApplication.Id.ToString());
                objAutoPost.ExecuteAutoPost((int)ProductId.CentralAdmin, this.WebApplication.Id.ToString());
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so Execute returns normally unless the
                // logging itself fails.
                Logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// To add job info to Queue table
        /// </summary>
        public int AddUpdateJobToQueue(string webUrl, string fileUrl,
                                 string fileName, SPListItem item, int pintRecurrence, DateTime scheduleDateTime,
                                 Guid pguidServerRunnerGuid, TimerJobStatus penumTimerJobStatus, DateTime pdtExecutionTime, Guid gudWebApplicationID,
                                 string pstrJobType, string pstrRunner, string pstrCreatedBy, string pstrReviewedBy, bool pblnOutOfBoxWorkflow,
                                 DateTime dtLastRunTime, string pstrCronString, string pstrSAPServer, string pstrSAPClient, int pintProductId,
                                 int pintTriggerType, string pstrJobInfo)
        {
            Logger.Debug("Add Job info to QUEUE");
            
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            // The site configuration ID is resolved from the web URL for every product and is
            // stored with the queue row.
            int intSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteUrl(webUrl);

            // Non-Query products keep these defaults, so they are queued with an empty result path
            // and with pstrJobType exactly as the caller passed it.
            string queryCompletedDocLibPath = string.Empty;
            string sourceDocExtension = ".xlsx";
            string dataSourceName = string.Empty;

            // Only Query jobs need the file item's data source; other products go straight to the
            // insert.
            if (pintProductId == (int)ProductId.Query)
            {
                //RunLater and RunNow Server Execution
                DateTime queryTimezone = SPCommonFunctions.GetUserDateTimeFromUTC(pdtExecutionTime, webUrl, string.Empty);

                // DataSourceName is read only if the item has that field and the field holds a
                // value; otherwise it stays empty and the else branch below throws.
                var fileItemLaterRun = SPCommonFunctions.GetSPListItem(webUrl, fileUrl);
                if (fileItemLaterRun.Fields.ContainsField("DataSourceName"))
                {
                    //Checking item null or not 
                    if (fileItemLaterRun["DataSourceName"] != null)
                    {
                        dataSourceName = fileItemLaterRun["DataSourceName"].ToString();
                    }
                }
                if (!string.IsNullOrEmpty(dataSourceName))
                {
                    // Matching ignores case. A non-empty value other than SQL, Excel or SharePoint
                    // List leaves pstrJobType as passed in and throws nothing.
                    if (dataSourceName.Equals("SQL", StringComparison.InvariantCultureIgnoreCase))
                    {
                        pstrJobType = SPResources.GetPropertyName(() => Resources.Talberen_Common._TimerJobType_IDS_RunLaterServerSql__);
                    }
                    else if (dataSourceName.Equals("Excel", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (fileItemLaterRun.Fields.ContainsField("QueryTemplatePath"))
                        {
                            //Checking item null or not 
                            if (fileItemLaterRun["QueryTemplatePath"] != null)
                            {
                                // The template's extension replaces the .xlsx default. A template
                                // path without an extension yields an empty string, and the result
                                // file then has no extension.
                                sourceDocExtension = System.IO.Path.GetExtension(fileItemLaterRun["QueryTemplatePath"].ToString());
                            }
                        }
                        pstrJobType = SPResources.GetPropertyName(() => Resources.Talberen_Common._TimerJobType_IDS_RunLaterServerExcel__);
                        // Date parts are not zero-padded: Report.xlsx run at 9:07:02 local time on
                        // day 5 of month 3 gives Report_<year>-3-5T9-7-2.
                        string finalFileName = System.IO.Path.GetFileNameWithoutExtension(fileUrl) + "_" + queryTimezone.Year + "-" + queryTimezone.Month + "-" + queryTimezone.Day + "T" + queryTimezone.Hour + "-" + queryTimezone.Minute + "-" + queryTimezone.Second;
                        queryCompletedDocLibPath = ShuttleServices.GenerateQueryCompletedURL(webUrl);
                        // Without a completed-results library for the web, the Excel job cannot be
                        // placed, so a localized error is thrown before anything is stored.
                        if (string.IsNullOrEmpty(queryCompletedDocLibPath))
                        {
                            throw new Exception(SPResources.GetLocalizedString(
                                                 Resources.Talberen_Common.ResourceManager.BaseName,
                                                 () => Resources.Talberen_Common.IDM_QueryDocLibNotFound));
                        }
                        string fileLocationName = string.Empty;
                        // Results are grouped in a folder named after the Name of the user
                        // returned by EnsureUser for the runner, with backslashes turned into
                        // underscores, so A\b becomes A_b.
                        fileLocationName = SPCommonFunctions.EnsureUser(pstrRunner, webUrl).Name;
                        fileLocationName = fileLocationName.Replace('\\', '_');
                        // The final path is built as library, then runner folder, then the
                        // time-stamped name plus the extension.
                        queryCompletedDocLibPath = CommonFunctions.CombineUrl(queryCompletedDocLibPath, fileLocationName);
                        queryCompletedDocLibPath = CommonFunctions.CombineUrl(queryCompletedDocLibPath, finalFileName);
                        queryCompletedDocLibPath += sourceDocExtension;
                    }
                    else if (dataSourceName.Equals("SharePoint List", StringComparison.InvariantCultureIgnoreCase))
                    {
                        pstrJobType = SPResources.GetPropertyName(() => Resources.Talberen_Common._TimerJobType_IDS_RunLaterServerSPList__);
                    }
                }
                else
                {
                    // A Query job whose item has no data source is rejected before any row is
                    // written.
                    throw new Exception(SPResources.GetLocalizedString(
                                         Resources.Talberen_Common.ResourceManager.BaseName,
                                         () => Resources.Talberen_Common.IDM_QueryDataSourceNotFound));
                }
            }
            TimerJobQueueing objTimerJobQueuingAccess = new TimerJobQueueing();
            // queryCompletedDocLibPath is empty here unless the job is an Excel query. The value
            // returned by AddUpdate is logged and then returned to the caller unchanged.
            int iIdentity = objTimerJobQueuingAccess.AddUpdate(-1, fileUrl, intSiteConfigId, penumTimerJobStatus, pintRecurrence,
                                               pdtExecutionTime, pstrRunner, pstrCreatedBy, pstrReviewedBy, pguidServerRunnerGuid.ToString(), webUrl,
                                               gudWebApplicationID.ToString(), true, pstrJobType, pblnOutOfBoxWorkflow, DateTime.MinValue,
                                               pstrCronString, pstrSAPServer, pstrSAPClient, pintProductId, pintTriggerType, queryCompletedDocLibPath, pstrJobInfo);

            Logger.Debug("Identity Returned :" + iIdentity);
            AutoPost objAutoPost = new AutoPost();
            Logger.Debug("Add Job info to QUEUE Completed");
            // The history entry is written only after AddUpdate has returned and is attributed to
            // the user logged in on webUrl. If this call throws, the identity is not returned to
            // the caller.
            objAutoPost.InsertHistoryLog(fileUrl, "Job Added to Queue", SPCommonFunctions.GetLoggedInUser(webUrl), webUrl, pstrCreatedBy, pstrReviewedBy, pintProductId);
            Logger.Debug("Add Job  history info Completed");
            return iIdentity;

        }

        /// <summary>
        /// To check timer job activated at site collection level
        /// </summary>
        public ArrayList ValidateTimerJob(string pstrSiteUrl)
        {
            Logger.Debug("Entering...");

            // The result holds two items in order: a bool telling whether the job is available,
            // then an error message that is empty on success.
            ArrayList arrTimerJobValidation = new ArrayList();
            bool blnTimerJobExists = false;
            string strError = string.Empty;
            try
            {
                // There are three outcomes. If the job is present, the result is true with an
                // empty message. If the job is missing and its feature is not active, the feature
                // is activated and that call's out values are used. If the job is missing although
                // the feature is active, the method returns false at once with the localized
                // not-found message.
                if (!SPCommonFunctions.CheckTimerJobExists(pstrSiteUrl))
                {
                    Logger.Debug("Timer job does not exist.");
                    if (!SPCommonFunctions.CheckTimerJobFeatureActivated(pstrSiteUrl))
                    {
                        Logger.Debug("Talberen Timer Job feature not activated.");

                        // ActivateTimerJob catches activation errors and reports them through the
                        // out values, so this path reaches the normal return either way.
                        ActivateTimerJob(pstrSiteUrl, out blnTimerJobExists, out strError);
                        Logger.Debug("Timer job feature activated successfully.");
                    }
                    else
                    {
                        blnTimerJobExists = false;
                        strError = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.ServerRunnerConfig_IDM_TimeJobNotFound);
                        arrTimerJobValidation.Add(blnTimerJobExists);
                        arrTimerJobValidation.Add(strError);
                        return arrTimerJobValidation;
                    }
                }
                else
                {
                    blnTimerJobExists = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error: ", ex);
                throw ex;
            }

            arrTimerJobValidation.Add(blnTimerJobExists);
            arrTimerJobValidation.Add(strError);

            Logger.Debug("Exiting...");
            return arrTimerJobValidation;
        }

        /// <summary>
        /// To activate timer job feature
        /// </summary>
        private void ActivateTimerJob(string pstrSiteUrl, out bool pblnTimerJobExists, out string pstrError)
        {
            try
            {
                Logger.Debug("Exiting...");
                // On success the job is marked available with an empty message. Any exception is
                // logged and turned into false, plus the localized feature-not-activated text
                // formatted with the exception's message.
                SPCommonFunctions.ActivateTimerJobFeature(pstrSiteUrl);

                pblnTimerJobExists = true;
                pstrError = string.Empty;
            }
            catch (Exception ex)
            {
                Logger.Error("Error: ", ex);

                pblnTimerJobExists = false;
                pstrError = string.Format(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.ServerRunnerConfig_IDM_TimeJobFeatureNotActivated), ex.Message);
            }
        }
    }
}
