using System;
using System.Data;
using System.Data.SqlClient;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// Data access for the SCHEDULEDJOBS table. Nearly every query is scoped by site config id, and
    /// every string parameter is sent as an empty string when null, so a null argument matches rows
    /// holding empty text rather than rows holding NULL.
    /// </summary>
    public sealed class ScheduledJobs
    {
        /// <summary>
        /// Returns the Shuttle host and port number joined by a colon
        /// </summary>
        public string GetSQLShuttleHostPortAsstring(int pintSiteConfigID)
        {
            Logger.Debug("Parameters:  pintSiteConfigID: " + pintSiteConfigID);
            // The host and port come from the first row of the shuttle IP configuration for this
            // site; any further rows are ignored.
            var dsSQLShuttleIPConfiguration = new SQLSHUTTLEIPConfiguration().GetSqlShuttleIPConfig(pintSiteConfigID);
            string strShuttleHostAndPort = string.Empty;
            // When the site has no shuttle configuration the result is an empty string, not null,
            // so callers should test with string.IsNullOrEmpty.
            if (dsSQLShuttleIPConfiguration.Rows.Count > 0)
            {
                strShuttleHostAndPort = dsSQLShuttleIPConfiguration.Rows[0]["SQLSHUTTLEIP"] + ":" + dsSQLShuttleIPConfiguration.Rows[0]["SQLSHUTTLEPORT"];
            }
            return strShuttleHostAndPort;
        }

        /// <summary>
        /// Check whether given job id exist or not
        /// </summary>
        /// <param name="pstrJobID">the job id</param>
        /// <param name="pintSiteConfigID">the site config id</param>
        /// <returns>true if exist, false if not exist</returns>
        public bool IsJobExistInSite(string pstrJobID, int pintSiteConfigID)
        {
            var strSQL = SQL.DBConnection.SQLDBConnection;
            var sqlParam = new SqlParameter[2];
            sqlParam[0] = new SqlParameter("@pintSiteConfigID", pintSiteConfigID);
            // A null job id becomes an empty string, so the check then only finds a job whose id
            // is stored as empty text.
            sqlParam[1] = new SqlParameter("@pstrJobID", pstrJobID ?? string.Empty);
            var strQuery = @"SELECT  COUNT(SCHEDULEDJOBS.JOBID) " +
                    "FROM SCHEDULEDJOBS" +
                        " WHERE SCHEDULEDJOBS.SITECONFIGID = @pintSiteConfigID AND SCHEDULEDJOBS.JOBID = @pstrJobID";

            // COUNT always returns one row, so the scalar is never null here. Any count above
            // zero, including duplicate job ids within one site, is reported as true.
            int intCount = Convert.ToInt32(SQL.SqlHelper.ExecuteScalar(strSQL, CommandType.Text, strQuery, sqlParam));
            if (intCount > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Return Datatable containing all the Jobs which are belongs to given Site ID.
        /// </summary>
        /// <returns> Returns Datatable containing all Jobs related to the Site. </returns>
        public DataTable GetAllJobsListBySiteConfigId(int pintSiteConfigID)
        {
            // Passing null for the user name skips the user filter, so this returns every job of
            // the site regardless of owner.
            return GetAllJobsListBySiteConfigIdForUser(null, null, pintSiteConfigID);
        }

        /// <summary>
        /// To get the list of scheduled jobs by SPD domain Name and SPD Username.
        /// </summary>
        /// <param name="pstrSPDMName">SPD domain Name</param>
        /// <param name="pstrSPUserName">SPD Username</param>
        /// <param name="pintSiteConfigID">Site Config ID</param>
        public DataTable GetAllJobsListBySiteConfigIdForUser(string pstrSPDMName, string pstrSPUserName, int pintSiteConfigID)
        {
            var strSQL = SQL.DBConnection.SQLDBConnection;
            var sqlParam = new SqlParameter[3];
            sqlParam[0] = new SqlParameter("@pintSiteConfigID", pintSiteConfigID);
            sqlParam[1] = new SqlParameter("@pstrSPDMName", pstrSPDMName ?? string.Empty);
            sqlParam[2] = new SqlParameter("@pstrSPUserName", pstrSPUserName ?? string.Empty);
            // The shared column list ends with "FROM SCHEDULEDJOBS " and a trailing space, which
            // is what lets this WHERE clause be appended directly.
            var strQuery = GetJobDetailsQuerystring() + "WHERE SCHEDULEDJOBS.SITECONFIGID = @pintSiteConfigID ";
            // The user filter depends only on the user name being non-null. If the user name is
            // given but the domain is null, the domain is matched against an empty string and is
            // not ignored.
            if (pstrSPUserName != null)
            {
                strQuery += "AND SCHEDULEDJOBS.SPDOMAINNAME = @pstrSPDMName AND SCHEDULEDJOBS.SPDMUSERNAME = @pstrSPUserName ";
            }
            // ORDER BY has to come after every WHERE and AND fragment, so it is appended last.
            strQuery += "ORDER BY SCHEDULEDJOBS.JOBID";
            var dsJob = SQL.SqlHelper.ExecuteDataset(strSQL, CommandType.Text, strQuery, sqlParam);
            // Only the first table of the dataset is returned; an empty result is an empty table,
            // not null.
            return dsJob.Tables[0];
        }

        /// <summary>
        /// Retrieves All Scheduled Timer Job Details which are belongs to the given JobName
        /// </summary>
        /// <param name="pstrJobName">Job Name as String</param>
        /// <returns>Datatable containing the scheduled job details which are belongs to given JobName</returns>
        public DataTable GetJobDetailsForJobName(string pstrJobName)
        {
            var strSQL = SQL.DBConnection.SQLDBConnection;
            var sqlParam = new SqlParameter[1];
            sqlParam[0] = new SqlParameter("@pstrJobName", pstrJobName ?? string.Empty);
            // The job name parameter is matched against JOBID and not against any name column. The
            // query is not scoped to a site, so jobs with the same id on several sites all come
            // back.
            var strQuery = GetJobDetailsQuerystring() + "WHERE SCHEDULEDJOBS.JOBID = @pstrJobName ";
            var dsJob = SQL.SqlHelper.ExecuteDataset(strSQL, CommandType.Text, strQuery, sqlParam);
            return dsJob.Tables[0];
        }

        /// <summary>
        /// Function which returns the Select Query string with Coloumn Names which are common to all cases.
        /// </summary>
        /// <returns>Returns the Select Query string with Coloumn Names</returns>
        public static string GetJobDetailsQuerystring()
        {
            // Shared SELECT list for the job queries. It ends with a trailing space so that
            // callers can append a WHERE clause directly, and callers index the result columns by
            // these names, so renaming or reordering a column affects every query built on it.
            return @"SELECT SCHEDULEDJOBS.JOBID, 
                             SCHEDULEDJOBS.SPDOMAINNAME, 
                            SCHEDULEDJOBS.SPDMUSERNAME,
                            SCHEDULEDJOBS.LASTSTATUS, 
                            SCHEDULEDJOBS.LASTEXCEPTION,
                            SCHEDULEDJOBS.LASTRUNTIME,
                            SCHEDULEDJOBS.NEXTRUNTIME,
                            SCHEDULEDJOBS.QUERYFILEURL, 
                            SCHEDULEDJOBS.MAXNUMOFRECS,
                            SCHEDULEDJOBS.CREATIONTIME,
                            SCHEDULEDJOBS.CRONstring,
                            SCHEDULEDJOBS.QUERYEXECTIMESECS,
                            SCHEDULEDJOBS.SQLCONNSTR,
                            SCHEDULEDJOBS.SPCONNSTR, 
                            SCHEDULEDJOBS.SAPCONNSTR,
                            SCHEDULEDJOBS.QUERYTEXT, 
                            SCHEDULEDJOBS.DMUSERNAME, 
                            SCHEDULEDJOBS.DMPASSWD, 
                            SCHEDULEDJOBS.PRODUCTNAME, 
                            SCHEDULEDJOBS.DOMAINNAME 
                            FROM SCHEDULEDJOBS ";
        }

        /// <summary>
        /// Adds a New Scheduled Job
        /// </summary>
        /// <param name="pintSiteConfigID">The Site Config Identifier</param>
        /// <param name="pstrJobID">The Job Identifier</param>
        /// <param name="pstrDomainName">The DM Domain Name</param>
        /// <param name="pstrDmUserName">The DM User Name</param>
        /// <param name="pstrDmUserPasswd">The DM User Password</param>
        /// <param name="pstrLastStatus">The Last Status</param>
        /// <param name="pstrLastException">The Last Exceptions</param>
        /// <param name="pstrLastRunTime">The Last run time</param>
        /// <param name="pstrNextRunTime">The Next run time</param>
        /// <param name="pstrQueryFileURL">The Query file url</param>
        /// <param name="pintMaxNumRecs">The Max records</param>
        /// <param name="pstrSapConnstring">The SAP Connection string</param>
        /// <param name="pstrSqlConnstring">The SQL Options</param>
        /// <param name="pstrCronstring">The Cron Entry String</param>
        /// <param name="pstrSPDomainName">The SP DM Domain Name</param>
        /// <param name="pstrSPDmUserName">The SP DM User Name</param>
        /// <param name="pstrSPDmConnStr">The SP DM Connection String</param>
        /// <param name="pstrQueryText">The User entered Query Text </param>
        /// <param name="pstrProductName">Current product Name</param>
        /// <returns>Bool value to indicate whether the new scheduled job is added or not.</returns>
        public bool AddJob(int pintSiteConfigID,
                                    string pstrJobID, string pstrDomainName,
                                    string pstrDmUserName, string pstrDmUserPasswd,
                                    string pstrLastStatus, string pstrLastException,
                                    string pstrLastRunTime, string pstrNextRunTime,
                                    string pstrQueryFileURL, int pintMaxNumRecs, string pstrSapConnstring, string pstrSqlConnstring,
                                    string pstrCronstring, string pstrSPDomainName, string pstrSPDmUserName, string pstrSPDmConnStr, string pstrQueryText,
                                    string pstrProductName)
        {
            var strSQL = SQL.DBConnection.SQLDBConnection;
            var sqlParam = new SqlParameter[19];
            // The parameter names must match the placeholders in the INSERT text below. Their
            // order in this array does not matter, because they are bound by name.
            sqlParam[0] = new SqlParameter("@pstrJobID", pstrJobID ?? string.Empty);
            sqlParam[1] = new SqlParameter("@pstrDomainName", pstrDomainName ?? string.Empty);
            sqlParam[2] = new SqlParameter("@pstrDmUserName", pstrDmUserName ?? string.Empty);
            sqlParam[3] = new SqlParameter("@pstrDmUserPasswd", pstrDmUserPasswd ?? string.Empty);
            sqlParam[4] = new SqlParameter("@pintSiteConfigID", pintSiteConfigID);
            sqlParam[5] = new SqlParameter("@pstrLastStatus", pstrLastStatus ?? string.Empty);
            sqlParam[6] = new SqlParameter("@pstrLastException", pstrLastException ?? string.Empty);
            sqlParam[7] = new SqlParameter("@pstrNextRunTime", pstrNextRunTime ?? string.Empty);
            sqlParam[8] = new SqlParameter("@pstrQueryFileURL", pstrQueryFileURL ?? string.Empty);
            sqlParam[9] = new SqlParameter("@pintMaxNumRecs", pintMaxNumRecs);
            sqlParam[10] = new SqlParameter("@pstrSapConnstring", pstrSapConnstring ?? string.Empty);
            sqlParam[11] = new SqlParameter("@pstrSqlConnstring", pstrSqlConnstring ?? string.Empty);
            // The creation time is the current UTC time stored as text in the server's current
            // culture format, so its string form depends on the host's regional settings.
            sqlParam[12] = new SqlParameter("@pstrCreationTime", System.DateTime.UtcNow.ToString());
            sqlParam[13] = new SqlParameter("@pstrCronstring", pstrCronstring ?? string.Empty);
            sqlParam[14] = new SqlParameter("@pstrSPDomainName", pstrSPDomainName ?? string.Empty);
            sqlParam[15] = new SqlParameter("@pstrSPDmUserName", pstrSPDmUserName ?? string.Empty);
            sqlParam[16] = new SqlParameter("@pstrSPDmConnStr", pstrSPDmConnStr ?? string.Empty);
            sqlParam[17] = new SqlParameter("@pstrQueryText", pstrQueryText ?? string.Empty);
            sqlParam[18] = new SqlParameter("@pstrProductName", pstrProductName ?? string.Empty);
            var strQuery = @"INSERT INTO SCHEDULEDJOBS " +
                                    "(JOBID, " +
                                    "DOMAINNAME, " +
                                    "DMUSERNAME, " +
                                    "DMPASSWD, " +
                                    "SITECONFIGID, " +
                                    "LASTSTATUS, " +
                                    "LASTEXCEPTION, " +
                                    "NEXTRUNTIME, " +
                                    "QUERYFILEURL, " +
                                    "MAXNUMOFRECS, " +
                                    "SAPCONNSTR, " +
                                    "SQLCONNSTR, " +
                                    "CREATIONTIME, " +
                                    "CRONstring," +
                                    "SPDOMAINNAME," +
                                    "SPDMUSERNAME," +
                                    "SPCONNSTR, " +
                                    "QUERYTEXT ," +
                                    "PRODUCTNAME" +
                                    ") VALUES ( " +
                                    "@pstrJobID, @pstrDomainName, @pstrDmUserName, @pstrDmUserPasswd, @pintSiteConfigID, @pstrLastStatus, " +
                                    "@pstrLastException, @pstrNextRunTime, @pstrQueryFileURL, @pintMaxNumRecs, " +
                                    "@pstrSapConnstring, @pstrSqlConnstring, @pstrCreationTime, @pstrCronstring, @pstrSPDomainName, @pstrSPDmUserName, " +
                                    "@pstrSPDmConnStr, @pstrQueryText, @pstrProductName " +
                                    ") ";
            bool bolValue = false;
            // Success means the returned affected count is above zero. A failed insert, such as a
            // constraint violation, surfaces as an exception rather than as false.
            int intCount = Convert.ToInt32(SQL.SqlHelper.ExecuteNonQuery(strSQL, CommandType.Text, strQuery, sqlParam));
            if (intCount > 0)
            {
                bolValue = true;
            }
            return bolValue;
        }

        /// <summary>
        /// Updates Scheduled Job
        /// </summary>
        /// <param name="pintSiteConfigID">the site configuration id</param>
        /// <param name="pstrJobID">the job name</param>
        /// <param name="pstrLastStatus">the last status</param>
        /// <param name="pstrLastException">the last exception</param>
        /// <param name="pstrLastRunTime">the last run time</param>
        /// <param name="pstrNextRunTime">The next run time</param>
        /// <param name="pintNumOfRecs">Nnumber of records</param>
        /// <param name="pintQueryTimeSecs">query execution time in seconds</param>
        /// <returns>Bool value to indicate whether the  scheduled job is Updated or not.</returns>
        public bool UpdateJob(int pintSiteConfigID, string pstrJobID, string pstrLastStatus,
                              string pstrLastException, string pstrLastRunTime, string pstrNextRunTime, int pintNumOfRecs, int pintQueryTimeSecs)
        {
            bool bolValue = false;
            var strSQL = SQL.DBConnection.SQLDBConnection;
            var sqlParam = new SqlParameter[7];
            sqlParam[0] = new SqlParameter("@pstrLastStatus", pstrLastStatus ?? string.Empty);
            sqlParam[1] = new SqlParameter("@pstrLastException", pstrLastException ?? string.Empty);
            sqlParam[2] = new SqlParameter("@pstrLastRunTime", pstrLastRunTime ?? string.Empty);
            sqlParam[3] = new SqlParameter("@pstrNextRunTime", pstrNextRunTime ?? string.Empty);
            sqlParam[4] = new SqlParameter("@pintNumOfRecs", pintNumOfRecs);
            sqlParam[5] = new SqlParameter("@pintQueryTimeSecs", pintQueryTimeSecs);
            // Only the job id identifies the row to update; the site config id argument is not
            // sent as a parameter.
            sqlParam[6] = new SqlParameter("@pstrJobID", pstrJobID ?? string.Empty);
            // The number of records is not written: MAXNUMOFRECS holds the maximum that AddJob
            // stores for the job, and a run's count must not replace it.
            var strQuery = @"UPDATE SCHEDULEDJOBS " +
                                  "SET LASTSTATUS = @pstrLastStatus, " +
                                   "LASTEXCEPTION = @pstrLastException, " +
                                   "LASTRUNTIME = @pstrLastRunTime, " +
                                   "NEXTRUNTIME = @pstrNextRunTime, " +
                                   "QUERYEXECTIMESECS = @pintQueryTimeSecs " +
                                   "WHERE SCHEDULEDJOBS.JOBID = @pstrJobID ";
            
            int intCount = Convert.ToInt32(SQL.SqlHelper.ExecuteNonQuery(strSQL, CommandType.Text, strQuery, sqlParam));
            if (intCount > 0)
            {
                bolValue = true;
            }
            return bolValue;
        }

        /// <summary>
        /// Deletes Scheduled Job
        /// </summary>
        /// <param name="pstrJobId">the job name</param>
        /// <param name="pintSiteConfigID">the site configuration id</param>
        /// <returns>Bool value to indicate whether the scheduled job is Deleted or not.</returns>
        public bool DeleteJobByJobId(string pstrJobId, int pintSiteConfigID)
        {
            var strSQL = SQL.DBConnection.SQLDBConnection;
            var sqlParam = new SqlParameter[2];
            sqlParam[0] = new SqlParameter("@pstrJobId", pstrJobId ?? string.Empty);
            sqlParam[1] = new SqlParameter("@pintSiteConfigID", pintSiteConfigID);
            // The delete is limited to the given site, so a job id that also exists on another
            // site is left untouched there.
            var strQuery = @"DELETE FROM SCHEDULEDJOBS " +
                                    "WHERE JOBID= @pstrJobId AND " +
                                    "SITECONFIGID= @pintSiteConfigID";
            // Returns false when no row matched, so deleting an already removed job reports false
            // instead of throwing.
            int intCount = SQL.SqlHelper.ExecuteNonQuery(strSQL, CommandType.Text, strQuery, sqlParam);
            if (intCount > 0)
            {
                return true;
            }

            return false;
        }
    }
}
