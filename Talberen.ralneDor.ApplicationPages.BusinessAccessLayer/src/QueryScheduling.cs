/*
 * Schedules query files and handles what comes back from their runs. AddJobInDB puts a query into
 * the timer-job queue in one of three ways: to run now, to run later once the policy service
 * allows it, or to recur on a cron schedule whose next UTC time SetNextExecutionTime works out
 * with Quartz. CallServerRunnerForQuery packs the query file (or every file named by a link file),
 * template bytes, input files, credentials and authorization fields into one request and starts
 * the run, receiving a guid. CheckQueryRun polls the service with that guid and hands finished
 * runs to CallBackForQuery, which writes the log rows, uploads the returned data file and mails
 * the runner. The class has no fields, so calls share state only through SharePoint items, the
 * queue and the log table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using System.Threading;
using System.Xml;
using Talberen.ralneDor.Logging;
using System.ServiceModel;
using Quartz;


using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WebPartPages;

using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;

using System.ServiceModel.Configuration;
using Talberen.Server.ClientTools.WcfProxies;
using System.ServiceModel.Description;
using Talberen.ralneDor.Localization;
using Talberen.Server.ClientTools.WcfProxies.QueryServiceReference;
using System.Collections.ObjectModel;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    #region Class QueryScheduling
    /// <summary>
    /// Stateless: each public method builds its own proxies, SharePoint lookups and data-access
    /// objects, so nothing carries over from one call to the next.
    /// </summary>
    public class QueryScheduling
    {
        #region Public Methods
        
        /// <summary>
        /// This function adds a query job in database. This function is called by query WS which contacts Query Server.
        /// For a recurring job the next execution time is calculated; for a run later job the policy is checked first
        /// and the job is added only when the policy allows it.
        /// </summary>
        /// <param name="pstrFileName">pstrFileName</param>
        /// <param name="pstrSiteUrl">pstrSiteUrl</param>
        /// <param name="dtNextRunTime">dtNextRunTime</param>
        /// <param name="pstrUserName">pstrUserName</param>
        /// <param name="pstrCronString">pstrCronString</param>
        /// <param name="pstrSAPServer">pstrSAPServer</param>
        /// <param name="intTriggerType">intTriggerType</param>
        /// <param name="pstrJobInfo">pstrJobInfo</param>
        /// <param name="pstrUtcOffSet">pstrUtcOffSet</param>
        /// <returns>returns true if the job was added</returns>
        public bool AddJobInDB(string pstrFileName, string pstrSiteUrl, DateTime dtNextRunTime, string pstrUserName, string pstrCronString, string pstrSAPServer, int intTriggerType, string pstrJobInfo, string pstrUtcOffSet)
        {
            Logger.Debug("Entering...");

            // Stays true for recurring jobs, which skip the policy check; only the run-later
            // branch can turn it false and so keep the job out of the queue.
            bool blnAllowQuery = true;
            Guid gWebApplicationId = SPCommonFunctions.GetWebApplicationId(pstrSiteUrl);
            
            string sSAPServer = pstrSAPServer;
            // The system id is the text from two characters after the first ':' up to the first
            // '-', and the client is everything after that '-'. For "X: ABC-100", ':' is at 1, so
            // the id starts at 3; '-' is at 6, giving id "ABC" and client "100". A string with no
            // '-' gives a negative length, and Substring throws before anything is queued.
            int SystemBeginIndex = sSAPServer.IndexOf(":") + 2;
            int SystemLastIndex = sSAPServer.IndexOf("-");
            string strSystemID = sSAPServer.Substring(SystemBeginIndex, SystemLastIndex - SystemBeginIndex);
            string strClient = sSAPServer.Substring(SystemLastIndex + 1);

            SPListItem file = null;

            Logger.Debug("strSystemID : " + strSystemID + "strClient : " + strClient);

              // The item is loaded before the branch because the run-later policy check reads its
              // usage level and tables, and the queue entry stores the item as well.
              file = SPCommonFunctions.GetSPListItem(pstrSiteUrl, pstrFileName);
            
            DateTime dtTime = dtNextRunTime;

            // A positive trigger type marks a recurring job: its run time comes from the cron
            // string and the caller's UTC offset, and no policy check is made. Zero or a negative
            // value means run later at the given time, which must first pass the policy service.
            if (intTriggerType > 0)
            {
                dtTime = SetNextExecutionTime(dtNextRunTime, pstrCronString, pstrUtcOffSet);
            }
            else
            {
                blnAllowQuery = CheckPolicyForRunLater(pstrSiteUrl, pstrUserName, strSystemID, strClient, dtNextRunTime, file);
            }

            // Only the file-name part goes into the queue entry, e.g. "Reports/q1.xml" gives
            // "q1.xml".
            string strName = Path.GetFileName(pstrFileName);
            if (blnAllowQuery)
            {
                TimerJob objTimerJob = new TimerJob();
                // The same computed time fills both time slots of the entry. The cron string, the
                // parsed system id and client, the trigger type and a job-info XML are stored with
                // it; the XML carries pstrJobInfo under SQLXmlString together with the offset.
                objTimerJob.AddUpdateJobToQueue(pstrSiteUrl, pstrFileName, strName, file, 0, dtTime, new Guid(), TimerJobStatus.InQueue, dtTime, gWebApplicationId, SPResources.GetPropertyName (()=>Resources.Talberen_Common._TimerJobType_IDS_RunLaterServer__), pstrUserName, pstrUserName, string.Empty, true, DateTime.Now, pstrCronString, strSystemID, strClient, 1003, intTriggerType, GetJobInfoString(pstrJobInfo, pstrUtcOffSet));
            }    
            Logger.Debug("Exiting...");
            // False tells the caller that the policy refused the run-later job and nothing was
            // queued.
            return blnAllowQuery;
        }

        /// <summary>
        /// This function adds a job in the QueryJobQueue
        /// </summary>
        /// <param name="pstrFileName">pstrFileName</param>
        /// <param name="pstrSiteUrl">pstrSiteUrl</param>
        /// <param name="pstrUserName">pstrUserName</param>
        /// <param name="strSystemID">strSystemID</param>
        /// <param name="strClient">strClient</param>
        public int AddJobInDB(string pstrFileName, string pstrSiteUrl, string pstrUserName, string strSystemID, string strClient)
        {
            Logger.Debug("Entering...");

            // Throws a localized exception for the first empty argument or for an unknown site;
            // nothing below runs in that case.
            ValidateQueryParameters(pstrSiteUrl, pstrFileName, strSystemID, strClient, pstrUserName);
            
            Guid gWebApplicationId = SPCommonFunctions.GetWebApplicationId(pstrSiteUrl);
            // The offset is the server's current local offset as formatted by TimeSpan.ToString,
            // e.g. "01:00:00" or "-05:00:00", the same form TimeSpan.Parse accepts in
            // SetNextExecutionTime.
            string utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).ToString();
            
            SPListItem file = null;
            file = SPCommonFunctions.GetSPListItem(pstrSiteUrl, pstrFileName);
            string strName = Path.GetFileName(pstrFileName);

            TimerJob objTimerJob = new TimerJob();
            // Queued for immediate execution: both time slots are UtcNow, the cron string is empty
            // and the trigger type is 0, so neither a policy check nor a cron calculation applies.
            // The queue id returned by the data layer goes back to the caller.
            int intQueueID = objTimerJob.AddUpdateJobToQueue(pstrSiteUrl, pstrFileName, strName, file, 0, DateTime.UtcNow, new Guid(), TimerJobStatus.InQueue, DateTime.UtcNow, gWebApplicationId, SPResources.GetPropertyName (()=>Resources.Talberen_Common._TimerJobType_IDS_RunLaterServer__), pstrUserName, pstrUserName, string.Empty, true, DateTime.Now, string.Empty, strSystemID, strClient, 1003, 0, GetJobInfoString(string.Empty, utcOffset));
   
            Logger.Debug("Exiting...");

            return intQueueID;
        }
        
        /// <summary>
        /// Finishes a run. It reads the destination, usage level and template flag from the query
        /// file and logs every result row. On success it uploads the data file, but only when
        /// records came back and bytes were sent, and then mails the runner; on failure it mails
        /// the error. WriteQueryLog may replace pstrResultFileName before the upload and the mail
        /// use it.
        /// </summary>
        public void CallBackForQuery(bool pblnAutoPostSuccess, DataTable pdtblLogDetails, string pstrErrorMessage, byte[] pDataSource, string pstrQueryFileUrl, string pstrSiteUrl, string pstrUserName, string pstrResultFileName)
        {
            Logger.Debug("Entering...");

            Logger.Debug(
                "Parameters: pblnAutoPostSuccess is " + pblnAutoPostSuccess + 
                "pstrErrorMessage + " + pstrErrorMessage +
                "pstrQueryFileUrl is " + pstrQueryFileUrl +
                "pstrUserName " + pstrUserName +
                "pstrResultFileName " + pstrResultFileName);

            string strSystemUsageLevel = string.Empty;
            SPListItem objSPListItem = null;
            string strStatus = string.Empty;
            string strErrorMessage = string.Empty;
            string pstrQueryStatus = string.Empty;
            // Defaults used when the query file is missing or lacks these fields: destination
            // Excel and no template.
            string pstrDestinationType = "Excel";
            bool pblnHasTemplate = false;

            // Total of NumberOfRecords over all rows; it decides whether the data file is uploaded
            // and is the count shown in the success mail.
            int NumberofRecords = 0;

            Logger.Debug("QUERY Status : " + pstrQueryStatus + "strSystemUsageLevel : " + strSystemUsageLevel);

            //check if the query file itself exist in dead letter queue or not
            if (!SPCommonFunctions.CheckFileExistsOnSiteWithoutException(pstrSiteUrl, pstrQueryFileUrl))
            {
                strStatus = "Dead Letter Queue";
            }
            else
            {

                objSPListItem = SPCommonFunctions.GetSPListItem(pstrSiteUrl, pstrQueryFileUrl);
                //get the datasource name from the query file 
                if (objSPListItem.Fields.ContainsField("DataSourceName"))
                {
                    // DataSourceName is taken from the item the caller named, before any redirect
                    // below.
                    pstrDestinationType = (objSPListItem["DataSourceName"] != null) ? objSPListItem["DataSourceName"].ToString() : pstrDestinationType;
                }
                // get the result file from multiplequery doc if any
                if (objSPListItem["ContentType"].ToString().Equals("MultipleQueryDoc", StringComparison.InvariantCultureIgnoreCase))
                {
                    string strMetaInfoKey = SPResources.GetLocalizedString(objSPListItem.Web, Resources.Talberen_Common.ResourceManager.BaseName, ()=>Resources.Talberen_Common.MetaInfoFilePath);
                    var pstrQueryFile = objSPListItem[strMetaInfoKey].ToString();
                    objSPListItem = SPCommonFunctions.GetSPListItem(pstrSiteUrl, pstrQueryFile);
                }

                if (objSPListItem.Fields.ContainsField("SystemUsageLevel"))
                {
                    strSystemUsageLevel = (objSPListItem["SystemUsageLevel"] != null) ? objSPListItem["SystemUsageLevel"].ToString() : strSystemUsageLevel;
                }

                if (objSPListItem.Fields.ContainsField("QueryTemplatePath"))
                {
                    // True only when the field holds a non-empty value; it selects the template
                    // variant of the mails.
                    pblnHasTemplate = (objSPListItem["QueryTemplatePath"] != null) ? (!string.IsNullOrEmpty(objSPListItem["QueryTemplatePath"].ToString())) : pblnHasTemplate;
                }

                // strStatus is the value the uploaded data file's Status field receives.
                if (pblnAutoPostSuccess)
                {
                    strStatus = "Completed";
                }
                else
                {
                    strStatus = "Talberen SERVER error";
                }
            }

            // Runs before the success/failure split, so log rows are written in both cases. It is
            // also where SQL and SharePoint List destinations replace the result file name with
            // the row's OutputFileName.
            WriteQueryLog(pdtblLogDetails, strSystemUsageLevel, ref pstrResultFileName, pstrUserName, pstrSiteUrl, pstrDestinationType);
            
            if (pblnAutoPostSuccess) //if auto post successful
            {
                if (pdtblLogDetails != null)
                {
                    // Execution times of all rows are summed; values that TimeSpan.TryParse
                    // rejects count as zero.
                    TimeSpan totalTimeToExcute = TimeSpan.Zero;
                    if(pdtblLogDetails.Columns.Contains ("NumberOfRecords"))
                    {
                        foreach (DataRow dr in pdtblLogDetails.Rows)
                        {
                            int recNum = 0;
                            TimeSpan timeOfExecute = TimeSpan.Zero;
                            if((dr.Table.Columns.Contains("TimeToExecute"))&& dr["TimeToExecute"]!=null)
                            {
                                if (TimeSpan.TryParse(dr["TimeToExecute"].ToString(), out timeOfExecute))
                                {
                                    totalTimeToExcute = totalTimeToExcute.Add(timeOfExecute);
                                }
                            }
                            // Unparsable counts become 0, and -1 (a row WriteQueryLog records as
                            // unattended) is skipped, so rows of 10, -1 and 5 give 15.
                            Int32.TryParse(dr["NumberOfRecords"].ToString(), out recNum);
                            if (recNum != -1) NumberofRecords += recNum;
                        
                        }

                        // The data file is uploaded only when records came back and bytes were
                        // sent; the success mail still goes out with a count of 0, and also when
                        // the NumberOfRecords column is absent.
                        if (NumberofRecords > 0)
                        {
                            if (pDataSource != null)
                            {
                                UploadAndUpdateQueryDataFile(pDataSource, pstrSiteUrl, pstrResultFileName, pstrUserName, pstrQueryFileUrl, strStatus);
                            }
                        }
                    }

                    // The run time in the mail is the current UTC time converted for the runner by
                    // GetUserDateTimeFromUTC.
                    SendQueryRunSuccessEmail(pstrSiteUrl, pstrQueryFileUrl, pstrResultFileName, pstrUserName, SPCommonFunctions.GetUserDateTimeFromUTC(DateTime.UtcNow, pstrSiteUrl, pstrUserName).ToString(), NumberofRecords.ToString(), pdtblLogDetails, pstrDestinationType, pblnHasTemplate, totalTimeToExcute);    
                }
                else
                {
                    Logger.Error("Data Table is null");
                    // Spaces are encoded as %20 so the url placed in the localized message carries
                    // no spaces.
                    pstrQueryFileUrl = pstrQueryFileUrl.Replace(" ", "%20");
                    throw new Exception(string.Format(SPResources.GetLocalizedString(pstrSiteUrl, Resources.Talberen_Common.ResourceManager.BaseName, ()=>Resources.Talberen_Common.Autopost_IDM_NoDataTableFound), pstrQueryFileUrl));
                }
            }
            else if (!pblnAutoPostSuccess)
                {
                    
                    Logger.Error("Talberen server Error : " + pstrErrorMessage);
                    strStatus = "Talberen SERVER error";
                    pstrQueryStatus = pstrErrorMessage;
                    strErrorMessage = pstrErrorMessage;
                    SendQueryRunFailEmail(pstrSiteUrl, pstrUserName, pstrQueryFileUrl, strErrorMessage, SPCommonFunctions.GetCurrentDateTimeForUser(pstrSiteUrl, pstrUserName).ToString(), pblnHasTemplate);
                    
                }
            Logger.Debug("Exiting...");
        }

        
        /// <summary>
        /// It queries whether the data has returned from talberen server or not
        /// </summary>
        /// <param name="strServerRunnerGuid">strServerRunnerGuid</param>
        /// <param name="pstrServerRunnerUrl">pstrServerRunnerUrl</param>
        /// <returns>a list holding the pending flag, the invalid guid flag and, unless the guid is invalid, the returned error</returns>
        public ArrayList CheckQueryRun(string pstrServerRunnerGuid, string pstrServerRunnerUrl, string pstrsiteUrl, string pstrFileUrl, string pstrRunner, string pstrResultFileName,DateTime dtExecutionTime)
        {
            // Positions in the returned list are fixed: [0] is the pending flag, [1] the
            // invalid-guid flag and [2] the error text. The invalid-guid return stops after [1].
            Logger.Debug("Started Check Query Run");

            bool blnPending = false;
            bool blnInValidGUID = false;
            ArrayList arlRetVal = new ArrayList();
            // A fresh proxy is built from the runner url on every poll.
            ServiceConfiguration svcConfig = new ServiceConfiguration(pstrServerRunnerUrl);
            QueryService objQueryService = new QueryService(svcConfig);
            Talberen.Server.ClientTools.WcfProxies.QueryServiceReference.QueryRunnerReturn objQueryRunnerReturn = new Talberen.Server.ClientTools.WcfProxies.QueryServiceReference.QueryRunnerReturn();
            // The call runs inside an elevated delegate and hands its result out through the
            // captured variable; exceptions thrown inside it reach the catch blocks below through
            // RunWithElevatedPrivileges.
            SPSecurity.CodeToRunElevated db = new SPSecurity.CodeToRunElevated(delegate()
            {
                objQueryRunnerReturn = objQueryService.CheckDataQueried(pstrServerRunnerGuid);
            });
            try
            {
                SPSecurity.RunWithElevatedPrivileges(db);
            }
            #region CatchBlocks
            catch (System.ServiceModel.FaultException<Talberen.Server.ClientTools.WcfProxies.QueryServiceReference.ServerFault> fault)
            {
                Logger.Error("Error occured: ", fault);
                Logger.Error("Error Code" + fault.Detail.ErrorCode);
                int intErrorCode = fault.Detail.ErrorCode;
                string strDetailedError = fault.Detail.DetailedError;
                string strFaultMessage = fault.Message;

                // Only error code 32 is answered, as pending with an invalid guid, so the caller
                // gets no error text. Every other code, including 11, 30 and 31, is rethrown to
                // the caller.
                switch (intErrorCode)
                {
                    case 11:
                        throw fault;
                    case 30:
                        throw fault;
                    case 32:
                        blnInValidGUID = true;
                        blnPending = true;
                        arlRetVal.Add(blnPending);
                        arlRetVal.Add(blnInValidGUID);
                        return arlRetVal;
                    case 31:
                        throw fault;
                    default:
                        throw fault;
                }
            }
            catch (CommunicationException cex)
            {
                Logger.Error("Communication exception error",cex);
                throw cex;
            }
            #endregion 
            // Stays empty when the server has not answered and the execution time has not yet
            // passed.
            string strReturnError = string.Empty;
            // No answer from the server is an error only once the scheduled execution time has
            // passed. Before that, the method returns not pending, valid guid and an empty error.
            if (objQueryRunnerReturn == null)   
            {
                if (DateTime.Compare(dtExecutionTime, DateTime.UtcNow) < 0)
                {
                    throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, ()=>Resources.Talberen_Common.Messages_IDM_NoInfoOnTalberenServer));
                }
            }
            else
            {
                // Error text precedence: a non-empty server message wins; otherwise "Status
                // Pending" for a pending run, else empty. A pending run without a message gives
                // "Status Pending", and a successful one gives "".
                strReturnError = string.IsNullOrEmpty(objQueryRunnerReturn.ErrorMessage) ? (objQueryRunnerReturn.StatusCode == StatusCodes.Pending ? "Status Pending" : string.Empty) : objQueryRunnerReturn.ErrorMessage;

                DataTable dtbROIResult = null;
                if (objQueryRunnerReturn.RoiData != null)
                {
                    // ROI rows arrive as an object array and are turned into the DataTable that
                    // CallBackForQuery logs and counts. It stays null when the server sent none,
                    // which makes a success callback throw.
                    dtbROIResult = CommonFunctions.GetDataTableFromCustomObjectArray(objQueryRunnerReturn.RoiData);
                }

                Logger.Debug("StatusCodes is " + objQueryRunnerReturn.StatusCode.ToString());

                // Finished runs are handed to CallBackForQuery right here with the server's data
                // bytes, so a poll that sees Success or Failure also logs, uploads and mails;
                // other status values only fill the list.
                switch (objQueryRunnerReturn.StatusCode)
                {
                    case StatusCodes.Pending:
                        blnPending = true;
                        break;
                    case StatusCodes.Failure:
                        CallBackForQuery(false, dtbROIResult, objQueryRunnerReturn.ErrorMessage, objQueryRunnerReturn.DataSource, pstrFileUrl, pstrsiteUrl, pstrRunner, pstrResultFileName);
                        break;
                    case StatusCodes.Success:
                        CallBackForQuery(true, dtbROIResult, objQueryRunnerReturn.ErrorMessage, objQueryRunnerReturn.DataSource, pstrFileUrl, pstrsiteUrl, pstrRunner, pstrResultFileName);
                        break;
                }
            }
            // Reached for pending, finished and not-yet-answered runs alike; only the invalid-guid
            // fault returns earlier.
            arlRetVal.Add(blnPending);
            arlRetVal.Add(blnInValidGUID);
            arlRetVal.Add(strReturnError);
            return arlRetVal;
        }

        /// <summary>
        /// This function call shuttle service , which in turn calls talberen server assigning the data source and query file to
        /// talberen server.it returns the talberen server guid to the caller.
        /// </summary>
        /// <param name="pstrServerRunnerUrl">pstrServerRunnerUrl</param>
        /// <param name="objSPListItem">objSPListItem</param>
        /// <param name="pstrSAPServer">pstrSAPServer</param>
        /// <param name="pstrClientId">pstrClientId</param>
        /// <param name="pintMaxRecords">pintMaxRecords</param>
        /// <param name="pintQueryTimeOut">pintQueryTimeOut</param>
        /// <param name="pstrRunner">pstrRunner</param>
        /// <param name="pstrJobInfo">pstrJobInfo</param>
        public string CallServerRunnerForQuery(string pstrServerRunnerUrl, SPListItem objSPListItem, string pstrSAPServer, string pstrClientId, int pintMaxRecords, int pintQueryTimeOut, string pstrRunner, string pstrJobInfo)
        {
            // Builds one ExecuteQueryParameters request and starts the run; the guid returned is
            // the value CheckQueryRun takes to poll the run.
            Logger.Debug("Entering...");
            Logger.Debug("Callng talberen server for QUERY");
            string strServerRunnerGUID = string.Empty;
            
            ServiceConfiguration svcConfig = new ServiceConfiguration(pstrServerRunnerUrl);
            QueryService objQueryService = new QueryService(svcConfig);
            Talberen.Server.ClientTools.WcfProxies.QueryServiceReference.ExecuteQueryParameters objQueryRunnerParameters = new Talberen.Server.ClientTools.WcfProxies.QueryServiceReference.ExecuteQueryParameters();         
            string pstrDataTempPath = string.Empty;
            string SQLXmlFilePath = string.Empty;
            if (objSPListItem.Fields.ContainsField("QueryTemplatePath"))
            {
                pstrDataTempPath = (objSPListItem["QueryTemplatePath"] != null) ? objSPListItem["QueryTemplatePath"].ToString() : pstrDataTempPath;
            }
            Logger.Debug("pstrDataTempPath is " + pstrDataTempPath);           
            SiteConfiguration objSiteConfig = new SiteConfiguration();
            // Site preferences are looked up through the site configuration id of the item's web;
            // both flags are copied into the request unchanged.
            int intSiteConfigID = objSiteConfig.GetSiteConfigIDBySiteUrl(objSPListItem.Web.Url);
            SitePrefrences objSitePreferences = new SitePrefrences();
            bool enableAdaptiveQueryThrottling = objSitePreferences.GetEnableAdaptiveQueryThrottlingPrefernce(intSiteConfigID);
            bool allowStringPadding = objSitePreferences.GetManageStringPaddingPrefernce(intSiteConfigID);            
            
            SPListItem DataSourceObjSPListItem = null;

            if (!string.IsNullOrEmpty(pstrDataTempPath))
            {
                DataSourceObjSPListItem = SPCommonFunctions.GetSPListItem(objSPListItem.Web.Url, pstrDataTempPath);
            }

            // Link files are recognized by their url alone, which must contain both
            // "MultipleQueryFile" and "_link". The item's localized meta-info field names the
            // outer link file, whose XML lists the actual query files.
            if (objSPListItem.Url.Contains("MultipleQueryFile") && objSPListItem.Url.Contains("_link"))
            {
                Logger.Debug("Entering If condition Link File.");
                ArrayList dcol = new ArrayList();
                string strInnerLinkKey = SPResources.GetLocalizedString(objSPListItem.Web, Resources.Talberen_Common.ResourceManager.BaseName, ()=>Resources.Talberen_Common.MetaInfoFilePath);
                dcol.Add(strInnerLinkKey);
                Hashtable dval = SPCommonFunctions.GetListItemMetaInfo(objSPListItem.Web.Url, CommonFunctions.CombineUrl(objSPListItem.Web.Url, objSPListItem.Url), dcol);
                string strOuterLinkFilePath = dval[strInnerLinkKey].ToString();
                Logger.Debug("strShuttleFilePath is " + strOuterLinkFilePath);
                // Both fill methods also set InputFiles on objQueryRunnerParameters (and, for a
                // single query, possibly UserCredentials), so they must run before ExecuteQuery.
                objQueryRunnerParameters.QueryScripts = FillParametersForLinkQuery(objSPListItem.Web.Url, strOuterLinkFilePath, pintMaxRecords, pintQueryTimeOut, objQueryRunnerParameters);
            }
            else
            {
                objQueryRunnerParameters.QueryScripts = FillParametersForSingleQuery(objSPListItem.Web.Url, objSPListItem, pintMaxRecords, pintQueryTimeOut, objQueryRunnerParameters);
            }
            SAPCredentialsManager objSAPCredentialsManager = new SAPCredentialsManager();
            // Credentials are resolved for the runner, server and client given by the caller, and
            // go into the request as a connection string.
            string sapConnectionString = objSAPCredentialsManager.GetSAPCredentials(objSPListItem.Web.Url, pstrRunner, pstrSAPServer, pstrClientId);
            // The callback url points at the WSAutoPost web service under the item's web.
            objQueryRunnerParameters.CallBackWebServiceUrl = CommonFunctions.CombineUrl(objSPListItem.Web.Url,"/_vti_bin/Talberen.ralneDor/WSAutoPost.asmx");
            objQueryRunnerParameters.RunInfoXML = pstrJobInfo;
            objQueryRunnerParameters.SapConnectionString = sapConnectionString;
            objQueryRunnerParameters.EnableAdaptiveQueryThrottling = enableAdaptiveQueryThrottling;
            objQueryRunnerParameters.AllowUserToManageStringPadding = allowStringPadding;  
            // Null when no authorization table comes back; see GetQueryAuthorizationField.
            objQueryRunnerParameters.AuthorizationFields = GetQueryAuthorizationField(objSPListItem.Web.Url);
           
            // As in the poll, the service call runs elevated and returns its guid through the
            // captured variable.
            SPSecurity.CodeToRunElevated dc = new SPSecurity.CodeToRunElevated(delegate()
            {
                strServerRunnerGUID = objQueryService.ExecuteQuery(objQueryRunnerParameters);
            });
            
            SPSecurity.RunWithElevatedPrivileges(dc);
            Logger.Debug("Server runner called successfully with server runner guid " + strServerRunnerGUID);

            // An empty guid means no run was started, so a localized exception is thrown instead
            // of returning it.
            if (string.IsNullOrEmpty(strServerRunnerGUID))
            {
                throw new Exception(SPResources.GetLocalizedString(objSPListItem.Web, Resources.Talberen_Common.ResourceManager.BaseName, ()=>Resources.Talberen_Common.Autopost_IDM_InvalidGuid));
            }

            return strServerRunnerGUID;
        }

        /// <summary>
        /// This function prepares query parameters for single query
        /// </summary>
        /// <param name="siteUrl">siteUrl</param>
        /// <param name="file">file</param>
        /// <param name="maxRecords">maxRecords</param>
        /// <param name="QueryTimeout">QueryTimeout</param>
        /// <returns>returns the QueryParameters Collection</returns>
        private QueryScriptInfo[] FillParametersForSingleQuery(string siteUrl, SPListItem file, int maxRecords, int QueryTimeout, ExecuteQueryParameters queryParam)
        {
            // Always returns a one-element array; the file's own bytes are the script and its
            // absolute url is the script name.
            List<QueryScriptInfo> c = new List<QueryScriptInfo>();
            QueryScriptInfo queryScriptInfo = new QueryScriptInfo( );
            queryScriptInfo.QueryScript = file.File.OpenBinary();
            queryScriptInfo.QueryScriptName = CommonFunctions.CombineUrl(siteUrl, file.Url);
            SPListItem DataSourceObjSPListItem =null;
            byte[] datasource =null;
            string InputFilesFolderPath = string.Empty;
            string pstrDataTempPath = string.Empty;
            if (file.Fields.ContainsField("QueryTemplatePath"))
            {
                pstrDataTempPath = (file["QueryTemplatePath"] != null) ? file["QueryTemplatePath"].ToString() : pstrDataTempPath;
            }
            // When QueryTemplatePath is set, the template file's bytes are sent as the script's
            // datasource.
            if (!string.IsNullOrEmpty(pstrDataTempPath))
            {
                DataSourceObjSPListItem = SPCommonFunctions.GetSPListItem(siteUrl, pstrDataTempPath);
                datasource = DataSourceObjSPListItem.File.OpenBinary();
                queryScriptInfo.Datasource = datasource;
            }
            if (file.Fields.ContainsField("InputFilesFolderPath"))
            {
                InputFilesFolderPath = (file["InputFilesFolderPath"] != null) ? file["InputFilesFolderPath"].ToString() : InputFilesFolderPath;
            }
            Logger.Debug("pstrInputFilesFolderPath is " + InputFilesFolderPath);
            // "#" is treated like no folder, so GetQueryInputFileParameters returns null and
            // InputFiles on the request is set to null.
            InputFilesFolderPath = InputFilesFolderPath == "#" ? string.Empty : InputFilesFolderPath;
            Logger.Debug("pstrInputFilesFolderPath is " + InputFilesFolderPath);
            queryParam.InputFiles = GetQueryInputFileParameters(InputFilesFolderPath, siteUrl);
            // For a SharePoint List source the site must have an SpListAccountSetting
            // configuration, or a localized exception is thrown; any other source name is only
            // copied.
            if (file["DataSourceName"] != null)
            {
                queryScriptInfo.DatasourceName = file["DataSourceName"].ToString();
                if (queryScriptInfo.DatasourceName.Equals("SharePoint List", StringComparison.InvariantCultureIgnoreCase))
                {
                    SiteLevelConfiguration siteLevelConfiguration = new SiteLevelConfiguration(siteUrl, "SpListAccountSetting");
                    if (siteLevelConfiguration.Exists)
                    {
                        XmlDocument spListAccountSettings = new XmlDocument();
                        using (XmlReader reader = XmlReader.Create(new StringReader(siteLevelConfiguration.Value)))
                        {
                            // Every node is scanned, and an AccountType node whose Value attribute
                            // is "1" puts its UserName and Password attributes on the request. End
                            // tags carry no attributes, so their null Value is skipped, and when
                            // several nodes match, the last one wins. Any other Value leaves
                            // UserCredentials unset.
                            while (reader.Read())
                            {
                                if (reader.Name.Equals("AccountType", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    string accounttype = reader.GetAttribute("Value");
                                    if (accounttype != null)
                                    {
                                        if(accounttype.Equals("1", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            Talberen.Server.ClientTools.WcfProxies.QueryServiceReference.UserCredentials objUserCredentials = new Talberen.Server.ClientTools.WcfProxies.QueryServiceReference.UserCredentials();
                                            objUserCredentials.UserName = reader.GetAttribute("UserName");
                                            objUserCredentials.Password = reader.GetAttribute("Password");
                                            queryParam.UserCredentials = objUserCredentials;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception(SPResources.GetLocalizedString(file.Web, Resources.Talberen_Common.ResourceManager.BaseName, ()=>Resources.Talberen_Common.QueryScheduling_NoSystemAccountCredential));
                    }
                }
            }
            queryScriptInfo.MaxRecordsToExtract = maxRecords;
            queryScriptInfo.QueryTimeOut = QueryTimeout;
            Logger.Debug("Exiting...");
            c.Add(queryScriptInfo);
            QueryScriptInfo[] d = c.ToArray();

            
            return d;
        }

        /// <summary>
        /// This function prepares query parameters for link query
        /// </summary>
        /// <param name="siteUrl">siteUrl</param>
        /// <param name="fileName">fileName</param>
        /// <param name="maxRecords">maxRecords</param>
        /// <param name="QueryTimeout">QueryTimeout</param>
        /// <returns>returns the QueryParameters Collection</returns>
        private QueryScriptInfo[] FillParametersForLinkQuery(string siteUrl, string fileName, int maxRecords, int QueryTimeout, ExecuteQueryParameters queryParam)
        {
            // Reads the outer link file twice: once as an item for its QueryTemplatePath, once as
            // a stream for its XML list of query files.
            SPListItem linkFile = SPCommonFunctions.GetSPListItem(siteUrl, fileName);
            SPListItem DataSourceObjSPListItem = null;
            List<QueryInputParameters> inputFileList = new List<QueryInputParameters>();
            byte[] DataSource = null;

            string pstrDataTempPath = string.Empty;            
            if (linkFile.Fields.ContainsField("QueryTemplatePath"))
            {
                pstrDataTempPath = (linkFile["QueryTemplatePath"] != null) ? linkFile["QueryTemplatePath"].ToString() : pstrDataTempPath;
            }

            if (!string.IsNullOrEmpty(pstrDataTempPath))
            {
                DataSourceObjSPListItem = SPCommonFunctions.GetSPListItem(siteUrl, pstrDataTempPath);
                // The template bytes are read once and shared by every script built below.
                DataSource = DataSourceObjSPListItem.File.OpenBinary();
            }

            Stream streamSaveLinkQuery = SPCommonFunctions.GetFile(siteUrl, fileName);
            XmlDocument docSaveLinkQuery = new XmlDocument();
            // A null resolver keeps the loader from fetching DTDs or external entities named in
            // the XML.
            docSaveLinkQuery.XmlResolver = null;
            docSaveLinkQuery.Load(streamSaveLinkQuery);
            Logger.Debug("XML file loaded successfully");
            string strSelectPath = string.Empty;
            strSelectPath = "DocumentElement/MultipleQueryFiles";
            // Each DocumentElement/MultipleQueryFiles node describes one query file through its
            // FilePath child.
            XmlNodeList nodesSaveLinkQuery = docSaveLinkQuery.SelectNodes(strSelectPath);
            string strSingleFile = string.Empty;
            int index = 0;
            // The array has one slot per node and is filled in order. Nodes with no children or an
            // empty FilePath are skipped, which leaves the last slots null: with three nodes where
            // the middle one is empty, slots 0 and 1 are filled and slot 2 stays null.
            Talberen.Server.ClientTools.WcfProxies.QueryServiceReference.QueryScriptInfo[] QueryScriptParameters = new Talberen.Server.ClientTools.WcfProxies.QueryServiceReference.QueryScriptInfo[nodesSaveLinkQuery.Count];
            Logger.Debug("iterate through all the files. and count = " + nodesSaveLinkQuery.Count);
            Talberen.Server.ClientTools.WcfProxies.QueryServiceReference.QueryScriptInfo queryData = null;
            foreach (XmlNode itemSaveLinkQuery in nodesSaveLinkQuery)
            {
                if (itemSaveLinkQuery.ChildNodes.Count != 0)
                {
                    // A node with children must have a FilePath child; its text is the url of one
                    // query file and is used as the script name as is.
                    strSingleFile = itemSaveLinkQuery["FilePath"].InnerText.ToString();
                    if (!string.IsNullOrEmpty(strSingleFile))
                    {
                        SPListItem singleFile = SPCommonFunctions.GetSPListItem(siteUrl, strSingleFile);
                        string pstrInputFilesFolderPath = string.Empty;
                        SPFile file = singleFile.File;
                        queryData = new Talberen.Server.ClientTools.WcfProxies.QueryServiceReference.QueryScriptInfo();
                        queryData.QueryScript = file.OpenBinary();
                        queryData.QueryScriptName = strSingleFile;
                        // Every script of a link query is sent with the source name Excel and the
                        // outer file's template, whatever its own item holds.
                        queryData.DatasourceName = "Excel";
                        queryData.Datasource = DataSource; 
                        queryData.MaxRecordsToExtract = maxRecords;
                        queryData.QueryTimeOut = QueryTimeout;
                        QueryScriptParameters[index] = queryData;
                        if (singleFile.Fields.ContainsField("InputFilesFolderPath"))
                        {
                            pstrInputFilesFolderPath = (singleFile["InputFilesFolderPath"] != null) ? singleFile["InputFilesFolderPath"].ToString() : pstrInputFilesFolderPath;
                        }
                        Logger.Debug("pstrInputFilesFolderPath is " + pstrInputFilesFolderPath);
                        pstrInputFilesFolderPath = pstrInputFilesFolderPath == "#" ? string.Empty : pstrInputFilesFolderPath;
                        Logger.Debug("pstrInputFilesFolderPath is " + pstrInputFilesFolderPath);
                        if (!string.IsNullOrEmpty(pstrInputFilesFolderPath))
                        {
                            // Input files of all scripts are collected into one list; a script
                            // with no folder or "#" adds nothing.
                            inputFileList.AddRange(GetQueryInputFileParameters(pstrInputFilesFolderPath, siteUrl));
                        }
                        index += 1;
                    }
                }
            }
            // Unlike the single-query path, InputFiles is an empty array rather than null when no
            // script has input files.
            queryParam.InputFiles = inputFileList.ToArray();

            Logger.Debug("Exiting...");
            return QueryScriptParameters;
        }

        /// <summary>
        /// This function sets the next execution date and time for recurring queue in items just before pushing it in the queue.
        /// </summary>
        /// <param name="dtNextRunTimeInUTC">dtNextRunTimeInUTC</param>
        /// <param name="pstrCronString">pstrCronString</param>
        /// <param name="pstrTimeSpan">pstrTimeSpan</param>
        /// <returns>returns next execution date and time for recurring queue in items</returns>
        public DateTime SetNextExecutionTime(DateTime dtNextRunTimeInUTC, string pstrCronString, string pstrTimeSpan)
        {
          
                // Works on the client's clock: it shifts the given time into that clock, lets
                // Quartz find the next match, and shifts the result back.
                Logger.Debug("Enter SetNextExecutionTime for QUERY");
                Logger.Debug("dtNextRunTimeInUTC is " + dtNextRunTimeInUTC.ToString() + "pstrCronString" + pstrCronString);
                // pstrTimeSpan must be an offset TimeSpan.Parse accepts, such as "05:30:00" or
                // "-04:00:00", or the parse throws. difference is the client offset minus the
                // server offset: a client at +05:30 and a server at +01:00 give 04:30.
                TimeSpan clientUTCOffsetTimeSpan = TimeSpan.Parse(pstrTimeSpan);                
                TimeSpan difference = clientUTCOffsetTimeSpan - System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);


                DateTime dtTempRunTime;
                // The requested UTC start becomes server local time plus the difference; with the
                // numbers above, 08:00 UTC becomes 09:00 server time and then 13:30.
                if (difference != TimeSpan.Zero)
                    dtTempRunTime = dtNextRunTimeInUTC.ToLocalTime().Add(difference);
                else
                    dtTempRunTime = dtNextRunTimeInUTC.ToLocalTime();

                string strinitComponent = string.Empty;
                DateTime dt = dtTempRunTime;
                // Only the time of day is taken from that start: its seconds, minutes and hours
                // are put in front of the caller's cron string, which must hold the remaining
                // Quartz fields. 13:30:00 with "? * MON" gives "0 30 13 ? * MON".
                strinitComponent = dt.Second + " " + dt.Minute + " " + dt.Hour + " ";
                pstrCronString = strinitComponent + pstrCronString;
                
                CronExpression objCronExp = new CronExpression(pstrCronString);
                DateTime? nextRunTime = null;
                nextRunTime = null;

                DateTime dtTimeFrom;
                // The search starts from the current UTC time moved by the same difference.
                if (difference != TimeSpan.Zero)
                    dtTimeFrom = DateTime.Now.ToUniversalTime().Add(difference);
                else
                    dtTimeFrom = DateTime.Now.ToUniversalTime();

                // GetNextValidTimeAfter returns null when the expression has no later match;
                // GetValueOrDefault then yields DateTime.MinValue.
                nextRunTime = objCronExp.GetNextValidTimeAfter(dtTimeFrom)?.UtcDateTime;
                DateTime dtNextExe = nextRunTime.GetValueOrDefault();
                // Subtracting the difference takes the match back off the client's clock; with a
                // zero difference the match is returned as found.
                dtNextExe = difference == TimeSpan.Zero ? dtNextExe : dtNextExe.Subtract(difference);
                return dtNextExe;
           
        }
       
        #endregion Public Methods

        #region Private Methods


        /// <summary>
        /// This function returns job info string to be set in job queue .This is used for special purpose.
        /// This string contains SQLXmlstring which is created on the client and if it is not null the job run
        /// when the time comes for execution otherwise a mail is fired to the user.
        /// </summary>
        /// <param name="pstrSQLXmlString">pstrSQLXmlString</param>
        /// <param name="pstrUtcOffset">pstrUtcOffset</param>
        /// <returns>returns string</returns>
        private string GetJobInfoString(string pstrSQLXmlString, string pstrUtcOffset)
        {
            // Builds a one-table DataSet named JobInfo with the Key/Value rows SQLXmlString and
            // UtcOffset and serializes it with CommonFunctions.DataSet2XmlString; both values are
            // stored as given, empty strings included.
            string strReturn = string.Empty;
            DataSet ret = new DataSet("JobInfo");
            DataTable dt = new DataTable();
            dt.Columns.Add("Key", typeof(string));
            dt.Columns.Add("Value", typeof(string));
            //Add key value pair for SQLXmlstring
            DataRow drSQLXmlString = dt.NewRow();
            drSQLXmlString["Key"] = "SQLXmlString";
            drSQLXmlString["Value"] = pstrSQLXmlString;
            dt.Rows.Add(drSQLXmlString);

            //add key value pair for UTC OffSet
            drSQLXmlString = dt.NewRow();
            drSQLXmlString["Key"] = "UtcOffset";
            drSQLXmlString["Value"] = pstrUtcOffset;
            dt.Rows.Add(drSQLXmlString);

            ret.Tables.Add(dt);
            if (ret != null)
            {
                strReturn = CommonFunctions.DataSet2XmlString(ret);
            }
            return strReturn;
        }

        /// <summary>
        /// This function uploads the exported data from database to the designated place in the SharePoint Site after successful 
        /// completion of query.
        /// This function also updates the file upload related properties to the SharePoint list item.
        /// </summary>
        /// <param name="pDataSource">pDataSource</param>
        /// <param name="pstrSiteUrl">pstrSiteUrl</param>
        /// <param name="pstrResultFileName">pstrResultFileName</param>
        /// <param name="pstrUserName">pstrUserName</param>
        /// <param name="pstrQueryFileUrl">pstrQueryFileUrl</param>
        /// <param name="pstrStatus">pstrStatus</param>
        private void UploadAndUpdateQueryDataFile(byte[] pDataSource, string pstrSiteUrl, string pstrResultFileName, string pstrUserName, string pstrQueryFileUrl, string pstrStatus)
        {
            Logger.Debug("Entering...");
            SPListItem objSPListItem = null;
            SiteConfiguration objSiteConfig = new SiteConfiguration();
            int intSiteConfigID = objSiteConfig.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
            // Delay on successful query, so that next query will not get confused with same file name
            int intSleepMilliSec = Convert.ToInt32(ConfigurationSettings.AppSettings["FileUploadSleepMilliSec"].ToString());
            // The same delay is passed to the upload helper and slept again after the item update
            // below.
            objSPListItem = SPCommonFunctions.UploadQueryDataFileAfterCallBack(pDataSource, pstrSiteUrl, pstrResultFileName, intSleepMilliSec);
            string queryRunStatus = SPResources.GetLocalizedString(pstrSiteUrl, Resources.Talberen_Common.ResourceManager.BaseName, ()=>Resources.Talberen_Common.IDM_Success);
            
            #region Code to check For Item Level Permissions
            
            // The uploaded item's absolute url gets a Contributor grant for the runner through
            // SetItemLevelPermissions.
            string pstrQueryDataFileUrl = CommonFunctions.CombineUrl(objSPListItem.Web.Url, objSPListItem.Url);

            SPCommonFunctions.SetItemLevelPermissions(pstrSiteUrl,pstrQueryDataFileUrl, pstrUserName, 
                SPRoleType.Contributor);
            
            #endregion
            
            string strRunner = SPCommonFunctions.GetFormattedSPUser (pstrUserName, objSPListItem.Web);
            // The query url is stored with spaces encoded as %20.
            pstrQueryFileUrl = pstrQueryFileUrl.Replace(" ", "%20");
            objSPListItem["Status"] = pstrStatus;
            objSPListItem["QueryFilePath"] = pstrQueryFileUrl;
            // QueryRunStatus always gets the localized success text here, while Status gets the
            // value passed by CallBackForQuery: "Completed", or "Dead Letter Queue" when the query
            // file was missing.
            objSPListItem["QueryRunStatus"] = queryRunStatus;             
            objSPListItem["Title"] = objSPListItem.Name;
            objSPListItem["Runner"] = strRunner;
            // Unsafe updates are switched on only around SystemUpdate(false), which saves the
            // fields without a new version; the sleep happens before the flag is reset.
            objSPListItem.Web.AllowUnsafeUpdates = true;
            objSPListItem.SystemUpdate(false);
            Thread.Sleep(intSleepMilliSec);
            objSPListItem.Web.AllowUnsafeUpdates = false;
            
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// This function writes the log details to the TM_QS_Log table after the query file successful run.
        /// </summary>
        /// <param name="pdtblLogDetails">pdtblLogDetails</param>
        /// <param name="pstrSystemUsageLevel">pstrSystemUsageLevel</param>
        /// <param name="pstrQueryDataFileUrl">pstrQueryDataFileUrl</param>
        /// <param name="pstrUserName">pstrUserName</param>
        /// <param name="pstrSiteUrl">pstrSiteUrl</param>
        /// <param name="pstrDestinationType">pstrDestinationType</param>
        private void WriteQueryLog(DataTable pdtblLogDetails,string pstrSystemUsageLevel,ref string pstrQueryDataFileUrl, string pstrUserName, string pstrSiteUrl, string pstrDestinationType)
        {
            //Log the ROI data returned by the query server

            Logger.Debug("Updating ROIDetails");
            // A null or empty table is skipped entirely, so nothing is logged and
            // pstrQueryDataFileUrl stays as given.
            if (pdtblLogDetails != null)
            {
                if (pdtblLogDetails.Rows.Count > 0)
                {
                    // Adds the three columns filled below; the table must not already have them,
                    // because DataColumnCollection.Add throws on a duplicate name.
                    EditLogDataSet_QS(pdtblLogDetails);
                    bool success = false;
                    DataTable dtbNonAttendedLog = null;

                    DataRow drNonAttendedLog = null;

                    foreach (DataRow dr in pdtblLogDetails.Rows)
                    {
                        // Store the query data file url in case of sql and sp
                        if (pstrDestinationType == "SQL" || pstrDestinationType == "SharePoint List")
                        {
                            if (pdtblLogDetails.Columns.Contains("OutputFileName"))
                            {
                                pstrQueryDataFileUrl = dr["OutputFileName"].ToString();
                            }
                        }
                        dr["ResultFileName"] = pstrQueryDataFileUrl;
                        if (pdtblLogDetails.Columns.Contains("NumberOfRecords"))
                        {
                            // Rows that returned no records, or -1, are logged with an empty
                            // ResultFileName.
                            if (Convert.ToInt32(dr["NumberOfRecords"]) <= 0)
                            {
                                dr["ResultFileName"] = string.Empty;
                            }
                        }
                        dr["ShuttleUserName"] = pstrUserName;
                        dr["SystemUsageLevel"] = pstrSystemUsageLevel;
                        success = false;
                        dtbNonAttendedLog = null;
                        drNonAttendedLog = null;
                        if(pdtblLogDetails.Columns.Contains("NumberOfRecords"))
                        {
                        // A count of -1 marks an unattended row: a one-row side table carries its
                        // UnattendedLogMessage and TimeOfOccurence to WriteLog with id 0. Other
                        // rows pass a null side row.
                        if (Convert.ToInt32(dr["NumberOfRecords"]) == -1)
                        {
                            dtbNonAttendedLog = new DataTable();
                            dtbNonAttendedLog.Columns.Add("UnAttendedLogID", typeof(int));
                            dtbNonAttendedLog.Columns.Add("ErrorMessage", typeof(string));
                            dtbNonAttendedLog.Columns.Add("TimeOfOccurence", typeof(string));

                            drNonAttendedLog = dtbNonAttendedLog.NewRow();
                            drNonAttendedLog["UnAttendedLogID"] = 0;
                            if (dr.Table.Columns.Contains("UnattendedLogMessage"))
                            {
                                drNonAttendedLog["ErrorMessage"] = dr["UnattendedLogMessage"];
                            }
                            if (dr.Table.Columns.Contains("TimeOfOccurence"))
                            {
                                drNonAttendedLog["TimeOfOccurence"] = dr["TimeOfOccurence"].ToString();
                            }
                        }
                        }
                        // The site configuration id is looked up again for every row before the
                        // row is written.
                        SiteConfiguration siteConfig = new SiteConfiguration();
                       int intSiteConfigID = siteConfig.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
                        QS_Log objLog = new QS_Log();
                        success = objLog.WriteLog(dr, drNonAttendedLog, intSiteConfigID);
                        Logger.Debug("Log updated successfully.");
                    }
                }
            }
        }

        //this function collects the query input files stored in the given folder of the "Query Input Files" list.
        //If no folder is given, then it returns null, otherwise an array with one entry per input file.
        //pstrInputFilesFolderPath == folder holding the input files
        //pstrSiteUrl == Site URL
        private Talberen.Server.ClientTools.WcfProxies.QueryServiceReference.QueryInputParameters[] GetQueryInputFileParameters(string pstrInputFilesFolderPath, string pstrSiteUrl)
        {
            // Each item in the folder of the "Query Input Files" list becomes one entry, holding
            // the item's bytes and its absolute url as the name, in the collection's order; an
            // empty folder gives an empty array.
            Logger.Debug("Entering...");
            Talberen.Server.ClientTools.WcfProxies.QueryServiceReference.QueryInputParameters[] queryInputFileParams = null;
            if (!string.IsNullOrEmpty(pstrInputFilesFolderPath))
            {
                SPListItemCollection subfiles = SPCommonFunctions.GetAllListItemsFromFolder("Query Input Files", pstrInputFilesFolderPath , pstrSiteUrl);
                int intCount = subfiles.Count;
                Logger.Debug("intcount is " + intCount);
                queryInputFileParams = new Talberen.Server.ClientTools.WcfProxies.QueryServiceReference.QueryInputParameters[intCount];
                int counter = 0;
                Talberen.Server.ClientTools.WcfProxies.QueryServiceReference.QueryInputParameters queryInputParameter = null;
                foreach (SPListItem file in subfiles)
                {
                       
                            queryInputParameter = new Talberen.Server.ClientTools.WcfProxies.QueryServiceReference.QueryInputParameters();
                            queryInputParameter.InputFile = file.File.OpenBinary();
                            queryInputParameter.InputFileName = CommonFunctions.CombineUrl(file.Web.Url, file.Url);
                            queryInputFileParams[counter] = queryInputParameter;
                            counter++;                        
                   
                }
            }
            Logger.Debug("Exiting...");
            return queryInputFileParams;
        }


        /// <summary>
        /// This function collects the authorization fields of the site and passes them to talberen server.
        /// </summary>      
        /// <param name="pstrSiteUrl">pstrSiteUrl</param>   
        /// <returns></returns>
        private Talberen.Server.ClientTools.WcfProxies.QueryServiceReference.QueryAuthorizationField[] GetQueryAuthorizationField(string pstrSiteUrl)
        {
            // Maps each row of the first returned table to one field. It returns null when no
            // DataSet or no table comes back, and an empty array when the table has no rows.
            Logger.Debug("Entering...");
            Talberen.Server.ClientTools.WcfProxies.QueryServiceReference.QueryAuthorizationField[] queryAuthorizationField = null;
            ShuttleServices objShuttleSrv = new ShuttleServices();
            DataSet dsADSInfo = objShuttleSrv.GetAuthorizationTable(pstrSiteUrl);                               
            if (dsADSInfo != null)
            {
                if (dsADSInfo.Tables.Count > 0)
                {
                    DataTable dt = dsADSInfo.Tables[0];
                    if (dt != null)
                    {
                        Logger.Debug("Addin authorization fields info");
                        int rowCount = dt.Rows.Count;
                        Logger.Debug("Addin authorization fields info count: " + rowCount.ToString());
                        queryAuthorizationField = new Talberen.Server.ClientTools.WcfProxies.QueryServiceReference.QueryAuthorizationField[rowCount];
                        Talberen.Server.ClientTools.WcfProxies.QueryServiceReference.QueryAuthorizationField queryAuthorizationfld = null;
                        for (int i = 0; i < rowCount; i++)
                        {
                            queryAuthorizationfld = new Talberen.Server.ClientTools.WcfProxies.QueryServiceReference.QueryAuthorizationField();
                            // Column names must match the service's table exactly; DataRow throws
                            // on a missing column.
                            queryAuthorizationfld.AuthorizationText = dt.Rows[i]["AuthoText"].ToString();
                            queryAuthorizationfld.FieldName = dt.Rows[i]["FieldName"].ToString();
                            queryAuthorizationfld.FieldText = dt.Rows[i]["FieldText"].ToString();
                            queryAuthorizationfld.ObjectName = dt.Rows[i]["ObjectName"].ToString();
                            queryAuthorizationfld.TableName = dt.Rows[i]["TableName"].ToString();
                            queryAuthorizationField[i] = queryAuthorizationfld;
                        }
                    }
                }
            }
            Logger.Debug("Exiting...");
            return queryAuthorizationField;

           
        }


        /// <summary>
        /// Sends the success mail to the runner's address. Subject and body come from
        /// WorkFlowEmailBody_QueryScheduling in the site's locale, and nothing is sent when the
        /// subject comes back empty.
        /// </summary>
        private void SendQueryRunSuccessEmail(string pstrSiteUrl, string pstrQueryFile, string pstrQueryDataFileUrl, string pstrRunner, string pstrRunTime, string pstrTotalRecords, DataTable pdtblLogDetails, string pstrDestinationType, bool blnHasTemplate, TimeSpan timetoExecute)
        {
            Logger.Debug("Entering...");
            using (SPSite website = new SPSite(pstrSiteUrl))
            {
                using (SPWeb web = website.OpenWeb())
                {
                    string strSubject = string.Empty;
                    string strBody = string.Empty;
                    string pstrSAPSystem = string.Empty;
                    string strTimeToExecute = timetoExecute.ToString();

                    if (pdtblLogDetails != null && pdtblLogDetails.Rows.Count > 0)
                    {
                        if (pdtblLogDetails.Columns.Contains("SAPSystem"))
                        {
                            // The system shown in the mail is taken from the first log row's
                            // SAPSystem column only, and only when that column exists.
                            pstrSAPSystem = Convert.ToString(pdtblLogDetails.Rows[0]["SAPSystem"].ToString());
                        }
                    }

                    int intLocaleId = SPCommonFunctions.GetLocaleIDFromSiteUrl(pstrSiteUrl);
                    Logger.Debug("intLocaleId is " + intLocaleId);
                    // The runner is ensured on the site so that the address can be read from the
                    // SPUser.
                    SPUser objPstrRunner = SPCommonFunctions.EnsureUser(pstrRunner, pstrSiteUrl);

                    pstrQueryDataFileUrl = pstrQueryDataFileUrl.Replace(" ", "%20");
                    pstrQueryFile = pstrQueryFile.Replace(" ", "%20");

                    // QueryRunSuccessful fills strSubject and strBody by ref from the encoded
                    // urls, the record count, the run and execution times, the destination type
                    // and the template flag.
                    WorkFlowEmailBody_QueryScheduling.QueryRunSuccessful(pstrQueryFile, pstrRunner, pstrQueryDataFileUrl, pstrRunTime, pstrTotalRecords, pstrSAPSystem, strTimeToExecute, ref strSubject, ref strBody, intLocaleId, pstrDestinationType, blnHasTemplate);


                    string strTo = string.Empty;
                    strTo = objPstrRunner.Email;

                    if (!string.IsNullOrEmpty(strSubject))
                    {
                        // The flags ask SendEmail to wrap the body in HTML tags without
                        // HTML-encoding it and without appending a footer.
                        SPUtility.SendEmail(web, true, false, strTo, strSubject, strBody, false);
                    }

                }
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Sends the failure mail with the server's error text; unlike the success mail, it is sent
        /// even when the generated subject is empty.
        /// </summary>
        private void SendQueryRunFailEmail(string pstrSiteUrl, string pstrRunner, string pstrQueryFile, string pstrErrorMessage, string pstrRunTime, bool blnHasTemplate)
        {
            Logger.Debug("Entering...");
            using (SPSite website = new SPSite(pstrSiteUrl))
            {
                using (SPWeb web = website.OpenWeb())
                {
                    string strSubject = string.Empty;
                    string strBody = string.Empty;
                    int intLocaleId = SPCommonFunctions.GetLocaleIDFromSiteUrl(pstrSiteUrl);
                    Logger.Debug("intLocaleId is " + intLocaleId);
                    SPUser objPstrRunner = SPCommonFunctions.EnsureUser(pstrRunner, pstrSiteUrl);
                    // The failure body gets the space-encoded query url and the site url as well
                    // as the error text.
                    WorkFlowEmailBody_QueryScheduling.QueryRunFailed(pstrQueryFile.Replace(" ", "%20"), pstrErrorMessage, pstrSiteUrl, pstrRunTime, ref strSubject, ref strBody, intLocaleId, blnHasTemplate);

                    SPUtility.SendEmail(web, true, false, objPstrRunner.Email, strSubject, strBody, false);

                }
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Adds the three string columns WriteQueryLog fills for every row; a second call on the
        /// same table would throw on the duplicate names.
        /// </summary>
        private void EditLogDataSet_QS(DataTable dtbLog)
        {
            Logger.Debug("Entering...");
            dtbLog.Columns.Add("ResultFileName");
            dtbLog.Columns.Add("ShuttleUserName");
            dtbLog.Columns.Add("SystemUsageLevel");
            Logger.Debug("Exiting...");
        }



        /// <summary>
        /// This function checks the policy of query for run later query or schedule query depending on the parameters passed to it.
        /// </summary>
        /// <param name="pstrSiteUrl">pstrSiteUrl</param>
        /// <param name="pstrUserName">pstrUserName</param>
        /// <param name="strSystemID">strSystemID</param>
        /// <param name="strClient">strClient</param>
        /// <param name="objNextExcecutionTime">objNextExcecutionTime</param>
        /// <param name="item">item</param>
        /// <returns>returns true if policy check successful otherwise returns false</returns>
        private bool CheckPolicyForRunLater(string pstrSiteUrl, string pstrUserName, string strSystemID, string strClient, DateTime objNextExcecutionTime, SPListItem item)
        {
            // Asks the policy service whether the runner may run this query at the given time on
            // the given system and client, and returns the CanExecuteAction value of the first row
            // of the first table.
            Logger.Debug("Exiting...");
            Logger.Debug("Checking policy for run later server QUERY");
            bool blnAllowQuery = false;
            ShuttleServices objShuttleServices = new ShuttleServices();         
            int intSystemUsageLevel = 0;
            string strTablesUsed = string.Empty;
            // Unlike CallServerRunnerForQuery, any url containing "MultipleQueryFile" counts as a
            // link file here: the usage level comes from the referenced file and the tables from
            // GetTablesForLinkQuery.
            if (item.Url.Contains("MultipleQueryFile"))
            {
                Logger.Debug("Entering If condition Link File.");
                ArrayList dcol = new ArrayList();
                string strInnerLinkKey = SPResources.GetLocalizedString(item.Web, Resources.Talberen_Common.ResourceManager.BaseName, ()=>Resources.Talberen_Common.MetaInfoFilePath);
                dcol.Add(strInnerLinkKey);
                Hashtable dval = SPCommonFunctions.GetListItemMetaInfo(item.Web.Url, CommonFunctions.CombineUrl(item.Web.Url, item.Url), dcol);
                string strOuterLinkFilePath = dval[strInnerLinkKey].ToString();
                Logger.Debug("outerLinkFilePath is " + strOuterLinkFilePath);
                SPListItem innerLinkSPListItem = SPCommonFunctions.GetSPListItem(item.Web.Url, strOuterLinkFilePath);
            if (innerLinkSPListItem["SystemUsageLevel"] != null)
            {
                string strEnumValue = innerLinkSPListItem["SystemUsageLevel"].ToString();
                EnuQuerySystemUsageLevel objQueryProcessType = (EnuQuerySystemUsageLevel)CommonFunctions.GetEnumFromString(typeof(EnuQuerySystemUsageLevel), strEnumValue);
                intSystemUsageLevel = (int)objQueryProcessType;
            }

            strTablesUsed = SPCommonFunctions.GetTablesForLinkQuery(pstrSiteUrl, strOuterLinkFilePath);
                Logger.Debug("strTablesUsed is " + strTablesUsed);
            }
            else
            {
                // A missing usage level stays 0 and missing tables stay empty; the text level is
                // mapped to its EnuQuerySystemUsageLevel number.
                if (item["SystemUsageLevel"] != null)
                {
                    string strEnumValue = item["SystemUsageLevel"].ToString();
                    EnuQuerySystemUsageLevel objQueryProcessType = (EnuQuerySystemUsageLevel)CommonFunctions.GetEnumFromString(typeof(EnuQuerySystemUsageLevel), strEnumValue);
                    intSystemUsageLevel = (int)objQueryProcessType;
                }
                if (item["TablesUsed"] != null)
                {
                    strTablesUsed = item["TablesUsed"].ToString();
                }
                Logger.Debug("strTablesUsed is " + strTablesUsed);
            }
            Logger.Debug("intSystemUsageLevel is " + intSystemUsageLevel);

            int intLocaleID = SPCommonFunctions.GetLocaleIDFromSiteUrl(pstrSiteUrl);
            // The constants 3 and 4 and the site's locale id are passed through as they are.
            DataSet dt = objShuttleServices.CanExecuteAction_Qs(pstrSiteUrl, pstrUserName, strSystemID, strClient, intSystemUsageLevel, 3, 4, strTablesUsed, (uint)(intLocaleID), objNextExcecutionTime);
            blnAllowQuery = Convert.ToBoolean(dt.Tables[0].Rows[0]["CanExecuteAction"]);
            return blnAllowQuery;
        }


        /// <summary>
        /// Checks the arguments in a fixed order (site url, site existence, file url, system,
        /// client, user) and throws a localized exception at the first failure; it returns true
        /// only when nothing is thrown.
        /// </summary>
        private bool ValidateQueryParameters(string pstrSiteUrl, string pstrFileUrl, string pstrSAPSystem, string pstrSAPClient, string pstrUserName)
        {
            bool blnReturn = true;
            if (string.IsNullOrEmpty(pstrSiteUrl))
            {
                throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, ()=>Resources.Talberen_Common._BAL_IDS_SiteUrlEmpty__));
            }

            uint intLCID;
            // The current UI culture's LCID is passed to SiteExists together with the adjusted
            // url.
            intLCID = (uint)Thread.CurrentThread.CurrentUICulture.LCID;
            // The trailing slash and the url decoding, where e.g. "%20" becomes a space, apply
            // only to the local copy used for the existence check; the caller's string is
            // unchanged.
            if (!pstrSiteUrl.EndsWith("/"))
            {
                pstrSiteUrl = pstrSiteUrl + "/";
            }
            pstrSiteUrl = System.Web.HttpUtility.UrlDecode(pstrSiteUrl);
            // SiteExists answers with a list whose first element is the existence flag and whose
            // second is the message thrown when that flag is false; a null or empty list counts as
            // existing.
            ArrayList blSiteRtv = ShuttleServices.SiteExists(pstrSiteUrl, intLCID);
            if (blSiteRtv != null)
            {
                if (blSiteRtv.Count > 0)
                {
                    if (!Convert.ToBoolean(blSiteRtv[0]))
                    {
                        throw new Exception(Convert.ToString(blSiteRtv[1]));
                    }
                }
            }

            if (string.IsNullOrEmpty(pstrFileUrl))
            {
                throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, ()=>Resources.Talberen_Common._BAL_IDS_FileUrlEmpty__));
            }

            if (string.IsNullOrEmpty(pstrSAPSystem))
            {
                throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, ()=>Resources.Talberen_Common._BAL_IDS_SAPServerEmpty__));
            }

            if (string.IsNullOrEmpty(pstrSAPClient))
            {
                throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, ()=>Resources.Talberen_Common._BAL_IDS_SAPClientEmpty__));
            }

            if (string.IsNullOrEmpty(pstrUserName))
            {
                throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, ()=>Resources.Talberen_Common._BAL_IDS_UserNameEmpty__));
            }
           
            return blnReturn;
        }

        #endregion Private Methods
    }
    #endregion Class QueryScheduling
}
