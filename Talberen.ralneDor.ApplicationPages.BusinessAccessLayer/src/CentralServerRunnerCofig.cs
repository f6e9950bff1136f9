/*
 * Lets SharePoint application pages hand data files and queries to a remote server runner, and
 * manage that runner's published web services and the credentials it uses. The first two
 * AutoPostDataFile paths put the file in a timer queue, while the six-argument path calls the
 * runner at once and records a QueuedJobInfo in Called state; CheckAutoPostCompleted and
 * CheckForErrorOccurred report on the results afterwards. Runner URLs come from site configuration
 * rows read through ShuttleServices and are passed to MetaService proxies, several of them under
 * RunWithElevatedPrivileges. The class keeps no state between calls beyond three column-name
 * constants, so methods may be called in any order. Failures are reported in three ways: thrown
 * exceptions (posting and status), a ref error string with an empty return (credentials), and
 * Success/Error fields on a result or argument object (query and server details).
 */
#region Using References

using System;
using System.Collections;
using System.Data;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

using Talberen.Server.ClientTools.WcfProxies;
using Talberen.Server.ClientTools.WcfProxies.MetaServiceReference;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Logging;

#endregion

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public class CentralServerRunnerCofig
    {
        #region Constants
        /// <summary>
        /// Column of the server-runner configuration row whose text is parsed as a boolean; it must
        /// be true before any credential lookup for the runner is attempted.
        /// </summary>
        private const string AutoPost = "AUTOPOST";
        /// <summary>
        /// Column whose boolean value decides whether the configured system-post account replaces
        /// the calling user as the account whose credentials are fetched.
        /// </summary>
        private const string SystemPost = "SYSTEMPOST";
        /// <summary>
        /// Column holding the account name used when system post is on; an empty value is reported
        /// as a missing system-post user.
        /// </summary>
        private const string SystemPostUser = "SYSTEMPOSTUSER";
        #endregion

        #region Public Methods

        /// <summary>
        /// This function checks valid license available for site
        /// </summary>
        /// <param name="pstrUserName">Current user name</param>
        /// <param name="pstrSiteUrl">SiteUrl</param>
        /// <returns>returns if license found or not</returns>
        public bool CheckUserLicense(string pstrUserName, string pstrSiteUrl)
        {
            // Stays false unless the license count found for the user is strictly positive, so a
            // count of zero or a negative count both give false.
            bool blnLicenseFound = false;
            Logger.Debug("Checking User for CENTRAL license.");

            //get user id
            DataAccessLayer.ShuttleUsers objShuttleuser = new DataAccessLayer.ShuttleUsers();
            // The id is passed on without a check, so whatever value this lookup returns for an
            // unknown name goes straight into the license count query.
            int intUserid = objShuttleuser.GetUserIdByUsername(pstrUserName);

            //check for central license
            Talberen.ralneDor.ApplicationPages.DataAccessLayer.LicenseAssignment objLicenseAssignment = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.LicenseAssignment();
            int intCentralLicAssignCount = objLicenseAssignment.GetNumberOfLicensesForUser(intUserid);

            if (intCentralLicAssignCount > 0)
            {
                blnLicenseFound = true;
            }

            return blnLicenseFound;
        }

        /// <summary>
        /// Queues a not-started timer job for the file and returns the id that AddUpdateJobToQueue
        /// gives back. It returns 0 when no list item is found for the URLs. A validation failure
        /// or a runner error throws before anything is queued.
        /// </summary>
        public int AutoPostDataFileWithZenteVex(string pstrSiteUrl, string pstrFileUrl, bool blnValidate)
        {
            Logger.Debug("Entering...");
            // Keeps the value 0 when the list item lookup returns null, since the queueing call is
            // then skipped.
            int id = 0;
            // One timestamp serves as both the local start time and, through ToUniversalTime, the
            // UTC time in the queue call, so the two job fields describe the same instant.
            DateTime objStartDateTime = DateTime.Now;
            string strRunner = string.Empty;
            string strError = string.Empty;
            Logger.Debug("Creating Autopost now job.");
            // Throws for an empty site or file URL or for a site that SiteExists rejects. The
            // slash-appended, decoded URL it builds stays local to that method, so the caller's
            // pstrSiteUrl is what is used below.
            ValidateParameters(pstrSiteUrl, pstrFileUrl);

            //get SPListItem
            SPListItem objSPListItem = SPCommonFunctions.GetSPListItem(pstrSiteUrl, pstrFileUrl);
            Logger.Debug("Splistitem object created.");

            // These end up holding the LoginName of the field's user, not a mail address, and stay
            // empty when the field has no value.
            string strRunnerEmail = string.Empty;
            string strCreatorEmail = string.Empty;

            if (objSPListItem != null)
            {
                Logger.Debug("objSplistItem is not Null.");
                // Null and blank values are both skipped, so GetUser is only called when the
                // Reviewer field has text.
                if (objSPListItem["Reviewer"] != null)
                {
                    Logger.Debug("objSplistItem Reviewer is not Null.");
                    if (!string.IsNullOrEmpty(objSPListItem["Reviewer"].ToString()))
                    {
                        Logger.Debug("objSplistItem Reviewer is not null or empty.");                        
                        // The Reviewer login becomes the runner argument of the queued job, and
                        // the Author login becomes the creator argument.
                        strRunnerEmail = SPCommonFunctions.GetUser(objSPListItem, objSPListItem.Fields.GetFieldByInternalName("Reviewer")).LoginName;
                    }
                }
                if (objSPListItem["Author"] != null)
                {
                    Logger.Debug("objSplistItem Creator is not Null.");
                    if (!string.IsNullOrEmpty(objSPListItem["Author"].ToString()))
                    {
                        Logger.Debug("objSplistItem Creator is not null or empty.");
                        strCreatorEmail = SPCommonFunctions.GetUser(objSPListItem, objSPListItem.Fields.GetFieldByInternalName("Author")).LoginName;
                    }
                }

                bool blnSystemPost = false;
                // The runner is resolved only when SystemPost has a value. Otherwise strRunner
                // stays empty and the job is queued with an empty runner.
                if (objSPListItem["SystemPost"] != null)
                {
                    Logger.Debug("ParentItem SystemPost is not Null.");
                    if (!string.IsNullOrEmpty(objSPListItem["SystemPost"].ToString()))
                    {
                        // Convert.ToBoolean on a string accepts "True" or "False" in any letter
                        // case and throws FormatException on other text such as "1" or "yes".
                        blnSystemPost = Convert.ToBoolean(objSPListItem["SystemPost"].ToString());
                        Logger.Debug("ParentItem SystemPost is not null or empty.");                        
                        AutoPost objAutoPost = new AutoPost();
                        // GetRunner reports problems through the ref strError, not by throwing.
                        // Any non-empty text turns into an exception here, before a job is queued.
                        strRunner = objAutoPost.GetRunner(objSPListItem, blnSystemPost, pstrSiteUrl, ref strError);
                        Logger.Debug("ParentItem strRunner is " + strRunner);
                        Logger.Debug("ParentItem strError is " + strError);
                        if (!string.IsNullOrEmpty(strError))
                        {
                            throw new Exception(strError);
                        }
                    }
                }

                // blnValidate picks between the validate and autopost job types. The value stored
                // comes from GetPropertyName, whereas the direct-post path stores
                // GetLocalizedString text.
                string strJobType = (blnValidate == true) ? SPResources.GetPropertyName(() => Resources.Talberen_Common._TimerJobType_IDS_ValidateWebService__) : SPResources.GetPropertyName(() => Resources.Talberen_Common._TimerJobType_IDS_AutoPost__);

                TimerJob autopostTimerJob = new TimerJob();
                Logger.Debug("autopostTimerJob created Successfully.");
                // Registers the job with status NotStarted, the item's file name, its web
                // application id and the TransactionServer product cast to int. The id it returns
                // is the method's result.
                id = autopostTimerJob.AddUpdateJobToQueue(pstrSiteUrl, pstrFileUrl, objSPListItem.File.Name, objSPListItem, 0, objStartDateTime, new System.Guid(), TimerJobStatus.NotStarted, objStartDateTime.ToUniversalTime(), objSPListItem.Web.Site.WebApplication.Id, strJobType, strRunner, strCreatorEmail, strRunnerEmail, true, DateTime.UtcNow, string.Empty, string.Empty, string.Empty, (int)ProductId.TransactionServer, 0, string.Empty);
                Logger.Debug("Job added to queue Successfully");
            }
            return id;
        }

        /// <summary>
        /// Same steps as AutoPostDataFileWithZenteVex, but the queued job id is discarded. Keep the
        /// two bodies in step when changing either one.
        /// </summary>
        public void AutoPostDataFile(string pstrSiteUrl, string pstrFileUrl, bool blnValidate)
        {
            Logger.Debug("Entering...");
            DateTime objStartDateTime = DateTime.Now;
            string strRunner = string.Empty;
            string strError = string.Empty;
            Logger.Debug("Creating Autopost now job.");
            ValidateParameters(pstrSiteUrl, pstrFileUrl);

            //get SPListItem
            SPListItem objSPListItem = SPCommonFunctions.GetSPListItem(pstrSiteUrl, pstrFileUrl);
            Logger.Debug("Splistitem object created.");

            string strRunnerEmail = string.Empty;
            string strCreatorEmail = string.Empty;

            // A missing list item ends the call with no job and no exception, so the caller cannot
            // tell that nothing was queued.
            if (objSPListItem != null)
            {
                Logger.Debug("objSplistItem is not Null.");
                if (objSPListItem["Reviewer"] != null)
                {
                    Logger.Debug("objSplistItem Reviewer is not Null.");
                    if (!string.IsNullOrEmpty(objSPListItem["Reviewer"].ToString()))
                    {
                        Logger.Debug("objSplistItem Reviewer is not null or empty.");                        
                        strRunnerEmail = SPCommonFunctions.GetUser(objSPListItem, objSPListItem.Fields.GetFieldByInternalName("Reviewer")).LoginName;
                    }
                }
                if (objSPListItem["Author"] != null)
                {
                    Logger.Debug("objSplistItem Creator is not Null.");
                    if (!string.IsNullOrEmpty(objSPListItem["Author"].ToString()))
                    {
                        Logger.Debug("objSplistItem Creator is not null or empty.");
                        strCreatorEmail = SPCommonFunctions.GetUser(objSPListItem, objSPListItem.Fields.GetFieldByInternalName("Author")).LoginName;
                    }
                }

                // SystemPost is handled exactly as in the id-returning overload: a runner is
                // resolved only for a non-empty value, and a runner error throws before queueing.
                bool blnSystemPost = false;
                if (objSPListItem["SystemPost"] != null)
                {
                    Logger.Debug("ParentItem SystemPost is not Null.");
                    if (!string.IsNullOrEmpty(objSPListItem["SystemPost"].ToString()))
                    {
                        blnSystemPost = Convert.ToBoolean(objSPListItem["SystemPost"].ToString());
                        Logger.Debug("ParentItem SystemPost is not null or empty.");                        
                        AutoPost objAutoPost = new AutoPost();                        
                        strRunner = objAutoPost.GetRunner(objSPListItem, blnSystemPost, pstrSiteUrl, ref strError);
                        Logger.Debug("ParentItem strRunner is " + strRunner);
                        Logger.Debug("ParentItem strError is " + strError);                        
                        if (!string.IsNullOrEmpty(strError))
                        {
                            throw new Exception(strError);
                        }
                    }
                }

                string strJobType = (blnValidate == true) ? SPResources.GetPropertyName(() => Resources.Talberen_Common._TimerJobType_IDS_ValidateWebService__) : SPResources.GetPropertyName(() => Resources.Talberen_Common._TimerJobType_IDS_AutoPost__);

                TimerJob autopostTimerJob = new TimerJob();
                Logger.Debug("autopostTimerJob created Successfully.");
                // The queue id returned here is dropped, so this overload gives the caller no id
                // to pass to CheckAutoPostCompleted or CheckForErrorOccurred.
                autopostTimerJob.AddUpdateJobToQueue(pstrSiteUrl, pstrFileUrl, objSPListItem.File.Name, objSPListItem, 0, objStartDateTime, new System.Guid(), TimerJobStatus.NotStarted, objStartDateTime.ToUniversalTime(), objSPListItem.Web.Site.WebApplication.Id, strJobType, strRunner, strCreatorEmail, strRunnerEmail, true, DateTime.UtcNow, string.Empty, string.Empty, string.Empty, (int)ProductId.TransactionServer, 0, string.Empty);
                Logger.Debug("Job added to queue Successfully");
            }
        }

        /// <summary>
        /// Calls the runner directly rather than queueing. It validates all six inputs, writes
        /// system, client and sheet metadata to the item, resolves the runner and runs validations,
        /// then calls the runner and stores a QueuedJobInfo in Called state for later follow-up. It
        /// returns the runner's job guid as text, and any exception is logged and thrown again.
        /// </summary>
        public string AutoPostDataFile(string pstrSiteUrl, string pstrFileUrl, string pstrShuttleFilePath, string pstrSAPSystem, string pstrSAPClient, string pstrSheetName, bool blnValidate)
        {
            try
            {

                Logger.Debug("Entering...");
                Logger.Debug("Parameters: " + "Site url " + pstrSiteUrl + "File url " + pstrFileUrl + "Shuttle file path " + pstrShuttleFilePath + "SAP System" + pstrSAPSystem + "Client " + pstrSAPClient + "Sheet name" + pstrSheetName + "blnvalidate " + blnValidate.ToString());
                // Each of the six values must be non-empty, and the site must pass SiteExists. The
                // shuttle file path is checked for emptiness only.
                ValidateParameters(pstrSiteUrl, pstrFileUrl, pstrShuttleFilePath, pstrSAPSystem, pstrSAPClient, pstrSheetName);
                DataAccessLayer.SiteConfiguration objSiteConfig = new DataAccessLayer.SiteConfiguration();
                // The site configuration id is kept so that it can be stored on the tracking
                // record built at the end.
                int intSiteConfigId = objSiteConfig.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
                Logger.Debug("Site config id " + intSiteConfigId);
                //get SPListItem
                SPListItem objSPListItem = SPCommonFunctions.GetSPListItem(pstrSiteUrl, pstrFileUrl);
                Logger.Debug("List item created successfully.");

                string strRunner = string.Empty;
                AutoPost objAutoPost = new AutoPost();
                bool blnSystemPost = false;
                // Here the raw field value goes to Convert.ToBoolean. A stored boolean converts
                // directly, while an empty string throws FormatException, unlike the queued paths,
                // which skip blank values.
                if (objSPListItem["SystemPost"] != null)
                {
                    blnSystemPost = Convert.ToBoolean(objSPListItem["SystemPost"]);
                }
                Logger.Debug("System post " + blnSystemPost);

                // The metadata is saved before runner resolution and validation, so it stays on
                // the item even when a later step throws.
                objSPListItem["SAPSystemID"] = pstrSAPSystem;
                objSPListItem["SAPClient"] = pstrSAPClient;
                objSPListItem["SheetName"] = pstrSheetName;

                // SystemUpdate(false) saves the item without changing its Modified or Editor
                // values and without adding a new version.
                objSPListItem.SystemUpdate(false);
                Logger.Debug("Mteadata updated successfully.");

                string strError = string.Empty;
                ArrayList arrayValidations = new ArrayList();
                strRunner = objAutoPost.GetRunner(objSPListItem, blnSystemPost, pstrSiteUrl, ref strError);
                Logger.Debug("Runner of the file " + strRunner);
                // An empty runner leads to a two-entry list [false, strError], so the single check
                // below handles both paths.
                if (!string.IsNullOrEmpty(strRunner))
                {
                    // The runner is stored as a formatted SharePoint user value. The same three
                    // metadata values are written again and saved together with it.
                    objSPListItem["Runner"] = SPCommonFunctions.GetFormattedSPUser(strRunner, pstrSiteUrl);
                    objSPListItem["SAPSystemID"] = pstrSAPSystem;
                    objSPListItem["SAPClient"] = pstrSAPClient;
                    objSPListItem["SheetName"] = pstrSheetName;
                    objSPListItem.SystemUpdate(false);

                    AutoPostValidations autopostValidations = new AutoPostValidations();
                    // The result is read by position: [0] pass flag, [1] message, [2] transactions
                    // per run. Index 2 is read before the pass flag is checked, so the list must
                    // have three entries even when validation fails.
                    arrayValidations = autopostValidations.CheckValidationsForRun(strRunner, pstrFileUrl, pstrSiteUrl, true, blnSystemPost);
                    objAutoPost.TransactionPerRun = Convert.ToInt32(arrayValidations[2]);
                }
                else
                {
                    arrayValidations.Add(false);
                    arrayValidations.Add(strError);

                }

                // On failure the message is saved into ApprovalError, which CheckForErrorOccurred
                // reads later. A history entry is written under the logged-in user, and the same
                // message is thrown.
                if (!Convert.ToBoolean(arrayValidations[0]))
                {
                    Logger.Debug("Validation Failed");
                    strError = Convert.ToString(arrayValidations[1]);
                    Logger.Debug("Error string " + strError);
                    objSPListItem["ApprovalError"] = strError;
                    objSPListItem.SystemUpdate(false);
                    Logger.Debug("Listiten updated.");
                    objAutoPost.InsertHistoryLog(pstrFileUrl, "Validation Failed", Talberen.ralneDor.ApplicationPages.Common.SPCommonFunctions.GetLoggedInUser(pstrSiteUrl), pstrSiteUrl, (int)Talberen.ralneDor.ApplicationPages.Common.ProductId.TransactionServer, strError);
                    throw new Exception(strError);
                }

                // The runner URL and the item are set on the same AutoPost instance that already
                // holds TransactionPerRun from validation, and CallServerRunner is then invoked on
                // that instance.
                objAutoPost.ServerRunnerUrl = objAutoPost.GetServerRunnerURL(pstrSiteUrl, (int)Talberen.ralneDor.ApplicationPages.Common.ProductId.TransactionServer);
                objAutoPost.DataFileSplistItem = objSPListItem;
                string strJobGuid = objAutoPost.CallServerRunner(blnValidate);

                QueuedJobInfo dataFileJobInfoJob = new QueuedJobInfo();
                // new Guid throws FormatException if the returned text is not a guid. The runner
                // has then already been called, but no tracking record is saved.
                dataFileJobInfoJob.ServerRunnerGuid = new Guid(strJobGuid);
                // Sets the execution time to the current UTC time plus the configured number of
                // minutes; for example, a setting of 5 at 10:00 UTC gives 10:05 UTC.
                // Convert.ToInt32 throws on non-numeric text.
                dataFileJobInfoJob.ExecutionTime = DateTime.Now.ToUniversalTime().AddMinutes(Convert.ToInt32(Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["DurationBetweenCheckDataPostedMints"]));
                dataFileJobInfoJob.StatusID = TimerJobStatus.Called;
                dataFileJobInfoJob.TimerJobQueueingID = -1;
                dataFileJobInfoJob.FileUrl = pstrFileUrl;
                dataFileJobInfoJob.ProductId = (int)ProductId.TransactionServer;
                dataFileJobInfoJob.SiteURL = pstrSiteUrl;
                dataFileJobInfoJob.Runner = strRunner;
                dataFileJobInfoJob.SiteConfigId = intSiteConfigId;
                // Unlike the queued paths, the job type here is localized text for the item's web,
                // taken from the web-service autopost resource.
                dataFileJobInfoJob.JobType = SPResources.GetLocalizedString(objSPListItem.Web, Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._TimerJobType_IDS_AutoPostWebService__);
                dataFileJobInfoJob.OutOfBoxWorkflow = true;
                // Saves the record with status Called, so the job is tracked from this point on.
                dataFileJobInfoJob.Update(); // update the job status
                return strJobGuid;
            }
            catch (Exception ex)
            {                
                Logger.Error("Error occured: ", ex);
                throw ex;
            }
        }


        /// <summary>
        /// Check if any error occured while autoposting data file
        /// </summary>
        /// <param name="intAutoPostID"></param>
        /// <returns></returns>
        public bool CheckForErrorOccurred(int intAutoPostID)
        {
            // Finds the site and file of the queued job by its id, then judges the outcome from
            // the item. It returns true when ApprovalError has text and DataPostStatus is null, or
            // when DataPostStatus differs from the localized success text. It returns false when
            // they match or when both fields are null.
            bool blnRetVal = false;

            Talberen.ralneDor.ApplicationPages.DataAccessLayer.TimerJobQueueing objTimerJobQueing = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.TimerJobQueueing();
            string strFileUrl = string.Empty;
            string strSiteUrl = string.Empty;
            DataTable dtTimerjob = objTimerJobQueing.GetJobDetailsFromJobId(intAutoPostID);
            string strError = string.Empty;
            // Row 0 is read without a count check, so a job id with no row throws
            // IndexOutOfRangeException here.
            strSiteUrl = Convert.ToString(dtTimerjob.Rows[0]["SiteURL"]);
            strFileUrl = Convert.ToString(dtTimerjob.Rows[0]["FileURL"]);
            //get SPListItem
            SPListItem objSPListItem = SPCommonFunctions.GetSPListItem(strSiteUrl, strFileUrl);
            if (objSPListItem["DataPostStatus"] != null)
            {
                strError = Talberen.ralneDor.ApplicationPages.DataAccessLayer.QueuedJobLog.GetTalberenServerError(strFileUrl, "Job completed successfully");

                if (string.IsNullOrEmpty(strError))
                    strError = objSPListItem["DataPostStatus"].ToString();
            }
            else if (objSPListItem["ApprovalError"] != null)
            {
                strError = objSPListItem["ApprovalError"].ToString();
                if (!string.IsNullOrEmpty(strError))
                    return true;
            }

            if (objSPListItem["DataPostStatus"] != null)
            {
                // The comparison ignores case under the invariant culture, so a stored "SUCCESS"
                // matches a localized "Success" and gives false.
                if (string.Equals(objSPListItem["DataPostStatus"].ToString(), SPResources.GetLocalizedString(objSPListItem.Web, Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.IDM_Success), StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            return blnRetVal;

        }

        /// <summary>
        /// Check if the post was completed
        /// </summary>
        /// <param name="pstrGuid"></param>
        /// <returns></returns>
        public bool CheckAutoPostCompleted(string pstrGuid)
        {
            // The argument must be non-empty, and despite its name it must hold a decimal integer
            // job id: Convert.ToInt32 throws FormatException on guid text.
            ValidateParameters(pstrGuid);
            Talberen.ralneDor.ApplicationPages.DataAccessLayer.TimerJobQueueing objTimerJobQueing = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.TimerJobQueueing();
            int intJobStatus = -1;
            DataTable dtTimerjob = objTimerJobQueing.GetJobDetailsFromJobId(Convert.ToInt32(pstrGuid));
            // A null table leaves the status at -1, which gives false. An existing table with no
            // rows throws the localized not-found exception instead.
            if (dtTimerjob != null)
            {
                if (dtTimerjob.Rows.Count > 0)
                {
                    try
                    {
                        // A StatusID that cannot convert, such as DBNull, is caught and treated as
                        // -1, so the job reads as not completed rather than failing.
                        intJobStatus = Convert.ToInt32(dtTimerjob.Rows[0]["StatusID"]);
                    }
                    catch
                    {
                        intJobStatus = -1;
                    }
                }
                else
                {
                    throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_AutoPostIdNotFound__));
                }
            }
            // Only the Completed status returns true. NotStarted, Called and every other status
            // return false.
            if ((int)TimerJobStatus.Completed == intJobStatus) //completed
            { return true; }

            else
            { return false; }

        }


        /// <summary>
        /// Gets the SAP Server credentials after checking all configuration
        /// </summary>
        /// <param name="pstrUserName">UserName</param>
        /// <param name="pstrSiteURL">Url of the site</param>
        /// <param name="pstrSAPSystem">Server Id</param>
        /// <param name="pstrClient">Client id of</param>
        /// <param name="pstrReturnError">returns errors if any</param>
        /// <returns>Returns SAP credentials</returns>
        public string GetSAPCredentialsForServerRunner(string pstrUserName, string pstrSiteURL, string pstrSAPSystem, string pstrClient, ref string pstrReturnError, uint puintLCID)
        {
            // Checks in a fixed order: a configuration row must exist, AUTOPOST must be true,
            // SYSTEMPOST then chooses the account, and finally the credentials are looked up. Each
            // failure puts localized text for puintLCID into pstrReturnError and returns an empty
            // string. On success pstrReturnError is left as the caller passed it.
            Logger.Debug("Parameters: pstrUserName: " + pstrUserName + ", pstrSiteURL: " + pstrSiteURL + ", pstrSAPSystem: " + pstrSAPSystem + ", pstrClient: " + pstrClient);
            bool blnSystemPost = false;

            string strSAPCredentialFor = string.Empty;

            DataAccessLayer.SiteConfiguration objSite = new DataAccessLayer.SiteConfiguration();

            int intSiteConfigId = objSite.GetSiteConfigIDBySiteUrl(pstrSiteURL);

            //check for server runner configuration
            DataAccessLayer.ServerRunnerConfiguration objServerRunner = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.ServerRunnerConfiguration();
            DataTable dtServerRunnerConfiguration = objServerRunner.GetConfiguration(intSiteConfigId);

            if (dtServerRunnerConfiguration != null && dtServerRunnerConfiguration.Rows.Count > 0)
            {
                Logger.Debug("Configuration table is not null or empty");

                // Converts through ToString, so a DBNull column becomes "" and makes
                // Convert.ToBoolean throw FormatException rather than reading as false.
                bool blnAutoPost = Convert.ToBoolean(dtServerRunnerConfiguration.Rows[0][AutoPost].ToString());
                if (blnAutoPost)
                {
                    Logger.Debug("AutoPost is enabled.");
                    blnSystemPost = Convert.ToBoolean(dtServerRunnerConfiguration.Rows[0][SystemPost].ToString());
                    if (blnSystemPost)
                    {
                        Logger.Debug("System Post has been selected.");
                        if (!string.IsNullOrEmpty(dtServerRunnerConfiguration.Rows[0][SystemPostUser].ToString()))
                        {
                            strSAPCredentialFor = dtServerRunnerConfiguration.Rows[0][SystemPostUser].ToString();
                            Logger.Debug("System Post user is: " + strSAPCredentialFor);
                        }
                        else
                        {
                            Logger.Debug("System post user not found on site");
                            pstrReturnError = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_SystemPostUserNotFound, puintLCID);
                            return string.Empty;
                        }
                    }
                    else
                    {
                        Logger.Debug("System post is not selected on site");
                        // With system post off, the credentials looked up are those of the calling
                        // user.
                        strSAPCredentialFor = pstrUserName;
                    }
                }
                else
                {
                    Logger.Debug("Talberen SERVER for TRANSACTION is not enabled for the site");
                    pstrReturnError = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_ServerRunnerNotEnabled, puintLCID);
                    return string.Empty;
                }
            }
            else
            {
                Logger.Debug("Talberen SERVER for TRANSACTION configuration table empty or null. Configuration not found.");
                pstrReturnError = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_ServerRunnerConfigNotFound, puintLCID);
                return string.Empty;
            }

            SAPCredentialsManager objSAPCredail = new SAPCredentialsManager();
            // An empty result is treated as "no credentials" for the chosen account, system and
            // client.
            string strReturnvalue = objSAPCredail.GetSAPCredentials(pstrSiteURL, strSAPCredentialFor, pstrSAPSystem, pstrClient);
            if (string.IsNullOrEmpty(strReturnvalue))
            {
                // The message placeholder receives "System Account " when system post chose the
                // account and an empty string otherwise.
                string strErrorBuilder = string.Format(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_SAPCredentialNotFound__, puintLCID), blnSystemPost ? "System Account " : string.Empty);
                Logger.Debug(strErrorBuilder);
                pstrReturnError = strErrorBuilder;
                return string.Empty;
            }

            return strReturnvalue;
        }

        /// <summary>
        /// This function returns the credentials of users having the given role
        /// </summary>
        /// <param name="pstrSiteUrl">Url of the site</param>
        /// <param name="pstrServerId">Server Id</param>
        /// <param name="pstrClientId">Client id</param>
        /// <param name="pstrRoleDefinitionName">Role definition name</param>
        /// <returns>Credentials of the users</returns>
        public static DataSet GetUserHavingCredentialWithSpecificRole(string pstrSiteUrl, string pstrServerId, string pstrClientId, string pstrRoleDefinitionName)
        {
            // Translates the role name, loads the users holding that role, passes them through
            // GetReviewersList, and keeps the rows whose Type ends in "User". It then asks for
            // those of them who hold credentials for the given system and client. It returns null
            // when no user-type rows remain, and each returned row's CreatedBy is replaced by its
            // decoded account name.
            Logger.Debug("Entering...");
            string strSiteId = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);
            DataAccessLayer.SiteConfiguration objSiteConfig = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration();
            int intSiteConfigId = objSiteConfig.GetSiteConfigIDBySiteID(strSiteId);

            DataSet dsReviewer = new DataSet();
            // Translates in two steps: the English name key becomes a resource id, which is then
            // turned into the role definition name used on this site.
            pstrRoleDefinitionName = CommonFunctions.GetRolesDefinationResourceIdFromEnglishNameKey(pstrRoleDefinitionName);
            pstrRoleDefinitionName = SPCommonFunctions.GetRoleDefinationNameFromRoleResourceId(pstrSiteUrl, pstrRoleDefinitionName);

            DataTable dtUsrDFSR = DataAccessLayer.RoleDefinition.GetUserslistForRoleDefinition(pstrSiteUrl, pstrRoleDefinitionName);

            dsReviewer.Tables.Add(dtUsrDFSR);

            DataSet dsResult = null;
            // Tables[0] of this result is read below, so GetReviewersList must return at least one
            // table.
            dsResult = ShuttleServices.GetReviewersList(pstrSiteUrl, intSiteConfigId, dsReviewer, string.Empty, true);
            dsResult.AcceptChanges();
            objSiteConfig = null;

            Logger.Debug("Exiting...");

            dtUsrDFSR = dsResult.Tables[0];
            DataRow[] rowsHavingUserType;

            // The leading * wildcard in DataTable.Select makes this match any Type value that ends
            // in "User".
            string strUserTypeQuery = "Type LIKE '*User'";
            //Getting Data Rows here
            rowsHavingUserType = dtUsrDFSR.Select(strUserTypeQuery);
            string strTemp = string.Empty;
            foreach (DataRow r in rowsHavingUserType)
            {
                // Wraps each name in single quotes and doubles quotes inside it; for example,
                // alice and O'Neil give 'alice','O''Neil', with the trailing comma removed next.
                strTemp = strTemp + "'" + r["SHUTTLEUSERNAME"].ToString().Replace("'", "''") + "',";
            }
            DataSet dsCredentilas = null;
            if (strTemp.Length > 0)
            {
                // The length check above ensures there is at least one name, so dropping the last
                // character removes only the trailing comma.
                strTemp = strTemp.Substring(0, strTemp.Length - 1);
                DataAccessLayer.SAPCredentials objSAPCrdnl = new DataAccessLayer.SAPCredentials();
                dsCredentilas = objSAPCrdnl.GetUsersFromListHavingCredentials(intSiteConfigId, pstrServerId, pstrClientId, strTemp);
            }
            // dsCredentilas stays null when no user-type rows were found, and that null is what
            // the method returns.
            if (dsCredentilas != null)
            {
                if (dsCredentilas.Tables[0] != null)
                {
                    if (dsCredentilas.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow r in dsCredentilas.Tables[0].Rows)
                        {
                            string createdUser = r["CreatedBy"].ToString();
                            // Each CreatedBy value is decoded in place in the returned table, so
                            // callers see decoded account names.
                            createdUser = SPCommonFunctions.DecodeAccountName(createdUser, pstrSiteUrl);
                            r["CreatedBy"] = createdUser;
                        }
                    }
                }
            }
            return dsCredentilas;
        }

        /// <summary>
        /// Gets the SAP Server credentials after checking all configuration
        /// </summary>
        /// <param name="pstrUserName">UserName</param>
        /// <param name="pstrSiteURL">Url of the site</param>
        /// <param name="pstrSAPSystem">Server Id</param>
        /// <param name="pstrClient">Client id of</param>
        /// <param name="pstrReturnError">returns errors if any</param>
        /// <param name="puintLCID">Culture information to fetch resources.</param>
        /// <returns>Returns SAP credentials</returns>
        public string GetSAPCredentialsOfUser(string pstrUserName, string pstrSiteURL, string pstrSAPSystem, string pstrClient, ref string pstrReturnError, uint puintLCID)
        {
            // Unlike the server-runner variant, this skips every site configuration check and
            // looks up the named user directly. On failure the user name fills the message
            // placeholder.
            Logger.Debug("Parameters: pstrUserName: " + pstrUserName + ", pstrSiteURL: " + pstrSiteURL + ", pstrSAPSystem: " + pstrSAPSystem + ", pstrClient: " + pstrClient);
            SAPCredentialsManager objSAPCredail = new SAPCredentialsManager();
            string strReturnvalue = objSAPCredail.GetSAPCredentials(pstrSiteURL, pstrUserName, pstrSAPSystem, pstrClient);
            if (string.IsNullOrEmpty(strReturnvalue))
            {
                string strErrorBuilder = string.Format(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_SAPCredentialNotFound__, puintLCID), pstrUserName);
                Logger.Debug(strErrorBuilder);
                pstrReturnError = strErrorBuilder;
                return string.Empty;
            }

            return strReturnvalue;
        }


        /// <summary>
        /// Gets all the published web services of TX server and QS server
        /// </summary> 
        /// <param name="intProductID">current product ID</param>
        /// <param name="pstrTXServerURL">TX server URL</param>
        /// <param name="pstrQSServerURL">QS server URL</param>
        /// <param name="pstrSiteURL">site URL</param>
        /// <param name="pstrUserName">user name</param>
        /// <returns>Collection of web services</returns>
        public object[] GetPublishedWebServices(int intProductID, string pstrTXServerURL, string pstrQSServerURL, string pstrSiteURL, string pstrUserName)
        {
            // Queries each server whose URL is non-empty. With intProductID 0 it joins both lists,
            // transaction services first. Any other value returns the transaction list when one
            // was fetched, else the query list, and it returns null when nothing was fetched.
            Logger.Debug("Parameters: intProductID: " + intProductID + ", pstrTXServerURL: " + pstrTXServerURL + ", pstrQSServerURL: " + pstrQSServerURL + ", pstrSiteURL: " + pstrSiteURL);

            // The argument is overwritten, so CreatedUser in the request is always empty whatever
            // the caller passes.
            pstrUserName = string.Empty;

            ServiceConfiguration metaServiceConfiguration = null;
            MetaService objMetaService = null;
            // One request object serves both calls; only ProductId is changed between them, and
            // CentralUrl and the empty ServiceName are shared.
            GetPublishedServiceData getPublishedServiceData = new GetPublishedServiceData();
            getPublishedServiceData.CreatedUser = pstrUserName;
            getPublishedServiceData.CentralUrl = pstrSiteURL;
            getPublishedServiceData.ServiceName = string.Empty;

            PublishedServiceData[] arrayTXWebServices = null;
            PublishedServiceData[] arrayQSWebServices = null;

            PublishedServiceData[] arrayAllWebServices = null;

            int intCount = 0;
            if (!string.IsNullOrEmpty(pstrTXServerURL))
            {
                metaServiceConfiguration = new ServiceConfiguration(pstrTXServerURL);
                objMetaService = new MetaService(metaServiceConfiguration);
                getPublishedServiceData.ProductId = ProductEnum.TransactionServer;
                arrayTXWebServices = objMetaService.GetPublishedServicesList(getPublishedServiceData);
            }

            if (!string.IsNullOrEmpty(pstrQSServerURL))
            {
                metaServiceConfiguration = new ServiceConfiguration(pstrQSServerURL);
                objMetaService = new MetaService(metaServiceConfiguration);
                getPublishedServiceData.ProductId = ProductEnum.QueryServer;
                arrayQSWebServices = objMetaService.GetPublishedServicesList(getPublishedServiceData);
            }

            // Worked case: 3 transaction and 2 query services give a 3-slot copy, then intCount
            // becomes 5. Because 5 > 2, the array is resized and the query items are copied from
            // index 3.
            if (intProductID == 0)
            {

                if (arrayTXWebServices != null && arrayTXWebServices.Length > 0)
                {
                    intCount = arrayTXWebServices.Length;
                    arrayAllWebServices = new PublishedServiceData[intCount];
                    arrayTXWebServices.CopyTo(arrayAllWebServices, 0);
                }
                Logger.Debug(System.Convert.ToString(intCount));
                if (arrayQSWebServices != null && arrayQSWebServices.Length > 0)
                {
                    intCount = intCount + arrayQSWebServices.Length;
                    // The test is true exactly when transaction items were copied first. Otherwise
                    // intCount equals the query count and a fresh array holds only the query
                    // items.
                    if (intCount > arrayQSWebServices.Length)
                    {
                        Array.Resize(ref arrayAllWebServices, intCount);
                        arrayQSWebServices.CopyTo(arrayAllWebServices, arrayTXWebServices.Length);
                    }
                    else
                    {
                        arrayAllWebServices = new PublishedServiceData[intCount];
                        arrayQSWebServices.CopyTo(arrayAllWebServices, 0);
                    }
                }
                Logger.Debug(System.Convert.ToString(intCount));
            }
            else
            {
                // intProductID is not compared further here, so when both URLs were supplied the
                // transaction list is returned even if it is empty.
                if (arrayTXWebServices != null)
                {
                    arrayAllWebServices = arrayTXWebServices;
                }
                else if (arrayQSWebServices != null)
                {
                    arrayAllWebServices = arrayQSWebServices;
                }
            }
            return arrayAllWebServices;
        }

        /// <summary>
        ///  Gets all the published web services of TX server
        /// </summary>
        /// <param name="pstrServerURL"></param>
        /// <param name="pstrSiteURL"></param>
        /// <param name="pstrUserName"></param>
        /// <returns></returns>
        public object[] GetTXPublishedWebServices(string pstrServerURL, string pstrSiteURL, string pstrUserName, string strServiceName)
        {
            // Returns null without a service call when the URL is empty. CreatedUser is always
            // sent empty, and the service name filters the list.
            pstrUserName = string.Empty;

            ServiceConfiguration metaServiceConfiguration = null;
            MetaService objMetaService = null;
            GetPublishedServiceData getPublishedServiceData = new GetPublishedServiceData();
            getPublishedServiceData.CentralUrl = pstrSiteURL;
            getPublishedServiceData.CreatedUser = pstrUserName;
            getPublishedServiceData.ProductId = ProductEnum.TransactionServer;
            getPublishedServiceData.ServiceName = strServiceName;

            PublishedServiceData[] arrayTXWebServices = null;

            if (!string.IsNullOrEmpty(pstrServerURL))
            {
                metaServiceConfiguration = new ServiceConfiguration(pstrServerURL);
                objMetaService = new MetaService(metaServiceConfiguration);
                arrayTXWebServices = objMetaService.GetPublishedServicesList(getPublishedServiceData);
            }

            return arrayTXWebServices;
        }

        /// <summary> 
        /// Gets all the published web services of QS server
        /// </summary>
        /// <param name="pstrServerURL"></param>
        /// <param name="pstrSiteURL"></param>
        /// <param name="pstrUserName"></param>
        /// <returns></returns>
        public object[] GetQsPublishedWebServices(string pstrServerURL, string pstrSiteURL, string pstrUserName, string strServiceName)
        {
            // Mirrors the transaction variant but sends QueryServer as the product. An empty URL
            // gives null.
            pstrUserName = string.Empty;

            ServiceConfiguration metaServiceConfiguration = null;
            MetaService objMetaService = null;
            GetPublishedServiceData getPublishedServiceData = new GetPublishedServiceData();
            getPublishedServiceData.CentralUrl = pstrSiteURL;
            getPublishedServiceData.CreatedUser = pstrUserName;
            getPublishedServiceData.ProductId = ProductEnum.QueryServer;
            getPublishedServiceData.ServiceName = strServiceName;

            PublishedServiceData[] arrayQSWebServices = null;

            if (!string.IsNullOrEmpty(pstrServerURL))
            {
                metaServiceConfiguration = new ServiceConfiguration(pstrServerURL);
                objMetaService = new MetaService(metaServiceConfiguration);
                arrayQSWebServices = objMetaService.GetPublishedServicesList(getPublishedServiceData);
            }
            return arrayQSWebServices;
        }

        /// <summary>
        /// Gets the version of the server runner
        /// </summary>
        /// <param name="pstrURL">server url</param>
        /// <returns>version of the server</returns>
        public string GetServerRunnerVersion(string pstrURL)
        {
            // Any failure, including a bad URL or an unreachable server, is logged and yields an
            // empty string; nothing is thrown to the caller.
            Logger.Debug("Parameters: pstrURL: " + pstrURL);
            string strServerVersion = string.Empty;

            try
            {
                ServiceConfiguration objServiceConfig = new ServiceConfiguration(pstrURL);
                MetaService objAutoPostService = new MetaService(objServiceConfig);
                // The version call runs with elevated privileges, and the lambda writes the result
                // into the local variable.
                SPSecurity.RunWithElevatedPrivileges(() => strServerVersion = objAutoPostService.GetServerVersion());
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
            }
            return strServerVersion;
        }


        /// <summary>
        /// This function checks if a connection can be established with the SERVER URL
        /// and if server version and central versions are compatible
        /// </summary>
        /// <param name="pstrURL">SERVER URL to test connection</param>
        /// <returns>Returns if conenction is right</returns>
        public ArrayList TestConnection(string pstrURL)
        {
            // Returns a two-entry list: [0] success flag, [1] error text, which is empty when the
            // ping succeeds and the versions match.
            Logger.Debug("Parameters: pstrURL: " + pstrURL);
            ArrayList retVal = new ArrayList();
            bool blnRetValue = false;
            string strError = string.Empty;
            try
            {
                ServiceConfiguration objServiceConfig = new ServiceConfiguration(pstrURL);
                MetaService objAutoPostService = new MetaService(objServiceConfig);
                // Ping runs first under elevation. If it throws, the version check is skipped and
                // the catch blocks below build the message.
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    objAutoPostService.Ping();
                    blnRetValue = true;
                    Logger.Debug("Connecion Successful");
                });

                // GetServerRunnerVersion logs its own errors and returns an empty string, which is
                // then compared like any other version.
                string strServerVersion = GetServerRunnerVersion(pstrURL);

                string strCentralVersion = DataAccessLayer.SiteUpgradeUtility.GetRalnedorversion();

                // The versions must be equal apart from letter case; for example, "5.0.1" and
                // "5.0.10" count as incompatible.
                if (string.Compare(strCentralVersion, strServerVersion, true) == 0)
                {
                    blnRetValue = true;
                }
                else
                {
                    Logger.Debug("Server version not compatible with central version");

                    blnRetValue = false;
                    strError = string.Format(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_InCompatibleVersion__), strServerVersion, strCentralVersion);
                }
            }
            catch (InvalidOperationException iex)
            {
                Logger.Error("Error occured: ", iex);
                blnRetValue = false;
                strError = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_TestConnFailedInvalidURI__);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                blnRetValue = false;
                strError = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_TestConnFailed__) + " " + ex.Message;
            }

            retVal.Add(blnRetValue);
            retVal.Add(strError);
            return retVal;
        }

        /// <summary>
        /// Sets the authorization and system usage level information for the query
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="pstrQueryScriptUrl"></param>
        /// <param name="pstrQueryScriptVersion"></param>
        /// <param name="pobjTalberenServerQuery"></param>
        /// <param name="systemUsageLevel"></param>
        /// <param name="puintLCID"></param>
        public void SetServerInfoForQuery(string pstrSiteURL, string pstrQueryScriptUrl, string pstrQueryScriptVersion, TalberenServerQuery pobjTalberenServerQuery, string systemUsageLevel, uint puintLCID)
        {
            // Fills the passed query object with authorization fields, extraction limits and site
            // preferences. It never throws: every failure sets Success to false and writes a
            // localized Error. It never sets Success to true, so the caller's initial value stands
            // when everything works.
            try
            {
                Logger.Debug("Parameters: pstrSiteURL: " + pstrSiteURL + "pstrQueryScriptUrl: " + pstrQueryScriptUrl + "pstrQueryScriptVersion: " + pstrQueryScriptVersion);
                //calling service to get authorization table
                ShuttleServices objShuttleservice = new ShuttleServices();
                // The authorization table is required; a null result or one with no tables ends in
                // the authorization-setting error.
                DataSet dsAuthorizationInfo = objShuttleservice.GetAuthorizationTable(pstrSiteURL);

                if (dsAuthorizationInfo != null && dsAuthorizationInfo.Tables.Count > 0)
                {
                    DataTable dtAutho = dsAuthorizationInfo.Tables[0];
                    //sending authorization table to server runner
                    if (dtAutho != null)
                    {
                        Logger.Debug("Addin authorization fields info");
                        int intRowCount = dtAutho.Rows.Count;
                        Logger.Debug("Addin authorization fields info count: " + intRowCount.ToString());

                        // The array is sized to the row count, so zero rows give an empty array
                        // rather than null, and five columns are copied from each row.
                        pobjTalberenServerQuery.AuthorizationFieldsInfo = new QueryAuthorizationFields[intRowCount];
                        QueryAuthorizationFields authoField = null;
                        for (int i = 0; i < intRowCount; i++)
                        {
                            authoField = new QueryAuthorizationFields();
                            authoField.AuthorizationText = dtAutho.Rows[i]["AuthoText"].ToString();
                            authoField.FieldName = dtAutho.Rows[i]["FieldName"].ToString();
                            authoField.FieldText = dtAutho.Rows[i]["FieldText"].ToString();
                            authoField.ObjectName = dtAutho.Rows[i]["ObjectName"].ToString();
                            authoField.TableName = dtAutho.Rows[i]["TableName"].ToString();
                            pobjTalberenServerQuery.AuthorizationFieldsInfo[i] = authoField;
                        }

                    }

                    // The usage level comes from the caller when given. Otherwise it is read from
                    // the query file's metadata for the given version.
                    if (string.IsNullOrEmpty(systemUsageLevel))
                    {
                        ArrayList lstFields = new ArrayList();
                        lstFields.Add("SystemUsageLevel");
                        Hashtable objMetaData = null;

                        // A metadata failure records the cannot-find-file error and leaves
                        // objMetaData null, so the limits and preferences below stay unset.
                        try
                        {
                            Logger.Debug("Getting metainfo for: " + pstrQueryScriptUrl);
                            objMetaData = Talberen.ralneDor.ApplicationPages.Common.SPCommonFunctions.GetVersionSpecificListItemMetaInfo(pstrSiteURL, pstrQueryScriptUrl, lstFields, pstrQueryScriptVersion);
                        }
                        catch (Exception ex)
                        {
                            pobjTalberenServerQuery.Success = false;
                            pobjTalberenServerQuery.Error = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_CannotFindFile__, puintLCID);
                            Logger.Error("Error:", ex);
                        }
                        if (objMetaData != null)
                        {
                            string strsystemUsageLevel = string.Empty;
                            // A missing key or empty value ends in the cannot-determine error.
                            // Otherwise the text is turned into the enum through
                            // GetEnumFromString.
                            if (objMetaData.ContainsKey("SystemUsageLevel") && !string.IsNullOrEmpty(objMetaData["SystemUsageLevel"].ToString()))
                            {
                                Logger.Debug("Setting system usage level settings.");
                                strsystemUsageLevel = objMetaData["SystemUsageLevel"].ToString();
                                Logger.Debug("System usage level: " + strsystemUsageLevel);
                                EnuQuerySystemUsageLevel objSystemUsageLevel = (EnuQuerySystemUsageLevel)CommonFunctions.GetEnumFromString(typeof(EnuQuerySystemUsageLevel), strsystemUsageLevel);

                                // The settings list is read by position: [0] maximum records to
                                // extract, [1] timeout.
                                ArrayList arrSettings = objShuttleservice.GetSystemUsageLevelSettings(pstrSiteURL, (int)objSystemUsageLevel);

                                pobjTalberenServerQuery.MaxRecordsToExtract = Convert.ToInt32(arrSettings[0]);
                                pobjTalberenServerQuery.TimeOut = Convert.ToInt32(arrSettings[1]);

                                // The site configuration id is needed to read the adaptive
                                // throttling and string padding preferences.
                                DataAccessLayer.SiteConfiguration siteObj = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration();
                                int siteConfigId = siteObj.GetSiteConfigIDBySiteUrl(pstrSiteURL);

                                DataAccessLayer.SitePrefrences sitePrefObj = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.SitePrefrences();
                                pobjTalberenServerQuery.EnableAdaptiveQueryThrottling = sitePrefObj.GetEnableAdaptiveQueryThrottlingPrefernce(siteConfigId);
                                pobjTalberenServerQuery.AllowUserToManageStringPadding = sitePrefObj.GetManageStringPaddingPrefernce(siteConfigId);
                            }
                            else
                            {
                                Logger.Debug("System usage level not found");
                                pobjTalberenServerQuery.Success = false;
                                pobjTalberenServerQuery.Error = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_CannotDetermineSystemUsageLevel__, puintLCID);
                            }
                        }
                    }
                    else
                    {
                        // Applies the same settings as the metadata branch, using the level the
                        // caller supplied; the two branches should stay in step.
                        EnuQuerySystemUsageLevel objSystemUsageLevel = (EnuQuerySystemUsageLevel)CommonFunctions.GetEnumFromString(typeof(EnuQuerySystemUsageLevel), systemUsageLevel);

                        ArrayList arrSettings = objShuttleservice.GetSystemUsageLevelSettings(pstrSiteURL, (int)objSystemUsageLevel);

                        pobjTalberenServerQuery.MaxRecordsToExtract = Convert.ToInt32(arrSettings[0]);
                        pobjTalberenServerQuery.TimeOut = Convert.ToInt32(arrSettings[1]);

                        DataAccessLayer.SiteConfiguration siteObj = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration();
                        int siteConfigId = siteObj.GetSiteConfigIDBySiteUrl(pstrSiteURL);

                        DataAccessLayer.SitePrefrences sitePrefObj = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.SitePrefrences();
                        pobjTalberenServerQuery.EnableAdaptiveQueryThrottling = sitePrefObj.GetEnableAdaptiveQueryThrottlingPrefernce(siteConfigId);
                        pobjTalberenServerQuery.AllowUserToManageStringPadding = sitePrefObj.GetManageStringPaddingPrefernce(siteConfigId);
                    }
                }
                else
                {
                    Logger.Debug("Authorization field settings not found.");
                    pobjTalberenServerQuery.Success = false;
                    pobjTalberenServerQuery.Error = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_CannotFindAuthorizationFieldSetting__, puintLCID);
                }
            }
            catch (Exception ex)
            {
                pobjTalberenServerQuery.Success = false;
                pobjTalberenServerQuery.Error = string.Format(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_ErrorOccuredWhileRetrivingQueryInfo__, puintLCID), ex.Message);
                Logger.Error("Error:", ex);
            }

        }

        /// <summary>
        /// Gets the server runner url settings for both the product id
        /// </summary>
        /// <param name="intproductID">Product id</param>
        /// <param name="pstrTXServerUrl">Transaction server url</param>
        /// <param name="pstrQSServerUrl">Query server url</param>
        /// <param name="strSiteUrl">Site url</param>
        /// <returns>True if a url was found otherwise false</returns>
        public bool GetServerRunnerURL(int intproductID, ref string pstrTXServerUrl, ref string pstrQSServerUrl, string strSiteUrl)
        {
            // Product 1001 or 0 reads the transaction configuration into pstrTXServerUrl, and 1003
            // or 0 reads the query configuration into pstrQSServerUrl. A ref value is left
            // unchanged when no row is found. For example, product 0 with only a query row sets
            // the query URL and returns true.
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: " + "intProductID: " + intproductID + ", pstrTXServerURL: " + pstrTXServerUrl + ", pstrQSServerURL: " + pstrQSServerUrl);
            bool blnReturnVal = false;
            ShuttleServices obj = new ShuttleServices();
            DataTable dtURLResult = null;
            DataTable dtURLResultForQuery = null;

            if (intproductID == 1001 || intproductID == 0)
            {
                dtURLResult = obj.GetServerRunnerConfiguration(strSiteUrl);
                if (dtURLResult != null)
                {
                    if(dtURLResult.Rows.Count != 0)
                    {//If URL is not null
                        pstrTXServerUrl = dtURLResult.Rows[0]["SERVERRUNNERURL"].ToString();
                        blnReturnVal = true;
                    }//End if URL
                }
            }
            Logger.Debug("pstrTXServerUrl: " + pstrTXServerUrl);

            if (intproductID == 1003 || intproductID == 0)
            {
                dtURLResultForQuery = obj.GetServerRunnerForQueryConfiguration(strSiteUrl);
                if (dtURLResultForQuery != null)
                {
                    if (dtURLResultForQuery.Rows.Count != 0)
                    {//If URL is not null
                        pstrQSServerUrl = dtURLResultForQuery.Rows[0]["SERVERRUNNERURL"].ToString();
                        blnReturnVal = true;
                    }//End if URL
                }
            }
            Logger.Debug("pstrQSServerUrl: " + pstrQSServerUrl);
            Logger.Debug("Exiting...");
            return blnReturnVal;
        }//End GetServerRunnerUrl

        /// <summary>
        /// Goes through gated steps: license, server defined, configuration complete, detail row
        /// present. Each failing step stores a localized Error and leaves Success false.
        /// IsAuthenticated becomes true once the license check passes, even when a later step
        /// fails.
        /// </summary>
        public SAPServerInfo GetSAPServerDetails(string pstrSiteUrl, string pstrSystemId, string pstrClient, string pstrUserName, string pstrSapUserName, uint puintLCID)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + ", pstrSystemId: " + pstrSystemId + ", pstrClient: " + pstrClient + ", pstrUserName: " + pstrUserName);
            SAPServerInfo objSapServerInfo = new SAPServerInfo();

            objSapServerInfo.Success = false;
            objSapServerInfo.IsAuthenticated = false;
            objSapServerInfo.Error = string.Empty;

            // The license is checked for pstrUserName, while the credential user name further down
            // is looked up for pstrSapUserName.
            if (this.CheckUserLicense(pstrUserName, pstrSiteUrl)) //if license installed for the user
            {
                Logger.Debug("Central license found for " + pstrUserName + " on " + pstrSiteUrl);
                objSapServerInfo.IsAuthenticated = true;
                DataAccessLayer.SapServersConfiguration objSapServerConfig = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.SapServersConfiguration();
                DataTable dtSapServer = null;

                bool blnConfigExists = objSapServerConfig.ApplicationServerExistsForSite(pstrSiteUrl, pstrSystemId, pstrClient);
                Logger.Debug("blnConfigExists: " + blnConfigExists);
                if (blnConfigExists) //if the server configuration exists
                {

                    DataAccessLayer.SAPServerConfigurationDetails objSapServerConfiguration = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.SAPServerConfigurationDetails();

                    int intSapServerID = objSapServerConfig.GetSAPServerConfigID(pstrSiteUrl, pstrSystemId, pstrClient);
                    Logger.Debug("intSapServerID" + intSapServerID);
                    bool blnSAPServerConfigurtionComplete = objSapServerConfiguration.CheckSAPServerConfigurationComplete(intSapServerID);

                    Logger.Debug("blnSAPServerConfigurtionComplete" + blnSAPServerConfigurtionComplete);
                    if (blnSAPServerConfigurtionComplete) //if the server config details exists
                    {

                        dtSapServer = objSapServerConfig.GetSapServerConfigurationBySapServerConfigIdIdWithDetails(intSapServerID); //get the server details

                        if (dtSapServer != null && dtSapServer.Rows.Count > 0)
                        {
                            // A DataRow indexer gives DBNull, not null, for an empty column, and
                            // DBNull.ToString() gives "", so empty columns become empty strings.
                            if (dtSapServer.Rows[0]["AppServerAddress"] != null)
                            {
                                objSapServerInfo.ApplicationServerHost = dtSapServer.Rows[0]["AppServerAddress"].ToString();
                            }

                            if (dtSapServer.Rows[0]["SystemNumber"] != null)
                            {
                                objSapServerInfo.SystemNumber = dtSapServer.Rows[0]["SystemNumber"].ToString();
                            }

                            if (dtSapServer.Rows[0]["MsgServerAddress"] != null)
                            {
                                objSapServerInfo.MessageServerHost = dtSapServer.Rows[0]["MsgServerAddress"].ToString();
                            }

                            if (dtSapServer.Rows[0]["MsgServerGroup"] != null)
                            {
                                objSapServerInfo.LogonGroup = dtSapServer.Rows[0]["MsgServerGroup"].ToString();
                            }

                            if (dtSapServer.Rows[0]["SNCPartnerName"] != null)
                            {
                                objSapServerInfo.SNCPartnerName = dtSapServer.Rows[0]["SNCPartnerName"].ToString();
                            }

                            if (dtSapServer.Rows[0]["SNCMyName"] != null)
                            {
                                objSapServerInfo.SNCMyName = dtSapServer.Rows[0]["SNCMyName"].ToString();
                            }

                            if (dtSapServer.Rows[0]["SNCQop"] != null)
                            {
                                objSapServerInfo.SNCQop = dtSapServer.Rows[0]["SNCQop"].ToString();
                            }

                            if (dtSapServer.Rows[0]["EPUrl"] != null)
                            {
                                objSapServerInfo.EPLogonUrl = dtSapServer.Rows[0]["EPUrl"].ToString();
                            }


                            // The site configuration id is found here through the site id, where
                            // other methods look it up by URL.
                            string strSiteId = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);
                            DataAccessLayer.SiteConfiguration objSiteConfig = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration();
                            int intSiteConfigId = objSiteConfig.GetSiteConfigIDBySiteID(strSiteId);

                            DataAccessLayer.ShuttleUsers objShuttleuser = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.ShuttleUsers();
                            int intUserid = objShuttleuser.GetUserIdByUsername(pstrSapUserName);

                            // When either lookup returns -1 the credential fetch is skipped.
                            // SAPUserName then stays unset, but Success is still set to true.
                            if (intSiteConfigId != -1 && intUserid != -1)
                            {
                                DataAccessLayer.SAPCredentials objSAPCrdnl = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.SAPCredentials();
                                DataSet dsCredentilas = objSAPCrdnl.GetSAPCredentials(intSiteConfigId, pstrSystemId, pstrClient, intUserid);

                                // Only the first credential row's USERNAME is used, and a result
                                // with no tables or no rows leaves the name unset.
                                if (dsCredentilas.Tables.Count > 0 && dsCredentilas.Tables[0].Rows.Count > 0)
                                {
                                    objSapServerInfo.SAPUserName = dsCredentilas.Tables[0].Rows[0]["USERNAME"].ToString();
                                }
                            }

                            objSapServerInfo.Success = true;

                            return objSapServerInfo;
                        }
                        else
                        {
                            objSapServerInfo.Error = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_SAPServerDetailsNotFound, puintLCID);
                        }
                    }
                    else
                    {
                        objSapServerInfo.Error = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_SAPConfigurationNotComplete, puintLCID);
                    }

                }
                else
                {
                    objSapServerInfo.Error = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_SAPServerNotDefined, puintLCID);
                }
            }
            else
            {
                objSapServerInfo.Error = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_CentralLicNotAssigned, puintLCID);
            }

            return objSapServerInfo;
        }

        /// <summary>
        /// Enum.Parse accepts a member name or numeric text and throws ArgumentException otherwise.
        /// A product other than transaction or query leaves the server URL empty, and the delete
        /// call is still made.
        /// </summary>
        public bool DeletePublishedWebService(string pstrSiteUrl, string pstrServiceName, string pstrProductID)
        {
            string strServerUrl = string.Empty;
            ProductEnum objProductEnum = (ProductEnum)Enum.Parse(typeof(ProductEnum), pstrProductID);
            string strDeletingUser = string.Empty;
            bool blndeleted = false;

            DataTable dtServerURl = null;
            ShuttleServices obj = new ShuttleServices();
            if (objProductEnum == ProductEnum.TransactionServer)
            {
                dtServerURl = obj.GetServerRunnerConfiguration(pstrSiteUrl);
                if (dtServerURl != null && dtServerURl.Rows.Count != 0)
                {//If URL is not null
                    strServerUrl = dtServerURl.Rows[0]["SERVERRUNNERURL"].ToString();
                }
            }
            else if (objProductEnum == ProductEnum.QueryServer)
            {
                dtServerURl = obj.GetServerRunnerForQueryConfiguration(pstrSiteUrl);
                if (dtServerURl != null && dtServerURl.Rows.Count != 0)
                {//If URL is not null
                    strServerUrl = dtServerURl.Rows[0]["SERVERRUNNERURL"].ToString();

                }
            }

            blndeleted = false;

            // Needs a SharePoint request context, since SPContext.Current is read here. The login
            // name is taken outside the elevated block and passed in as the deleting user.
            strDeletingUser = SPContext.Current.Web.CurrentUser.LoginName;
            // The proxy is built and called with elevated privileges; the service's boolean result
            // becomes the return value.
            SPSecurity.RunWithElevatedPrivileges(() =>
            {
                ServiceConfiguration objServiceConfig = new ServiceConfiguration(strServerUrl);
                MetaService objAutoPostService = new MetaService(objServiceConfig);
                blndeleted = objAutoPostService.DeletePublishedService(pstrServiceName, objProductEnum, strDeletingUser);
            });
            return blndeleted;
        }

        /// <summary>
        /// Always uses the query runner configuration. If no row exists, the service is still
        /// called with an empty URL inside the elevated block.
        /// </summary>
        public bool UpdateQueryCacheData(string pstrSiteUrl, string pstrServiceName, bool pblnEnableCache, int pintCachetimeout)
        {
            string strServerUrl = string.Empty;
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + ", pstrServiceName: " + pstrServiceName + ", pblnEnableCache: " + pblnEnableCache.ToString() + ", pintCachetimeout: " + pintCachetimeout.ToString());
            bool blnUpdated = false;
            DataTable dtServerURl = null;

            ShuttleServices obj = new ShuttleServices();
            dtServerURl = obj.GetServerRunnerForQueryConfiguration(pstrSiteUrl);

            if (dtServerURl != null && dtServerURl.Rows.Count != 0)
            {//If URL is not null
                strServerUrl = dtServerURl.Rows[0]["SERVERRUNNERURL"].ToString();
                Logger.Debug("Server Runner Url: " + strServerUrl);
            }
            SPSecurity.RunWithElevatedPrivileges(() =>
            {
                ServiceConfiguration objServiceConfig = new ServiceConfiguration(strServerUrl);
                MetaService objAutoPostService = new MetaService(objServiceConfig);
                blnUpdated = objAutoPostService.UpdateCacheStatus(pstrServiceName, pblnEnableCache, pintCachetimeout);
            });
            Logger.Debug("blnUpdated: " + blnUpdated.ToString());
            Logger.Debug("Exiting...");
            return blnUpdated;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a DataSet named JobInfo with one Key/Value table of two rows, WorkFlowID and
        /// ZenteVexNotifyUrl, and returns it serialized by DataSet2XmlString.
        /// </summary>
        private string GetJobInfoStringForZenteVex(string strWorkflowId, string strNotifyUrl)
        {
            string strRetBuilder = string.Empty;
            DataSet dsJobInfo = new DataSet("JobInfo");
            DataTable dtJobInfo = new DataTable();
            dtJobInfo.Columns.Add("Key", typeof(string));
            dtJobInfo.Columns.Add("Value", typeof(string));
            DataRow drTempRow = dtJobInfo.NewRow();
            drTempRow["Key"] = "WorkFlowID";
            drTempRow["Value"] = strWorkflowId;
            dtJobInfo.Rows.Add(drTempRow);
            drTempRow = dtJobInfo.NewRow();
            drTempRow["Key"] = "ZenteVexNotifyUrl";
            drTempRow["Value"] = strNotifyUrl;
            dtJobInfo.Rows.Add(drTempRow);
            dsJobInfo.Tables.Add(dtJobInfo);

            if (dsJobInfo != null)
            {
                strRetBuilder = Talberen.ralneDor.ApplicationPages.Common.CommonFunctions.DataSet2XmlString(dsJobInfo);
            }
            return strRetBuilder;
        }

        ///<summary>
        /// This function validates the parameters ot check if the mandatory
        /// parameters are empty
        /// </summary>
        /// <param name="strAutoPostId">Autopost id</param>
        /// <returns>Returns true if validation occurs</returns>
        private bool ValidateParameters(string strAutoPostId)
        {
            // Throws a localized exception for a null or empty id and otherwise returns true;
            // callers rely on the throw, not on the return value.
            bool blnInputsValid = true;

            if (string.IsNullOrEmpty(strAutoPostId))
            {
                throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_AutoPostIdlEmpty__));
            }
            return blnInputsValid;
        }

        /// <summary>
        /// This function validates the parameters to check if the mandatory 
        /// parameters are empty
        /// </summary>
        /// <param name="pstrSiteUrl">Site ur</param>
        /// <param name="pstrFileUrl">File url</param>
        private bool ValidateParameters(string pstrSiteUrl, string pstrFileUrl)
        {
            bool blnInputsValid = true;
            if (string.IsNullOrEmpty(pstrSiteUrl))
            {
                throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_SiteUrlEmpty__));
            }
            else
            {
                // The UI culture's LCID is passed to SiteExists so that its failure message comes
                // in the user's language.
                uint uintLCID = (uint)System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;

                // append trailing / if necessary
                if (!pstrSiteUrl.EndsWith("/"))
                {
                    pstrSiteUrl = pstrSiteUrl + "/";
                }
                //Decoding site url
                pstrSiteUrl = System.Web.HttpUtility.UrlDecode(pstrSiteUrl);

                // SiteExists returns [exists flag, message]. A null or empty list skips the check,
                // and a false flag throws the message it gives.
                ArrayList arrReturnValues = ShuttleServices.SiteExists(pstrSiteUrl, uintLCID);

                if (arrReturnValues != null)
                {
                    if (arrReturnValues.Count > 0)
                    {
                        if (!Convert.ToBoolean(arrReturnValues[0]))
                        {
                            throw new Exception(Convert.ToString(arrReturnValues[1]));
                        }
                    }
                }
            }
            // The file URL is checked after the site, so a bad site is reported first even when
            // the file URL is also empty.
            if (string.IsNullOrEmpty(pstrFileUrl))
            {
                throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_FileUrlEmpty__));
            }
            return blnInputsValid;
        }

        /// <summary>
        /// Validates if any parameters are empty
        /// </summary>
        /// <param name="pstrSiteUrl">Url of the site</param>
        /// <param name="pstrFileUrl">Url of the file</param>
        /// <param name="pstrShuttleFilePath">shuttle file path</param>
        /// <param name="pstrSAPSystem">SAP system</param>
        /// <param name="pstrSAPClient">SAP client</param>
        /// <param name="pstrSheetName">Sheet name</param>
        /// <returns></returns>
        private bool ValidateParameters(string pstrSiteUrl, string pstrFileUrl, string pstrShuttleFilePath,
                                        string pstrSAPSystem, string pstrSAPClient, string pstrSheetName)
        {
            // Runs the same site checks as the two-argument overload, then tests file URL, shuttle
            // file path, system, client and sheet name in that order. The first empty one throws.
            bool blnInputsValid = true;
            if (string.IsNullOrEmpty(pstrSiteUrl))
            {
                throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_SiteUrlEmpty__));
            }
            else
            {
                uint uintLCID = (uint)System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;

                // append trailing / if necessary
                if (!pstrSiteUrl.EndsWith("/"))
                {
                    pstrSiteUrl = pstrSiteUrl + "/";
                }

                //Decoding site url
                pstrSiteUrl = System.Web.HttpUtility.UrlDecode(pstrSiteUrl);

                ArrayList arrReturnValues = ShuttleServices.SiteExists(pstrSiteUrl, uintLCID);

                if (arrReturnValues != null)
                {
                    if (arrReturnValues.Count > 0)
                    {
                        if (!Convert.ToBoolean(arrReturnValues[0]))
                        {
                            throw new Exception(Convert.ToString(arrReturnValues[1]));
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(pstrFileUrl))
            {
                throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_FileUrlEmpty__));
            }

            if (string.IsNullOrEmpty(pstrShuttleFilePath))
            {
                throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_ShuttleFilePathEmpty__));
            }

            if (string.IsNullOrEmpty(pstrSAPSystem))
            {
                throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_SAPServerEmpty__));
            }

            if (string.IsNullOrEmpty(pstrSAPClient))
            {
                throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_SAPClientEmpty__));
            }

            if (string.IsNullOrEmpty(pstrSheetName))
            {
                throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_SHeetNameEmpty__));
            }

            return blnInputsValid;
        }
        #endregion
    }
}
