/*
 * Processes the completion callback of a queued server run and records its outcome on the
 * SharePoint file it ran against. AutoPostCallBack loads the queued job row by run guid, adds a
 * job log entry, and dispatches by product id, either to CallBackForTransaction or to
 * QueryScheduling. The transaction path writes the returned log rows, saves the returned binary
 * over the file (or uploads it as a new file when the original is gone), then sets status, row
 * counts and post status on the item. The fields mQueuedJobInfo, spListItem and dataFileBinary
 * carry state between methods, so helpers such as MoveFileToTrash and EditLogDataSet act on
 * whatever earlier steps stored there. On failure an error email is sent when job details are
 * known, the data goes to the site's "Trash" library, and the job is marked Completed in the
 * finally block.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using Microsoft.SharePoint;
using System.Web.Services;
using System.Collections;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;


namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public class ServerRunnerCallBack
    {
        /// <summary>
        /// Filled from the job row in AutoPostCallBack; CallBackForTransaction and MoveFileToTrash
        /// build a partial one when it is still null, so later reads do not hit a null reference.
        /// </summary>
        private QueuedJobInfo mQueuedJobInfo = null;
        private QueuedJobLog mQueuedJobLog = null;
        /// <summary>
        /// The list item being updated. It is reassigned by the upload helpers, by
        /// UpdateMetaDataAfterUpload and by re-fetches, and later writes go to whichever item was
        /// stored last.
        /// </summary>
        private SPListItem spListItem = null;
        /// <summary>
        /// Summed from the log rows in CallBackForTransaction and never reset, so a second call on
        /// the same instance adds to the earlier totals.
        /// </summary>
        int totalNumberOfRows = 0;
        int errorNumberOfRows = 0;
        /// <summary>
        /// Kept so MoveFileToTrash can derive a file name from the guid when the job row was never
        /// loaded.
        /// </summary>
        string serverRunnerGuid = string.Empty;
        string siteUrlFromHttpContext = string.Empty;
        /// <summary>
        /// Kept so MoveFileToTrash, which runs from the catch block, can still upload the returned
        /// data.
        /// </summary>
        byte[] dataFileBinary = null;

        /// <summary>
        /// Entry point of the callback. It resolves the job, logs it, dispatches by product, and
        /// turns every exception into logging, an email and a trash upload instead of rethrowing.
        /// </summary>
        public void  AutoPostCallBack(string pstrGuid, bool pblnAutoPostSuccess, DataTable pdtblLogDetails, string pstrErrorMessage, byte[] pDataSource)
        {
            try
            {
                

                Logger.Debug("Entering AutoPostCallback - pstrGuid" + pstrGuid + ",AutoPostSuccess - " + pblnAutoPostSuccess + "ErrorMessage : " + pstrErrorMessage);
                serverRunnerGuid = pstrGuid;
                dataFileBinary = pDataSource;

                TimerJobQueueing lobjTimerJobQueueing = new TimerJobQueueing();

                // A null message becomes empty here. CallBackForTransaction reads its Length on
                // failure, and a null value would throw there.
                if (string.IsNullOrEmpty(pstrErrorMessage))
                { 
                    pstrErrorMessage = string.Empty; 
                }

                //retrieve details for the queuedJob row
                DataTable lDtblJobDetails = lobjTimerJobQueueing.GetJobDetailsFromServerRunnerGuid(pstrGuid);

                // Only the first matching row is used. If no row matches, the exception below
                // leaves mQueuedJobInfo null, so the catch block sends no email and
                // MoveFileToTrash has to rebuild the site URL from the request.
                if (lDtblJobDetails != null && lDtblJobDetails.Rows.Count > 0)
                {
                    Logger.Debug("job found with guid" + pstrGuid);

                    DataRow ldrowJobDetails = null;
                    ldrowJobDetails = lDtblJobDetails.Rows[0];
                   
                    //step 1 : Update tblQueedJobLog    
                    mQueuedJobLog = new QueuedJobLog();
                    mQueuedJobInfo = new QueuedJobInfo();
                    mQueuedJobInfo.Populate(ldrowJobDetails);

                    Logger.Debug("Queued Job Info Populated successfully.");
                }
                else
                {
                    throw new Exception(string.Format("No entry for the Queued job with guid  {0} could be found.", pstrGuid));
                }              
                
                //step 2 : call CallBacks as per ProductIds
                Logger.Debug("Product Id = " + mQueuedJobInfo.ProductId);


                // The log entry is written before the product callback runs. Its Operation text is
                // fixed, and any runner error travels in Message.
                mQueuedJobLog.FileName = mQueuedJobInfo.FileUrl;
                mQueuedJobLog.UserName = SPCommonFunctions.GetLoggedInUser(mQueuedJobInfo.SiteURL);
                mQueuedJobLog.SiteConfigID = mQueuedJobInfo.SiteConfigId;
                mQueuedJobLog.Message = (pstrErrorMessage == null) ? string.Empty : pstrErrorMessage ; 
                mQueuedJobLog.Operation = "Job completed successfully";
                // Stored in UTC.
                mQueuedJobLog.LastActivityTime = DateTime.Now.ToUniversalTime();
                mQueuedJobLog.TimerJobQueueingID = mQueuedJobInfo.TimerJobQueueingID;
                mQueuedJobLog.ProductId = mQueuedJobInfo.ProductId;
                mQueuedJobLog.CreatedBy = mQueuedJobInfo.CreatedBy;
                mQueuedJobLog.ReviewedBy = mQueuedJobInfo.ReviewedBy;

                mQueuedJobLog.Add();

                Logger.Debug("Queued Job log added successfully.");

                // Product ids other than Transaction and Query match no case, so nothing
                // product-specific runs, but the finally block still marks the job Completed.
                switch (mQueuedJobInfo.ProductId)
                {   
                    case (int)ProductId.Transaction:
                        CallBackForTransaction(pblnAutoPostSuccess, pdtblLogDetails, pstrErrorMessage, pDataSource, mQueuedJobInfo.SiteURL, mQueuedJobInfo.FileUrl, mQueuedJobInfo.Runner, mQueuedJobInfo.OutOfBoxWorkflow);
                        break;

                    case (int)ProductId.Query:
                        //Service Query
                        QueryScheduling lobjQueryScheduling = new QueryScheduling();
                        lobjQueryScheduling.CallBackForQuery(pblnAutoPostSuccess, pdtblLogDetails,
                            pstrErrorMessage, pDataSource, mQueuedJobInfo.FileUrl, mQueuedJobInfo.SiteURL, mQueuedJobInfo.Runner,mQueuedJobInfo.ResultFile);
                        break;

                }

            }
            catch (Exception lexcUdf)
            {
                Logger.Error("Error occured: ", lexcUdf);               
                // The email needs the site URL and recipients from the job info, so it is sent
                // only when that object exists. Spaces in the file URL are written as %20 in the
                // message.
                if (mQueuedJobInfo != null)
                {
                    string localizedCallbackError = string.Format(SPResources.GetLocalizedString(mQueuedJobInfo.SiteURL, Talberen.ralneDor.Localization.Resources.Talberen_Common.ResourceManager.BaseName , () => Talberen.ralneDor.Localization.Resources.Talberen_Common.Messages_IDM_ErrorOccuredWhileAutoPostCallback), mQueuedJobInfo.FileUrl.Replace(" ", "%20"));
                SPCommonFunctions.SendErrorEmail(mQueuedJobInfo.SiteURL, mQueuedJobInfo.EmailRecepientsIDS, localizedCallbackError, lexcUdf.Message, false);                    
                }
               
                // MoveFileToTrash catches and logs its own exceptions, so the callback returns
                // normally even when moving the file fails.
                MoveFileToTrash(lexcUdf.Message);

            }
            finally
            {
                // Completion does not depend on success. Once the job info exists, the row is
                // marked Completed whether or not an error occurred.
                if (mQueuedJobInfo != null)
                {
                    mQueuedJobInfo.StatusID = TimerJobStatus.Completed;
                    mQueuedJobInfo.Update();
                }
            }
        } // End of AutoPostCallBack

        /// <summary>
        /// Call back method for Transaction Product
        /// </summary>
        public void CallBackForTransaction(bool pblnAutoPostSuccess, DataTable pdtblLogDetails, string pstrTalberenServerError, byte[] pDataSource, string pstrSiteUrl, string pstrFileUrl, string pstrRunner,bool blnOutOfBoxWorkflow)
        {
            // Public, so it can be called without AutoPostCallBack. In that case the fields set
            // below are the only job details available; TimerJobQueueingID and the others stay at
            // their defaults.
            Logger.Debug("Entering...");

            if (mQueuedJobInfo == null)
            {
                mQueuedJobInfo = new QueuedJobInfo();
                mQueuedJobInfo.SiteURL = pstrSiteUrl;
                mQueuedJobInfo.FileUrl = pstrFileUrl;
                mQueuedJobInfo.Runner = pstrRunner;
                mQueuedJobInfo.OutOfBoxWorkflow = blnOutOfBoxWorkflow;
            }  
            
            string strTitle = string.Empty;
            string strErrMsg = string.Empty;            

            // Chooses the path. An existing file's item is updated in place; otherwise the
            // returned data is stored as a new file in the completed library and marked "Dead
            // Letter Queue".
            bool blnSourceFileExists = SPCommonFunctions.CheckFileExistsOnSiteWithoutException(pstrSiteUrl, pstrFileUrl);
            Logger.Debug("File " + pstrFileUrl + "exists on site: " + pstrSiteUrl + " == " + blnSourceFileExists);
            if (blnSourceFileExists)
            {
                Logger.Debug("Getting SPListItem");
                spListItem = SPCommonFunctions.GetSPListItem(pstrSiteUrl, pstrFileUrl);
            }
            else
            {
                //Upload the data file in DLQ
                Logger.Debug("Uploading file as DLQ." );

                //Check whether the document library exists on the site.
                string lstrCompletedDocLibId = string.Empty;
                // The library id comes back through the ref argument. An empty path sends the data
                // to Trash via CompletedDocLibError, and execution then continues to the upload
                // call.
                string strLibraryPath = ShuttleServices.GenerateCompletedURL(mQueuedJobInfo.SiteURL, ref lstrCompletedDocLibId);
                if (string.IsNullOrEmpty(strLibraryPath))
                {
                    CompletedDocLibError(lstrCompletedDocLibId);
                }

                // The upload assigns spListItem to the new file's item, and the status written
                // next depends on that assignment.
                UploadDLQFileAfterCallBack(pDataSource,strLibraryPath);

                spListItem["Status"] = "Dead Letter Queue";
                Logger.Debug("File uploaded successfully.");
            }
                      

            //Step 1 :
            if (pblnAutoPostSuccess)
            {
                // Log rows are written only on success. EditLogDataSet reads spListItem, which
                // both branches above have already set.
                WriteTransactionLog(pdtblLogDetails);
            }
            else if (!pblnAutoPostSuccess)
            {                
                // Caps the error text at 200 characters; a 350-character message keeps only its
                // first 200. The result is appended to DataPostStatus further down.
                strErrMsg = pstrTalberenServerError.Length > 200 ? pstrTalberenServerError.Substring(0, 200) : pstrTalberenServerError;
            }


            //Step 2: opt 1 
            if (pDataSource != null && blnSourceFileExists)
            {
                Logger.Debug("Uploading file after getting it from AutoPostReturn");
                // The title is captured before the file content is replaced, so it can be written
                // back onto the re-fetched item later.
                strTitle = spListItem["Title"].ToString();
                UploadFileAfterRun(pDataSource);
                // Re-fetched after the checkout, save and check-in so that the fields set below go
                // to the item as it stands now.
                spListItem = SPCommonFunctions.GetSPListItem(pstrSiteUrl, pstrFileUrl);

            }
            else if (pDataSource == null)
            {
                // A null data source ends the method with a localized exception. When the call
                // came from AutoPostCallBack, its catch block handles it.
                throw new Exception(SPResources.GetLocalizedString<string>(pstrSiteUrl, Talberen.ralneDor.Localization.Resources.Talberen_Common.ResourceManager.BaseName, () => Talberen.ralneDor.Localization.Resources.Talberen_Common.Autopost_IDM_DataSourceNull));
            }           


            //Step 4
            if (pdtblLogDetails != null && pdtblLogDetails.Rows.Count > 0)
            {
                // Sums both columns over all rows. For example, rows with RecordsUploaded 10 and 5
                // and RunErrors 2 and 0 give 15 total, 2 errors and 13 successful. Values that do
                // not parse as integers throw.
                for (int i = 0; i < pdtblLogDetails.Rows.Count; i++)
                {
                    totalNumberOfRows = totalNumberOfRows + Convert.ToInt32(pdtblLogDetails.Rows[i]["RecordsUploaded"].ToString());
                    errorNumberOfRows = errorNumberOfRows + Convert.ToInt32(pdtblLogDetails.Rows[i]["RunErrors"].ToString());
                }
                int intTotalSuccessRows = totalNumberOfRows - errorNumberOfRows;
                spListItem["TotalRows"] = totalNumberOfRows;
                spListItem["ErrorRows"] = errorNumberOfRows;
                Logger.Debug("totalNumberOfRows : " + totalNumberOfRows + "errorNumberOfRows : " + errorNumberOfRows + "intTotalSuccessRows : " + intTotalSuccessRows);                

                //Step 5                
                if (blnSourceFileExists)
                {
                    // Only an existing source file gets a status here, and errors win over
                    // success. A dead-letter item keeps "Dead Letter Queue", and a failed run is
                    // handled by the failure branch below.
                    if (errorNumberOfRows > 0)
                    {
                        Logger.Debug("Status : Errors while posting.");
                        spListItem["Status"] = "Error(s) returned from SAP while posting";
                    }
                    else if (pblnAutoPostSuccess)
                    {
                        Logger.Debug("Status : Completed.");
                        spListItem["Status"] = "Completed";
                    }
                }
            }
            else
            {
                // With no log rows, a successful run writes the current totals, which are 0 on a
                // fresh instance.
                if (pblnAutoPostSuccess)
                {
                    spListItem["Status"] = "Completed";
                    spListItem["TotalRows"] = totalNumberOfRows;
                    spListItem["ErrorRows"] = errorNumberOfRows;
                }
            }            

            // The failure branch also overwrites Status, replacing any status set above.
            if (pblnAutoPostSuccess)
            {
                spListItem["DataPostStatus"] = SPResources.GetLocalizedString<string>(spListItem.Web, Talberen.ralneDor.Localization.Resources.Talberen_Common.ResourceManager.BaseName, () => Talberen.ralneDor.Localization.Resources.Talberen_Common.IDM_Success);
            }
            else
            {                
                spListItem["DataPostStatus"] = SPResources.GetLocalizedString<string>(spListItem.Web, Talberen.ralneDor.Localization.Resources.Talberen_Common.ResourceManager.BaseName, () => Talberen.ralneDor.Localization.Resources.Talberen_Common.IDM_Failure) + strErrMsg;
                spListItem["Status"] = "Talberen SERVER error";
            }

            // strTitle is filled only when the source file existed, so a dead-letter item gets an
            // empty title.
            spListItem["Title"] = strTitle;
            string fileSite = CommonFunctions.CombineUrl(spListItem.Web.Url,spListItem.Url);
            // The workflow check uses the item's full URL. While a workflow runs, the item is
            // saved only after waiting the configured FileUploadSleepMilliSec, with unsafe updates
            // enabled on its web. A missing setting throws.
            if (SPCommonFunctions.CheckIfWorkflowInProgress(fileSite,mQueuedJobInfo.SiteURL))
            {
                //If Workflow in progress then Update in non-elevated mode
                spListItem.Web.AllowUnsafeUpdates = true;

                int intFileUploadSleepMilliSec = Convert.ToInt32(Configuration.ConfigurationSettings.AppSettings["FileUploadSleepMilliSec"].ToString());
                System.Threading.Thread.Sleep(intFileUploadSleepMilliSec);

                spListItem.SystemUpdate(false);
                spListItem.Web.AllowUnsafeUpdates = false;
            }
            else
            {
                //If no workflow is in progress then update in elevated mode.
                spListItem.SystemUpdate(false,true);
            }            

            // The review task is completed only for the original file, never for a dead-letter
            // upload.
            if (blnSourceFileExists)
            {
                AutoPost lobjAutoPost = new AutoPost();
                lobjAutoPost.SPDataReviewRunTaskComplete(pstrSiteUrl, mQueuedJobInfo.FileUrl,mQueuedJobInfo.OutOfBoxWorkflow);
            }

        } // End of CallBackForTransaction

        #region "Private methods"          

        /// <summary>
        /// Method to retrieve the site url from request context
        /// </summary>
        /// <returns></returns>
        private string GetSiteUrlFromHttpContext()
        {
            // Needs an active HTTP request. It keeps the part of the absolute URL before the web
            // service path, does the same for the raw URL, and joins the two. If the path is
            // absent, IndexOf returns -1 and Substring throws.
            string lstrCurrentUrl = HttpContext.Current.Request.Url.AbsoluteUri;
            string lstrrelativeUrl = HttpContext.Current.Request.RawUrl;

            string lstrSiteCompleteUrl = string.Empty;
            string lstrRelativeSiteUrl = string.Empty;
            string lstrTotalUrl = string.Empty;

            lstrSiteCompleteUrl = lstrCurrentUrl.Substring(0, lstrCurrentUrl.IndexOf("/_vti_bin/Talberen.ralneDor/WSAutoPost.asmx", StringComparison.InvariantCultureIgnoreCase));

            if (!string.IsNullOrEmpty(lstrrelativeUrl))
            {
                lstrRelativeSiteUrl = lstrrelativeUrl.Substring(0, lstrrelativeUrl.IndexOf("/_vti_bin/Talberen.ralneDor/WSAutoPost.asmx", StringComparison.InvariantCultureIgnoreCase));
            }

            lstrTotalUrl = CommonFunctions.CombineUrl(lstrSiteCompleteUrl, lstrRelativeSiteUrl);           

            return lstrTotalUrl;

        }


        /// <summary>
        /// Moves the SR attachment to ZenteVex Trash document library.
        /// </summary>
        private void MoveFileToTrash(string pstrError)
        {
            try
            {
                Logger.Debug("Entering...");

                // Runs when the job row was never loaded. The site comes from the current request,
                // and the file name is the run guid plus ".xls", which also becomes the base of
                // the trash file name.
                if (mQueuedJobInfo == null)
                {
                    Logger.Debug("QueuedJobInfo Object null." );
                    mQueuedJobInfo = new QueuedJobInfo();
                    mQueuedJobInfo.SiteURL = GetSiteUrlFromHttpContext();
                    mQueuedJobInfo.FileUrl = serverRunnerGuid + ".xls";
                    Logger.Debug("Sie url " + mQueuedJobInfo.SiteURL + "File url " + mQueuedJobInfo.FileUrl);
                }


                string strSVTrashDocumentLib = CommonFunctions.CombineUrl(mQueuedJobInfo.SiteURL, "Trash");

                Logger.Debug("Trash document libraray " + strSVTrashDocumentLib);

                //Check whether trash doc lib exists on the site
                if (SPCommonFunctions.CheckListExistsOnSite(mQueuedJobInfo.SiteURL, "Trash"))
                {
                    Logger.Debug("Trash document libraray exists on site.");
                    //Upload on the Site Specific Trash.
                    UploadDLQFileAfterCallBack(dataFileBinary,strSVTrashDocumentLib);

                    spListItem["Status"] = "Error Occurred";
                    spListItem["ApprovalError"] = pstrError;
                    spListItem.SystemUpdate(false);
                }
                else
                {
                    Logger.Error("Trash Document library doesnot exist on site : " + mQueuedJobInfo.SiteURL);
                }
                
                Logger.Debug("Exiting...");
            }
            catch (Exception lexcMv)
            {
                Logger.Error("An error has occured while moving file to trash :" , lexcMv);
            }

        }

        /// <summary>
        /// To notify zentevex workflow on AutoPost Completion
        /// </summary>
        private void NotifyZentevexWorkflow()
        {
            try
            {
                // The job info is XML whose first table holds key/value rows. The "WorkFlowID" and
                // "ZenteVexNotifyUrl" keys must exist, or ToString on a missing entry throws. The
                // workflow id and queue id are sent as the wfid and apid query values.
                DataSet lobjDataSet = CommonFunctions.XmlString2DataSet(mQueuedJobInfo.JobInfo);

                if (lobjDataSet != null)
                {
                    if (lobjDataSet.Tables.Count > 0)
                    {
                        Hashtable lobjHashTable = CommonFunctions.GetHashTableFromKeyPairDatatable(lobjDataSet.Tables[0]);
                        long lngWorkFlowId = Convert.ToInt64(lobjHashTable["WorkFlowID"].ToString());
                        string lstrZenteVexNotifyUrl = lobjHashTable["ZenteVexNotifyUrl"].ToString();
                        lstrZenteVexNotifyUrl = lstrZenteVexNotifyUrl + "?wfid=" + lngWorkFlowId + "&apid= " + mQueuedJobInfo.TimerJobQueueingID;

                        System.Net.WebRequest webReq = System.Net.WebRequest.Create(lstrZenteVexNotifyUrl);
                        webReq.Credentials = System.Net.CredentialCache.DefaultCredentials;
                        System.Net.HttpWebResponse webResp = (System.Net.HttpWebResponse)webReq.GetResponse();

                    }
                }

            }
            catch (Exception lexcZenteVex)
            {
                // Logged and rethrown, so the caller decides how a failed notification is handled.
                Logger.Error("Error occured: while notifying zentevex workflow" , lexcZenteVex);
                throw lexcZenteVex;
            }

        }


        /// <summary>
        /// Upload file after callBack
        /// </summary>
        /// <param name="pDataSource"></param>
        ///
        private bool UploadFileAfterRun(byte[] pDataSource)
        {

            Logger.Debug("Upload file after run Started");
            // Filled inside the elevated delegate and read after it returns, once the elevated
            // objects are disposed.
            Hashtable hstableMetaInfo = new Hashtable();
                SPSecurity.RunWithElevatedPrivileges(delegate() {

                    using (SPSite currentSite = new SPSite(mQueuedJobInfo.SiteURL))
                {
                    using (SPWeb currentWeb = currentSite.OpenWeb())
                    {
                        byte[] dataFileBinary = pDataSource;
                        string fileUrl = mQueuedJobInfo.FileUrl;

                        currentWeb.AllowUnsafeUpdates = true;

                        SPListItem itemSource = currentWeb.GetListItem(fileUrl);
                        
                       

                        // Only when the CentralSPVersion setting starts with "12" are the
                        // non-empty values of writable fields saved, keyed by field object.
                        // UpdateMetaDataAfterUpload writes them back after the content is
                        // replaced.
                        if(Configuration.ConfigurationSettings.AppSettings["CentralSPVersion"].ToString().StartsWith("12"))
                        {
                            SPFieldCollection itemFields = itemSource.Fields;

                            object metadataFieldValue = null;
                            foreach (SPField internalFieldName in itemFields)
                            {                               
                                if(internalFieldName.ReadOnlyField == false)
                                {
                                   if(itemSource[internalFieldName.InternalName] != null)
                                    {
                                        if (!string.IsNullOrEmpty(itemSource[internalFieldName.InternalName].ToString()))
                                        {
                                            metadataFieldValue = null;
                                            metadataFieldValue = itemSource[internalFieldName.InternalName];
                                            hstableMetaInfo.Add(internalFieldName, metadataFieldValue);
                                        }
                                    }                           

                                }
                                }
                            }
                        

                        // add delay at code for updating metadata
                        int intFileUploadSleepMilliSec = Convert.ToInt32(Configuration.ConfigurationSettings.AppSettings["FileUploadSleepMilliSec"].ToString());

                        // The order is check out, wait, save content, update, wait, and then check
                        // in if still checked out. Both waits use the FileUploadSleepMilliSec
                        // setting.
                        itemSource.File.CheckOut();

                        System.Threading.Thread.Sleep(intFileUploadSleepMilliSec);

                        itemSource.File.SaveBinary(dataFileBinary); 
                        itemSource.File.Update(); 

                        System.Threading.Thread.Sleep(intFileUploadSleepMilliSec);

                        // Checked in only if still checked out, so a file already checked in is
                        // left as it is.
                        if (SPCommonFunctions.IsFileCheckedOut(itemSource.File))
                        {
                            itemSource.File.CheckIn("Auto Post check in",SPCheckinType.MajorCheckIn);
                        }                        

                    currentWeb.AllowUnsafeUpdates = false;

                    }
                }

                });


                

            

            Logger.Debug("Upload file after run Completed");

            // Runs outside the elevated block, under the same version condition as the capture, so
            // the table is empty whenever this is skipped.
            if (Configuration.ConfigurationSettings.AppSettings["CentralSPVersion"].ToString().StartsWith("12"))
            {
                UpdateMetaDataAfterUpload(mQueuedJobInfo.SiteURL, mQueuedJobInfo.FileUrl, hstableMetaInfo);
            }

            // Always returns true; failures surface only as exceptions.
            return true;
        } // End of UploadFileAfterRun

        /// <summary>
        /// Update Metadata after uploading
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="pstrFileURL"></param>
        /// <param name="hstblMetaInfo"></param>
        private void UpdateMetaDataAfterUpload(string pstrSiteURL, string pstrFileURL, Hashtable hstblMetaInfo)
        {


            Logger.Debug("Update MetaData After Upload Started");

            SPWeb objSPWeb = null;

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite objSPSite = new SPSite(pstrSiteURL))
                {
                    using (SPWeb loSPWeb = objSPSite.OpenWeb())
                    {
                        objSPWeb = loSPWeb;
                        // Replaces the shared spListItem with an item from this elevated web.
                        // CallBackForTransaction re-fetches the item after this returns.
                        spListItem = loSPWeb.GetListItem(pstrFileURL);

                        // The web and item are used before the using blocks dispose them.
                        objSPWeb.AllowUnsafeUpdates = true;

                        string strFieldTitle = string.Empty;

                        //Apply the Metadata
                        IDictionaryEnumerator enu = hstblMetaInfo.GetEnumerator();

                        // Only keys that match a field on the item are copied; the others are
                        // ignored.
                        while (enu.MoveNext())
                        {
                            if (spListItem.Fields.ContainsField(enu.Key.ToString()))
                            {
                                spListItem[enu.Key.ToString()] = enu.Value;
                            }
                        }

                        // Saved through the single-argument overload while a workflow is in
                        // progress, and through the two-argument overload otherwise, the same
                        // split used in CallBackForTransaction.
                        if (SPCommonFunctions.CheckIfWorkflowInProgress(pstrFileURL, pstrSiteURL))
                        {
                            spListItem.SystemUpdate(false);
                        }
                        else
                        {
                            spListItem.SystemUpdate(false,true);
                        }

                        objSPWeb.AllowUnsafeUpdates = false;
                    }
                }
            });

            Logger.Debug("Update MetaData After Upload Completed");

        } // End of UpdateMetaDataAfterUpload

        /// <summary>
        /// Upload DLQ file after callback
        /// </summary>
        /// <param name="pDataSource"></param>
        /// <param name="strLibraryPath"></param>
        private bool UploadDLQFileAfterCallBack(byte[] pDataSource, string strLibraryPath)
        {
            Logger.Debug("Entering...");

            Logger.Debug("DLQ file uplaod Started");
            Hashtable hstableMetaInfo = new Hashtable();
            
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite currentSite = new SPSite(mQueuedJobInfo.SiteURL))
                {
                    using (SPWeb currentWeb = currentSite.OpenWeb())
                    {
                        // This local hides the dataFileBinary field, so the parameter is what gets
                        // uploaded.
                        byte[] dataFileBinary = pDataSource;

                        // A tick-count prefix plus "_" makes the name unique, and ".qsq" becomes
                        // ".xlsx". For example, "Orders.qsq" becomes "<ticks>_Orders.xlsx", while
                        // other extensions are kept.
                        string lstrFileName = DateTime.Now.Ticks.ToString() + "_" + Path.GetFileName(mQueuedJobInfo.FileUrl);

                        string lstrExt = Path.GetExtension(lstrFileName);
                        if (lstrExt.Equals(".qsq",StringComparison.InvariantCultureIgnoreCase))
                        {
                            lstrFileName = Path.ChangeExtension(lstrFileName, ".xlsx");
                        }                        
                        
                        string fileUrl = CommonFunctions.CombineUrl(strLibraryPath, lstrFileName);

                      

                        currentWeb.AllowUnsafeUpdates = true;
                        // Adds the file at the combined library URL and checks it in when the
                        // library leaves it checked out. The item fetched next becomes spListItem.
                        SPFile file = currentWeb.Files.Add(fileUrl, dataFileBinary);
                        if (SPCommonFunctions.IsFileCheckedOut(file))
                        {
                            file.CheckIn("Auto Post",SPCheckinType.MajorCheckIn);
                        }                       
                        
                                              
                        currentWeb.AllowUnsafeUpdates = false;

                        Logger.Debug("File uploaded successfully with name : " + fileUrl);
                        // Retrieve the List item from the url because we need to update the metadata.
                        spListItem = SPCommonFunctions.GetSPListItem(mQueuedJobInfo.SiteURL, fileUrl);

                    }
                }

            });            

            Logger.Debug("Upload file after run Completed");

            return true;
        } // End of UploadDLQFileAfterCallBack

        private void CompletedDocLibError(string pstrCompletedDocLibId)
        {
            try
            {
                // MoveFileToTrash already catches its own errors, so this catch handles failures
                // in logging or resource lookup and rethrows them.
                Logger.Error(string.Format("Completed Document library witih id {0} not found on site {1}",pstrCompletedDocLibId,mQueuedJobInfo.SiteURL));
                MoveFileToTrash(SPResources.GetLocalizedString<string>(mQueuedJobInfo.SiteURL, Talberen.ralneDor.Localization.Resources.Talberen_Common.ResourceManager.BaseName, () => Talberen.ralneDor.Localization.Resources.Talberen_Common.Autopost_IDM_CompletedDocLibNotFound));
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: " , ex);
                throw ex;
            }
        }

        /// <summary>
        /// Writes to log
        /// </summary>
        /// <param name="pdtblLogDetails"></param>
        private void WriteTransactionLog(DataTable pdtblLogDetails)
        {
            Logger.Debug("Updating ROIDetails");
            if (pdtblLogDetails != null)
            {
                if (pdtblLogDetails.Rows.Count > 0)
                {
                    // The columns must be added before the table goes to WriteLog. The first
                    // element of the returned list is converted to bool, and an empty list would
                    // throw.
                    EditLogDataSet(pdtblLogDetails);
                    ArrayList lobjAL = ShuttleServices.WriteLog(pdtblLogDetails);
                    bool lblnLogSuccess = Convert.ToBoolean(lobjAL[0]);

                    Logger.Debug("Log updated successfully.");
                }
            }
        } // End of WriteTransactionLog

        /// <summary>
        /// Edits LogDataSet
        /// </summary>
        /// <param name="dtbLog"></param>
        private void EditLogDataSet(DataTable dtbLog)
        {
            Logger.Debug("Entering...");

            // Adds three columns, so calling this twice on one table throws because the names
            // already exist. The table must already have TxrTitle and DATAFILE columns.
            dtbLog.Columns.Add("SiteUrl");
            dtbLog.Columns.Add("PID");
            dtbLog.Columns.Add("ShuttleUserName");
            string strShuttleUserName = mQueuedJobInfo.Runner;

            for (int i = 0; i < dtbLog.Rows.Count; i++)
            {
                dtbLog.Rows[i]["SiteUrl"] = mQueuedJobInfo.SiteURL;
                dtbLog.Rows[i]["PID"] = 1002.ToString();
                dtbLog.Rows[i]["ShuttleUserName"] = strShuttleUserName;


                string lstrReceipeSPPath = string.Empty;
                // The path comes from ShuttleFilePath. When it contains the "MultiplralneDorFile"
                // marker, the path is replaced by that item's "MetaInfo FilePath" value.
                if (spListItem["ShuttleFilePath"] != null)
                {
                    lstrReceipeSPPath = spListItem["ShuttleFilePath"].ToString();

                    //As MetaInfoFilepath is added after sending email, we have to get it from the list item again.
                    if (lstrReceipeSPPath.Contains("MultiplralneDorFile"))
                    {
                        ArrayList alFields = new ArrayList(); alFields.Add("MetaInfo FilePath");
                        Hashtable hs = SPCommonFunctions.GetListItemMetaInfo(mQueuedJobInfo.SiteURL, lstrReceipeSPPath, alFields);
                        lstrReceipeSPPath = hs["MetaInfo FilePath"].ToString();
                    }
                }

                // Appends the path to the existing title. For example, "Run A" with path
                // "/lib/x.xlsx" gives "Run A- /lib/x.xlsx", and an empty path leaves "Run A- ".
                dtbLog.Rows[i]["TxrTitle"] = dtbLog.Rows[i]["TxrTitle"] + "- " + lstrReceipeSPPath;

                dtbLog.Rows[i]["DATAFILE"] = mQueuedJobInfo.FileUrl;

            }
                Logger.Debug("Exiting...");

        } // End of EditLogDataSet

        #endregion  "Private methods"
    }
}
