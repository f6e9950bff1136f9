/*
 * Business-layer entry points for scheduled work. They reach the remote query scheduler over .NET
 * Remoting TCP, list the SharePoint timer jobs a user may see, delete timer jobs, decide whether a
 * user may schedule a "run later", and pass queue reads and updates on to TimerJobQueueing. Most
 * methods create fresh data-access objects per call, so the class keeps no state between calls.
 * The run-later decision runs CheckRoleAndPolicyForRunLater, then CheckIfServerProduction, then
 * list item metadata lookups, then CheckPolicy and ShuttleServices.CheckPolicy. The result is a
 * two-item ArrayList holding a bool and an error string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using ICSharpCode.SharpZipLib.Zip;

using Talberen.ServerRunner.ServerRunnerInterface;

using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Mail = Talberen.ralneDor.Mail;
using System.Security.Permissions;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    /// <summary>
    /// This is the Class for Scheduled Jobs.
    /// </summary>
    public class ScheduledJobService
    {
        /// <summary>
        /// Returns the Query Server Host and Port given the SiteURL
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <returns></returns>
        public static string GetSQLShuttleHostPortAsString(string pstrSiteURL)
        {
            var objScheduledJobs = new ScheduledJobs();
            var objSiteConfig = new SiteConfiguration();
            // The site URL is first mapped to its site configuration ID, and the query server's
            // host:port string is then looked up for that ID.
            return objScheduledJobs.GetSQLShuttleHostPortAsstring(objSiteConfig.GetSiteConfigIDBySiteUrl(pstrSiteURL));
        }

        /// <summary>
        /// Returns Query Scheduler Obbject from Server Runner Service.
        /// </summary>
        /// <param name="pstrIPPort"></param>
        /// <returns></returns>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.RemotingConfiguration)]
        public static IQueryScheduler GetServerRunnerObject(string pstrIPPort)
        {
            IQueryScheduler remoteObject;

            try
            {
                // A missing address raises a localized "not configured" SqlRunnerException; the
                // outer catch logs it and passes it on to the caller.
                if (String.IsNullOrEmpty(pstrIPPort))
                {
                    throw new SqlRunnerException(SPResources.GetPropertyName(() => Resources.Talberen_Common.BAL_IDM_QueryServerNotConfigured));
                }

                string endPoint = "tcp://" + pstrIPPort + "/" + "WSHQueryScheduler";
                
                // first register a TCP channel.
                try
                {
                    // Registering a second client TCP channel with the same default name in one
                    // process throws, so a failure here is swallowed and the channel registered by
                    // an earlier call is reused.
                    ChannelServices.RegisterChannel(new TcpClientChannel(), false);
                }
                catch
                {
                    // ignore
                }
                // second get a proxy for the remote Object.
              
                remoteObject = null;

                try
                {
                    // Activator.GetObject only builds a proxy from the URL and does not contact
                    // the server, so a failure at this point is reported as a badly formed
                    // address.
                    remoteObject = (IQueryScheduler)Activator.GetObject(typeof(IQueryScheduler),
                   endPoint);
                }
                catch
                {
                    throw new SqlRunnerException(SPResources.GetPropertyName(() => Resources.Talberen_Common.BAL_IDM_QueryAddressNotInFormat));
                }

                // third call the remote method.
                try
                {
                    // Ping is the first real round trip to the server, so a returned proxy means
                    // the server answered once; any failure here is reported as "not available on
                    // this address".
                    remoteObject.Ping();
                }
                catch
                {
                    throw new SqlRunnerException(SPResources.GetPropertyName(() => Resources.Talberen_Common.BAL_IDM_QueryNotAvailableOnIP));
                }


            }
            catch (Exception ex)
            {
                // Every failure in this method is logged here before it reaches the caller,
                // including the localized SqlRunnerExceptions thrown above.
                Logger.Error("Error occured: ", ex);
                throw ex;
            }
            return remoteObject;
        }

        /// <summary>
        /// To Ping the Server Runner Object
        /// </summary>
        /// <param name="pstrIPPort"></param>
        /// <returns></returns>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.RemotingConfiguration)]
        public static bool PingServerRunnerObject(string pstrIPPort)
        {
            try
            {
                // The proxy is discarded; the call is made only for its checks. A failure comes
                // back to the caller as an exception, so this method returns true or throws and
                // never returns false.
                var remoteObject = GetServerRunnerObject(pstrIPPort);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Gets Timer Jobs DataTable
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="currentUser"></param>
        /// <returns></returns>
        public DataTable GetTimerJobs(string siteUrl, string currentUser)
        {
            Logger.Debug("Entering GetTimerJobsView()");
            var objRoles = new Roles();
            var blnIsAdmin = false;
            // The admin role is checked against the web of the current request context, not the
            // siteUrl parameter, and this happens before the elevated block below.
            using (var site = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb objWeb = site.OpenWeb())
                {
                    blnIsAdmin = objRoles.CheckralneDorSiteAdmin(objWeb);
                }
            }
            // Columns filled by AddRow; TxRPath stays DBNull when the list item has no
            // ShuttleFilePath value.
            var dtTimerJobs = new DataTable();
            dtTimerJobs.Columns.Add("Id", typeof(Guid));
            dtTimerJobs.Columns.Add("TxRPath", typeof(string));
            dtTimerJobs.Columns.Add("DataFilePath", typeof(string));
            dtTimerJobs.Columns.Add("Email", typeof(string));
            dtTimerJobs.Columns.Add("NextRunTime", typeof(string));
            dtTimerJobs.Columns.Add("Schedule", typeof(string));
            dtTimerJobs.Columns.Add("LastRunTime", typeof(string));

            // The job definitions of the site's whole web application are read under elevated
            // privileges and then filtered down to this site and, for non-admins, to this user.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (var site = new SPSite(siteUrl))
                {
                    foreach (SPJobDefinition job in site.WebApplication.JobDefinitions)
                    {
                        Logger.Debug("Adding Talberen Job");
                       
                        string workflowCreator = String.Empty;
                        string workflowReviewer = String.Empty;

                        // A missing creator or reviewer property leaves the matching string empty
                        // rather than null.
                        if (job.Properties["_workflowCreatedBy"] != null)
                            workflowCreator = job.Properties["_workflowCreatedBy"].ToString();
                        if (job.Properties["_workflowReviewedBy"] != null)
                            workflowReviewer = job.Properties["_workflowReviewedBy"].ToString();


                        // Jobs without a _workflowCreatedBy property are skipped. Any job that has
                        // one must also carry _siteUrl, because ToString is called on that
                        // property without a null check.
                        if (job.Properties["_workflowCreatedBy"] != null)
                        {
                            // Both URLs go through CombineUrl with an empty segment so they are
                            // compared in the same form, ignoring case; only jobs for the
                            // requested site pass.
                            if (String.Equals(CommonFunctions.CombineUrl(siteUrl, string.Empty), CommonFunctions.CombineUrl(job.Properties["_siteUrl"].ToString(), string.Empty), StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Non-admins see only jobs whose creator equals currentUser
                                // (ignoring case); site admins see every matching job for the
                                // site.
                                if (!blnIsAdmin)
                                {

                                    if (currentUser.Equals(workflowCreator, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        AddRow(job, workflowCreator, workflowReviewer, ref dtTimerJobs);
                                    }
                                }
                                else
                                {
                                    AddRow(job, workflowCreator, workflowReviewer, ref dtTimerJobs);
                                }
                            }

                        }
                    }
                }
            });

            return dtTimerJobs;
        }

        /// <summary>
        /// Add Row to the TimerJobs DataTable
        /// </summary>
        /// <param name="job"></param>
        /// <param name="workflowCreator"></param>
        /// <param name="workflowReviewer"></param>
        /// <param name="dtTimerJobs"></param>
        public void AddRow(SPJobDefinition job, string workflowCreator, string workflowReviewer, ref DataTable dtTimerJobs)
        {
            // Needs the job's _siteUrl and _fileUrl properties; the data file's list item supplies
            // the shuttle path, and the ensured creator account supplies the email address.
            DataRow newRow = dtTimerJobs.NewRow();

            SPListItem objSPListItem = SPCommonFunctions.GetSPListItem(job.Properties["_siteUrl"].ToString(), job.Properties["_fileUrl"].ToString());
            SPUser objSPUser = SPCommonFunctions.EnsureUser(workflowCreator, job.Properties["_siteUrl"].ToString());

            newRow["Id"] = job.Id;
            if (objSPListItem["ShuttleFilePath"] != null)
            {
                newRow["TxRPath"] = objSPListItem["ShuttleFilePath"].ToString();
            }
            newRow["Email"] = objSPUser.Email;
            newRow["DataFilePath"] = job.Properties["_fileUrl"].ToString();
            
            // The next run is computed from the current time, and Schedule is formatted as "At
            // <short date> On <short time>".
            DateTime nextOccurrenceTime = job.Schedule.NextOccurrence(DateTime.Now);
            newRow["Schedule"] = "At " + nextOccurrenceTime.Date.ToShortDateString() + " On " + nextOccurrenceTime.ToShortTimeString();
            // NextRunTime calls NextOccurrence again with a new DateTime.Now and keeps the full
            // default ToString text instead of the split date and time.
            newRow["NextRunTime"] = job.Schedule.NextOccurrence(DateTime.Now).ToString();

            // DateTime.MinValue is treated as "never run", so such jobs show the literal "Never"
            // instead of a date.
            if (job.LastRunTime != DateTime.MinValue)
            {
                newRow["LastRunTime"] = job.LastRunTime.ToString();
            }
            else
            {
                newRow["LastRunTime"] = "Never";
            }
            dtTimerJobs.Rows.Add(newRow);
        }

        /// <summary>
        /// Checks the Runner Role and the Policy for Run Later
        /// </summary>
        /// <param name="objSPListItem"></param>
        /// <param name="pstrSystemID"></param>
        /// <param name="pstrClient"></param>
        /// <param name="blnIsRunner"></param>
        /// <param name="pstrWebUrl"></param>
        /// <returns></returns>
        public ArrayList CheckRoleAndPolicyForRunLater(SPListItem objSPListItem, string pstrSystemID, string pstrClient, bool blnIsRunner, string pstrWebUrl, string pstrItemUrl, string pstrspCurrentUserLoginName, string pstrspCurrentUserName, DateTime objScheduleDateTime, uint puintLcid)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pstrSystemID : " + pstrSystemID + "pstrClient : " + pstrClient + "blnIsRunner : " + blnIsRunner + "pstrWebUrl : " + pstrWebUrl + "pstrItemUrl : " + pstrItemUrl + "pstrspCurrentUserLoginName : " + pstrspCurrentUserLoginName + "pstrspCurrentUserName : " + pstrspCurrentUserName + "objScheduleDateTime : " + objScheduleDateTime.ToString());
            // The returned list always has two items: [0] is the bool decision and [1] is the
            // error message, left empty on success and in some refusal paths.
            ArrayList arrRetValue = new ArrayList();
            ArrayList arrTemp = new ArrayList();
            bool blnCanExecuteAction = false;
            string strErrorMessage = string.Empty;
            bool blnServerProduction = false;
            bool blnLoggedInUserRunner = false;    

            blnServerProduction = CheckIfServerProduction(pstrSystemID, pstrClient, pstrWebUrl);

            // On a non-production system/client pair the runner role is not required, so the
            // caller's blnIsRunner value is overridden to true.
            if (!blnServerProduction)
            {
                blnIsRunner = true;
            }

            Logger.Debug(" Is Runner : " + blnIsRunner);
            if (blnIsRunner)
            {
                string strShuttleFilePath = string.Empty;
                // The first lookup reads ShuttleFilePath and Runner from the data file item at
                // pstrItemUrl.
                arrTemp.Add("ShuttleFilePath");
                arrTemp.Add("Runner");
                
                strShuttleFilePath = string.Empty;

                Hashtable metaInfo = SPCommonFunctions.GetListItemMetaInfo(pstrWebUrl, pstrItemUrl, arrTemp);
                if (metaInfo["ShuttleFilePath"] != null)
                {
                    strShuttleFilePath = metaInfo["ShuttleFilePath"].ToString();
                }

                Logger.Debug("strShuttleFilePath : " + strShuttleFilePath);

                // RunnerRequired is added to the same list, so the second lookup, made against the
                // shuttle file the data file points to, asks for all three fields. If
                // ShuttleFilePath was absent, that lookup receives an empty path.
                arrTemp.Add("RunnerRequired");

                Hashtable listItemMetaInfo = SPCommonFunctions.GetListItemMetaInfo(pstrWebUrl, strShuttleFilePath, arrTemp);
                // If RunnerRequired is absent, neither flag is set, so the result is false with an
                // empty error message. The same happens when runner is required but the Runner
                // field is empty.
                if (listItemMetaInfo["RunnerRequired"] != null)
                {
                    // RunnerRequired = false lets any caller act and counts them as the runner, so
                    // the policy check below still applies.
                    if (Convert.ToBoolean(listItemMetaInfo["RunnerRequired"].ToString()))
                    {
                        if (metaInfo["Runner"] != null)
                        {
                            string strRunner = metaInfo["Runner"].ToString();
                            // strip everything up to '#' from the login name

                            int pos = strRunner.IndexOf('#');
                            strRunner = strRunner.Remove(0,pos + 1);

                             Logger.Debug("strRunner : " + strRunner);
                            // The stored runner matches when it equals either the login name or
                            // the display name, ignoring case.
                            if (strRunner.Equals(pstrspCurrentUserLoginName, StringComparison.InvariantCultureIgnoreCase) || strRunner.Equals(pstrspCurrentUserName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                blnCanExecuteAction = true;
                                blnLoggedInUserRunner = true;
                               
                            }
                            else {
                               strErrorMessage = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_UserNotRunner);
                            }

                        }
                    }
                    else {
                        blnCanExecuteAction = true;
                        blnLoggedInUserRunner = true;
                    }

                }

                Logger.Debug("blnCanExecuteAction : " + blnCanExecuteAction + "blnLoggedInUserRunner : " + blnLoggedInUserRunner);
                // The policy check runs only after the runner check has passed. It can turn an
                // allowed action into a refusal, but it never allows a refused one.
                if (blnLoggedInUserRunner)
                {

                    ArrayList arrPolicyRetValues = new ArrayList();

                    arrPolicyRetValues = CheckPolicy(objSPListItem, pstrSystemID, pstrClient, pstrWebUrl, pstrspCurrentUserLoginName, objScheduleDateTime, puintLcid);
                    // A failed policy check replaces the message with the generic run-later policy
                    // error; the detailed text in arrPolicyRetValues[1] is not passed on.
                    if (!Convert.ToBoolean(arrPolicyRetValues[0]))
                    {
                        blnCanExecuteAction = false;

                        strErrorMessage = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_RunLaterPolicyError); //"Run Later is not Valid.";
                    }

                }
            }
            else
            {
                // Reached only on a production system when the caller lacks the runner role.
                strErrorMessage = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_RunnerRoleRequird); //"You do not have the Runner Role.";
            }

            arrRetValue.Add(blnCanExecuteAction);
            arrRetValue.Add(strErrorMessage);

            Logger.Debug("Exiting...blnCanExecuteAction : " + blnCanExecuteAction + "strErrorMessage : " + strErrorMessage);

            return arrRetValue;
        }

        /// <summary>
        /// Delete Timer Job for Delete Permanently Option for shuttle File 
        /// </summary>
        /// <param name="pstrJobID"></param>
        /// <returns></returns>
        public Boolean DeleteJob(string pstrJobID, uint uintLCID)
        {
            SPFarm executingFarm = SPFarm.Local;
            // An empty or null ID skips the work and returns false. Any other ID either deletes
            // the job and returns true or throws.
            Guid gJobID = new Guid();
            SPJobDefinition currentJob = null;
            Boolean blnRetValue = false;
            if (!String.IsNullOrEmpty(pstrJobID))
            {
                // A string that is not a valid GUID makes the Guid constructor throw a
                // FormatException.
                gJobID = new Guid(pstrJobID);
                // The job is looked up in the local farm with the caller's own rights; only the
                // delete itself runs elevated.
                currentJob = executingFarm.GetObject(gJobID) as SPJobDefinition;

                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    if (currentJob != null)
                    {
                        currentJob.Delete();
                        blnRetValue = true;
                    }
                    else
                    { blnRetValue = false;
                        // An unknown job ID throws a localized "job does not exist" exception
                        // instead of returning false.
                        throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_JobNotExist, uintLCID));
                    }
                });
                
            }
            return blnRetValue;
        }

        /// <summary>
        /// Get Scheduled Job Details from TimerJobQueueing
        /// </summary>
        /// <param name="pintQueueingID"></param>
        /// <returns></returns>
        public DataTable GetScheduledJobDetails(int pintQueueingID)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pintQueueingID: " + pintQueueingID);
            var objTimerJobQueueing = new TimerJobQueueing();
            return objTimerJobQueueing.GetJobDetailsFromJobId(pintQueueingID);
        }

        /// <summary>
        /// Save Exection Date Time to TimerJobQueueing
        /// </summary>
        /// <param name="pintQueueingID"></param>
        /// <param name="objExecutionDateTime"></param>
        /// <returns></returns>
        public bool SaveExectionDateTime(int pintQueueingID, DateTime objExecutionDateTime)
        {
            var objTimerJobQueueing = new TimerJobQueueing();
            return objTimerJobQueueing.UpdateExectionDateTime(pintQueueingID, objExecutionDateTime);
        }

        /// <summary>
        /// Update the Job Info
        /// </summary>
        /// <param name="pintQueueingID"></param>
        /// <param name="pintTriggerType"></param>
        /// <param name="pstrCronString"></param>
        /// <param name="pstrUtcOffset"></param>
        /// <param name="pstrJobInfo"></param>
        /// <returns></returns>
        public bool SaveJobInfo(int pintQueueingID, DateTime pobjExecutionDateTime, int pintTriggerType, string pstrCronString, string pstrUtcOffset, string pstrJobInfo)
        {
            var objTimerJobQueueing = new TimerJobQueueing();
            
            // Without a new UTC offset, the job-info XML is stored exactly as given.
            if(!string.IsNullOrEmpty(pstrUtcOffset))
            {
                DataSet _ds = CommonFunctions.XmlString2DataSet(pstrJobInfo);
                if(_ds != null)
                {
                    // The job info is expected to be XML that turns into a key/value table; only
                    // the first row whose Key is 'UtcOffset' gets its value replaced.
                    DataRow[] _dr = _ds.Tables[0].Select("Key = 'UtcOffset'");
                    if(_dr.Length>0)
                    {
                        _dr[0]["value"] = pstrUtcOffset;
                        // The edit is committed before the DataSet is turned back into XML. If no
                        // UtcOffset row exists, pstrJobInfo keeps its original text.
                        _ds.AcceptChanges();
                        pstrJobInfo = CommonFunctions.DataSet2XmlString(_ds);
                    }
                }
            }
            // The data layer takes its arguments in a different order from this method: cron
            // string, job info, then trigger type.
            return objTimerJobQueueing.UpdateJobInfo(pintQueueingID, pobjExecutionDateTime, pstrCronString, pstrJobInfo, pintTriggerType);
        }

        /// <summary>
        /// Resume or Suspend Job
        /// </summary>
        /// <param name="pintQueueingID"></param>
        /// <param name="pblnIsEnable"></param>
        /// <returns></returns>
        public bool ResumeOrSuspendJob(int pintQueueingID, bool pblnIsEnable)
        {
            var objTimerJobQueueing = new TimerJobQueueing();
            return objTimerJobQueueing.ResumeSuspendJob(pintQueueingID, pblnIsEnable);
        }

        /// <summary>
        /// Delete Job by Query Job ID
        /// </summary>
        /// <param name="pintJobId"></param>
        /// <returns></returns>
        public bool DeleteJob(int pintJobId)
        {
            var objTimerJobQueueing = new TimerJobQueueing();
            // This overload works on a queue row ID, while the string overload above deletes a
            // SharePoint timer job by GUID.
            return objTimerJobQueueing.DeleteJobByJobId(pintJobId);
        }

        /// <summary>
        /// Delete Queued Job For File
        /// </summary>
        /// <param name="intSiteConfigId"></param>
        /// <param name="pstrFileUrl"></param>
        /// <returns></returns>
        public void DeleteQueuedJobForFile(int intSiteConfigId, string pstrFileUrl) 
        {
           
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  intSiteConfigId : " + intSiteConfigId + 
                        " pstrFileUrl : " + pstrFileUrl);
            var objTimerJobQueueing = new TimerJobQueueing();
            // Queued rows are found by file URL.
            DataTable dtQueuedJobDetails = objTimerJobQueueing.GetJobDetailsFronFileUrl(pstrFileUrl);
                    if (dtQueuedJobDetails != null)
                    {
                        if (dtQueuedJobDetails.Rows.Count > 0)
                        {
                            int intTotalRow = dtQueuedJobDetails.Rows.Count;
                            // Each queued row for the file is deleted through its own
                            // DeleteJobByJobId call with that row's TimerJobQueueingID.
                            for (int k = 0; k < intTotalRow; k++)
                            {
                                int intTimerJobQueeingID = Convert.ToInt32(dtQueuedJobDetails.Rows[k]["TimerJobQueueingID"].ToString());
                                objTimerJobQueueing.DeleteJobByJobId(intTimerJobQueeingID);
                            }
                        }
                    }

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Update Queued Job For File
        /// </summary>
        /// <param name="pstrFileUrl"></param>
        /// <returns></returns>
        public void UpdateQueuedJobForFile(string pstrFileUrl)
        {
            var objTimerJobQueueing = new TimerJobQueueing();
            DataTable dtQueuedJobDetails = objTimerJobQueueing.GetJobDetailsFronFileUrl(pstrFileUrl);
            if (dtQueuedJobDetails != null)
            {
                if (dtQueuedJobDetails.Rows.Count > 0)
                {
                    DataRow drQueuedJobDetails = null;
                    // Only the first queued row for the file is marked Completed; any further rows
                    // keep their status.
                    drQueuedJobDetails = dtQueuedJobDetails.Rows[0];

                    QueuedJobInfo  objQueuedJobInfo = new QueuedJobInfo();
                    // The row is loaded first so that Update writes back its other fields
                    // unchanged, with only StatusID set to Completed.
                    objQueuedJobInfo.Populate(drQueuedJobDetails);
                    objQueuedJobInfo.StatusID = TimerJobStatus.Completed;
                    objQueuedJobInfo.Update();
                }
            }
        }

        /// <summary>
        /// Get Queued Jobs For Current User By Status Id
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrUserName"></param>
        /// <param name="pintStatusId"></param>
        /// <param name="pintProductId"></param>
        /// <returns></returns>
        public DataTable GetScheduledJobsForCurrentUserByStatusId(string pstrSiteUrl, string pstrUserName, int pintStatusId, int pintProductId)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  pstrSiteUrl :" + pstrSiteUrl +" pstrUserName : " + pstrUserName + " pintStatusId : " + pintStatusId + " pintProductId" + pintProductId);
            

            var _SiteConfiguration = new SiteConfiguration();
            // The site URL is turned into its configuration ID, which scopes the queue query to
            // that site.
            int intSiteConfigId = _SiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
            // Site-administrator membership is checked with the role definition name resolved for
            // this site, and the result goes to the data layer together with the user name.
            bool IsRALNEDORAdmin = RoleDefinition.CheckRole(pstrSiteUrl, pstrUserName, SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteUrl, () => Resources.Talberen_Common.RoleDefinationName_RALNEDORSiteAdministrators));
            var objTimerJobQueueing = new TimerJobQueueing();
            return objTimerJobQueueing.GetJobsByStatusId(intSiteConfigId, pstrUserName, IsRALNEDORAdmin, pintStatusId, pintProductId);
        }

        /// <summary>
        /// Get Timer Job Status DataSet
        /// </summary>
        /// <returns></returns>
        public DataSet GetTimerJobStatusDataSet()
        {
            Logger.Debug("Entering...");
            var objTimerStatus = new TimerServiceStatusMaster();
            return objTimerStatus.GetStatusList();
        }

        /// <summary>
        /// Get Products for the current user.
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrUserName"></param>
        /// <returns></returns>
        public DataTable GetProductsList(string pstrSiteUrl, string pstrUserName)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  pstrSiteUrl : " + pstrSiteUrl + " pstrUserName : " + pstrUserName);
            

            var _SiteConfiguration = new SiteConfiguration();
            int intSiteConfigId = _SiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
            // The product list query is scoped to this site's configuration ID and gets the same
            // site-admin flag and user name as the status query above.
            bool IsRALNEDORAdmin = RoleDefinition.CheckRole(pstrSiteUrl, pstrUserName, SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteUrl, () => Resources.Talberen_Common.RoleDefinationName_RALNEDORSiteAdministrators));
            var objTimerJobQueueing = new TimerJobQueueing();
            DataTable dtProductsList = objTimerJobQueueing.GetProductsList(intSiteConfigId, IsRALNEDORAdmin, pstrUserName);
            Logger.Debug("Exiting...");
            return dtProductsList;
        }
        #region[private methods]

        private ArrayList CheckPolicy(SPListItem objSPListItem, string pstrSystemID, string pstrClient, string pstrSiteUrl, string pstrUserLoginName, DateTime objScheduleDateTime, uint puintLcid)
        {
            Logger.Debug("Entering...");

            Logger.Debug("Parameters:  pstrSystemID : " + pstrSystemID + " pstrClient : " + pstrClient + " pstrSiteUrl : " + pstrSiteUrl + " pstrUserLoginName : " + pstrUserLoginName + " objScheduleDateTime : " + objScheduleDateTime.ToString());
            ArrayList arrRetValue = new ArrayList();
            string strTcode = string.Empty;

            //Get the TCode
            strTcode = SPCommonFunctions.GetTcodeValueForDataFile(pstrSiteUrl, objSPListItem, puintLcid);

            ShuttleServices objShuttleServices = new ShuttleServices();

            EnuSapServerType enuSapServerType = EnuSapServerType.None;

            DataTable objDataTable = new DataTable();
            objDataTable.Columns.Add("CanExecuteAction", typeof(bool));
            objDataTable.Columns.Add("Error", typeof(string));
            DataRow objDataRow = objDataTable.NewRow();
            // The production check runs first. A system that passes neither check stays
            // EnuSapServerType.None and is still passed on to the policy check.
            if (ShuttleServices.CheckServerProduction(pstrSiteUrl, pstrSystemID, pstrClient))
            {
                enuSapServerType = EnuSapServerType.Production;
            }
            else if (ShuttleServices.CheckServerNonProduction(pstrSiteUrl, pstrSystemID, pstrClient))
            {
                enuSapServerType = EnuSapServerType.NonProduction;
            }

            // ShuttleServices writes its decision into objDataRow's CanExecuteAction and Error
            // columns through the ref parameter.
            objShuttleServices.CheckPolicy(pstrSiteUrl, pstrUserLoginName, pstrSystemID, pstrClient, enuSapServerType,
                strTcode, objScheduleDateTime, ref objDataRow, puintLcid);

                bool blnCanExecuteAction = Convert.ToBoolean(objDataRow["CanExecuteAction"]);
                string strError = string.Empty;
                if (!blnCanExecuteAction)
                {
                    // The error text is copied only when the action is refused, so a success
                    // always returns an empty string in [1].
                    strError = objDataRow["Error"].ToString();
                }
                arrRetValue.Add(blnCanExecuteAction);
                arrRetValue.Add(strError);

            Logger.Debug("Exiting...");

            return arrRetValue;
        }

        private bool CheckIfServerProduction(string pstrSystemID, string pstrClient, string pstrWebUrl)
        {
            Logger.Debug("Entering...");
            ShuttleServices objShuttleServices = new ShuttleServices();

            bool blnServerProduction = false;

            // Production status depends only on this system/client pair for the given web URL.
            if (ShuttleServices.CheckServerProduction(pstrWebUrl, pstrSystemID, pstrClient))
            {
                blnServerProduction = true;
            }

            Logger.Debug("blnServerProduction : " + blnServerProduction);
            return blnServerProduction;
        }

        #endregion
    }
}
