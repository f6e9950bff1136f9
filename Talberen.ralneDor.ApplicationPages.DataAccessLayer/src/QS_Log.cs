/*
 * Stores and reads query-run log records in the QS_LOG table and the linked QS_UNATTENDEDLOG error
 * table, running all SQL through SqlHelper against DBConnection.SQLDBConnection. Most read methods
 * filter on a site configuration ID. ReadLog gets that ID from a site URL through
 * SiteConfiguration, and the others take it as an argument. ViewLog and ViewLogForExport instead
 * append a caller-built clause after the join. The two WriteLog overloads both insert one run. The
 * string overload splits '$'-delimited text into an inline INSERT batch, and the DataRow overload
 * maps row columns onto the parameters of the AddRunLog_QS stored procedure. The class has no
 * fields, so calls share no state and need no order.
 */
namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using Talberen.ralneDor.ApplicationPages.Common;
    using Talberen.ralneDor.Logging;
    using Talberen.ralneDor.SQL;

    public sealed class QS_Log
    {
        /// <summary>
        /// Returns a DataSet with two named tables for one site URL and one user name. "Log" holds
        /// the QS_LOG rows, with SAPUSER, SAPCLIENT and UNATTENDEDLOGID renamed to UserName, Client
        /// and ID. "UnattendedLog" holds the matching error rows, keyed by the same ID so callers
        /// can relate the two tables.
        /// </summary>
        public DataSet ReadLog(string pstrSiteUrl, string pstrUserName)
        {
            Logger.Debug("Parameters:  pstrSiteUrl: " + pstrSiteUrl + ",pstrUserName: " + pstrUserName);
            string connectionStringForReports = DBConnection.SQLDBConnection;
            DataTable dataTable = new DataTable();
            DataSet dstResult = new DataSet();
            SiteConfiguration config = new SiteConfiguration();
            // Both queries below filter on this ID, so a URL that resolves to an ID with no rows
            // gives two empty tables.
            int siteConfigID = config.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
            SqlParameter[] par1 = new SqlParameter[2];
            par1[0] = new SqlParameter("@intSiteConfigID", siteConfigID);
            // The user name goes through DBConnection.RemoveEscSeqs before binding. Both queries
            // reuse this same two-element parameter array.
            par1[1] = new SqlParameter("@pstrUserName", DBConnection.RemoveEscSeqs(pstrUserName));

            string spQuery = "SELECT QueryFileName, SAPUSER AS UserName, DateTimeOfRun, SAPSystem, NumberOfRecords, TimeToExecute, " +
                "ResultFileName, ReasonForRun, SAPCLIENT AS Client, UNATTENDEDLOGID AS ID, SQLShuttleIP, SystemUsageLevel, TablesUsed, OutputFields, SelectionFields, ScheduledTask FROM QS_LOG WHERE SITECONFIGID = @intSiteConfigID AND SHUTTLEUSERNAME = @pstrUserName";

            DataSet dstLog = SqlHelper.ExecuteDataset(connectionStringForReports, CommandType.Text, spQuery, par1);
            dataTable = dstLog.Tables[0];
            // A DataTable can belong to only one DataSet, so adding dstLog.Tables[0] itself would
            // throw ArgumentException; the copy avoids that.
            dstResult.Tables.Add(dstLog.Tables[0].Copy());
            dstResult.Tables[0].TableName = "Log";
            // Clearing the source set leaves the copied table in dstResult untouched.
            dstLog.Clear();

            // Because of the inner join, only log rows whose UNATTENDEDLOGID matches an existing
            // error row appear here. Rows written with UNATTENDEDLOGID 0 by the string WriteLog
            // appear only if an error row has ID 0.
            spQuery = "SELECT QS_UNATTENDEDLOG.UNATTENDEDLOGID AS ID, QS_UNATTENDEDLOG.ERRORMESSAGE AS Message, QS_UNATTENDEDLOG.TIMEOFOCCURENCE AS TimeOfOccurence FROM QS_UNATTENDEDLOG INNER JOIN QS_LOG ON QS_UNATTENDEDLOG.UNATTENDEDLOGID=QS_LOG.UNATTENDEDLOGID  WHERE QS_LOG.SITECONFIGID= @intSiteConfigID AND QS_LOG.SHUTTLEUSERNAME = @pstrUserName";

            dstLog = SqlHelper.ExecuteDataset(connectionStringForReports, CommandType.Text, spQuery, par1);
            dstResult.Tables.Add(dstLog.Tables[0].Copy());
            // Callers read the result by these table names, so renaming them changes what callers
            // find.
            dstResult.Tables[1].TableName = "UnattendedLog";

            return dstResult;
        }

        /// <summary>
        /// Returns a one-column table of the distinct SHUTTLEUSERNAME values logged for the given
        /// site configuration. The table is empty if the site has no rows.
        /// </summary>
        public DataTable GetShuttleUserNamesList(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string connectionStringForReports = DBConnection.SQLDBConnection;
            SqlParameter[] spArray = new SqlParameter[1];
            spArray[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);

            string spQuery = "SELECT DISTINCT(SHUTTLEUSERNAME) FROM QS_LOG WHERE SITECONFIGID= @pintSiteConfigId ";

            DataSet dstShuttleUserName = SqlHelper.ExecuteDataset(connectionStringForReports, CommandType.Text, spQuery, spArray);
            return dstShuttleUserName.Tables[0];
        }

        /// <summary>
        /// Works like GetShuttleUserNamesList but returns the distinct SAPUSER values for the site.
        /// </summary>
        public DataTable GetSAPUserList(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string connectionStringForReports = DBConnection.SQLDBConnection;
            SqlParameter[] spArray = new SqlParameter[1];
            spArray[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);

            string spQuery = "SELECT DISTINCT(SAPUSER) FROM QS_LOG WHERE SITECONFIGID= @pintSiteConfigId ";

            DataSet dstSAPUser = SqlHelper.ExecuteDataset(connectionStringForReports, CommandType.Text, spQuery, spArray);
            return dstSAPUser.Tables[0];
        }

        /// <summary>
        /// Returns the distinct SAPSystem values for the site, one row per value.
        /// </summary>
        public DataTable GetSAPSystemsList(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string connectionStringForReports = DBConnection.SQLDBConnection;
            SqlParameter[] spArray = new SqlParameter[1];
            spArray[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);

            string spQuery = "SELECT DISTINCT(SAPSystem) FROM QS_LOG WHERE SITECONFIGID= @pintSiteConfigId ";

            DataSet dsSAPSystems = SqlHelper.ExecuteDataset(connectionStringForReports, CommandType.Text, spQuery, spArray);
            return dsSAPSystems.Tables[0];
        }

        /// <summary>
        /// Returns the distinct SystemUsageLevel values for the site in a single-column table.
        /// </summary>
        public DataTable GetSystemUsageLevelsList(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string connectionStringForReports = DBConnection.SQLDBConnection;
            SqlParameter[] spArray = new SqlParameter[1];
            spArray[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);

            string spQuery = "SELECT DISTINCT(SystemUsageLevel) FROM QS_LOG WHERE SITECONFIGID= @pintSiteConfigId ";

            DataSet dsSystemUsageLevels = SqlHelper.ExecuteDataset(connectionStringForReports, CommandType.Text, spQuery, spArray);
            return dsSystemUsageLevels.Tables[0];
        }

        /// <summary>
        /// Returns log rows left-joined to their error rows, so runs without an error row still
        /// appear with null ERRORMESSAGE and OccurenceDate. pstrConditionVariable is appended
        /// verbatim after the join, so it must be empty or a complete clause such as WHERE or ORDER
        /// BY. pstrProductName is only written to the debug log.
        /// </summary>
        public DataTable ViewLog(string pstrConditionVariable, string pstrProductName)
        {
            Logger.Debug("Parameters:  pstrConditionVariable: " + pstrConditionVariable + ",pstrProductName: " + pstrProductName);
            string connectionStringForReports = DBConnection.SQLDBConnection;
            SqlParameter[] par1 = new SqlParameter[2];
            // Both clocks are sent as ISO 8601 strings. DownloadDate is DateTimeOfRun minus
            // server-now plus user-now, which shifts each run time by the user's offset from the
            // server. For example, a run at 10:00 with server-now 15:00 and user-now 20:00 gives
            // 10:00 - 15:00 + 20:00 = 15:00.
            par1[0] = new SqlParameter("@CurrentServerDateTime", SPCommonFunctions.GetISO8601FormattedString(DateTime.Now));
            par1[1] = new SqlParameter("@CurrentUserDateTime", SPCommonFunctions.GetISO8601FormattedString(SPCommonFunctions.GetCurrentDateTimeForUser()));
            string spQuery = "SELECT QS_LOG.QueryFileName,QS_LOG.SAPUser,QS_LOG.DateTimeOfRun,QS_LOG.SAPSystem, QS_LOG.NumberOfRecords, QS_LOG.TimeToExecute, QS_LOG.ResultFileName, "; 
            spQuery += "QS_LOG.SAPClient, QS_LOG.ReasonForRun, QS_LOG.SiteConfigId, QS_LOG.ReportID, (QS_LOG.DateTimeOfRun - @CurrentServerDateTime + @CurrentUserDateTime) as 'DownloadDate', QS_LOG.ShuttleUserName, QS_LOG.SQLShuttleIP, QS_LOG.SystemUsageLevel,Qs_Log.UNATTENDEDLOGID,Qs_UnattendedLog.ERRORMESSAGE, Qs_UnattendedLog.TimeOfOccurence as 'OccurenceDate', QS_LOG.TablesUsed, QS_LOG.OutputFields, QS_LOG.SelectionFields ";
            spQuery += "FROM QS_Log LEFT JOIN Qs_UnattendedLog ON QS_LOG.UNATTENDEDLOGID = Qs_UnattendedLog.UNATTENDEDLOGID " + pstrConditionVariable;

            DataSet dstLog = SqlHelper.ExecuteDataset(connectionStringForReports, CommandType.Text, spQuery,par1);
            return dstLog.Tables[0];
        }

        /// <summary>
        /// Uses the same join, parameters and appended condition as ViewLog, but gives columns
        /// spaced display names and leaves out SiteConfigId, ReportID and UNATTENDEDLOGID. The
        /// shifted run time is also split with CONVERT style 101 (mm/dd/yyyy) and style 108
        /// (hh:mi:ss). The occurrence date and time are split the same way but are not shifted to
        /// the user's clock.
        /// </summary>
        public DataTable ViewLogForExport(string pstrConditionVariable, string pstrProductName)
        {
            Logger.Debug("Parameters:  pstrConditionVariable: " + pstrConditionVariable + ",pstrProductName: " + pstrProductName);
            string connectionStringForReports = DBConnection.SQLDBConnection;
            SqlParameter[] par1 = new SqlParameter[2];
            par1[0] = new SqlParameter("@CurrentServerDateTime", SPCommonFunctions.GetISO8601FormattedString(DateTime.Now));
            par1[1] = new SqlParameter("@CurrentUserDateTime", SPCommonFunctions.GetISO8601FormattedString(SPCommonFunctions.GetCurrentDateTimeForUser()));
            string spQuery = "SELECT QS_LOG.QueryFileName as 'QUERY script Name',QS_LOG.SAPUser as 'SAP User',(QS_LOG.DateTimeOfRun - @CurrentServerDateTime + @CurrentUserDateTime) as 'Date Time Of Run',QS_LOG.SAPSystem as 'SAP System', QS_LOG.NumberOfRecords as 'Number Of Records', QS_LOG.TimeToExecute as 'Time To Execute', QS_LOG.ResultFileName as 'Result File Name', ";
            spQuery += "QS_LOG.SAPClient as 'SAP Client', QS_LOG.ReasonForRun as 'Reason For Run', convert(nvarchar(10), (QS_LOG.DateTimeOfRun - @CurrentServerDateTime + @CurrentUserDateTime),101) as 'Download Date', convert(nvarchar(10), (QS_LOG.DateTimeOfRun - @CurrentServerDateTime + @CurrentUserDateTime),108) as 'Download Time', QS_LOG.ShuttleUserName as 'Talberen User Name', QS_LOG.SQLShuttleIP as 'Talberen Server QUERY IP Address', QS_LOG.SystemUsageLevel as 'System Usage Level', Qs_UnattendedLog.ERRORMESSAGE as 'ERROR MESSAGE', convert(nvarchar(10), Qs_UnattendedLog.TimeOfOccurence,101) as 'Occurrence Date', convert(nvarchar(10), Qs_UnattendedLog.TimeOfOccurence,108) as 'Occurrence Time', QS_LOG.TablesUsed, QS_LOG.OutputFields as 'Output Fields', QS_LOG.SelectionFields as 'Selection Fields' ";
            spQuery += "FROM QS_Log LEFT JOIN Qs_UnattendedLog ON QS_LOG.UNATTENDEDLOGID = Qs_UnattendedLog.UNATTENDEDLOGID " + pstrConditionVariable;

            DataSet dstLog = SqlHelper.ExecuteDataset(connectionStringForReports, CommandType.Text, spQuery,par1);
            return dstLog.Tables[0];
        }

        /// <summary>
        /// Inserts one run from '$'-separated text. Field 0 of pstrLog is the site URL. Fields 1–9
        /// and 11–13 fill the twelve columns from QUERYFILENAME to SQLSHUTTLEIP in order, and field
        /// 10 is not read. The return value is true only when the execute call reports a positive
        /// row count.
        /// </summary>
        public bool WriteLog(string pstrLog, string pstrUnattendedLog)
        {
            Logger.Debug("Parameters:  pstrLog: " + pstrLog + ",pstrUnattendedLog: " + pstrUnattendedLog);
            string connectionStringForReports = DBConnection.SQLDBConnection;
            bool bolInsertSucceeded = false;
            string strLog = string.Empty;

            // pstrLog needs at least 14 fields. A shorter string throws IndexOutOfRangeException
            // here or in the loop, which is outside the try block, so the exception reaches the
            // caller.
            string[] param = pstrLog.Split('$');
            SiteConfiguration config = new SiteConfiguration();
            int siteConfigID = config.GetSiteConfigIDBySiteUrl(param[0]);

            List<SqlParameter> logParameters = new List<SqlParameter>();
            // The positions in this array decide which column each field fills. For example, index
            // 11 becomes the tenth value, SystemUsageLEVEL, and index 13 becomes SQLSHUTTLEIP.
            int[] valueIndexes = new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 11, 12, 13 };
            foreach (int index in valueIndexes)
            {
                // Builds "@logValue1, @logValue2, …, @logValue13, " and then "@siteConfigID ".
                // That gives 13 placeholders for the first 13 insert columns, and UNATTENDEDLOGID
                // is appended after them.
                strLog = strLog + "@logValue" + index + ", ";
                logParameters.Add(new SqlParameter("@logValue" + index, param[index]));
            }
            strLog = strLog + "@siteConfigID ";
            logParameters.Add(new SqlParameter("@siteConfigID", siteConfigID));

            string spQuery = string.Empty;
            SqlParameter[] par1 = null;
            // In pstrUnattendedLog, field 1 is the error message and field 2 is the occurrence
            // time; field 0 is not read. A null argument also enters this branch, and Split then
            // throws before the try block.
            if (pstrUnattendedLog != string.Empty)
            {
                string strUnatend = string.Empty;
                string[] paramUnattended = pstrUnattendedLog.Split('$');
                par1 = new SqlParameter[2];
                // Single quotes in the message are replaced with double quotes before binding.
                par1[0] = new SqlParameter("@errorMessage", paramUnattended[1].ToString().Replace("'", "\""));
                par1[1] = new SqlParameter("@timeOfOccurence", paramUnattended[2]);
                // The error row has to be inserted first: @@IDENTITY then yields its new ID in
                // @UID, which the log row stores in UNATTENDEDLOGID.
                spQuery = "DECLARE @UID INT "
                        + " INSERT INTO QS_UNATTENDEDLOG(ERRORMESSAGE, TIMEOFOCCURENCE) VALUES( @errorMessage, @timeOfOccurence) "
                        + " SELECT @UID=@@IDENTITY "
                        + " INSERT INTO QS_LOG(QUERYFILENAME, SAPUSER, DATETIMEOFRUN, SAPSYSTEM, NUMBEROFRECORDS, TIMETOEXECUTE, RESULTFILENAME, REASONFORRUN, SAPCLIENT, SystemUsageLEVEL, SHUTTLEUSERNAME, SQLSHUTTLEIP, SITECONFIGID, UNATTENDEDLOGID) VALUES( " + strLog + ", @UID)";
            }
            else
            {
                // With no error text, UNATTENDEDLOGID is stored as 0.
                spQuery = "INSERT INTO QS_LOG(QUERYFILENAME, SAPUSER, DATETIMEOFRUN, SAPSYSTEM, NUMBEROFRECORDS, TIMETOEXECUTE, RESULTFILENAME, REASONFORRUN, SAPCLIENT, SystemUsageLEVEL, SHUTTLEUSERNAME, SQLSHUTTLEIP, SITECONFIGID, UNATTENDEDLOGID) VALUES( " + strLog + ", 0)";
            }

            // The two error parameters are added only when the batch above references them.
            if (par1 != null)
            {
                logParameters.AddRange(par1);
            }

            try
            {
                bool bolWriteLog = true;
                // Any positive affected-row count counts as success.
                int intInserted = SqlHelper.ExecuteNonQuery(connectionStringForReports, bolWriteLog, CommandType.Text, spQuery, logParameters.ToArray());
                if (intInserted > 0)
                {
                    bolInsertSucceeded = true;
                }
            }
            catch (Exception ex)
            {
                // The exception message is read and then dropped, so a failed insert shows up to
                // callers only as a false return value.
                string strVariable = ex.Message;
            }
            return bolInsertSucceeded;
        }

        public bool WriteLog(DataRow pdrowLog, DataRow pdrowUnattendedLog, int pintSiteConfigId)
        {
            //Function will return WITHOUT executing if pdrowLog dosent have QueryFileName
            if (string.IsNullOrEmpty(pdrowLog["QueryFileName"].ToString()))
            {
                // A DBNull value converts to an empty string, so a null QueryFileName also returns
                // false here without calling the procedure.
                return false;
            }

            SqlParameter[] par = new SqlParameter[21];

            if (pdrowLog.Table.Columns.Contains("QueryFileName"))
            {
                par[0] = new SqlParameter("@QueryFileName", pdrowLog["QueryFileName"].ToString());
            }
            else
            {
                par[0] = new SqlParameter("@QueryFileName", string.Empty);
            }

            if (pdrowLog.Table.Columns.Contains("SAPUser"))
            {
                par[1] = new SqlParameter("@SAPUser", pdrowLog["SAPUser"].ToString());
            }
            else
            {
                par[1] = new SqlParameter("@SAPUser", string.Empty);
            }

            if (pdrowLog.Table.Columns.Contains("DateTimeOfRun"))
            {
                // The text is parsed with DateTime.Parse and re-emitted as ISO 8601. An empty or
                // unparseable value throws FormatException, and nothing in this method catches it.
                par[2] = new SqlParameter("@DateTimeOfRun", this.GetFormatedDateTIme(pdrowLog["DateTimeOfRun"].ToString()));
            }
            else
            {
                par[2] = new SqlParameter("@DateTimeOfRun", DBNull.Value);
            }

            if (pdrowLog.Table.Columns.Contains("SAPSystem"))
            {
                par[3] = new SqlParameter("@SAPSystem", pdrowLog["SAPSystem"].ToString());
            }
            else
            {
                par[3] = new SqlParameter("@SAPSystem", string.Empty);
            }

            if (pdrowLog.Table.Columns.Contains("NumberOfRecords"))
            {
                // The raw object is passed instead of a string, so SqlParameter infers the type
                // from the value. ShuttleUserName and SQLShuttleIP below are passed the same way.
                par[4] = new SqlParameter("@NumberOfRecords", pdrowLog["NumberOfRecords"]);
            }
            else
            {
                par[4] = new SqlParameter("@NumberOfRecords", string.Empty);
            }

            if (pdrowLog.Table.Columns.Contains("TimeToExecute"))
            {
                par[5] = new SqlParameter("@TimeToExecute", pdrowLog["TimeToExecute"].ToString());
            }
            else
            {
                par[5] = new SqlParameter("@TimeToExecute", string.Empty);
            }

            if (pdrowLog.Table.Columns.Contains("ResultFileName"))
            {
                par[6] = new SqlParameter("@ResultFileName", pdrowLog["ResultFileName"].ToString());
            }
            else
            {
                par[6] = new SqlParameter("@ResultFileName", string.Empty);
            }

            if (pdrowLog.Table.Columns.Contains("ReasonForRun"))
            {
                par[7] = new SqlParameter("@ReasonForRun", pdrowLog["ReasonForRun"].ToString());
            }
            else
            {
                par[7] = new SqlParameter("@ReasonForRun", string.Empty);
            }

            if (pdrowLog.Table.Columns.Contains("SAPClient"))
            {
                par[8] = new SqlParameter("@SAPClient", pdrowLog["SAPClient"].ToString());
            }
            else
            {
                par[8] = new SqlParameter("@SAPClient", string.Empty);
            }

            // The site ID comes from the argument, not from the row.
            par[9] = new SqlParameter("@SiteConfigId", pintSiteConfigId);

            if (pdrowLog.Table.Columns.Contains("ShuttleUserName"))
            {
                par[10] = new SqlParameter("@ShuttleUserName", pdrowLog["ShuttleUserName"]);
            }
            else
            {
                par[10] = new SqlParameter("@ShuttleUserName", string.Empty);
            }

            if (pdrowLog.Table.Columns.Contains("SQLShuttleIP"))
            {
                par[11] = new SqlParameter("@SQLShuttleIP", pdrowLog["SQLShuttleIP"]);
            }
            else
            {
                par[11] = new SqlParameter("@SQLShuttleIP", string.Empty);
            }

            if (pdrowLog.Table.Columns.Contains("SystemUsageLevel"))
            {
                par[12] = new SqlParameter("@SystemUsageLevel", pdrowLog["SystemUsageLevel"].ToString());
            }
            else
            {
                par[12] = new SqlParameter("@SystemUsageLevel", string.Empty);
            }

            // With an error row, its ID, message and time are forwarded. Without one, the ID is
            // sent as an Int -1 and the message and time as empty strings.
            if (pdrowUnattendedLog != null)
            {
                par[13] = new SqlParameter("@UnAttendedLogID", pdrowUnattendedLog["UnAttendedLogID"]);
                par[14] = new SqlParameter("@ErrorMessage", pdrowUnattendedLog["ErrorMessage"].ToString().Replace("'", "\""));
                // An empty time is sent as an empty string instead of being parsed, because
                // DateTime.Parse would throw on it.
                if (!string.IsNullOrEmpty(pdrowUnattendedLog["TimeOfOccurence"].ToString()))
                {
                    par[15] = new SqlParameter("@TimeOfOccurence", this.GetFormatedDateTIme(pdrowUnattendedLog["TimeOfOccurence"].ToString()));
                }
                else
                {
                    par[15] = new SqlParameter("@TimeOfOccurence", string.Empty);
                }
            }
            else
            {
                par[13] = new SqlParameter("@UnAttendedLogID", SqlDbType.Int);
                par[13].Value = -1;
                par[14] = new SqlParameter("@ErrorMessage", string.Empty);
                par[15] = new SqlParameter("@TimeOfOccurence", string.Empty);
            }

            // This output parameter is filled by the procedure and read after execution to produce
            // the return value.
            par[16] = new SqlParameter("@ReturnValue", SqlDbType.BigInt);
            par[16].Direction = ParameterDirection.Output;

            if (pdrowLog.Table.Columns.Contains("TablesUsed"))
            {
                par[17] = new SqlParameter("@TablesUsed", pdrowLog["TablesUsed"].ToString());
            }
            else
            {
                par[17] = new SqlParameter("@TablesUsed", string.Empty);
            }

            if (pdrowLog.Table.Columns.Contains("OutputFields"))
            {
                par[18] = new SqlParameter("@OutputFields", pdrowLog["OutputFields"].ToString());
            }
            else
            {
                par[18] = new SqlParameter("@OutputFields", string.Empty);
            }

            if (pdrowLog.Table.Columns.Contains("SelectionFields"))
            {
                par[19] = new SqlParameter("@SelectionFields", pdrowLog["SelectionFields"].ToString());
            }
            else
            {
                par[19] = new SqlParameter("@SelectionFields", string.Empty);
            }

            if (pdrowLog.Table.Columns.Contains("ScheduledTask"))
            {
                par[20] = new SqlParameter("@ScheduledTask", pdrowLog["ScheduledTask"].ToString());
            }
            else
            {
                par[20] = new SqlParameter("@ScheduledTask", string.Empty);
            }

            string spConnection = DBConnection.SQLDBConnection;
            string spAddRunLog = "AddRunLog_QS";
            SqlHelper.ExecuteNonQuery(spConnection, CommandType.StoredProcedure, spAddRunLog, par);
            // Convert.ToBoolean on the BigInt output maps 0 to false and any other value to true.
            return Convert.ToBoolean(par[16].Value);
        }

        /// <summary>
        /// Runs SELECT * with SITECONFIGID -1, so the returned table carries every QS_LOG column.
        /// Rows appear only if some log rows actually have that site ID.
        /// </summary>
        public DataTable GetColumns()
        {
            string spConnection = DBConnection.SQLDBConnection;
            int Id = -1;
            SqlParameter[] spArray = new SqlParameter[1];
            spArray[0] = new SqlParameter("@intSiteConfigID", Id);

            string spQuery = "SELECT * FROM QS_LOG WHERE SITECONFIGID= @intSiteConfigID";

            DataSet dstLog = SqlHelper.ExecuteDataset(spConnection, CommandType.Text, spQuery, spArray);
            return dstLog.Tables[0];
        }

        /// <summary>
        /// Parses the text with DateTime.Parse under the current culture and re-emits it as an ISO
        /// 8601 string. Input that cannot be parsed throws FormatException.
        /// </summary>
        private string GetFormatedDateTIme(string pstrDateTime)
        {
            return SPCommonFunctions.GetISO8601FormattedString(DateTime.Parse(pstrDateTime));
        }
    }
}
