using System;
using System.Web;
using System.Web.Services;
using System.Web.Configuration;
using System.Data;
using System.Threading;
using System.Globalization;
using Microsoft.SharePoint;

using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;

using Talberen.ralneDor.Logging;
using System.Collections.Generic;
using Talberen.ralneDor.Localization;
using System.Resources;

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// Summary description for WSScheduller
    /// </summary>
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.Web.Services.WebService(Namespace = "http://tempuri.org/")]
    [System.ComponentModel.ToolboxItem(false)]
    public class WSSchedulerService : System.Web.Services.WebService
    {
        /// <summary>
        /// To Get the sqlSHUTTLE host and port of the site
        /// </summary>
        /// <param name="pstrSiteURL">The Site URL</param>
        /// <returns></returns>    
        [WebMethod]
        public string GetSQLShuttleHostPortAsString(string pstrSiteURL)
        {
            try
            {
                return ScheduledJobService.GetSQLShuttleHostPortAsString(pstrSiteURL);
            }
            catch(Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Insert Scheduled Jobs in DataBase
        /// </summary>
        /// <param name="pstrFileName">pstrFileName</param>
        /// <param name="pstrSiteUrl">pstrSiteUrl</param>
        /// <param name="dtNextRunTime">dtNextRunTime</param>
        /// <param name="pstrUserName">pstrUserName</param>
        /// <param name="pstrCronString">pstrCronString</param>
        /// <param name="pstrSAPServer">pstrSAPServer</param>
        /// <param name="intTriggerType">intTriggerType</param>
        /// <param name="strTimeSapn">strTimeSapn</param>
        /// <returns></returns>
        [WebMethod]
        public bool AddJobInDB(string pstrFileName, string pstrSiteUrl, DateTime dtNextRunTime, string pstrUserName, string pstrCronString, string pstrSAPServer, int intTriggerType, string pstrJobInfo, string strTimeSapn)
        {
            // The caller's user name is replaced with the account name resolved for this site
            // before the job is stored.
            pstrUserName = Talberen.ralneDor.ApplicationPages.Common.SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);
            QueryScheduling qs = new QueryScheduling();
            return qs.AddJobInDB(pstrFileName, pstrSiteUrl, dtNextRunTime, pstrUserName, pstrCronString, pstrSAPServer, intTriggerType, pstrJobInfo, strTimeSapn);
        }

        /// <summary>
        /// Get Scheduled timer Jobs from database
        /// </summary>
        /// <param name="pstrSiteUrl">pstrSiteUrl</param>
        /// <param name="pstrUserName">pstrUserName</param>
        /// <returns></returns>
        [WebMethod]
        public DataSet GetScheduledTimerJobs(string pstrSiteUrl, string pstrUserName)
        {
            ScheduledJobService objService = new ScheduledJobService();

            DataTable dtJobs = objService.GetTimerJobs(pstrSiteUrl, pstrUserName);

            // An empty DataSet, not null, is returned when no jobs come back, so callers always
            // receive a DataSet.
            DataSet retDs = new DataSet();
            if (dtJobs != null)
            {
                // Copy is needed because a DataTable can belong to only one DataSet; adding the
                // returned table directly throws if it already has an owner.
                retDs.Tables.Add(dtJobs.Copy());
            }
            return retDs;
        }

        /// <summary>
        /// To Get SAP Server List or to run queries later
        /// </summary>
        /// <param name="pstrSiteUrl">The site URL</param>
        /// <param name="pstrUserName">The username</param>
        /// <returns>Return the dataset</returns> 
        [WebMethod]
        public DataSet GetSAPServerListForRunLater(string pstrSiteUrl, string pstrUserName)
        {
            // The same account name resolution as AddJobInDB is applied before looking up servers
            // and credentials.
            pstrUserName = Talberen.ralneDor.ApplicationPages.Common.SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);
            ShuttleServices iObjShuttleServices = new ShuttleServices();
            DataTable dtServers = iObjShuttleServices.GetSapServerListWithSAPCredentials(pstrSiteUrl, pstrUserName);

            DataSet retDs = new DataSet();
            if (dtServers != null)
            {
                // The copy is needed for the same reason as in GetScheduledTimerJobs.
                retDs.Tables.Add(dtServers.Copy());
            }
            return retDs;
        }

        /// <summary>
        /// To Delete Schedule timer Job
        /// </summary>
        /// <param name="pstrJobID">pstrJobID</param>
        [WebMethod]
        public bool DeleteScheduledTimerJob(string pstrJobID)
        {
            // Defaults to the current UI culture's LCID; an optional "CultureInfo" query value
            // overrides it.
            uint intCultureInfo = (uint)Thread.CurrentThread.CurrentUICulture.LCID;
            if (Context.Request.QueryString["CultureInfo"] != null)
            {
                // TryParse sets the out value to 0 on failure, so the default must be restored
                // here; a non-numeric or negative value falls back to the current UI culture.
                if (!uint.TryParse(Context.Request.QueryString["CultureInfo"], out intCultureInfo))
                {
                    intCultureInfo = (uint)Thread.CurrentThread.CurrentUICulture.LCID;
                }
            }

            ScheduledJobService objService = new ScheduledJobService();
            return objService.DeleteJob(pstrJobID, intCultureInfo);
        }
    }
}
