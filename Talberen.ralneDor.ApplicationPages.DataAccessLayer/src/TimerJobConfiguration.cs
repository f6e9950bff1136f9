/*
 * Keeps per-site timer job retry settings, the Recurrence count and the RecurrenceTime interval,
 * in TIMERJOBCONFIGURATION. Each method turns the SharePoint site URL into a site configuration id
 * through SiteConfiguration.GetSiteConfigIDBySiteUrl, then runs one SQL statement keyed on that id
 * through SqlHelper. AddTimerJobConfig inserts without checking for an existing row, and
 * UpdateTimerJobSettings changes only rows already there, so a site's row must be added before an
 * update can report success. UpdateTimerJobSettings and GetTimerJobSettings are static, while
 * AddTimerJobConfig needs an instance.
 */
using System;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.SQL;
using Talberen.ralneDor.Logging;
using System.Data;


namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer 
{
    /// <summary>
    /// Contains data access methods for Timer job settings
    /// </summary>
    public class TimerJobConfiguration
    {
        /// <summary>
        /// Update timer job settings
        /// </summary>
        /// <param name="pintRecurrence">Number of Retries</param>
        /// <param name="pintRecurrenceTime">Duration between retries</param>
        /// <param name="pstrSiteUrl">Sharepoint Site URL</param>
        /// <param name="pstrShuttleUserName">Shuttle User Name</param>
        /// <returns></returns>
        public static bool UpdateTimerJobSettings(int pintRecurrence, int pintRecurrenceTime,string pstrSiteUrl, string pstrShuttleUserName) 
        {
            Logger.Debug("Parameters:  Number of retries: " + pintRecurrence + "," +
                  "Duration between retries: " + pintRecurrenceTime + " pstrSiteUrl: " + pstrSiteUrl + "," +
                  "pstrShuttleUserName: " + pstrShuttleUserName);
            bool isSuccessfull = false;
            string pstrSQLConnection = DBConnection.SQLDBConnection;
            
            // The modification time is the current UTC time, passed as a formatted string, so
            // callers cannot supply their own timestamp.
            string modifiedOn = SPCommonFunctions.GetISO8601FormattedString(DateTime.UtcNow); 
            SiteConfiguration scConfig = new SiteConfiguration();
            // The id returned by the lookup is used as is, with no check before it goes into the
            // WHERE clause.
            int SiteConfigId = scConfig.GetSiteConfigIDBySiteUrl(pstrSiteUrl);


            System.Data.SqlClient.SqlParameter[] prm = new System.Data.SqlClient.SqlParameter[5];
            prm[0] = new System.Data.SqlClient.SqlParameter("@pintSiteConfigID", SiteConfigId);
            prm[1] = new System.Data.SqlClient.SqlParameter("@pintRecurrence", pintRecurrence);
            prm[2] = new System.Data.SqlClient.SqlParameter("@pintRecurrenceTime", pintRecurrenceTime);
            prm[3] = new System.Data.SqlClient.SqlParameter("@pstrShuttleUserName", pstrShuttleUserName);
            prm[4] = new System.Data.SqlClient.SqlParameter("@strCurrentDateTime", modifiedOn);
            // Only rows whose SITECONFIGID equals the looked-up id change. The recurrence values
            // are written exactly as given, with no range check here.
            string pstrSQLUpdateTimerConfig = @" UPDATE TIMERJOBCONFIGURATION  
                                                        SET Recurrence = @pintRecurrence,  RecurrenceTime = @pintRecurrenceTime, 
                                                         MODIFIEDBY = @pstrShuttleUserName, MODIFIEDON = @strCurrentDateTime 
                                                        WHERE SITECONFIGID= @pintSiteConfigId"; 

            int intRecordAffected = SqlHelper.ExecuteNonQuery(pstrSQLConnection, System.Data.CommandType.Text, pstrSQLUpdateTimerConfig, prm);


            // An affected count of 0, for example when the site has no row yet, gives false; 1 or
            // more gives true.
            if (intRecordAffected > 0)
            {
                isSuccessfull = true;
            }

            return isSuccessfull;
        }


        /// <summary>
        /// Add Timer Job Configuration
        /// </summary>
        /// <param name="pintRecurrence">Number of retries</param>
        /// <param name="pintRecurrenceTime">Duration between retries</param>
        /// <param name="pstrSiteUrl">Site Url</param>
        /// <param name="pstrShuttleUserName">User name</param>
        /// <returns>returns True if nsert Query is Inserted or else returns False</returns>
        public bool AddTimerJobConfig(int pintRecurrence, int pintRecurrenceTime, string pstrSiteUrl, string pstrShuttleUserName)
        {
            Logger.Debug("Parameters:  Number of retries: " + pintRecurrence + "," +
                   "Duration between retries: " + pintRecurrenceTime + " pstrSiteUrl: " + pstrSiteUrl + "," +
                   "pstrShuttleUserName: " + pstrShuttleUserName);
            string pstrSQLConnection = DBConnection.SQLDBConnection;
            // The created time is the current UTC time, formatted the same way as the modified
            // time in UpdateTimerJobSettings.
            string createdon = SPCommonFunctions.GetISO8601FormattedString(DateTime.UtcNow);
            SiteConfiguration scConfig = new SiteConfiguration();
            int SiteConfigId = scConfig.GetSiteConfigIDBySiteUrl(pstrSiteUrl);


            System.Data.SqlClient.SqlParameter[] prm = new System.Data.SqlClient.SqlParameter[5];
            prm[0] = new System.Data.SqlClient.SqlParameter("@pintSiteConfigID", SiteConfigId);
            prm[1] = new System.Data.SqlClient.SqlParameter("@pintRecurrence", pintRecurrence);
            prm[2] = new System.Data.SqlClient.SqlParameter("@pintRecurrenceTime", pintRecurrenceTime);
            prm[3] = new System.Data.SqlClient.SqlParameter("@pstrShuttleUserName", pstrShuttleUserName);
            prm[4] = new System.Data.SqlClient.SqlParameter("@strCurrentDateTime", createdon);
            // No existence check comes before this insert, so calling it twice for one site
            // attempts a second row for that SITECONFIGID.
            string pstrSQLAddTimerConfig = @" INSERT INTO TIMERJOBCONFIGURATION(SITECONFIGID,Recurrence,RecurrenceTime,CREATEDBY,CREATEDON) "
                + @" VALUES( @pintSiteConfigID, @pintRecurrence, @pintRecurrenceTime,@pstrShuttleUserName,@strCurrentDateTime)"; 
            
            bool blnInserted = false;
            int intRecordAffected = Convert.ToInt32(SqlHelper.ExecuteNonQuery(pstrSQLConnection, System.Data.CommandType.Text, pstrSQLAddTimerConfig, prm));

            if (intRecordAffected > 0)
            {
                blnInserted = true;
            }

            return blnInserted;

        }
        /// <summary>
        /// Get Timer Job Settings
        /// </summary>
        /// <param name="pstrSiteUrl">Sharepoint Site URL</param>
        /// <returns>Datatable containing timer job settings</returns>
        public static DataTable GetTimerJobSettings(string pstrSiteUrl)
        {
            Logger.Debug("Parameters:  pstrSiteUrl: " + pstrSiteUrl);
            DataTable dt = null;

            SiteConfiguration scConfig = new SiteConfiguration();
            int SiteConfigId=scConfig.GetSiteConfigIDBySiteUrl(pstrSiteUrl);  


            string strConData = DBConnection.SQLDBConnection;
            // The id is written straight into the query text rather than passed as a parameter.
            // Because it is an int, a site id of 7 yields WHERE SITECONFIGID = 7.
            string pstrSQLSelectTimerSettingsQuery = "SELECT Recurrence, RecurrenceTime FROM TIMERJOBCONFIGURATION WHERE SITECONFIGID = " + SiteConfigId + "";

            System.Data.DataSet ds = SqlHelper.ExecuteDataset(strConData, System.Data.CommandType.Text, pstrSQLSelectTimerSettingsQuery);

            // Returns null only when no DataSet or no table comes back. Otherwise it returns the
            // first table, whose rows hold the Recurrence and RecurrenceTime values for the site.
            if (ds != null && ds.Tables.Count > 0)
            {
                dt = ds.Tables[0];
            }
            return dt;
        }
    }
}
