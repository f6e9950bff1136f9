/*
 * Runs the timer-job side of automatic posting. ExecuteAutoPost pulls queued jobs for one web
 * application and product, and ExecuteJobs, ExecuteJobsQs or ExecuteJobCentral then walk those
 * rows one at a time. A Pending transaction or query job is first validated, then sent to the
 * server runner service, which returns a GUID; the job then moves to Called with a next check
 * time. A Called job is polled later, and the result either reschedules the check or is handed to
 * a callback. The current queue row, its log entry, its list item and the server runner URL are
 * kept in instance fields that every step shares, so one instance works on one job at a time and
 * the per-job loops reset that state in their finally blocks. Failures go to the queue log and to
 * email, and for transaction jobs also to the list item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Talberen.Server.ClientTools.WcfProxies;
using Talberen.Server.ClientTools.WcfProxies.AutoPostServiceReference;
using System.ServiceModel;
using Microsoft.SharePoint.Workflow;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Mail;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.ALFManagement;
using System.Xml;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    /// <summary>
    /// Holds per-job state in fields rather than passing it along, so the private steps depend on
    /// the loop methods having set mQueuedJobInfo, mQueuedJobLog and, for transactions, spListItem
    /// before they run. The history-log and scheduling paths create separate AutoPost instances so
    /// this shared state is not overwritten.
    /// </summary>
    public class AutoPost
    {
        #region "Global Variables"
        /// <summary>
        /// Current data file list item. Most helpers read it directly instead of taking it as a
        /// parameter, the loop methods set it per job, and their finally blocks clear it so the
        /// next row cannot see the previous item.
        /// </summary>
        SPListItem spListItem = null;
        /// <summary>
        /// Result of the last CheckDataPosted call. CheckPostComplete reads it and the per-job
        /// finally blocks clear it to null.
        /// </summary>
        ServerRunnerReturn objServerRunnerReturn = null;
        /// <summary>
        /// Queue row being processed, filled by Populate from the DataTable row. Its StatusID,
        /// ExecutionTime, Recurrence and ServerRunnerGuid are changed in memory and then written
        /// back through Update in the loop's finally block.
        /// </summary>
        QueuedJobInfo mQueuedJobInfo = null;
        /// <summary>
        /// Transactions-per-run value passed to the server runner. For pending transaction jobs it
        /// is taken from the validation result before CallServerRunner reads it.
        /// </summary>
        int intTransactionPerRun = 0;
        /// <summary>
        /// Base URL used to build the service proxy. It is empty until it is set through the
        /// property or through GetServerRunnerURL.
        /// </summary>
        string mstrServerRunnerUrl = string.Empty;
        /// <summary>
        /// Log entry being built for the current job. The loops create it before dispatch, the step
        /// methods fill it in and call Add, and each InsertHistoryLog overload replaces it with a
        /// new instance.
        /// </summary>
        QueuedJobLog mQueuedJobLog = null;
        #endregion

        #region "Properties"
        /// <summary>
        /// This method will return the spSharePointlistitem
        /// </summary>
        public SPListItem DataFileSplistItem
        {
            get
            {
                return spListItem;
            }
            // CallServerRunner and the parameter builders read the item from this field, and
            // CallServerRunner throws a localized exception when it is still null.
            set
            {
                spListItem = value;
            }
        }

        /// <summary>
        /// This method will return the url of the ServerRunner
        /// </summary>
        public string ServerRunnerUrl
        {
            get
            {
                return mstrServerRunnerUrl;
            }
            // Must be set before CallServerRunner or CheckPostComplete is called, because both
            // build their ServiceConfiguration from it at the start. The timer paths set it
            // through GetServerRunnerURL.
            set
            {
                mstrServerRunnerUrl = value;
            }
        }

        /// <summary>
        /// This method will return the transaction per run count
        /// </summary>
        public int TransactionPerRun
        {
            get
            {
                return intTransactionPerRun;
            }
            // A value set here from outside is replaced when TimerJobPending_Execute copies the
            // third validation result into this property.
            set
            {
                intTransactionPerRun = value;
            }
        }
        #endregion

        #region "Methods"

        /// <summary>
        /// This method will be called when the post is complted
        /// </summary>
        /// <param name="pobjSPListItem">This SPListItem object will contain the details of the file</param>
        public void AutoPostCompleted(SPListItem pobjSPListItem)
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");

            // The absolute source URL is kept unchanged for the rest of the method, so error and
            // completion emails refer to where the file was before any move.
            string strSrcUrl = CommonFunctions.CombineUrl(pobjSPListItem.Web.Url , pobjSPListItem.Url);

            Talberen.ralneDor.Logging.Logger.Debug("Parameters: strFileURL : " + strSrcUrl);

            // The item is relabelled as completed before the move check. SystemUpdate(false) saves
            // the change without creating a new version and without touching the Modified and
            // Editor fields.
            pobjSPListItem["ContentType"] = "CompletedDataFileDoc";
            // The ContentTypeId is set together with the name so the two columns agree. The id
            // value is used exactly as written.
            pobjSPListItem["ContentTypeId"] = "0x0101005925722AF397436E80A261E55958AAEE0064781A226C304BA6A959B4934AF38533";
            pobjSPListItem.SystemUpdate(false);

            string strCompletedFileURL = strSrcUrl;

            // The item is read again after the update and stored in the shared field, because the
            // move check and SendEmail below both read from that field.
            spListItem = SPCommonFunctions.GetSPListItem(pobjSPListItem.Web.Url ,strCompletedFileURL);

            // Whether to move depends on the item's Status and the site's move preferences. When
            // the check returns false the file stays where it is and only the optional email
            // follows.
            if (CheckMoveToRunCompleteSitePreference( spListItem, pobjSPListItem.Web.Url))
            {
                string targetDocUrl = string.Empty;
                // An empty result from GenerateCompletedURL means no completed library is
                // available for the site, and the branch below handles that case by email instead
                // of moving the file.
                string strCompleteDocLibUrl = ShuttleServices.GenerateCompletedURL(pobjSPListItem.Web.Url, ref targetDocUrl);

                if (string.IsNullOrEmpty(strCompleteDocLibUrl))
                {
                    // Spaces in the file URL are written as %20 so the link inside the localized
                    // error message has no raw spaces.
                    string strErrorMsg = string.Format(SPResources.GetLocalizedString<string>(pobjSPListItem.Web.Url, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_ErrorOccuredWhileAutoPostCallback), strSrcUrl.Replace(" ", "%20"));
                    string strStatus = SPResources.GetLocalizedString<string>(pobjSPListItem.Web.Url, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Autopost_IDM_CompletedDocLibNotFound);

                    // The creator and reviewer of the source file get the error email. The file is
                    // not moved and no exception is raised, so the completion email step below
                    // still runs.
                    SPCommonFunctions.SendErrorEmail(pobjSPListItem.Web.Url, SPCommonFunctions.GetCreatorAndReviewerMailIDS(pobjSPListItem.Web.Url, strSrcUrl), strErrorMsg, strStatus, false);
                }
                else
                {
                    // MoveToRunComplete returns the file's new URL. The item is reloaded from
                    // there so the completion email reads the moved file's columns and links to
                    // its new location.
                    strCompletedFileURL = SPCommonFunctions.MoveToRunComplete(pobjSPListItem, strCompleteDocLibUrl);
                    spListItem = SPCommonFunctions.GetSPListItem(spListItem.Web.Url, strCompletedFileURL);
                }
            }

            Talberen.ralneDor.Logging.Logger.Debug("Final destination URL : " + strCompletedFileURL );

            // The setting is lowercased and parsed with Convert.ToBoolean, so only "true" or
            // "false" are accepted and any other text throws a FormatException.
            if (Convert.ToBoolean( Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["SendEmailOnPostComplete"].ToString().ToLower()))
            {
                // The product id is fixed to Transaction here, so SendEmail always takes the
                // transaction branch of the error email from this path.
                SendEmail(spListItem, strSrcUrl, strCompletedFileURL, (int)ProductId.Transaction);
            }

        }

        /// <summary>
        /// Checks the Run Complete Preference
        /// </summary>
        /// <param name="pobjSPListItem"></param>
        /// <returns></returns>
        public bool CheckMoveToRunCompleteSitePreference(SPListItem pobjSPListItem, string strSiteUrl)
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            bool blnIsMovetoRunCompleteChecked = false;

            // Site preferences come back as a DataTable, and every branch below reads only its
            // first row.
            DataTable dtblMoveToCompleteSitePreferences = ShuttleServices.GetMoveToRunCompleteSitePrefrences(strSiteUrl);

            // When Status is null the method returns false without reading the preferences, so the
            // file is not moved.
            if (pobjSPListItem["Status"] != null)
            {
                if (!string.IsNullOrEmpty(pobjSPListItem["Status"].ToString()))
                {
                    // Each Status text maps to one preference column. A Status that matches none
                    // of the cases leaves the result false.
                    switch (pobjSPListItem["Status"].ToString())
                    {
                        // Both error labels share the MoveOnErrorOccurred preference.
                        case "Error":
                        case "Error Occurred":

                            // A missing column leaves the result false. When the column exists,
                            // Rows[0] must exist too, otherwise the indexer throws.
                            if (dtblMoveToCompleteSitePreferences.Columns.Contains("MoveOnErrorOccurred"))
                            {
                                // The cell is converted through its string form, so it must read
                                // "True" or "False" in any letter case.
                                blnIsMovetoRunCompleteChecked = Convert.ToBoolean(dtblMoveToCompleteSitePreferences.Rows[0]["MoveOnErrorOccurred"].ToString());
                            }
                            break;

                        case "Talberen SERVER error":

                            if (dtblMoveToCompleteSitePreferences.Columns.Contains("MoveOnServerError"))
                            {
                                blnIsMovetoRunCompleteChecked = Convert.ToBoolean(dtblMoveToCompleteSitePreferences.Rows[0]["MoveOnServerError"].ToString());
                            }
                            break;

                        case "Job cancelled":

                            if (dtblMoveToCompleteSitePreferences.Columns.Contains("MoveOnJobCancelled"))
                            {
                                blnIsMovetoRunCompleteChecked = Convert.ToBoolean(dtblMoveToCompleteSitePreferences.Rows[0]["MoveOnJobCancelled"].ToString());
                            }
                            break;

                        case "Job validation failed":

                            if (dtblMoveToCompleteSitePreferences.Columns.Contains("MoveOnValidationFailed"))
                            {
                                blnIsMovetoRunCompleteChecked = Convert.ToBoolean(dtblMoveToCompleteSitePreferences.Rows[0]["MoveOnValidationFailed"].ToString());
                            }
                            break;

                        case "Error(s) returned from SAP while posting":

                            if (dtblMoveToCompleteSitePreferences.Columns.Contains("MoveOnErrorswhilePosting"))
                            {
                                blnIsMovetoRunCompleteChecked = Convert.ToBoolean(dtblMoveToCompleteSitePreferences.Rows[0]["MoveOnErrorswhilePosting"].ToString());
                            }
                            break;

                        // Ready to Run and Completed both follow the MoveOnCompleted preference.
                        case "Ready to Run":
                        case "Completed":

                            if (dtblMoveToCompleteSitePreferences.Columns.Contains("MoveOnCompleted"))
                            {
                                blnIsMovetoRunCompleteChecked = Convert.ToBoolean(dtblMoveToCompleteSitePreferences.Rows[0]["MoveOnCompleted"].ToString());
                            }
                            break;
                    }
                }
                else
                {
                    // An empty but non-null Status is treated as an error. The message is
                    // localized through the shared spListItem field, which is the same item as the
                    // parameter when the call comes from AutoPostCompleted.
                    throw new Exception(SPResources.GetLocalizedString<string>(spListItem.Web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Autopost_IDM_StatusEmpty));
                }
            }

            Talberen.ralneDor.Logging.Logger.Debug("Exiting...");

            return blnIsMovetoRunCompleteChecked;
        }

        /// <summary>
        /// This method will complete the SPDataReview worflow if the Data Post is complete and run complete is check for the site
        /// </summary>
        /// <param name="pstrSiteURL">This string parameter will have the URL of the site</param>
        /// <param name="strFileURL">This string parameter will have URL of the file</param>
        public bool SPDataReviewRunTaskComplete(string pstrSiteURL, string strFileURL, bool blnOutOfTheBoxWorkflow)
        {
            // The delegate is built below and run through RunWithElevatedPrivileges, so the site
            // and web it opens carry the elevated identity.
            SPSecurity.CodeToRunElevated elevatedMethod = null;
            bool blnTaskAltered = false;

            Talberen.ralneDor.Logging.Logger.Debug("Entering...");

            Talberen.ralneDor.Logging.Logger.Debug("Parameters:  pstrSiteURL: " + pstrSiteURL + ",strFileURL: " + strFileURL );

            try
            {
                if (elevatedMethod == null)
                    elevatedMethod = new SPSecurity.CodeToRunElevated(delegate()
                    {
                        // SPSite and SPWeb are created inside the delegate because only objects
                        // opened there get elevated rights. The using blocks dispose them before
                        // the elevated call returns.
                        using (SPSite objSite = new SPSite(pstrSiteURL))
                        using (SPWeb objWeb = objSite.OpenWeb())
                        {
                            // This local item hides the shared field of the same name, so
                            // AutoPostCompleted below receives this fresh copy, although
                            // AutoPostCompleted also replaces the shared field itself.
                            SPListItem spListItem = SPCommonFunctions.GetSPListItem(pstrSiteURL ,strFileURL);
                            Talberen.ralneDor.Logging.Logger.Debug("SPListItem created.");

                            string strTaskListname = SPCommonFunctions.GetTaskListName(strFileURL , pstrSiteURL);
                            Talberen.ralneDor.Logging.Logger.Debug("strTaskListname is :" + strTaskListname);

                            // A task id of 0 means no run task was found for the file.
                            int intTaskId = SPCommonFunctions.GetRunTaskID(strFileURL , pstrSiteURL);
                            Talberen.ralneDor.Logging.Logger.Debug("Task ID : " + intTaskId);

                            if (intTaskId == 0)
                            {
                                Talberen.ralneDor.Logging.Logger.Debug("No Run Task Found.");

                                // With a custom workflow and no run task, the file is completed
                                // here directly. With the out-of-the-box workflow nothing is done
                                // and the method returns false.
                                if (!blnOutOfTheBoxWorkflow)
                                {
                                    AutoPostCompleted(spListItem); 
                                }
                            }
                            else
                            {
                                Talberen.ralneDor.Logging.Logger.Debug("Run Task found with Id : " + intTaskId);

                                // The task list is found by its name and then opened again by its
                                // Guid on the same elevated web.
                                string listId = Convert.ToString(objWeb.Lists[strTaskListname].ID); 

                                SPList lstTask = objWeb.Lists[new Guid(listId)];
                                
                                SPListItem spTaskItem = lstTask.GetItemById(intTaskId);
                                
                                // The columns written to the task. PercentComplete uses the list's
                                // fraction scale, where 1 means fully complete.
                                // OutOfTheBoxWorkFlow passes the caller's flag on to whatever
                                // handles the task change.
                                Hashtable htUpdatedColumns = new Hashtable();
                                htUpdatedColumns["Status"] = "Completed";
                                htUpdatedColumns["ralneDorWorkflowOutcome"] = "Completed";
                                htUpdatedColumns["PercentComplete"] = 1;
                                htUpdatedColumns["OutOfTheBoxWorkFlow"] = blnOutOfTheBoxWorkflow;

                                // Unsafe updates are allowed only around AlterTask and switched
                                // off right after. The third argument, false, asks for the change
                                // to be applied without waiting for it to finish.
                                objSite.AllowUnsafeUpdates = true;
                                objWeb.AllowUnsafeUpdates = true;
                                blnTaskAltered = SPWorkflowTask.AlterTask(spTaskItem, htUpdatedColumns, false);
                                objSite.AllowUnsafeUpdates = false;
                                objWeb.AllowUnsafeUpdates = false;

                                Talberen.ralneDor.Logging.Logger.Debug("Task for file " + strFileURL + "updated successfully.");
                                Talberen.ralneDor.Logging.Logger.Debug("Task status:" + htUpdatedColumns["Status"].ToString());
                            }

                            Talberen.ralneDor.Logging.Logger.Debug("Exiting...");
                        }
                    });
                // RunWithElevatedPrivileges runs the delegate on the current thread, so
                // blnTaskAltered already holds the delegate's result when it is returned below.
                SPSecurity.RunWithElevatedPrivileges(elevatedMethod);

                // Returns true only when AlterTask reported success. The no-task path returns
                // false even when AutoPostCompleted ran.
                return blnTaskAltered;
            }
            catch (Exception ex)
            {
                // Errors are logged here and rethrown, so the caller's own handler still decides
                // what happens to the job.
                Talberen.ralneDor.Logging.Logger.Error("Error occured: ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// This method will call the Server Runner
        /// </summary>
        public string CallServerRunner(bool blnValidate)
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");

            Talberen.ralneDor.Logging.Logger.Debug("Calling server runner started with validate :" + blnValidate);

            // A new proxy is built on each call from the current server runner URL, so
            // ServerRunnerUrl must already be set.
            ServiceConfiguration objServiceConfiguration = new ServiceConfiguration(mstrServerRunnerUrl);
            AutoPostService objAutoPostService = new AutoPostService(objServiceConfiguration);

            string strServerRunnerGUID = string.Empty;

            string strSheetName = string.Empty;
            
            // The method needs the shared data file item. Without it, it throws the localized
            // list-item-null message instead of calling the service.
            if (spListItem != null)
            {
                SPSecurity.CodeToRunElevated elevatedMethod = null;
                MultiExecutionParameters objMultiExecutionParameters = null;
                
                // A sheet name is required. Null and empty values both lead to the localized
                // sheet-name-empty exception.
                if (spListItem["SheetName"] != null)
                {
                    strSheetName = spListItem["SheetName"].ToString();
                }
                Talberen.ralneDor.Logging.Logger.Debug("Sheet Name " + strSheetName);
                if (string.IsNullOrEmpty(strSheetName))
                {
                    throw new Exception(SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common._BAL_IDS_SHeetNameEmpty__));
                }

                // Credentials are looked up for the login of the Runner field, not for the user
                // running the timer job.
                string strUser = SPCommonFunctions.GetUser(spListItem, spListItem.Fields.GetFieldByInternalName("Runner")).LoginName;
                Talberen.ralneDor.Logging.Logger.Debug("Runner : " + strUser);
                // SAPSystemID and SAPClient must hold values, because ToString on a null column
                // throws NullReferenceException before any service call is made.
                string strServer = (spListItem["SAPSystemID"]).ToString();
                string strclient = (spListItem["SAPClient"]).ToString();
                string strConnString = CommonFunctions.CombineUrl(spListItem.Web.Url, spListItem.Url);
                Talberen.ralneDor.Logging.Logger.Debug("Server " + strServer + "strclient " + strclient + "File url " + strConnString);

                SAPCredentialsManager objCredentialsManager = new SAPCredentialsManager();
                // The connection string comes from the credentials manager, keyed by file URL,
                // runner, server and client, and is passed to the service as it is.
                string strConnectionString = objCredentialsManager.GetSAPCredentials(strConnString, strUser, strServer, strclient);

                string strShuttleFilePath = string.Empty;

                if (spListItem["ShuttleFilePath"] != null)
                {
                    strShuttleFilePath = spListItem["ShuttleFilePath"].ToString();
                }
                Talberen.ralneDor.Logging.Logger.Debug("Shuttle File Path : " + strShuttleFilePath);

                objMultiExecutionParameters = null;


                // A path is handled as a link to a multi-file definition only when it contains
                // both "MultiplralneDorFile" and "_link". Any other path is sent as a single
                // shuttle file.
                if (strShuttleFilePath.Contains("MultiplralneDorFile") && strShuttleFilePath.Contains("_link"))
                {

                    Talberen.ralneDor.Logging.Logger.Debug("Entering If condition Link File.");

                    ArrayList arrayList = new ArrayList();
                    arrayList.Add("MetaInfo FilePath");
                    // The link item's "MetaInfo FilePath" column holds the real definition path,
                    // which replaces the link path. That column must be non-null or ToString
                    // throws.
                    Hashtable strValues = SPCommonFunctions.GetListItemMetaInfo(spListItem.Web.Url, strShuttleFilePath, arrayList);
                    strShuttleFilePath = strValues["MetaInfo FilePath"].ToString();
                    Talberen.ralneDor.Logging.Logger.Debug("strShuttleFilePath is " + strShuttleFilePath);

                    // The multi-file builder reads its entries from the resolved XML definition
                    // and attaches the data file to the first entry.
                    objMultiExecutionParameters = FillParametersForLinkTxR(TransactionPerRun, strConnectionString, strShuttleFilePath, strSheetName);

                }
                else
                {
                    // The single-file builder sends the data file and the one shuttle file
                    // together as a single script.
                    objMultiExecutionParameters = FillParametersForSingleTxR(TransactionPerRun, strConnectionString, strShuttleFilePath, strSheetName);
                }

                try
                {
                   if(elevatedMethod == null)
                       elevatedMethod = new SPSecurity.CodeToRunElevated(delegate()
                       {

                           // The validate flag switches between the service's Validate and
                           // ExecuteMultiple calls. Both take the same parameters and both return
                           // a run GUID string.
                           if (blnValidate)
                           {
                               strServerRunnerGUID = objAutoPostService.Validate(objMultiExecutionParameters);
                           }
                           else
                           {
                               strServerRunnerGUID = objAutoPostService.ExecuteMultiple(objMultiExecutionParameters);
                           }

                       });
                   // The delegate runs on the current thread, so strServerRunnerGUID has its value
                   // when execution reaches the check below.
                   SPSecurity.RunWithElevatedPrivileges(elevatedMethod);
                    
                }
                
                catch(Exception ex)
                {
                    // Any service failure is logged, then rethrown as a new exception whose text
                    // is the localized prefix followed by the original message.
                    Logger.Error("Error occured while calling talberen server for single file : ", ex);
                    throw new Exception(SPResources.GetLocalizedString<string>(spListItem.Web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.AutoPost_IDM_CallingErrorForSingleFile) + ex.Message);
                }

                // An empty GUID is treated as a failed call. Callers also pass the result to new
                // Guid, so a non-empty value that is not in GUID format throws there.
                if (string.IsNullOrEmpty(strServerRunnerGUID))
                {
                    throw new Exception(SPResources.GetLocalizedString<string>(spListItem.Web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Autopost_IDM_InvalidGuid));
                }
            }
            else
            {
                throw new Exception(SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Autopost_IDM_ListItemNull));
            }

            Talberen.ralneDor.Logging.Logger.Debug("Server runner called successfully for file " + spListItem.File.Name + "with serverrunner guid " + strServerRunnerGUID);

            return strServerRunnerGUID;
        }

        /// <summary>
        /// This method will return the url of the server runner configured for the product
        /// </summary>
        /// <param name="pstrSiteURl">Site URL</param>
        /// <param name="pintProductId">Product ID</param>
        /// <returns>Server runner url</returns>
        public string GetServerRunnerURL(string pstrSiteURl, int pintProductId)
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            Talberen.ralneDor.Logging.Logger.Debug("Parameters: pstrSiteURl :" + pstrSiteURl);

            DataTable dtDetails = null;
            string strProductName = string.Empty;
            ShuttleServices objShuttleService = new ShuttleServices();

            // Only Transaction and Query have a configuration source. For any other product id
            // dtDetails stays null and the method throws with an empty product name in the
            // message.
            if (pintProductId == (int)ProductId.Transaction)
            {
                dtDetails = objShuttleService.GetServerRunnerConfiguration(pstrSiteURl);
                strProductName = "TRANSACTION";
            }
            else if (pintProductId == (int)ProductId.Query)
            {
                dtDetails = objShuttleService.GetServerRunnerForQueryConfiguration(pstrSiteURl);
                strProductName = "QUERY";
            }

            string strServerRunnerUrl = string.Empty;

            // Only the first configuration row is used. An empty table is handled like a missing
            // one, with the localized not-configured message formatted with TRANSACTION or QUERY.
            if (dtDetails != null && dtDetails.Rows.Count > 0)
            {
                strServerRunnerUrl = dtDetails.Rows[0]["SERVERRUNNERURL"].ToString();
            }
            else
            {
                throw new Exception(string.Format(SPResources.GetLocalizedString<string>(pstrSiteURl, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_TalberenServerNotConfigured), strProductName));
            }

            Talberen.ralneDor.Logging.Logger.Debug("Server Runner Url :" + strServerRunnerUrl);

            return strServerRunnerUrl;
        }

        /// <summary>
        /// This method will check if the post is completed
        /// </summary>
        public void CheckPostComplete()
        {
            Logger.Debug("Started Check Post Complete");

            // Reads mstrServerRunnerUrl, which TimerJobCalled_Execute sets just before calling
            // this method.
            ServiceConfiguration objServiceConfiguration = new ServiceConfiguration(mstrServerRunnerUrl);
            AutoPostService objAutoPostService = new AutoPostService(objServiceConfiguration);
            SPSecurity.CodeToRunElevated elevatedMethod = null;

            // The result starts as an empty instance, so the null check further down is true only
            // when CheckDataPosted itself returns null.
            objServerRunnerReturn = new ServerRunnerReturn();

            #region "Get Response from server runner"

            try
            {
                elevatedMethod = new SPSecurity.CodeToRunElevated(delegate()
                    {
                        int iWebServiceTimeOut = Convert.ToInt32(Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["AutoPostWebServiceTimeOutMilisec"].ToString());

                        // The run is looked up by the GUID stored on the job when it was first
                        // sent to the server runner.
                        objServerRunnerReturn = objAutoPostService.CheckDataPosted(mQueuedJobInfo.ServerRunnerGuid.ToString());

                    });

                SPSecurity.RunWithElevatedPrivileges(elevatedMethod);
            }
            catch (FaultException<ServerFault> fex)
            {
                Logger.Error("Error occured: ", fex);
                Logger.Error("Error Code" + fex.Detail.ErrorCode);

                int intErrorCode = fex.Detail.ErrorCode;
                string strErrorDescription = fex.Detail.DetailedError;
                string strErrorMessage = fex.Message;

                // Known fault codes are sorted here. Only ExceptionInRetrivingRunStatus is
                // absorbed, and every other code is rethrown to the per-job handler, which marks
                // the job as an error.
                switch (intErrorCode)
                {
                    //Authentication Handling
                    case (int)RalnedorExceptionServerCodes.InvalidUsernameOrPassword:

                        throw  fex;
                    case (int)RalnedorExceptionServerCodes.InitializationParameterMissing:

                        throw fex;                    

                    // Returns without writing a log entry or changing StatusID. The loop's finally
                    // block still calls Update, so the job stays Called and is polled again on a
                    // later run.
                    case (int)RalnedorExceptionServerCodes.ExceptionInRetrivingRunStatus:

                        return;                                                                 

                    default:
                        throw fex;
                }
               
            }
            catch (CommunicationException cex)
            {
                // Communication failures are rethrown so ExecuteJobs logs the job as failed and
                // sets it to Error.
                Logger.Error("Communication exception error", cex);
                throw cex;
            }
            #endregion

            #region "Check for file"

            // No result from the server runner.
            if (objServerRunnerReturn == null)
            {
                // Throws only once the scheduled check time is in the past. Before that the method
                // returns quietly and the job stays Called.
                if (System.DateTime.Compare(mQueuedJobInfo.ExecutionTime, System.DateTime.UtcNow)<0)
                {
                    throw new Exception(SPResources.GetLocalizedString<string>(spListItem.Web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_NoInfoOnTalberenServer));
                }
            }
            else
            {
                #region "Update Post status"

                this.objServerRunnerReturn = objServerRunnerReturn;

                // The log entry created in ExecuteJobs is filled with the job's creator, reviewer,
                // file and site before it is added.
                mQueuedJobLog.CreatedBy = mQueuedJobInfo.CreatedBy;
                mQueuedJobLog.ReviewedBy = mQueuedJobInfo.ReviewedBy;
             
                // An ErrorMessage from the server runner always wins. Without one, a Pending
                // status logs "Status Pending" and any other status logs an empty message. For
                // example, a null ErrorMessage with Success gives "".
                mQueuedJobLog.Message = string.IsNullOrEmpty(objServerRunnerReturn.ErrorMessage)?
                                        objServerRunnerReturn.StatusCode == StatusCodes.Pending? "Status Pending" :  string.Empty : 
                                        objServerRunnerReturn.ErrorMessage;
                                        

                mQueuedJobLog.FileName =mQueuedJobInfo.FileUrl;
                mQueuedJobLog.SiteConfigID = mQueuedJobInfo.SiteConfigId;
                // Completed is set first as the default. The Pending case resets it to Called,
                // while Failure, Success and any code not handled below keep Completed when the
                // finally block calls Update.
                mQueuedJobInfo.StatusID = TimerJobStatus.Completed;
                mQueuedJobLog.Operation = "Checked Data Posted";
                mQueuedJobLog.LastActivityTime = System.DateTime.Now.ToUniversalTime();
                mQueuedJobLog.ProductId = mQueuedJobInfo.ProductId;
                mQueuedJobLog.Add();

                #endregion

                Logger.Debug("Server runner return status:" + objServerRunnerReturn.StatusCode.ToString());

                // A callback object is created for the Failure and Success cases below.
                ServerRunnerCallBack objCallBack = new ServerRunnerCallBack();

                #region "Switch Case for return results"

                switch (objServerRunnerReturn.StatusCode)
                {
                    
                    case StatusCodes.Pending:
                        // The check time is pushed forward only if it has already passed. For
                        // example, ExecutionTime 09:55, now 10:00 and a setting of 5 give 10:05,
                        // while a time still in the future is kept.
                        if (System.DateTime.Compare(mQueuedJobInfo.ExecutionTime, System.DateTime.UtcNow) < 0)
                        {
                            mQueuedJobInfo.ExecutionTime = System.DateTime.Now.ToUniversalTime().AddMinutes(Convert.ToInt32(Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["DurationBetweenCheckDataPostedMints"]));
                        }
                        mQueuedJobInfo.StatusID = TimerJobStatus.Called;
                        break;
                    case StatusCodes.Failure:

                        // Failure passes false together with the server runner's row details,
                        // error message and data source to CallBackForTransaction, along with the
                        // job's site, file, runner and workflow flag.
                        objCallBack.CallBackForTransaction(false, objServerRunnerReturn.RoiDetails, objServerRunnerReturn.ErrorMessage, objServerRunnerReturn.DataSource, mQueuedJobInfo.SiteURL, mQueuedJobInfo.FileUrl, mQueuedJobInfo.Runner, mQueuedJobInfo.OutOfBoxWorkflow);
                        break;
                    case StatusCodes.Success:

                        // Success needs a data source to hand to the callback. When it is null a
                        // localized exception is thrown, and the per-job handler turns that into
                        // an Error status.
                        if (objServerRunnerReturn.DataSource != null)
                        {
                            objCallBack.CallBackForTransaction(true, objServerRunnerReturn.RoiDetails, objServerRunnerReturn.ErrorMessage, objServerRunnerReturn.DataSource, mQueuedJobInfo.SiteURL, mQueuedJobInfo.FileUrl, mQueuedJobInfo.Runner, mQueuedJobInfo.OutOfBoxWorkflow);
                        }
                        else
                        {
                            throw new Exception(SPResources.GetLocalizedString<string>(spListItem.Web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Autopost_IDM_DataSourceNull));
                        }


                        break;
                
                }

                #endregion
            }

            #endregion
        }


        /// <summary>
        /// Gets the runner user name
        /// </summary>
        /// <param name="pobjSPListItem">SP File list item</param>
        /// <param name="blnIsSystemPost">Bool to check is system post</param>
        /// <param name="pstrSiteURl">Site URL</param>
        /// <param name="pstrError">Please specify the error meesage </param>
        /// <returns></returns>
        public string GetRunner(SPListItem pobjSPListItem, bool blnIsSystemPost, string pstrSiteURl, ref string pstrError)
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");

            string strRunnerName = string.Empty;
            // System posts run under the configured system account. All other posts run under the
            // item's Runner field, or its Author when Runner is empty.
            if (blnIsSystemPost)
            {
                Talberen.ralneDor.Logging.Logger.Debug("System post true.");

                ShuttleServices objSuttleService = new ShuttleServices();
                // The account name is read from the SYSTEMPOSTUSER column of the first server
                // runner configuration row.
                DataTable dtDetails = objSuttleService.GetServerRunnerConfiguration(pstrSiteURl);
                
                if (dtDetails != null)
                {
                    if(dtDetails.Rows.Count > 0 && !string.IsNullOrEmpty(dtDetails.Rows[0]["SYSTEMPOSTUSER"].ToString()))
                    {
                        strRunnerName = dtDetails.Rows[0]["SYSTEMPOSTUSER"].ToString();
                        // A successful lookup clears any error text the caller passed in.
                        pstrError = string.Empty;
                        
                        Talberen.ralneDor.Logging.Logger.Debug("Sysytem post user name : " + strRunnerName);
                    }
                    else 
                    {
                        // Errors are appended to the caller's text rather than replacing it. The
                        // localization call reads the shared spListItem field, so that field must
                        // be set even though the item is also passed as a parameter.
                        pstrError = pstrError + SPResources.GetLocalizedString<string>(spListItem.Web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Autopost_IDM_SystemAccountNotFound);
                    }
                }
                else
                {
                    pstrError = pstrError + SPResources.GetLocalizedString<string>(spListItem.Web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Autopost_IDM_SystemAccountNotFound);
                }

                Talberen.ralneDor.Logging.Logger.Debug("Error message : " + pstrError);
            }
            else 
            {
                // Both a null and an empty Runner value skip this lookup and fall through to the
                // Author fallback below.
                if (pobjSPListItem["Runner"] != null)
                {
                    Talberen.ralneDor.Logging.Logger.Debug("Runner not null.");

                    if (!string.IsNullOrEmpty(pobjSPListItem["Runner"].ToString()))
                    {
                        strRunnerName = SPCommonFunctions.GetUser(pobjSPListItem , pobjSPListItem.Fields.GetFieldByInternalName("Runner")).LoginName;
                        Talberen.ralneDor.Logging.Logger.Debug("Runner username " + strRunnerName);
                    }
                }

                // The file's creator is used when no runner is set. For example, an empty Runner
                // on a file created by user A gives A's login name.
                if (string.IsNullOrEmpty(strRunnerName))
                {
                    Talberen.ralneDor.Logging.Logger.Debug("Getting creator of the file.");

                    strRunnerName = SPCommonFunctions.GetUser(pobjSPListItem, pobjSPListItem.Fields.GetFieldByInternalName("Author")).LoginName;
                    Talberen.ralneDor.Logging.Logger.Debug("created by username " + strRunnerName);
                }
            }

            return strRunnerName;
        }

        /// <summary>
        /// This method will insert QueudJob History Log
        /// </summary>
        public void InsertHistoryLog(string pstrFileUrl, string pstrOperation, string pstrUserName, string pstrSiteUrl, string pstrCreatedBy, string pstrReviewedBy, int pintProductId)
        {
            // The site configuration id is looked up from the site URL for every log entry.
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            int intSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);

            // Replaces the shared log entry. Code in the middle of a job therefore calls this on a
            // separate AutoPost instance so its own mQueuedJobLog is kept.
            mQueuedJobLog = new QueuedJobLog();
            mQueuedJobLog.CreatedBy = pstrCreatedBy;
            mQueuedJobLog.ReviewedBy = pstrReviewedBy;
            mQueuedJobLog.SiteConfigID = intSiteConfigId;                                                          
            mQueuedJobLog.FileName = pstrFileUrl;
            mQueuedJobLog.LastActivityTime = System.DateTime.Now.ToUniversalTime();      
            mQueuedJobLog.UserName = pstrUserName; 
            mQueuedJobLog.ProductId = pintProductId;
            mQueuedJobLog.Operation = pstrOperation;
            mQueuedJobLog.Add();
        }

        /// <summary>
        /// This method will insert QueudJob History Log
        /// </summary>
        public void InsertHistoryLog(string pstrFileUrl, string pstrOperation, string pstrUserName, string pstrSiteUrl, string pstrCreatedBy, string pstrReviewedBy, int pintProductId, string pstrMessage)
        {
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            int intSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);

            // Same as the overload above, except that the caller's message is also stored.
            mQueuedJobLog = new QueuedJobLog();
            mQueuedJobLog.CreatedBy = pstrCreatedBy;
            mQueuedJobLog.ReviewedBy = pstrReviewedBy;
            mQueuedJobLog.SiteConfigID = intSiteConfigId;
            mQueuedJobLog.FileName = pstrFileUrl;
            mQueuedJobLog.LastActivityTime = System.DateTime.Now.ToUniversalTime();
            mQueuedJobLog.UserName = pstrUserName;
            mQueuedJobLog.ProductId = pintProductId;
            mQueuedJobLog.Operation =pstrOperation;
            mQueuedJobLog.Message = pstrMessage;
            mQueuedJobLog.Add();  
        }
        
        /// <summary>
        /// This method will insert QueudJob History Log
        /// </summary>
        public void InsertHistoryLog(string pstrFileUrl, string pstrOperation, string pstrUserName, string pstrSiteUrl, int pintProductId, string pstrMessage)
        {
            Logger.Debug("Entering...");
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            int intSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);

            // This overload takes the creator and reviewer from the file's Author and Reviewer
            // columns instead of from the caller.
            SPListItem objSPListItem =  SPCommonFunctions.GetSPListItem(pstrSiteUrl, pstrFileUrl);
            mQueuedJobLog = new QueuedJobLog();

            // When Author is null, CreatedBy keeps the default of a new QueuedJobLog. A missing
            // Reviewer is written as an empty string.
            if (objSPListItem["Author"] != null)
            {
                mQueuedJobLog.CreatedBy = SPCommonFunctions.GetUser(objSPListItem, objSPListItem.Fields.GetFieldByInternalName("Author")).LoginName;
            }
            if (objSPListItem["Reviewer"] != null)
            {
                mQueuedJobLog.ReviewedBy = SPCommonFunctions.GetUser(objSPListItem, objSPListItem.Fields.GetFieldByInternalName("Reviewer")).LoginName;
            }
            else
            {
                mQueuedJobLog.ReviewedBy = string.Empty;
            }

            Logger.Debug("Creator" + mQueuedJobLog.CreatedBy + "Reviewer " + mQueuedJobLog.ReviewedBy);

            mQueuedJobLog.SiteConfigID = intSiteConfigId;
            mQueuedJobLog.FileName = pstrFileUrl;
            mQueuedJobLog.LastActivityTime = System.DateTime.Now.ToUniversalTime();
            mQueuedJobLog.UserName = pstrUserName;
            mQueuedJobLog.ProductId = pintProductId;
            mQueuedJobLog.Operation = pstrOperation;
            mQueuedJobLog.Message = pstrMessage;
            mQueuedJobLog.Add();
            Logger.Debug("Debug log added successfully.");
        }

        /// <summary>
        /// Fill details for multiple shuttle file
        /// </summary>
        /// <param name="pintTransactionPerRun">Total number of transaction per run</param>
        /// <param name="pstrConnString">SAP system connection string</param>
        /// <param name="pstrShuttleFilePath">Shuttle file path</param>
        /// <param name="pstrSheetName">Sheet name</param>
        /// <returns>MultiExecutionParameters</returns>
        public MultiExecutionParameters FillParametersForLinkTxR(int intTransactionPerRun, string pstrConnString, string pstrShuttleFilePath ,string pstrSheetName)
        {
            Logger.Debug("Entering...");
            // Builds the parameters for a multi-file run. The script list comes from the XML
            // definition at the resolved shuttle path.
            MultiExecutionParameters objMultiExecutionParameters = new MultiExecutionParameters();

            // The callback URL points at the WSAutoPost.asmx service under the data file's web, so
            // the server runner reports back to the same site.
            objMultiExecutionParameters.CallBackWebServiceUrl = CommonFunctions.CombineUrl(spListItem.Web.Url, "/_vti_bin/Talberen.ralneDor/WSAutoPost.asmx");

            // The first script entry carries the data file and sheet name, and the other entries
            // carry only their script files.
            objMultiExecutionParameters.TransactionScripts = FillMultipleScriftInfoObject(pstrShuttleFilePath,pstrSheetName);
            objMultiExecutionParameters.TransactionsPerRun = intTransactionPerRun;
            objMultiExecutionParameters.SAPConnectionString = pstrConnString;

            Logger.Debug("Exiting...");
            return objMultiExecutionParameters;
           
        }

        /// <summary>
        /// This method will execute the autopost
        /// </summary>
        /// <param name="pintProductId">Product ID </param>
        public void ExecuteAutoPost(int pintProductId, string strWebAppId)
        {
            try
            {
                Talberen.ralneDor.Logging.Logger.Debug("Entering...");
                Talberen.ralneDor.Logging.Logger.Debug("Parameters: pintProductId : " + pintProductId);

                // One queueing helper serves every product case below.
                TimerJobQueueing objJobQueueing = new TimerJobQueueing();

                // Each product has its own queue size and executor. Reviewer has no executor, and
                // any other product id matches no case and does nothing.
                switch (pintProductId)
                {
                    case (int)ProductId.Transaction:

                        // The batch size comes from configuration, and a missing or non-numeric
                        // value throws before any job is fetched.
                        int intAutoPostQueueMaxLength = Convert.ToInt32(Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["AutoPostQueueMaxLength"].ToString());
                        // Fetches at most the configured number of transaction jobs for this web
                        // application. A null or empty table means nothing runs.
                        DataTable dtbJobsToExecute = objJobQueueing.GetJobsForServerExecution(intAutoPostQueueMaxLength, strWebAppId, (int)ProductId.Transaction);//long running query for queue of 15 is 60 seconds
                        if (dtbJobsToExecute != null)
                        {
                            if (dtbJobsToExecute.Rows.Count > 0)
                            {
                                ExecuteJobs(dtbJobsToExecute);
                            }
                        }

                        break;

                    case (int)ProductId.Query:

                        int intQueueMaxLength = Convert.ToInt32(Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["QueryQueueMaxLength"].ToString());
                        DataTable dtbJobsToExecuteQs = objJobQueueing.GetJobsForServerExecution(intQueueMaxLength, strWebAppId, (int)ProductId.Query);//long running query for queue of 15 is 60 seconds
                        if (dtbJobsToExecuteQs != null)
                        {
                            if (dtbJobsToExecuteQs.Rows.Count > 0)
                            {
                                ExecuteJobsQs(dtbJobsToExecuteQs);
                            }
                        }

                        break;

                    case (int)ProductId.CentralAdmin:
                        // Central admin jobs use int.MaxValue as the limit, so every queued backup
                        // or restore job for the web application is taken in one run.
                        DataTable dtbCentralJobs = objJobQueueing.GetJobsForServerExecution(int.MaxValue, strWebAppId, (int)ProductId.CentralAdmin);//long running query for queue of 15 is 60 seconds
                        if (dtbCentralJobs != null)
                        {
                            if (dtbCentralJobs.Rows.Count > 0)
                            {
                                ExecuteJobCentral(dtbCentralJobs);
                            }
                        }

                        break;

                    case (int)ProductId.Reviewer:
                        //As of now dont have a list of tasks to execute

                        break;
                }
            }
            catch (Exception ex)
            {
                // Reached for failures outside the per-job handlers, such as reading configuration
                // or fetching the queue, or an exception thrown from inside a per-job catch or
                // finally block.
                Talberen.ralneDor.Logging.Logger.Error(ex.Message, ex);
                // mQueuedJobLog may still refer to the last job's entry. This block also reads
                // mQueuedJobInfo, which the loops always set in the same step as the log.
                if (mQueuedJobLog != null)
                {
                    mQueuedJobLog.Message = ex.Message;
                    mQueuedJobLog.CreatedBy = mQueuedJobInfo.CreatedBy;
                    mQueuedJobLog.SiteConfigID = mQueuedJobInfo.SiteConfigId;
                    mQueuedJobLog.Operation = "Failed";
                    mQueuedJobLog.LastActivityTime = System.DateTime.Now.ToUniversalTime();
                    mQueuedJobLog.ProductId = mQueuedJobInfo.ProductId;
                    mQueuedJobLog.Add();

                }
                // The job that was active when the failure happened is set to Error and saved.
                if (mQueuedJobInfo != null)
                {
                    mQueuedJobInfo.StatusID = TimerJobStatus.Error;
                    mQueuedJobInfo.Update();
                    Logger.Debug("Updated Status and recurrence for file" + mQueuedJobInfo.FileUrl);
                    // Cleared so a later call on this instance does not act on this job again.
                    mQueuedJobInfo = null;
                }
            }
        }

        /// <summary>
        /// This method will Execute the Jobs from the queue for the current WebApplication
        /// </summary>
        public void ExecuteJobs(DataTable pdtbJobsToExecute)
        {
            DataRow dtrJobInfo = null;
            
            // The row count is taken once, and each row then gets its own try block so one failing
            // job does not stop the rest of the batch.
            int intJobCount = pdtbJobsToExecute.Rows.Count;
            Talberen.ralneDor.Logging.Logger.Debug("Found jobs to execute Count:" + intJobCount.ToString());

            for (int intCounter = 0; intCounter < intJobCount; intCounter++)
            {
                dtrJobInfo = pdtbJobsToExecute.Rows[intCounter];

                try
                {
                    // Fresh job and log objects for every row, so values from the previous job do
                    // not carry over.
                    mQueuedJobInfo = new QueuedJobInfo();
                    mQueuedJobLog = new QueuedJobLog();
                    mQueuedJobInfo.Populate(dtrJobInfo);

                    // The log records the signed-in user for the job's site as the actor.
                    mQueuedJobLog.UserName = SPCommonFunctions.GetLoggedInUser(mQueuedJobInfo.SiteURL);
                    mQueuedJobLog.TimerJobQueueingID = mQueuedJobInfo.TimerJobQueueingID;
                    // The data file item is loaded before the job is dispatched, because both the
                    // pending and the called paths read the shared field.
                    spListItem  = SPCommonFunctions.GetSPListItem(mQueuedJobInfo.SiteURL , mQueuedJobInfo.FileUrl);

                    // Only Pending and Called are acted on. Rows with any other status are still
                    // passed to Update in the finally block.
                    switch (mQueuedJobInfo.StatusID)
                    {
                        case TimerJobStatus.Pending:

                            TimerJobPending_Execute();
                            break;

                        case TimerJobStatus.Called:
                            // Called jobs of the validate web service type are not polled here.
                            // They stay Called and only get the Update in the finally block.
                            if (!mQueuedJobInfo.JobType.Equals(Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Common.ResourceManager.BaseName, () => Talberen.ralneDor.Localization.Resources.Talberen_Common._TimerJobType_IDS_ValidateWebService__),
                               System.StringComparison.InvariantCultureIgnoreCase))
                            {
                                TimerJobCalled_Execute();
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // The log line reads mQueuedJobInfo.FileUrl before the null check below.
                    // mQueuedJobInfo is assigned at the start of every iteration, so it is already
                    // set at this point.
                    Logger.Error("Error occued in job for file: " + mQueuedJobInfo.FileUrl, ex);

                    if (mQueuedJobInfo != null && mQueuedJobLog != null)
                    {
                        mQueuedJobLog.CreatedBy = mQueuedJobInfo.CreatedBy;
                        mQueuedJobLog.ReviewedBy = mQueuedJobInfo.ReviewedBy ;
                        mQueuedJobLog.Message = ex.Message;
                        mQueuedJobLog.Operation = "Failed";
                        mQueuedJobLog.FileName = mQueuedJobInfo.FileUrl;
                        mQueuedJobLog.SiteConfigID = mQueuedJobInfo.SiteConfigId;
                        // The product id is fixed to Transaction for every failure logged by this
                        // loop.
                        mQueuedJobLog.ProductId = (int)ProductId.Transaction;

                        // Error is set in memory here and saved by the Update call in the finally
                        // block.
                        mQueuedJobInfo.StatusID = TimerJobStatus.Error;
                        mQueuedJobLog.LastActivityTime = System.DateTime.Now.ToUniversalTime();
                        mQueuedJobLog.Add();

                        // The item status update and the emails below are skipped when the file no
                        // longer exists on the site.
                        if (SPCommonFunctions.CheckFileExistsOnSiteWithoutException(mQueuedJobInfo.SiteURL, mQueuedJobInfo.FileUrl) == true)
                        {
                            string strgMsg = ex.Message;
                            // Keeps at most the first 200 characters of the message. For example,
                            // a 250-character message is cut to 200, while a 50-character one is
                            // kept whole.
                            string strMessage = strgMsg.Length > 200 ? strgMsg.Substring(0, 200) : strgMsg;
                            // Sets Status to "Error Occurred" and DataPostStatus to the localized
                            // failure text plus the shortened message. The failure text is
                            // localized for the web's locale.
                            UpdateStatusAndSendMailOnError(ex.Message, SPResources.GetLocalizedString("Talberen.Common", "IDM_Failure", (uint)spListItem.Web.Locale.LCID) + strMessage, "Error Occurred");
                        
                            // Closes the run task. With a custom workflow and no task, this also
                            // completes the file through AutoPostCompleted.
                            SPDataReviewRunTaskComplete(mQueuedJobInfo.SiteURL, mQueuedJobInfo.FileUrl , mQueuedJobInfo.OutOfBoxWorkflow);

                            // The file URL is passed both as the source and as the completed URL,
                            // because the file has not been moved.
                            SendServerRunnerErrorEmail(ex.Message, mQueuedJobInfo.FileUrl, mQueuedJobInfo.FileUrl, mQueuedJobInfo.ProductId);
                        }
                    }
                }
                finally
                {
                    // Saves the status, execution time, recurrence and GUID changes made while the
                    // job was handled, whether or not it failed.
                    if (mQueuedJobInfo != null)
                    {
                        mQueuedJobInfo.Update();
                        Logger.Debug("Updated Status and recurrence for file" + mQueuedJobInfo.FileUrl);
                    }
                    
                    // Per-job results are cleared so the next row starts without the previous
                    // row's server response or item.
                    if (objServerRunnerReturn != null)
                    {
                        objServerRunnerReturn = null;
                    }

                    if (spListItem != null)
                    {
                        spListItem = null;
                    }
                }
            }
        }

        /// <summary>
        /// To Check out of the box workflow
        /// </summary>
        /// <param name="strFileUrl">File url</param>
        /// <returns>boolean</returns>
        public bool CheckIfOutOfBoxWorkflow(string strFileUrl)
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");

            bool blnOutOfTheBoxWorkflow = false;
            // The result comes from a static lookup on QueuedJobLog by file URL.
            blnOutOfTheBoxWorkflow = QueuedJobLog.CheckIfOutOfTheBoxWorkflow(strFileUrl);

            Talberen.ralneDor.Logging.Logger.Debug("Out of box wrkflow " + blnOutOfTheBoxWorkflow);
            Talberen.ralneDor.Logging.Logger.Debug("Exiting...");

            return blnOutOfTheBoxWorkflow;
        }

        /// <summary>
        /// This method will Execute the Jobs from the queue for the current WebApplication
        /// </summary>
        public void ExecuteJobsQs(DataTable pdtbJobsToExecute)
        {
            DataRow dtrJobInfo = null;

            int intJobCount = pdtbJobsToExecute.Rows.Count;
            Talberen.ralneDor.Logging.Logger.Debug("Found jobs to execute Count:" + intJobCount.ToString());

            for (int intCounter = 0; intCounter < intJobCount; intCounter++)
            {
                dtrJobInfo = pdtbJobsToExecute.Rows[intCounter];

                try
                {
                    // Same loop structure as ExecuteJobs, but for query jobs. No list item is
                    // loaded before dispatch, because QsTimerJobPending_Execute loads its own.
                    mQueuedJobInfo = new QueuedJobInfo();
                    mQueuedJobLog = new QueuedJobLog();
                    mQueuedJobInfo.Populate(dtrJobInfo);

                    mQueuedJobLog.UserName = SPCommonFunctions.GetLoggedInUser(mQueuedJobInfo.SiteURL);
                    mQueuedJobLog.TimerJobQueueingID = mQueuedJobInfo.TimerJobQueueingID;
                    
                    // Pending jobs are validated and submitted, and Called jobs are polled. Any
                    // other status is only passed to Update in the finally block.
                    switch (mQueuedJobInfo.StatusID)
                    {
                        case TimerJobStatus.Pending:

                            QsTimerJobPending_Execute();
                            break;

                        case TimerJobStatus.Called:
                                // Unlike the transaction loop, Called query jobs are polled
                                // whatever their JobType.
                                QsTimerJobCalled_Execute();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error occued in job for file: " + mQueuedJobInfo.FileUrl, ex);

                    if (mQueuedJobInfo != null && mQueuedJobLog != null)
                    {
                        mQueuedJobLog.CreatedBy = mQueuedJobInfo.CreatedBy;
                        mQueuedJobLog.ReviewedBy = mQueuedJobInfo.ReviewedBy;
                        mQueuedJobLog.Message = ex.Message;
                        mQueuedJobLog.Operation = "Failed";
                        mQueuedJobLog.FileName = mQueuedJobInfo.FileUrl;
                        mQueuedJobLog.SiteConfigID = mQueuedJobInfo.SiteConfigId;
                        // The product id is fixed to Query for every failure logged by this loop.
                        mQueuedJobLog.ProductId = (int)ProductId.Query;

                        mQueuedJobInfo.StatusID = TimerJobStatus.Error;
                        mQueuedJobLog.LastActivityTime = System.DateTime.Now.ToUniversalTime();
                        mQueuedJobLog.Add();

                        // Query failures only log the error and send an email. No list item status
                        // is changed and no workflow task is closed.
                        SendServerRunnerErrorEmail(ex.Message, mQueuedJobInfo.FileUrl, mQueuedJobInfo.FileUrl, mQueuedJobInfo.ProductId);

                    }
                }
                finally
                {
                    // Saves the job's changed fields after each row, whatever the outcome.
                    if (mQueuedJobInfo != null)
                    {
                        mQueuedJobInfo.Update();
                        Logger.Debug("Updated Status and recurrence for file" + mQueuedJobInfo.FileUrl);
                    }

                    if (objServerRunnerReturn != null)
                    {
                        objServerRunnerReturn = null;
                    }

                    // Clears the item that the pending query step stored in the shared field.
                    if (spListItem != null)
                    {
                        spListItem = null;
                    }
                }
            }
        }

        /// <summary>
        /// This method will make the return string
        /// </summary>
        /// <param name="canExecuteActionError"></param>
        /// <param name="credentialsExistsError"></param>
        /// <param name="shuttleUserExistsError"></param>
        /// <param name="systemPostUserError"></param>
        /// <returns></returns>
        public string SetErrorString(string canExecuteActionError, string credentialsExistsError, string shuttleUserExistsError, string systemPostUserError)
        {
            // Joins the non-empty parts in a fixed order, each followed by "; ". For example,
            // ("a", "", "b", null) gives "a; b; ". Callers trim the trailing separator.
            string strMessage = string.Empty;

            if (!string.IsNullOrEmpty(canExecuteActionError))
            {
                strMessage += canExecuteActionError + "; ";
            }
            if (!string.IsNullOrEmpty(credentialsExistsError))
            {
                strMessage += credentialsExistsError + "; ";
            }
            if (!string.IsNullOrEmpty(shuttleUserExistsError))
            {
                strMessage += shuttleUserExistsError + "; ";
            }
            if (!string.IsNullOrEmpty(systemPostUserError))
            {
                strMessage += systemPostUserError + "; ";
            }
            return strMessage;
        }
        #endregion

        #region "Private Methods"

        private void CompletedDocLibError(string pstrCompletedDocLibId)
        {
            try
            {
                // Logs only. The message uses the shared item's web URL, so that field must be
                // set.
                Talberen.ralneDor.Logging.Logger.Error(string.Format("Completed Document library witih id {0} not found on site {1}", pstrCompletedDocLibId, spListItem.Web.Url));
            }
            catch (Exception ex)
            {
                Talberen.ralneDor.Logging.Logger.Error("Error occured: ", ex);
                throw ex;
            }

        }

        /// <summary>
        /// This wil set the details for the TXR
        /// </summary>
        /// <param name="pintTransactionPerRun"></param>
        /// <param name="pstrConnString"></param>
        /// <param name="pstrShuttleFilePath"></param>
        /// <param name="pstrSheetName"></param>
        /// <returns></returns>
        private MultiExecutionParameters FillParametersForSingleTxR(int intTransactionPerRun, string pstrConnString, string pstrShuttleFilePath, string pstrSheetName)
        {
            Logger.Debug("Entering...");
            // Builds the parameters for a single data file with a single shuttle script.
            MultiExecutionParameters objMultiExecutionParameters = new MultiExecutionParameters();

            // The shuttle file is resolved with the data file's absolute URL as the first argument
            // and the shuttle path as the second.
            SPFile objSPFile = SPCommonFunctions.GetSPListItem(CommonFunctions.CombineUrl(spListItem.Web.Url, spListItem.Url), pstrShuttleFilePath).File ;
            Logger.Debug("Shuttle file listitem object created.");
            // Both files are read fully into memory and sent inside the request.
            byte[] objFileContent = spListItem.File.OpenBinary();
            byte[] objShuttleFileContent = objSPFile.OpenBinary();
            Logger.Debug("Binary files created successfully.");

            // A one-entry script array: the data file, its sheet and the shuttle script all go
            // into the same ScriptInfo.
            ScriptInfo[] objScriptInfoArr = new ScriptInfo[1];
            ScriptInfo objScriptInfo = new ScriptInfo();
            // Only file names are sent, taken from the last segment of each URL or path.
            objScriptInfo.DataSourceName = Path.GetFileName(spListItem.File.Url);
            objScriptInfo.DataSourceStream = objFileContent;
            objScriptInfo.SheetName = pstrSheetName;
            objScriptInfo.ScriptName = Path.GetFileName(pstrShuttleFilePath);
            objScriptInfo.ScriptStream = objShuttleFileContent;
            objScriptInfoArr[0] = objScriptInfo;

            // Same callback service URL as the multi-file path, built from the data file's web.
            objMultiExecutionParameters.CallBackWebServiceUrl = CommonFunctions.CombineUrl(spListItem.Web.Url, "/_vti_bin/Talberen.ralneDor/WSAutoPost.asmx");
            objMultiExecutionParameters.SAPConnectionString = pstrConnString;
            objMultiExecutionParameters.TransactionsPerRun = intTransactionPerRun;
            objMultiExecutionParameters.TransactionScripts = objScriptInfoArr;

            Logger.Debug("Exiting...");
            return objMultiExecutionParameters;
        }
       
        private ScriptInfo[] FillMultipleScriftInfoObject(string pstrShuttleFilePath, string pstrSheetName)
        {
            Logger.Debug("Entering...");
            // The definition file is opened from the data file's location and parsed as XML.
            Stream strmShuttleStream = SPCommonFunctions.GetFile(CommonFunctions.CombineUrl(spListItem.Web.Url, spListItem.Url),pstrShuttleFilePath);
            
            XmlDocument objXmlDoc = new XmlDocument();
            // With XmlResolver set to null, no external DTDs or entities are fetched while the
            // document loads.
            objXmlDoc.XmlResolver = null;
            objXmlDoc.Load(strmShuttleStream);
            Logger.Debug("XML file loaded successfully");

            string strXmlPath = string.Empty;
            // Each MultiplralneDorFiles element under the root DocumentElement is one script entry
            // and must carry a FilePath child.
            strXmlPath = "DocumentElement/MultiplralneDorFiles";

            // The XPath is relative to the document node, so only MultiplralneDorFiles elements
            // directly under a DocumentElement root are matched.
            XmlNodeList lstNodes = objXmlDoc.SelectNodes(strXmlPath);
            string strFilePath = string.Empty;
            int intLoop = 0;
            // The array is sized by the matched node count. Nodes that are skipped below leave
            // null slots at the end. For example, 3 nodes with 2 usable paths fill indexes 0 and
            // 1, and index 2 stays null.
            ScriptInfo[] ScriptInfoArray = new ScriptInfo[lstNodes.Count];
            Logger.Debug("iterate through all the files. and count = " + lstNodes.Count);

            foreach (XmlNode node in lstNodes)
            {
                // A node that has children must contain a FilePath element, otherwise
                // node["FilePath"] is null and reading InnerText throws.
                if (node.ChildNodes.Count != 0)
                {
                        strFilePath = node["FilePath"].InnerText.ToString();
                        if (!string.IsNullOrEmpty(strFilePath))
                        {
                            // Each script path is resolved against the data file's web, and the
                            // file's bytes and name are taken from that item.
                            SPFile objSPFile = SPCommonFunctions.GetSPListItem(spListItem.Web.Url, strFilePath).File;
                            ScriptInfo objScriptInfo = new ScriptInfo();
                            objScriptInfo.ScriptStream = objSPFile.OpenBinary();
                            objScriptInfo.ScriptName = objSPFile.Name;

                            // Non-first entries carry no data source or sheet. The data file is
                            // attached only to the first entry after the loop.
                            objScriptInfo.DataSourceName = string.Empty;
                            objScriptInfo.DataSourceStream = null;
                            objScriptInfo.SheetName = string.Empty;
                            ScriptInfoArray[intLoop] = objScriptInfo;
                            intLoop++;
                        }
                    }
              }
            // The data file, its bytes and the sheet name go on entry 0, so the definition must
            // produce at least one usable FilePath entry for this line to succeed.
            ScriptInfoArray[0].DataSourceName = spListItem.Name;
            ScriptInfoArray[0].DataSourceStream = spListItem.File.OpenBinary();
            ScriptInfoArray[0].SheetName = pstrSheetName;
            Logger.Debug("Exiting...");
       
            return ScriptInfoArray;

          
        }

        /// <summary>
        /// This method will check thee file exists in the web
        /// </summary>
        /// <returns></returns>
        private bool CheckFileExist()
        {
            bool blnFileExist = false, blnIsSuccess = true;
            SPWebApplication objCurrentApplication = null;

            // Opens the job's site to look up the file by the job's FileUrl.
            using (SPSite site = new SPSite(mQueuedJobInfo.SiteURL))
            using (SPWeb web = site.OpenWeb())
            {
                try
                {

                    // Stores the lookup result in the shared item field, so a later caller sees
                    // the found item.
                    spListItem = web.GetListItem(mQueuedJobInfo.FileUrl);

                    if (spListItem != null)
                        blnFileExist = true;
                    objCurrentApplication = site.WebApplication;
                }
                catch (FileNotFoundException ex)
                {
                    // A FileNotFoundException is only logged, and the null check below then turns
                    // it into a localized timer job error.
                    string msg = ex.Message;
                    Logger.Error("File not found" + msg);
                }
            }

            // A null item raises the localized error, so the method returns only when an item is
            // set.
            if (spListItem == null)
            {
                throw new Exception(SPResources.GetLocalizedString<string>(mQueuedJobInfo.SiteURL, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Autopost_IDM_TimerJobError));
              
            }

            return blnFileExist;
        }

        private void UpdateStatusAndSendMailOnError(string pstrMessage, string pstrDataPostStatus, string pstrStatus)
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");

            // The absolute file URL is rebuilt from the shared item to address the update.
            string strFileUrl = CommonFunctions.CombineUrl(spListItem.Web.Url , spListItem.Url);
            Hashtable htListItem = new Hashtable();
            htListItem.Add("Status", pstrStatus);
            htListItem.Add("DataPostStatus", pstrDataPostStatus);
            // Writes the Status and DataPostStatus columns through UpdateItem. The message
            // argument is not written.
            SPCommonFunctions.UpdateItem(spListItem.Web.Url, strFileUrl, htListItem, true);

            Talberen.ralneDor.Logging.Logger.Debug("Status UpdatedExiting...");
        }

        /// <summary>
        /// This will execute when job is in called state
        /// </summary>
        private void QsTimerJobCalled_Execute()
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            // The query server runner URL is fetched again on each poll, from the job's site and
            // product id.
            mstrServerRunnerUrl = GetServerRunnerURL(mQueuedJobInfo.SiteURL, mQueuedJobInfo.ProductId);

            ArrayList array = new ArrayList();

            QueryScheduling _objQuery = new QueryScheduling();

            // CheckQueryRun returns a list of flags and a message that this method reads by
            // position, at indexes 0, 1 and 2.
            array = _objQuery.CheckQueryRun(mQueuedJobInfo.ServerRunnerGuid.ToString(), mstrServerRunnerUrl, mQueuedJobInfo.SiteURL, mQueuedJobInfo.FileUrl, mQueuedJobInfo.Runner, mQueuedJobInfo.ResultFile,mQueuedJobInfo.ExecutionTime);

            // A null result leaves the job unchanged. It stays Called and only gets the Update in
            // the loop's finally block.
            if (array != null)
            {

                // When element 1 is true nothing else happens here, and the status stays as it was
                // read from the queue.
                if (!Convert.ToBoolean(array[1]))
                {
                    if (!Convert.ToBoolean(array[0]))
                    {
                        // When element 0 is false the job is set to Error and element 2 is logged
                        // as the message.
                        mQueuedJobInfo.StatusID = TimerJobStatus.Error;

                        InsertHistoryLog(mQueuedJobInfo.FileUrl, "Checked QUERY Run", mQueuedJobLog.UserName, mQueuedJobInfo.SiteURL, mQueuedJobInfo.CreatedBy, mQueuedJobInfo.ReviewedBy, mQueuedJobInfo.ProductId, array[2].ToString());
                    }
                    else
                    {
                        // Otherwise the run is treated as still pending. The check time is pushed
                        // forward only if it has already passed, and the job stays Called.
                        if (System.DateTime.Compare(mQueuedJobInfo.ExecutionTime, System.DateTime.UtcNow) < 0)
                        {
                            mQueuedJobInfo.ExecutionTime = System.DateTime.Now.ToUniversalTime().AddMinutes(Convert.ToInt32(Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["DurationBetweenCheckQueryRunMints"]));                        }

                        mQueuedJobInfo.StatusID = TimerJobStatus.Called;

                        InsertHistoryLog(mQueuedJobInfo.FileUrl, "Checked QUERY Run", mQueuedJobLog.UserName, mQueuedJobInfo.SiteURL, mQueuedJobInfo.CreatedBy, mQueuedJobInfo.ReviewedBy, mQueuedJobInfo.ProductId, "Status Pending");
                    }
                }          
            }

            Talberen.ralneDor.Logging.Logger.Debug("Exiting...");
        }

        /// <summary>
        /// This will execute when job is in called state
        /// </summary>
        private void TimerJobCalled_Execute()
        {
            // The URL must be set before CheckPostComplete, which builds its proxy from
            // mstrServerRunnerUrl.
            mstrServerRunnerUrl = GetServerRunnerURL(mQueuedJobInfo.SiteURL, mQueuedJobInfo.ProductId);

            //Check if filie have been posted
            CheckPostComplete();
        }

        /// <summary>
        /// This will execute when job is in pending state
        /// </summary>
        private void QsTimerJobPending_Execute()
        {
            Logger.Debug("QUERY TimerJobPending_Execute Started");

            TimerJobQueueing _objTimerQueueing = new TimerJobQueueing();
            // The query file item is loaded into the shared field, which the validation, email and
            // log steps below all read.
            spListItem = SPCommonFunctions.GetSPListItem(mQueuedJobInfo.SiteURL, mQueuedJobInfo.FileUrl);

            string strActionError = string.Empty, strCredentialsError = string.Empty, strShuttleUserError = string.Empty, strValidationError = string.Empty, strMessage = string.Empty;
            int queryStatus = 0, rowCount = 0;
            bool blnIsvalidationsPassed = false;
            string strRecurrence = string.Empty;

            // Get the next execution time
            QueryScheduling _objQuery = new QueryScheduling();
            Logger.Debug("mQueuedJobInfo.TriggerType" + mQueuedJobInfo.TriggerType + "this.mQueuedJobInfo.Recurrence" + mQueuedJobInfo.Recurrence);

            // JobInfo holds an XML serialized DataSet, and its first table is turned into a
            // key-value Hashtable.
            DataSet dsJobInfo = CommonFunctions.XmlString2DataSet(mQueuedJobInfo.JobInfo);

            Hashtable htCollection = CommonFunctions.GetHashTableFromKeyPairDatatable(dsJobInfo.Tables[0]);

            // The job info must contain UtcOffset, otherwise ToString on the missing entry throws.
            string tmzInfo = htCollection["UtcOffset"].ToString();

            // Recurring jobs queue their next run only on the first attempt of the current run,
            // when Recurrence is 0, so validation retries do not queue extra occurrences.
            if (mQueuedJobInfo.TriggerType > (int)TriggerType.Once && mQueuedJobInfo.Recurrence == 0)
            {
                Logger.Debug("Adding next run time");
                // The next time is computed from the current scheduled time, the cron string and
                // the stored UTC offset.
                DateTime nextExecutionTime = _objQuery.SetNextExecutionTime(mQueuedJobInfo.ExecutionTime, mQueuedJobInfo.CronString, tmzInfo);
                // Queues a new Pending row with the computed time, recurrence 0 and an empty GUID,
                // copying the rest of the job's settings.
                _objTimerQueueing.AddUpdate(-1, mQueuedJobInfo.FileUrl, mQueuedJobInfo.SiteConfigId, TimerJobStatus.Pending, 0, nextExecutionTime, mQueuedJobInfo.Runner, mQueuedJobInfo.CreatedBy, mQueuedJobInfo.ReviewedBy, Guid.Empty.ToString(), mQueuedJobInfo.SiteURL, mQueuedJobInfo.WebApplicationID.ToString(), true, mQueuedJobInfo.JobType, false, System.DateTime.UtcNow, mQueuedJobInfo.CronString, mQueuedJobInfo.SapServer, mQueuedJobInfo.ClientId, (int)ProductId.Query, mQueuedJobInfo.TriggerType, mQueuedJobInfo.ResultFile, mQueuedJobInfo.JobInfo);
                Logger.Debug("Next Job added.");

                // A separate instance is used because InsertHistoryLog replaces mQueuedJobLog, and
                // this job's log entry is still being built and is added at the end.
                AutoPost _objAutoPost = new AutoPost();
                _objAutoPost.InsertHistoryLog(mQueuedJobInfo.FileUrl, "Job Added to Queue", SPCommonFunctions.GetLoggedInUser(mQueuedJobInfo.SiteURL), mQueuedJobInfo.SiteURL, mQueuedJobInfo.CreatedBy, mQueuedJobInfo.ReviewedBy, mQueuedJobInfo.ProductId);
                Logger.Debug("History entry added");
            }

            #region "Check validations"

            AutoPostValidations _objAutoPostValidations = new AutoPostValidations();
            string url=CommonFunctions.CombineUrl(spListItem.Web.Url, spListItem.Url);
            // Validation results come back through ref parameters, and queryStatus and rowCount
            // are passed on to the server runner call when validation passes.
            _objAutoPostValidations.CheckValidationsForRun_Qs(ref blnIsvalidationsPassed, ref strActionError, ref strCredentialsError, ref strShuttleUserError,mQueuedJobInfo.Runner,url, spListItem.Web.Url, mQueuedJobInfo.SapServer, mQueuedJobInfo.ClientId, ref queryStatus, ref rowCount);

            #endregion

            if (!blnIsvalidationsPassed)
            {
                Logger.Debug("QUERY Validation Failed");
                // The joined errors lose their trailing "; ". For example, action error "a" and
                // credentials error "b" give "a; b; ", which is trimmed to "a; b".
                strValidationError = (strMessage + SetErrorString(strActionError, strCredentialsError, strShuttleUserError, string.Empty)).TrimEnd(' ').TrimEnd(';');

                #region "Check job can retry"

                // CanRetry compares this attempt with QueryTimerMaxRetries.
                bool blnCanRetry = CanRetry(mQueuedJobInfo.ProductId);
                Logger.Debug("blnCanRetry is " + blnCanRetry);

                if (!blnCanRetry)
                {
                    Logger.Debug("QUERY Retries completed for file:" + mQueuedJobInfo.FileUrl);

                    // After the last attempt the job is set to Error and the runner gets the
                    // failure email, with the retries-exceeded text added to the log message.
                    mQueuedJobInfo.StatusID = TimerJobStatus.Error;

                    int intAutoPostTimerMaxRetriesCount = Convert.ToInt32(Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["QueryTimerMaxRetries"]);
                    string strMaxretriesErrMsg = string.Format(SPResources.GetLocalizedString<string>(spListItem.Web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_ValidationRetriesExceeded), intAutoPostTimerMaxRetriesCount);

                    mQueuedJobLog.Message = strValidationError + "; " + SPResources.GetLocalizedString<string>(spListItem.Web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Autopost_IDM_RetiresExceeded);

                    // The file URL is passed both as the source and as the completed URL.
                    SendServerRunnerErrorEmail(strValidationError, mQueuedJobInfo.FileUrl, mQueuedJobInfo.FileUrl, mQueuedJobInfo.ProductId);

                    Logger.Debug("QUERY Mail send successfully for the file:" + mQueuedJobInfo.FileUrl);
                }
                else
                {
                    Logger.Debug("Updating Execution time for file" + mQueuedJobInfo.FileUrl);

                    mQueuedJobLog.Message = strValidationError;

                    // Retries count up in Recurrence, and the next attempt is set
                    // QueryDurationBetweenRetriesMints after the current UTC time.
                    mQueuedJobInfo.Recurrence = mQueuedJobInfo.Recurrence + 1;
                    mQueuedJobInfo.ExecutionTime = System.DateTime.Now.ToUniversalTime().AddMinutes(Convert.ToInt32(Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["QueryDurationBetweenRetriesMints"]));

                    // The retry time in the email is shown in the runner's local time, converted
                    // from the stored UTC time.
                    SendValidationFailedEmail(strActionError, strCredentialsError, strShuttleUserError, string.Empty, strMessage, SPCommonFunctions.GetUserDateTimeFromUTC(mQueuedJobInfo.ExecutionTime, mQueuedJobInfo.SiteURL,mQueuedJobInfo.Runner),mQueuedJobInfo.ProductId);
                    Logger.Debug("QUERY Mail send successfully for the file:" + mQueuedJobInfo.FileUrl);
                   
                }

                // Both retry outcomes are logged as "Validation Failed".
                mQueuedJobLog.Operation = "Validation Failed";
                #endregion
            }
            else
            {

                #region "Call Server runner"
                mstrServerRunnerUrl = GetServerRunnerURL(mQueuedJobInfo.SiteURL, mQueuedJobInfo.ProductId);

                // The job info must contain SQLXmlString, which is passed to the server runner as
                // the query definition.
                string strSQlXMlstring = htCollection["SQLXmlString"].ToString();

                // The returned GUID string must be in GUID format, because it is parsed on the
                // next line.
                string strServerRunnerGuid = _objQuery.CallServerRunnerForQuery(mstrServerRunnerUrl, spListItem, mQueuedJobInfo.SapServer, mQueuedJobInfo.ClientId, queryStatus, rowCount,mQueuedJobInfo.Runner, strSQlXMlstring);

                // The GUID is stored on the job so the Called step can poll this run.
                mQueuedJobInfo.ServerRunnerGuid = new Guid(strServerRunnerGuid);

                // The first poll is scheduled DurationBetweenCheckQueryRunMints after the current
                // UTC time.
                mQueuedJobInfo.ExecutionTime = mQueuedJobInfo.ExecutionTime = System.DateTime.Now.ToUniversalTime().AddMinutes(Convert.ToInt32(Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["DurationBetweenCheckQueryRunMints"]));
                Logger.Debug("CallServerRunner Completed for QUERY");

                //Query status updation
                Logger.Debug("Server runner called");

                // The Called status is saved here right away, and the loop's finally block calls
                // Update again with the same values.
                mQueuedJobInfo.StatusID = TimerJobStatus.Called;
                mQueuedJobInfo.Update();

                //Update Post status
                mQueuedJobLog.Status = SPResources.GetLocalizedString<string>(spListItem.Web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Autopost_IDM_ServerCalled);
                mQueuedJobLog.Operation = "Job running on Server";
                mQueuedJobLog.Message = string.Empty;
                #endregion
            }

            // The closing log entry is written for both the validation-failed and the submitted
            // outcomes.
            mQueuedJobLog.CreatedBy = mQueuedJobInfo.CreatedBy;
            mQueuedJobLog.ReviewedBy = mQueuedJobInfo.ReviewedBy;
            mQueuedJobLog.SiteConfigID = mQueuedJobInfo.SiteConfigId;
            // The file name is logged as the item's absolute URL rather than the job's FileUrl.
            mQueuedJobLog.FileName = CommonFunctions.CombineUrl(spListItem.Web.Url , spListItem.Url);
            mQueuedJobLog.ProductId = mQueuedJobInfo.ProductId;
            mQueuedJobLog.LastActivityTime = System.DateTime.Now.ToUniversalTime();
            mQueuedJobLog.Add();

            Logger.Debug("TimerJobPending_Execute Successful");
        }

        /// <summary>
        /// This will execute when job is in pending state
        /// </summary>
        private void TimerJobPending_Execute()
        {
            Logger.Debug("TimerJobPending_Execute Started");
            bool blnIsSystemPost = false;
            // SystemPost decides which account the job runs under. A null value means a normal
            // post.
            if (spListItem["SystemPost"] != null)
            {
                blnIsSystemPost = Convert.ToBoolean(spListItem["SystemPost"]);
            }

            string strError = string.Empty;
            ArrayList arrAutoPostValidation = new ArrayList(); 

            #region "Get Runner neme"
            // The chosen runner is stored on the job, so later emails and time conversions use it.
            // Lookup errors collect in strError.
            mQueuedJobInfo.Runner = GetRunner(spListItem, blnIsSystemPost, mQueuedJobInfo.SiteURL, ref strError);
            #endregion

            #region "Validation"
            // Validation runs only when a runner was found. Otherwise a two-item result of false
            // plus the lookup error is built so the failure path below handles both cases the same
            // way.
            if (!string.IsNullOrEmpty(mQueuedJobInfo.Runner))
            {
              AutoPostValidations objAutoPostValidations = new AutoPostValidations();
              arrAutoPostValidation= objAutoPostValidations.CheckValidationsForRun(mQueuedJobInfo.Runner, mQueuedJobInfo.FileUrl, mQueuedJobInfo.SiteURL, mQueuedJobInfo.OutOfBoxWorkflow, blnIsSystemPost);
              // The validation result must have at least three items, with the
              // transactions-per-run value at index 2, because it is read before the pass flag is
              // checked.
              TransactionPerRun = Convert.ToInt32(arrAutoPostValidation[2]);
            }
            else
            {
                arrAutoPostValidation.Add(false);
                arrAutoPostValidation.Add(strError);
            }
           #endregion

            #region "Validations passed for call server runner"
            // Index 0 holds the pass flag and index 1 the error text.
            if (!System.Convert.ToBoolean(arrAutoPostValidation[0]))
            {
                Logger.Debug("Validation Failed");

                strError = Convert.ToString(arrAutoPostValidation[1]);
                string strMessage = string.Empty;

                if (!string.IsNullOrEmpty(strError))
                {
                    // ApprovalError keeps at most 200 characters. For example, a 300-character
                    // error is cut to 200, and an empty error writes an empty string.
                    strMessage = strError.Length > 200 ? strError.Substring(0, 200) : strError;
                }

                // The error is written to the item without creating a new version.
                spListItem["ApprovalError"] = strMessage;
                spListItem.SystemUpdate(false);

                #region "Check job can retry"

                // CanRetry compares this attempt with AutoPostTimerMaxRetries.
                bool blnCanRetry = CanRetry(mQueuedJobInfo.ProductId);

                if (!blnCanRetry)
                {
                    Logger.Debug("Retries completed for file:" + mQueuedJobInfo.FileUrl);

                    // On the last attempt the job is set to Error, the item status becomes "Job
                    // validation failed", and the run task is closed.
                    mQueuedJobInfo.StatusID = TimerJobStatus.Error;

                    mQueuedJobLog.Message = strError + SPResources.GetLocalizedString<string>(spListItem.Web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Autopost_IDM_RetiresExceeded);

                    UpdateStatusAndSendMailOnError(strError, string.Empty, "Job validation failed");

                    // Closing the run task may also complete the file, when a custom workflow has
                    // no task.
                    SPDataReviewRunTaskComplete(mQueuedJobInfo.SiteURL, mQueuedJobInfo.FileUrl, mQueuedJobInfo.OutOfBoxWorkflow);

                    Logger.Debug("Moved to completed successfully file:" + mQueuedJobInfo.FileUrl);
                }
                else
                {
                    Logger.Debug("Updating Execution timefor file" + mQueuedJobInfo.FileUrl);

                    mQueuedJobLog.Message = strError;

                    // A retry increases Recurrence and schedules the next attempt
                    // AutoPostDurationBetweenRetriesMints after the current UTC time. For example,
                    // 10:00 with a setting of 30 gives 10:30.
                    mQueuedJobInfo.Recurrence = mQueuedJobInfo.Recurrence + 1;
                    mQueuedJobInfo.ExecutionTime = System.DateTime.Now.ToUniversalTime().AddMinutes(Convert.ToInt32(Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["AutoPostDurationBetweenRetriesMints"]));

                    // Sends the retry email with the next run shown in the runner's local time.
                    SendValidationFailedEmail(strError, SPCommonFunctions.GetUserDateTimeFromUTC(mQueuedJobInfo.ExecutionTime, mQueuedJobInfo.SiteURL, mQueuedJobInfo.Runner), mQueuedJobInfo.ProductId);
                }

                mQueuedJobLog.Operation = "Validation Failed";
                #endregion
            }
            else
            {
                #region "Call Server runner"
                // The server runner URL must be set before CallServerRunner builds its proxy.
                mstrServerRunnerUrl = GetServerRunnerURL(mQueuedJobInfo.SiteURL, mQueuedJobInfo.ProductId);

                // The item records the resolved runner and loses any earlier approval error before
                // it is submitted.
                spListItem["Runner"] = SPCommonFunctions.GetFormattedSPUser(mQueuedJobInfo.Runner, mQueuedJobInfo.SiteURL);
                spListItem["ApprovalError"] = string.Empty;
                spListItem.SystemUpdate(false);

                bool blnValidate = false;

                // Only jobs whose JobType matches the validate web service resource name are sent
                // as validation runs. All other jobs are executed.
                if (mQueuedJobInfo.JobType.Equals(Talberen.ralneDor.Localization.SPResources.GetPropertyName<string>(() => Talberen_Common._TimerJobType_IDS_ValidateWebService__),
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    blnValidate = true;
                }

                // Uses the shared item, the transactions-per-run value and the URL set above. Any
                // failure propagates to ExecuteJobs.
                string strServerRunnerGuid = CallServerRunner(blnValidate);

                // The GUID is stored so TimerJobCalled_Execute can poll the run later.
                mQueuedJobInfo.ServerRunnerGuid = new Guid(strServerRunnerGuid);
                // The first poll is scheduled DurationBetweenCheckDataPostedMints after the
                // current UTC time.
                mQueuedJobInfo.ExecutionTime = System.DateTime.Now.ToUniversalTime().AddMinutes(Convert.ToInt32(Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["DurationBetweenCheckDataPostedMints"]));
                Logger.Debug("CallServerRunner Completed");

                //Update Status
                mQueuedJobInfo.StatusID = TimerJobStatus.Called;
                // The Called status is saved immediately, and the loop's finally block calls
                // Update again.
                mQueuedJobInfo.Update();

                //Update Post status
                mQueuedJobLog.Operation = "Job running on Server";
                mQueuedJobLog.Message = string.Empty;
                #endregion
            }
            #endregion

            // The creator and reviewer for the log are read from the item. A missing Reviewer is
            // logged as an empty string.
            if (spListItem["Author"] != null)
            {
                mQueuedJobLog.CreatedBy = SPCommonFunctions.GetUser(spListItem, spListItem.Fields.GetFieldByInternalName("Author")).LoginName;
            }

            if (spListItem["Reviewer"] != null)
            {
                mQueuedJobLog.ReviewedBy = SPCommonFunctions.GetUser(spListItem, spListItem.Fields.GetFieldByInternalName("Reviewer")).LoginName;
            }
            else
            {
                mQueuedJobLog.ReviewedBy = string.Empty;
            }

            mQueuedJobLog.ProductId = mQueuedJobInfo.ProductId;
            mQueuedJobLog.SiteConfigID = mQueuedJobInfo.SiteConfigId;
            mQueuedJobLog.FileName = mQueuedJobInfo.FileUrl;
            mQueuedJobLog.LastActivityTime = System.DateTime.Now.ToUniversalTime();
            mQueuedJobLog.Add();

            Logger.Debug("TimerJobPending_Execute Successful");
        }

        /// <summary>
        /// This method will check if the Job can retry
        /// </summary>
        /// <returns></returns>
        private bool CanRetry(int intProductId)
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");

            // Retry limits come from configuration for Transaction and Query. For any other
            // product the limit stays -1, so the check below always returns false.
            bool blnRetry = true;
            int  intAutoPostTimerRetries = -1;

            if (intProductId == (int)ProductId.Transaction)
            {
                intAutoPostTimerRetries = Convert.ToInt32(Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["AutoPostTimerMaxRetries"]);
            }
            else if (intProductId == (int)ProductId.Query)
            {
                intAutoPostTimerRetries = Convert.ToInt32(Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["QueryTimerMaxRetries"]);
            }

            Talberen.ralneDor.Logging.Logger.Debug("intAutoPostTimerRetries : " + intAutoPostTimerRetries);

            // The current attempt number is Recurrence plus one. With a limit of 3, Recurrence 0
            // or 1 can still retry, while Recurrence 2 reaches 3 and stops.
            int totalHits = mQueuedJobInfo.Recurrence + 1;

            if (totalHits >= intAutoPostTimerRetries)
            {
                blnRetry = false;

                Talberen.ralneDor.Logging.Logger.Debug("Total Count reached");
            }

            return blnRetry;
        }

        #region "Emails"

        private void SendValidationFailedEmail(string canExecuteActionError, string credentialsExistsError, string shuttleUserExistsError, string systemPostUserError, string strError, DateTime strNextRunTime , int intProductId)
        {
            SPUser objReviewer = null;
            SPUser objCreator = null;

            // For MultipleQueryDoc files the reviewer and creator come from the item named in the
            // MetaInfoFilePath column. If that item has no Reviewer, both stay null.
            if (spListItem.ContentType.Name.Equals("MultipleQueryDoc", StringComparison.InvariantCultureIgnoreCase))
            {
                string strQueryFilePath = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(spListItem.Web, Talberen_Common.ResourceManager.BaseName, () => Talberen.ralneDor.Localization.Resources.Talberen_Common.MetaInfoFilePath);

                if (spListItem.Fields.ContainsField(strQueryFilePath))
                {
                    if (spListItem[strQueryFilePath] != null)
                    {
                        string strFilePath = spListItem[strQueryFilePath].ToString();
                        SPListItem objSPListItem = SPCommonFunctions.GetSPListItem(mQueuedJobInfo.SiteURL, strFilePath);
                        // Creator is read only when a reviewer is present on the referenced item.
                        if (objSPListItem.Fields.ContainsField("Reviewer"))
                        {
                            if (objSPListItem["Reviewer"] != null)
                            {
                                objReviewer = GetUser(objSPListItem, objSPListItem.Fields.GetFieldByInternalName("Reviewer"));
                                objCreator = GetUser(objSPListItem, objSPListItem.Fields.GetFieldByInternalName("Author"));
                            }
                        }
                    }
                }
            }
            else
            {
                // Other files use their own Reviewer and Author columns.
                objReviewer = GetUser(spListItem, spListItem.Fields.GetFieldByInternalName("Reviewer"));
                objCreator = GetUser(spListItem, spListItem.Fields.GetFieldByInternalName("Author"));
            }

            string strSubject = string.Empty, strBody = string.Empty, strErrors = string.Empty;

            // Each non-empty error becomes an "<li>" entry, in the order general error, action,
            // credentials, shuttle user, system post user.
            if (strError != null && strError.Length > 0)
                strErrors += "<li>" + strError;
            if (canExecuteActionError != null && canExecuteActionError.Length > 0)
                strErrors += "<li>" + canExecuteActionError;
            if (credentialsExistsError != null && credentialsExistsError.Length > 0)
                strErrors += "<li>" + credentialsExistsError;
            if (shuttleUserExistsError != null && shuttleUserExistsError.Length > 0)
                strErrors += "<li>" + shuttleUserExistsError;
            if (systemPostUserError != null && systemPostUserError.Length > 0)
                strErrors += "<li>" + systemPostUserError;

            string strSupDocLibUrl = string.Empty;

            // When the value is longer than six characters, the last six are dropped. For example,
            // a 10-character value keeps its first 4.
            if (spListItem.Fields.ContainsField("SupportingDocuments"))
            {
                if (spListItem["SupportingDocuments"] != null)
                {
                    strSupDocLibUrl = spListItem["SupportingDocuments"].ToString();
                    if (strSupDocLibUrl.Length > 6)
                    {
                        strSupDocLibUrl = strSupDocLibUrl.Substring(0, (strSupDocLibUrl.Length - 6));
                    }
                }
            }

            // The email templates are localized with the site's locale id.
            int intLocaleId = SPCommonFunctions.GetLocaleIDFromSiteUrl(mQueuedJobInfo.SiteURL);

            string strFileName = spListItem.File.Name;

            // The transaction template needs objCreator, so for transaction files the Author must
            // resolve to a user, otherwise LoginName throws.
            if (intProductId == (int)ProductId.Transaction)
            {
                WorkFlowEmailBody_DataReview.AutoPostApprovalError(strFileName, strSupDocLibUrl, strErrors, objCreator.LoginName, strNextRunTime.ToString(), mQueuedJobInfo.SiteURL, System.DateTime.Now.ToString(),  ref strSubject, ref strBody, intLocaleId);
            }
            else if (intProductId == (int)ProductId.Query)
            {
                WorkFlowEmailBody_QueryScheduling.QueryRunValidationFailed(strFileName, strErrors, mQueuedJobInfo.Runner.ToString(), strNextRunTime.ToString(), mQueuedJobInfo.SiteURL, System.DateTime.Now.ToString() ,  ref strSubject, ref strBody, intLocaleId);
            }

            using (SPSite site = new SPSite(mQueuedJobInfo.SiteURL))
            using (SPWeb web = site.OpenWeb())
            {
                // Recipients come from the job's EmailRecepientsIDS. The body is wrapped in HTML
                // tags and not encoded.
                SPUtility.SendEmail(web, true, false, mQueuedJobInfo.EmailRecepientsIDS, strSubject, strBody,false);
            }
        }

        private void SendValidationFailedEmail(string strError, DateTime strNextRunTime , int intProductId)
        {
            // Creator and reviewer always come from the shared item's own columns, and only the
            // creator is used below.
            SPUser objReviewer = GetUser(spListItem, spListItem.Fields.GetFieldByInternalName("Reviewer"));
            SPUser objCreator = GetUser(spListItem, spListItem.Fields.GetFieldByInternalName("Author"));

            string strSubject = string.Empty, strBody = string.Empty, strErrors = string.Empty;

            string[] delimiter = new string[] { ";" };
            // Splits on semicolons and drops empty pieces. Surrounding spaces are kept. For
            // example, "x; y;" gives "<li>x<li> y".
            string[] arrStringErrors = strError.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);

            int intStringErrorLength = arrStringErrors.Length;

            for (int intCtr = 0; intCtr < intStringErrorLength; intCtr++)
            {
                strErrors =strErrors + "<li>" + arrStringErrors[intCtr];
            }

            string strSupDocLibUrl = string.Empty;

            // Same six-character trim as the other overload.
            if (spListItem["SupportingDocuments"] != null)
            {
                strSupDocLibUrl = spListItem["SupportingDocuments"].ToString();
                if (strSupDocLibUrl.Length > 6)
                {
                    strSupDocLibUrl = strSupDocLibUrl.Substring(0, (strSupDocLibUrl.Length - 6));
                }
            }

            int intLocaleId = SPCommonFunctions.GetLocaleIDFromSiteUrl(mQueuedJobInfo.SiteURL);

            string strFileName  = spListItem.File.Name;

            if (intProductId == (int)ProductId.Transaction)
            {
                WorkFlowEmailBody_DataReview.AutoPostApprovalError(strFileName, strSupDocLibUrl, strErrors, objCreator.LoginName, strNextRunTime.ToString(), mQueuedJobInfo.SiteURL, System.DateTime.Now.ToString(),  ref strSubject, ref strBody, intLocaleId);
            }
            else if (intProductId == (int)ProductId.Query)
            {
                WorkFlowEmailBody_QueryScheduling.QueryRunValidationFailed(strFileName, strErrors, mQueuedJobInfo.Runner.ToString(), strNextRunTime.ToString(), mQueuedJobInfo.SiteURL, System.DateTime.Now.ToString(), ref strSubject, ref strBody, intLocaleId);
            }

            using (SPSite site = new SPSite(mQueuedJobInfo.SiteURL))
            using (SPWeb web = site.OpenWeb())
            {
                SPUtility.SendEmail(web, true, false, mQueuedJobInfo.EmailRecepientsIDS, strSubject, strBody, false);
            }
        }

        private void SendServerRunnerErrorEmail(string pstrMessage, string pstrFileUrl, string pstrCompletedFileUrl, int intProductId)
        {
            string strBody = string.Empty, strSubject = string.Empty, strEmailTo = string.Empty;
            bool blnIsQueryTemplateNull = false;

            // Fixed default locale id, used when neither the item nor the job is available to
            // supply one.
            int intLocaleId = 1033;

            Logger.Debug("Entering...");

            // The shared item is preferred. Otherwise the item is loaded from the job's site,
            // which also makes it available to the branches below.
            if (spListItem != null)
            {
                intLocaleId = SPCommonFunctions.GetLocaleIDFromSiteUrl(spListItem.Web.Url);
            }
            else if (mQueuedJobInfo != null)
            {
                // This stores the loaded item in the shared field, so it remains set after the
                // email is sent.
                spListItem = SPCommonFunctions.GetSPListItem(mQueuedJobInfo.SiteURL, pstrFileUrl);
                intLocaleId = SPCommonFunctions.GetLocaleIDFromSiteUrl(mQueuedJobInfo.SiteURL);
            }

            Logger.Debug("intLocaleId : " + intLocaleId);

            // The email shows only the file name from the last URL segment.
            string strFileName = Path.GetFileName(pstrFileUrl);

            if (intProductId == (int)ProductId.Transaction)
            {
                // Transaction failures go to the creator and reviewer of the completed file URL.
                strEmailTo = SPCommonFunctions.GetCreatorAndReviewerMailIDS(spListItem.Web.Url, pstrCompletedFileUrl);

                string strRunnerName = string.Empty, strCreator = string.Empty, strReviewer = string.Empty;

                // Each person column is read only when the field exists and has a value, and
                // missing ones stay empty strings.
                if (spListItem.Fields.ContainsField("Runner"))
                {
                    if (spListItem["Runner"] != null)
                    {
                        strRunnerName = SPCommonFunctions.GetUser(spListItem, spListItem.Fields.GetFieldByInternalName("Runner")).LoginName;
                    }
                }

                if (spListItem.Fields.ContainsField("Author"))
                {
                    if (spListItem["Author"] != null)
                    {
                        strCreator = SPCommonFunctions.GetUser(spListItem, spListItem.Fields.GetFieldByInternalName("Author")).LoginName;
                    }
                }

                if (spListItem.Fields.ContainsField("Reviewer"))
                {
                    if (spListItem["Reviewer"] != null)
                    {
                        strReviewer = SPCommonFunctions.GetUser(spListItem, spListItem.Fields.GetFieldByInternalName("Reviewer")).LoginName;
                    }
                }

                // The failure time is shown in the runner's local time.
                WorkFlowEmailBody_DataReview.AutoPostFailed(strFileName, pstrMessage, pstrCompletedFileUrl, SPCommonFunctions.GetCurrentDateTimeForUser(spListItem.Web.Url,strRunnerName).ToString(), strCreator, strReviewer, ref strBody, ref strSubject, intLocaleId);
                
                SPUtility.SendEmail(spListItem.Web, true, false, strEmailTo, strBody, strSubject,false);

                Logger.Debug("TRANSACTION email sent");
            }
            else if (intProductId == (int)ProductId.Query)
            {
                // Query failures go only to the runner's email address.
                strEmailTo = SPCommonFunctions.EnsureUser(mQueuedJobInfo.Runner, mQueuedJobInfo.SiteURL).Email;

                #region "Test Run"

                if (spListItem != null)
                {
                    // For MultipleQueryDoc files, the template path is looked up on the item named
                    // in the MetaInfoFilePath column.
                    if (spListItem.ContentType.Name.Equals("MultipleQueryDoc", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string strQueryFilePath = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(spListItem.Web, Talberen_Common.ResourceManager.BaseName, () => Talberen.ralneDor.Localization.Resources.Talberen_Common.MetaInfoFilePath);

                        if (spListItem.Fields.ContainsField(strQueryFilePath))
                        {
                            if (spListItem[strQueryFilePath] != null)
                            {
                                string strFilePath = spListItem[strQueryFilePath].ToString();
                                SPListItem objSPListItem = SPCommonFunctions.GetSPListItem(mQueuedJobInfo.SiteURL, strFilePath);
                                if (objSPListItem.Fields.ContainsField("QueryTemplatePath"))
                                {
                                    if (objSPListItem["QueryTemplatePath"] != null)
                                    {
                                        // The flag is true when a non-empty QueryTemplatePath is
                                        // found, and it is passed to the query failure template.
                                        blnIsQueryTemplateNull = (!string.IsNullOrEmpty(objSPListItem["QueryTemplatePath"].ToString()));
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (spListItem.Fields.ContainsField("QueryTemplatePath"))
                        {
                            if (spListItem["QueryTemplatePath"] != null)
                            {
                                blnIsQueryTemplateNull = (!string.IsNullOrEmpty(spListItem["QueryTemplatePath"].ToString()));
                            }
                        }
                    }
                }

                #endregion End

                // The query template is localized and time-stamped for the job's runner.
                WorkFlowEmailBody_QueryScheduling.QueryRunFailed(strFileName, pstrMessage, mQueuedJobInfo.SiteURL, SPCommonFunctions.GetCurrentDateTimeForUser(mQueuedJobInfo.SiteURL,mQueuedJobInfo.Runner).ToString(), ref strBody, ref strSubject, intLocaleId, blnIsQueryTemplateNull);
                                
                using( SPSite objSite = new SPSite(mQueuedJobInfo.SiteURL))
                using (SPWeb objWeb = objSite.OpenWeb())
                {                    
                    SPUtility.SendEmail(objWeb, true, false, strEmailTo, strBody, strSubject,false);                   
                }

                Logger.Debug("QUERY email sent");
            }
            else if (intProductId == (int)ProductId.CentralAdmin)
            {
                // Backup and restore failures go to the job's creator.
                strEmailTo = SPCommonFunctions.EnsureUser(mQueuedJobInfo.CreatedBy, mQueuedJobInfo.SiteURL).Email;

                strSubject = "Error occurred during CENTRAL Site  Backup/Restore.";
                
                // This subject and HTML body are fixed English text with the job name and the raw
                // error message inserted, not passed through a template.
                strBody = "<div><p style=\"margin: 0in 0in 0pt\"><span style=\"font-family: 'Arial','sans-serif'; font-size: 10pt\">The following error occurred during Backup/Restore job - '" + mQueuedJobInfo.FileUrl  + "' : <br/> <br/><ul><li>" + pstrMessage + "</li></ul></span></p></div>";

                using (SPSite objSite = new SPSite(mQueuedJobInfo.SiteURL))
                using (SPWeb objWeb = objSite.OpenWeb())
                {
                    SPUtility.SendEmail(objWeb, true, false, strEmailTo, strSubject, strBody, false);
                }

                Logger.Debug("CENTRAL email sent");
            }  
            Logger.Debug("Exiting...");
        }

        private void SendServerRunnerSuccessEmail(string pstrFileUrl, string pstrFilePath, string pstrTotalRows, string pstrErrorRows, string pstrSuccessRows)
        {
            string strBody = string.Empty, strSubject = string.Empty, strEmailTo = string.Empty, strRunner = string.Empty, strCreator = string.Empty, strReviewer = string.Empty;

            // Recipients are the creator and reviewer of the item's current location, which is the
            // moved location when the file was moved.
            string strFileUrl = CommonFunctions.CombineUrl(spListItem.Web.Url ,  spListItem.Url);
            strEmailTo = SPCommonFunctions.GetCreatorAndReviewerMailIDS(spListItem.Web.Url, strFileUrl);
            string strFileName = Path.GetFileName(pstrFileUrl);
            int intLocaleId = SPCommonFunctions.GetLocaleIDFromSiteUrl(spListItem.Web.Url);

            if (spListItem["Runner"] != null)
            {
                strRunner = SPCommonFunctions.GetUser(spListItem, spListItem.Fields.GetFieldByInternalName("Runner")).LoginName;
            }

            if (spListItem["Author"] != null)
            {
                strCreator = SPCommonFunctions.GetUser(spListItem, spListItem.Fields.GetFieldByInternalName("Author")).LoginName;
            }

            if (spListItem["Reviewer"] != null)
            {
                strReviewer = SPCommonFunctions.GetUser(spListItem, spListItem.Fields.GetFieldByInternalName("Reviewer")).LoginName;
            }

            // The row count strings must be numeric. Any error row selects the with-errors
            // template, and zero error rows select the success template.
            if (Convert.ToInt32(pstrErrorRows) > 0)
            {
                WorkFlowEmailBody_DataReview.AutoPostWithErrors(strFileName, strRunner, strFileUrl, SPCommonFunctions.GetCurrentDateTimeForUser(spListItem.Web.Url,strRunner).ToString(), pstrTotalRows, pstrErrorRows, pstrSuccessRows,  strCreator, strReviewer, ref strBody, ref strSubject, intLocaleId);
            }
            else
            {
                WorkFlowEmailBody_DataReview.AutoPostSuccessful(strFileName, strRunner, strFileUrl, SPCommonFunctions.GetCurrentDateTimeForUser(spListItem.Web.Url,strRunner).ToString(), pstrTotalRows, pstrErrorRows, pstrSuccessRows, strCreator, strReviewer, ref strBody, ref strSubject, intLocaleId);
            }

            // The file is attached only when FileAsAttachment exists and reads true. Every other
            // case sends a plain email.
            if (spListItem.Fields.ContainsField("FileAsAttachment"))
            {
                if (spListItem["FileAsAttachment"] != null)
                {
                    if (Convert.ToBoolean(spListItem["FileAsAttachment"].ToString()))
                    {
                        SPCommonFunctions.SendMailWithAttachment(spListItem.Web.Url, strFileUrl, strEmailTo, strBody, strSubject);
                    }
                    else
                    {
                        SPUtility.SendEmail(spListItem.Web, true, false, strEmailTo, strBody, strSubject,false);
                    }
                }
                else
                {
                    SPUtility.SendEmail(spListItem.Web, true, false, strEmailTo, strBody, strSubject,false);
                }
            }
            else
            {
                SPUtility.SendEmail(spListItem.Web, true, false, strEmailTo, strBody, strSubject,false);
            }
        }

        private void SendEmail(SPListItem pobjSPListItem, string pstrFileUrl, string pstrCompletedFileUrl, int intProductId)
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");

            // Row counts default to "0" when the item has no values.
            string strTotalRows = "0";
            string strErrorRows = "0";
            string strMessage=string.Empty;

            // When DataPostStatus is set, the server runner's logged error is preferred, and the
            // column text is used only when that lookup returns nothing.
            if (pobjSPListItem["DataPostStatus"] != null)
            {
                strMessage = Talberen.ralneDor.ApplicationPages.DataAccessLayer.QueuedJobLog.GetTalberenServerError(pstrFileUrl, "Job completed successfully");
                if(string.IsNullOrEmpty(strMessage))
                    strMessage = pobjSPListItem["DataPostStatus"].ToString();
            }
            else if(pobjSPListItem["ApprovalError"]!=null)
            {
                // With no DataPostStatus, an ApprovalError on the item triggers the error email
                // straight away.
                strMessage = pobjSPListItem["ApprovalError"].ToString();
                SendServerRunnerErrorEmail(strMessage, pstrFileUrl, pstrCompletedFileUrl, intProductId);
            }
            // When DataPostStatus is also null, no email is sent at all.
            if (pobjSPListItem["DataPostStatus"] != null)
            {

                // A DataPostStatus matching the localized success text, ignoring case, leads to
                // the success email, and any other value leads to the error email.
                if (string.Equals(pobjSPListItem["DataPostStatus"].ToString(), Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(spListItem.Web, Talberen_Common.ResourceManager.BaseName, () => Talberen.ralneDor.Localization.Resources.Talberen_Common.IDM_Success),
                   StringComparison.InvariantCultureIgnoreCase))
                {
                    if (pobjSPListItem["TotalRows"] != null)
                    {
                        strTotalRows = pobjSPListItem["TotalRows"].ToString();
                    }
                    if (pobjSPListItem["ErrorRows"] != null)
                    {
                        strErrorRows = pobjSPListItem["ErrorRows"].ToString();
                    }

                    // Successful rows are total minus error rows. For example, "120" and "5" give
                    // "115".
                    string strSuccessRows = (Convert.ToInt32(strTotalRows) - Convert.ToInt32(strErrorRows)).ToString();
                    SendServerRunnerSuccessEmail(pstrFileUrl, pstrCompletedFileUrl, strTotalRows, strErrorRows, strSuccessRows);
                }
                else
                {
                    // Non-success results are reported with the message chosen above.
                    SendServerRunnerErrorEmail(strMessage, pstrFileUrl, pstrCompletedFileUrl, intProductId);
                }
            }
           

        }

        #endregion

        #region "Getters"

        /// <summary>
        /// This method will return the SPUser held in the user field of the item
        /// </summary>
        /// <param name="item">This object will return the item for whicht list we are referring</param>
        /// <param name="userField">thsi SPField will hold the person or group</param>
        /// <returns>SPUser</returns>
        private SPUser GetUser(SPListItem item, SPField userField)
        {
            // Returns null for an empty column, so callers that read LoginName must handle that
            // case.
            if (item[userField.InternalName] == null)
            {
                return null;
            }
            else
            {
                string userString = item[userField.InternalName].ToString();

                // The field must be a person field, otherwise the cast throws
                // InvalidCastException.
                SPFieldUser field = (SPFieldUser)userField;

                // The stored text is parsed back into a user value, and its User property is
                // returned.
                SPFieldUserValue fieldValue = (SPFieldUserValue)field.GetFieldValue(userString);

                return fieldValue.User;
            }
        }

        #endregion

        /// <summary>
        /// This method will execute the central backup/restore jobs
        /// </summary>
        private void ExecuteJobCentral(DataTable pdtbJobsToExecute)
        {
            DataRow dtrJobInfo = null;

            int intJobCount = pdtbJobsToExecute.Rows.Count;
            Logger.Debug("Found jobs to execute Count:" + intJobCount.ToString());

            for (int intCounter = 0; intCounter < intJobCount; intCounter++)
            {
                dtrJobInfo = pdtbJobsToExecute.Rows[intCounter];

                try
                {
                    // Each backup or restore row gets fresh job and log objects and its own try
                    // block.
                    mQueuedJobInfo = new QueuedJobInfo();
                    mQueuedJobLog = new QueuedJobLog();
                    mQueuedJobInfo.Populate(dtrJobInfo);

                    mQueuedJobLog.UserName = SPCommonFunctions.GetLoggedInUser(mQueuedJobInfo.SiteURL);
                    mQueuedJobLog.TimerJobQueueingID = mQueuedJobInfo.TimerJobQueueingID;
                    BackupRestoreConfiguration objBackupRestoreConfiguration = new BackupRestoreConfiguration();
                    BackupRestoreManager objManager = new BackupRestoreManager();

                    // JobInfo is turned into a key-value Hashtable and passed to the manager as
                    // its configuration.
                    DataSet dsJobInfo = CommonFunctions.XmlString2DataSet(mQueuedJobInfo.JobInfo);

                    objBackupRestoreConfiguration.ConfigurationCollection = CommonFunctions.GetHashTableFromKeyPairDatatable(dsJobInfo.Tables[0]);

                    // Runs the backup or restore synchronously. Any exception goes to the handler
                    // below.
                    objManager.BackupRestore(objBackupRestoreConfiguration); 

                    // Completed is set only after BackupRestore returns.
                    mQueuedJobInfo.StatusID = TimerJobStatus.Completed;

                    // Recurring jobs queue their next run after each success. One-time jobs do
                    // not.
                    if (mQueuedJobInfo.TriggerType > (int)TriggerType.Once)
                    {
                        // The next occurrence is computed from the cron string, starting from the
                        // current time in the creator's local time zone.
                        SPSchedule _cronschedule = SPSchedule.FromString(mQueuedJobInfo.CronString);
                        DateTime nextExecutionTime = _cronschedule.NextOccurrence(SPCommonFunctions.GetCurrentDateTimeForUser( mQueuedJobInfo.SiteURL ,  mQueuedJobInfo.CreatedBy));

                        // The local time is converted back to UTC before it is queued.
                        nextExecutionTime= SPCommonFunctions.GetUTCDateTimeForUser(nextExecutionTime, mQueuedJobInfo.SiteURL, mQueuedJobInfo.CreatedBy);

                        TimerJobQueueing _objTimerQueueing = new TimerJobQueueing();
                        // Queues a new Pending row with recurrence 0 and an empty GUID. The
                        // product argument is the literal value as written.
                        _objTimerQueueing.AddUpdate(-1, mQueuedJobInfo.FileUrl, mQueuedJobInfo.SiteConfigId, TimerJobStatus.Pending, 0, nextExecutionTime, mQueuedJobInfo.Runner, mQueuedJobInfo.CreatedBy, mQueuedJobInfo.ReviewedBy, Guid.Empty.ToString(), mQueuedJobInfo.SiteURL, mQueuedJobInfo.WebApplicationID.ToString(), true, mQueuedJobInfo.JobType, false, System.DateTime.UtcNow, mQueuedJobInfo.CronString, mQueuedJobInfo.SapServer, mQueuedJobInfo.ClientId, 5001, mQueuedJobInfo.TriggerType, mQueuedJobInfo.ResultFile, mQueuedJobInfo.JobInfo);

                        // A separate instance keeps this job's mQueuedJobLog intact, because
                        // InsertHistoryLog would replace it.
                        AutoPost _objAutoPost = new AutoPost();
                        _objAutoPost.InsertHistoryLog(mQueuedJobInfo.FileUrl, "Job Added to Queue", SPCommonFunctions.GetLoggedInUser(mQueuedJobInfo.SiteURL), mQueuedJobInfo.SiteURL, mQueuedJobInfo.CreatedBy, mQueuedJobInfo.ReviewedBy, mQueuedJobInfo.ProductId);
                        Logger.Debug("History entry added.");
                    }

                    // The success log entry is added only after the backup or restore and any
                    // rescheduling have finished.
                    mQueuedJobLog.CreatedBy = mQueuedJobInfo.CreatedBy;
                    mQueuedJobLog.Operation = "Success";
                    mQueuedJobLog.FileName = mQueuedJobInfo.FileUrl;
                    mQueuedJobLog.SiteConfigID = mQueuedJobInfo.SiteConfigId;
                    mQueuedJobLog.ProductId = (int)ProductId.CentralAdmin;
                    mQueuedJobLog.LastActivityTime = System.DateTime.Now.ToUniversalTime();
                    mQueuedJobLog.Add();
                }
                catch (Exception ex)
                {
                    // Any failure, in the backup or restore or in the rescheduling, is logged as
                    // Failed, marks the job Error and emails the creator.
                    Logger.Error("Error occued in Backup job for site" + mQueuedJobInfo.SiteURL, ex);

                    if (mQueuedJobInfo != null && mQueuedJobLog != null)
                    {

                        mQueuedJobLog.CreatedBy = mQueuedJobInfo.CreatedBy;
                        mQueuedJobLog.ReviewedBy = mQueuedJobInfo.ReviewedBy;
                        mQueuedJobLog.Message = ex.Message;
                        mQueuedJobLog.Operation = "Failed";
                        mQueuedJobLog.FileName = mQueuedJobInfo.FileUrl;
                        mQueuedJobLog.SiteConfigID = mQueuedJobInfo.SiteConfigId;
                        mQueuedJobLog.ProductId = (int)ProductId.CentralAdmin;

                        mQueuedJobInfo.StatusID = TimerJobStatus.Error;
                        mQueuedJobLog.LastActivityTime = System.DateTime.Now.ToUniversalTime();
                        mQueuedJobLog.Add();

                        // The job's own product id selects the email branch. No list item is
                        // involved, so the earlier branch that loads one is skipped only when the
                        // shared field is already set.
                        SendServerRunnerErrorEmail(ex.Message, mQueuedJobInfo.FileUrl, mQueuedJobInfo.FileUrl, mQueuedJobInfo.ProductId);

                    }
                }
                finally
                {
                    // Saves the Completed or Error status for every row, whatever the outcome.
                    if (mQueuedJobInfo != null)
                    {
                        mQueuedJobInfo.Update();
                        Logger.Debug("Updated Status and recurrence for file" + mQueuedJobInfo.FileUrl);
                    }
                }
            }
        }
        #endregion
    }
}
