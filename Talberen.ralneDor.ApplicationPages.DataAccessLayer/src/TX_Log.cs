/*
 * Reads and writes rows of the TX_LOG table through SqlHelper, taking the connection string from
 * DBConnection.SQLDBConnection on every call. Writes go one row at a time through the AddRunLog
 * stored procedure, and a failing row is logged and skipped so the rest of the batch still runs.
 * Reads are mostly per-site lists filtered by SITECONFIGID, log views that append caller-supplied
 * filter text after the FROM clause and shift times from the server clock to the user's clock, and
 * ROI queries that either sum saved time per interval or call the GetROIData procedure. The class
 * holds no fields, so its methods need no set-up and can be called in any order.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.SQL;
using Talberen.ralneDor.Localization.Resources;
namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// Has no fields; each method builds its own parameters, runs one SqlHelper call and returns
    /// what that call produced.
    /// </summary>
    public sealed class TX_Log
    {
        /// <summary>
        /// Reads log based on the site url and user name.
        /// </summary>
        /// <param name="pstrSiteUrl">Site url</param>
        /// <param name="pstrUserName">User name to query for.</param>
        /// <param name="pintPid">Not used by the query.</param>
        /// <returns>DataSet</returns>
        public DataSet ReadLog(string pstrSiteUrl, string pstrUserName, int pintPid)
        {
            // pintPid is only written to the debug log here.
            Logger.Debug("Parameters:  pstrSiteUrl: " + pstrSiteUrl + ",pstrUserName: " + pstrUserName + ",pintPid: " +
                         pintPid);
            string connectionString = DBConnection.SQLDBConnection;
            var objSiteConfiguration = new SiteConfiguration();
            // The log is keyed by site configuration id, so the URL is first resolved to that id
            // through SiteConfiguration.
            int intSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);

            var commandParameters = new SqlParameter[2];
            commandParameters[0] = (new SqlParameter("@intSiteConfigID", intSiteConfigId));
            // The user name goes through DBConnection.RemoveEscSeqs before it is bound, so the
            // comparison uses that processed value rather than the raw argument.
            commandParameters[1] = (new SqlParameter("@pstrUserName", DBConnection.RemoveEscSeqs(pstrUserName)));
            var commandText = "SELECT PID, ShuttleUserName,TxrTitle, DATAFILE, ActivityDateTime, SAPSystem, SAPUser," +
                              " SAPClient, SAPTCode, RecordsUploaded, RunErrors, UploadTime, ReasonForRun, ManualUploadTime," +
                              " ShuttleUploadTime, TimeSaved, TotalTimeSaved, RecordingMode, RunFailReason, RunTime, ScheduledTask" +
                              " FROM TX_LOG WHERE SITECONFIGID= @intSiteConfigID AND SHUTTLEUSERNAME = @pstrUserName";

            // Returns the whole DataSet; the selected rows are in its first table.
            return SqlHelper.ExecuteDataset(connectionString, CommandType.Text, commandText, commandParameters);
        }


        /// <summary>
        /// Gets the names of all the columns in the Log table based on site ID
        /// </summary>
        /// <returns>returns the result as DataTable name of the column as a single COLUMN_NAME</returns>
        public DataTable GetColumns()
        {
            string connectionString = DBConnection.SQLDBConnection;

            // The columns come from the SELECT *, so the table returned has the shape of TX_LOG
            // whatever the filter matches; with -1 it holds only rows whose SITECONFIGID is -1.
            int siteConfigId = -1;

            var commandParameters = new SqlParameter[1];
            commandParameters[0] = (new SqlParameter("@intSiteConfigID", siteConfigId));

            var commandText = "SELECT * FROM TX_LOG WHERE SITECONFIGID= @intSiteConfigID";

            DataSet dsResult = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, commandText,
                                                   commandParameters);
            // Tables[0] is the single result set of the SELECT.
            return dsResult.Tables[0];
        }


        /// <summary>
        /// Adds the log rows to Tx_Log table
        /// </summary>
        /// <param name="dtblLog">Log rows to add</param>
        /// <param name="pintSiteConfigID">Site configuration id</param>
        /// <returns>Success flag, total count, loaded count and report id</returns>
        public ArrayList WriteLog(DataTable dtblLog, int pintSiteConfigID)
        {
            // Becomes true once any row is inserted and stays true even if later rows fail.
            bool isSuccess = false;
            string connectionString = DBConnection.SQLDBConnection;
            // TotalCount counts every input row, including rows that later fail, so TotalCount
            // minus LoadedCount is the number of rows not stored.
            int TotalCount = dtblLog.Rows.Count;
            int LoadedCount = 0;
            // Stays -1 unless a row is inserted; only the first inserted row's report id is kept.
            int ReportID = -1;
            string ErrorMessage = string.Empty;
            SqlParameter[] commandParameters = null;
            // Each row is sent in its own call with its own try block, so an exception on one row
            // does not stop the rest. Example: three rows where the second throws gives isSuccess
            // true, TotalCount 3, LoadedCount 2 and the report id from the first row.
            for (int i = 0; i < dtblLog.Rows.Count; i++)
            {
                try
                {
                    //Added SiteConfigId as a part of Maximum Limit for Upload Report and Total Reports After Purging.
                    commandParameters = new SqlParameter[24];
                    commandParameters[0] = (new SqlParameter("@intSiteConfigID", pintSiteConfigID));
                    // Reading a column that the table does not have throws, which the catch below
                    // turns into a skipped row; only UploadTime, RunTime and ScheduledTask are
                    // checked for first.
                    commandParameters[1] = (new SqlParameter("@PID", dtblLog.Rows[i]["PID"]));
                    commandParameters[2] = (new SqlParameter("@ShuttleUserName", dtblLog.Rows[i]["ShuttleUserName"]));
                    commandParameters[3] = (new SqlParameter("@TxrTitle", dtblLog.Rows[i]["TxrTitle"]));
                    commandParameters[4] = (new SqlParameter("@DATAFILE", dtblLog.Rows[i]["DATAFILE"]));
                    // Convert.ToDateTime throws on a value it cannot convert, so such a row is
                    // logged and skipped instead of being stored.
                    commandParameters[5] = (new SqlParameter("@ActivityDateTime",
                                                             Convert.ToDateTime(dtblLog.Rows[i]["ActivityDateTime"])));
                    commandParameters[6] = (new SqlParameter("@SAPSystem", dtblLog.Rows[i]["SAPSystem"]));
                    commandParameters[7] = (new SqlParameter("@SAPUser", dtblLog.Rows[i]["SAPUser"]));
                    commandParameters[8] = (new SqlParameter("@SAPClient", dtblLog.Rows[i]["SAPClient"]));
                    commandParameters[9] = (new SqlParameter("@SAPTCode", dtblLog.Rows[i]["SAPTCode"]));
                    commandParameters[10] = (new SqlParameter("@RecordsUploaded", dtblLog.Rows[i]["RecordsUploaded"]));
                    commandParameters[11] = (new SqlParameter("@RunErrors", dtblLog.Rows[i]["RunErrors"]));
                    //Checking for the availability of UploadTime, because this will not be there, if RunFailReason = Script post run is not finished yet!
                    if (dtblLog.Columns["UploadTime"] != null)
                    {
                        // FormatDateTime turns a value that does not parse, or that parses to a
                        // time on the default date, into an empty string; other values are passed
                        // on unchanged as text.
                        commandParameters[12] =
                            new SqlParameter("@UploadTime", FormatDateTime(dtblLog.Rows[i]["UploadTime"].ToString()));
                    }
                    else
                    {
                        // When the input table has no UploadTime column, the procedure receives a
                        // database NULL.
                        commandParameters[12] = (new SqlParameter("@UploadTime", DBNull.Value));
                    }
                    commandParameters[13] = (new SqlParameter("@ReasonForRun", dtblLog.Rows[i]["ReasonForRun"]));
                    // These four values are bound as strings; a DBNull cell becomes an empty
                    // string through ToString.
                    commandParameters[14] = (new SqlParameter("@ManualUploadTime", dtblLog.Rows[i]["ManualUploadTime"].ToString()));
                    commandParameters[15] = (new SqlParameter("@ShuttleUploadTime", dtblLog.Rows[i]["ShuttleUploadTime"].ToString()));
                    commandParameters[16] = (new SqlParameter("@TimeSaved", dtblLog.Rows[i]["TimeSaved"].ToString()));
                    commandParameters[17] = (new SqlParameter("@TotalTimeSaved", dtblLog.Rows[i]["TotalTimeSaved"].ToString()));
                    commandParameters[18] = (new SqlParameter("@RecordingMode", dtblLog.Rows[i]["RecordingMode"]));
                    commandParameters[19] = (new SqlParameter("@RunFailReason", dtblLog.Rows[i]["RunFailReason"]));
                    if (dtblLog.Columns["RunTime"] != null)
                    {
                        commandParameters[20] = (new SqlParameter("@RunTime", dtblLog.Rows[i]["RunTime"].ToString()));
                    }
                    else
                    {
                        // A missing RunTime column is sent as an empty string rather than NULL,
                        // unlike UploadTime.
                        commandParameters[20] = (new SqlParameter("@RunTime", string.Empty));
                    }
                    if (dtblLog.Columns["ScheduledTask"] != null)
                    {
                        commandParameters[21] = (new SqlParameter("@ScheduledTask", dtblLog.Rows[i]["ScheduledTask"].ToString()));
                    }
                    else
                    {
                        // A missing ScheduledTask column is likewise sent as an empty string.
                        commandParameters[21] = (new SqlParameter("@ScheduledTask", string.Empty));
                    }
                    // AddRunLog writes its result flag into this output parameter; it is read
                    // after the call.
                    commandParameters[22] = new SqlParameter("@ReturnValue", SqlDbType.BigInt);
                    commandParameters[22].Direction = ParameterDirection.Output;
                    // The -1 given here is only the initial value; AddRunLog sets the output value
                    // that is read below.
                    commandParameters[23] = (new SqlParameter("@ReturnReportId", -1));
                    commandParameters[23].Direction = ParameterDirection.Output;
                    SqlHelper.ExecuteNonQuery(connectionString, CommandType.StoredProcedure, "AddRunLog",
                                                               commandParameters);
                    // A nonzero result flag counts as inserted and zero as not inserted; a value
                    // that cannot be converted throws and is handled by the catch like any other
                    // row failure.
                    bool isInserted = Convert.ToBoolean(commandParameters[22].Value);

                    if (isInserted)
                    {
                        // Later inserted rows leave the first report id in place, so the caller
                        // gets one id for the whole batch.
                        if (ReportID == -1)
                        {
                            ReportID = Convert.ToInt32(commandParameters[23].Value);
                        }

                        isSuccess = true;
                        LoadedCount++;
                    }
                }
                catch (Exception e)
                {
                    // ErrorMessage is overwritten by each failure, so it only ever holds the last
                    // exception message.
                    ErrorMessage = e.Message;

                    // The message is a localized prefix from the Talberen_Common resources
                    // followed by the exception text.
                    Logger.Debug(SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName,
                         () => Talberen_Common.TxLog_IDM_ExceptionWhileAddingLog) + e.Message);
                }
            }

            // The caller reads the results by position: index 0 the success flag, 1 the total row
            // count, 2 the inserted count and 3 the report id (-1 if none was inserted).
            var returnResult = new ArrayList { isSuccess, TotalCount, LoadedCount, ReportID };

            return returnResult;
        }

        /// <summary>
        /// Gets the Shuttle username as a list for a site.
        /// </summary>
        /// <param name="pintSiteConfigId">Integer</param>
        /// <returns> returns the result as DataTable name of the column as a single COLUMN_NAME</returns>
        public DataTable GetShuttleUserNamesList(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string connectionString = DBConnection.SQLDBConnection;


            SqlParameter[] commandParameters = new SqlParameter[1];
            commandParameters[0] = (new SqlParameter("@pintSiteConfigId", pintSiteConfigId));

            // DISTINCT gives each user name once for the site; a NULL user name, if present,
            // appears as one row.
            var commandText = "SELECT DISTINCT(SHUTTLEUSERNAME) FROM TX_LOG WHERE SITECONFIGID= @pintSiteConfigId";

            DataSet dsResult = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, commandText,
                                                   commandParameters);
            return dsResult.Tables[0];
        }


        /// <summary>
        /// Gets the sap User name as a list for a site.
        /// </summary>
        /// <param name="pintSiteConfigId">Integer</param>
        /// <returns> returns the result as DataTable name of the column as a single COLUMN_NAME</returns>
        public DataTable GetSAPUserList(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string connectionString = DBConnection.SQLDBConnection;


            SqlParameter[] commandParameters = new SqlParameter[1];
            commandParameters[0] = (new SqlParameter("@pintSiteConfigId", pintSiteConfigId));
            // Same pattern as the user-name list, over the SAPUSER column.
            var commandText = "SELECT DISTINCT(SAPUSER) FROM TX_LOG WHERE SITECONFIGID= @pintSiteConfigId";

            DataSet dsResult = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, commandText,
                                                   commandParameters);
            return dsResult.Tables[0];
        }

        /// <summary>
        /// Gets the sap system as a list for a site.
        /// </summary>
        /// <param name="pintSiteConfigId">Integer</param>
        /// <returns> returns the result as DataTable name of the column as a single COLUMN_NAME</returns>
        public DataTable GetSAPSystemsList(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string connectionString = DBConnection.SQLDBConnection;


            SqlParameter[] commandParameters = new SqlParameter[1];
            commandParameters[0] = (new SqlParameter("@pintSiteConfigId", pintSiteConfigId));

            // Lists each SAP system once for the given site, including an empty value if rows have
            // one.
            var commandText = "SELECT DISTINCT(SAPSystem) FROM TX_LOG WHERE SITECONFIGID= @pintSiteConfigId";

            DataSet dsResult = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, commandText,
                                                   commandParameters);
            return dsResult.Tables[0];
        }

        /// <summary>
        /// Gets the non-empty sap systems as a list for all sites.
        /// </summary>
        /// <returns> returns the result as DataTable name of the column as a single COLUMN_NAME</returns>
        public DataTable GetSAPSystemsList()
        {
            string connectionString = DBConnection.SQLDBConnection;

            // Takes all sites; the <> '' test drops empty strings and also drops NULLs, because a
            // comparison with NULL is not true.
            var commandText = "SELECT DISTINCT(SAPSystem) FROM TX_LOG WHERE SAPSystem <> ''";

            // No parameters are needed, so the overload without a parameter array is used.
            DataSet dsResult = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, commandText);
            return dsResult.Tables[0];
        }



        /// <summary>
        /// Gets the sap transaction codes as a list for a site.
        /// </summary>
        /// <param name="pintSiteConfigId">Integer</param>
        /// <returns> returns the result as DataTable name of the column as a single COLUMN_NAME</returns>
        public DataTable GetSAPTCodesList(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string connectionString = DBConnection.SQLDBConnection;


            SqlParameter[] commandParameters = new SqlParameter[1];
            commandParameters[0] = (new SqlParameter("@pintSiteConfigId", pintSiteConfigId));

            // Lists each SAP transaction code once for the given site.
            var commandText = "SELECT DISTINCT(SAPTCode) FROM TX_LOG WHERE SITECONFIGID= @pintSiteConfigId";

            DataSet dsResult = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, commandText,
                                                   commandParameters);
            return dsResult.Tables[0];
        }


        /// <summary>
        /// Views the log.
        /// </summary>
        /// <param name="pstrConditionVariable">String</param>
        /// <param name="pstrProductName">String</param>
        /// <returns>DataTable</returns>
        public DataTable ViewLog(string pstrConditionVariable, string pstrProductName)
        {
            // pstrProductName is only logged; the query does not use it.
            Logger.Debug("Parameters:  pstrConditionVariable: " + pstrConditionVariable + ",pstrProductName: " + pstrProductName);
            string connectionString = DBConnection.SQLDBConnection;

            var commandParameters = new SqlParameter[2];
            // Both parameters are ISO 8601 strings, so the server converts them to datetime for
            // the arithmetic below.
            commandParameters[0] = (new SqlParameter("@CurrentServerDateTime", SPCommonFunctions.GetISO8601FormattedString(DateTime.Now)));
            commandParameters[1] = (new SqlParameter("@CurrentUserDateTime", SPCommonFunctions.GetISO8601FormattedString(SPCommonFunctions.GetCurrentDateTimeForUser())));

            // UploadDate moves ActivityDateTime from server time to user time by adding the
            // user-minus-server offset. Example: if the user's clock reads two hours ahead of the
            // server's, a row logged at 10:00 server time shows as 12:00.
            var commandText = "SELECT PID, SHUTTLEUserName ,TxrTitle, DATAFILE, SAPSystem, SAPUser, SAPClient, " +
                              "SAPTCode, (ActivityDateTime - @CurrentServerDateTime + @CurrentUserDateTime) as 'UploadDate', " +
                              "RecordsUploaded, RunErrors, ReasonForRun, ManualUploadTime, ShuttleUploadTime, " +
                              "TimeSaved, TotalTimeSaved, ReportID, RecordingMode, RunFailReason, RunTime " +
                              "FROM Tx_Log " + pstrConditionVariable;

            DataSet ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, commandText, commandParameters);
            return ds.Tables[0];
        }


        /// <summary>
        /// Exports the log.
        /// </summary>
        /// <param name="pstrConditionVariable">String</param>
        /// <param name="pstrProductName">String</param>
        /// <returns>DataTable</returns>
        public DataTable ViewLogForExport(string pstrConditionVariable, string pstrProductName)
        {
            // pstrProductName is only logged, as in ViewLog.
            Logger.Debug("Parameters:  pstrConditionVariable: " + pstrConditionVariable + ",pstrProductName: " + pstrProductName);
            string connectionString = DBConnection.SQLDBConnection;

            var commandParameters = new SqlParameter[2];
            commandParameters[0] = (new SqlParameter("@CurrentServerDateTime", SPCommonFunctions.GetISO8601FormattedString(DateTime.Now)));
            commandParameters[1] = (new SqlParameter("@CurrentUserDateTime", SPCommonFunctions.GetISO8601FormattedString(SPCommonFunctions.GetCurrentDateTimeForUser())));
            
            // The aliases become the column headers of the export, and PID and ReportID are not
            // selected. Convert style 101 gives the date as mm/dd/yyyy and style 108 gives the
            // time as hh:mi:ss, both taken from the same user-time value used in ViewLog.
            var commandText = "SELECT SHUTTLEUserName as 'Talberen User Name' ,TxrTitle as 'TRANSACTION script Title', DATAFILE as 'Data File', SAPSystem as 'SAP System Name', SAPUser as 'SAP User Name', SAPClient as 'SAP Client', " +
                              "SAPTCode as 'SAP Transaction Code', " +
                              "convert(nvarchar(10), (ActivityDateTime - @CurrentServerDateTime + @CurrentUserDateTime),101) as 'UploadDate', convert(nvarchar(10), (ActivityDateTime - @CurrentServerDateTime + @CurrentUserDateTime),108) as 'UploadTime', " +
                              "RecordsUploaded as 'Number Of Records Uploaded', RunErrors as 'Number of Erroneous Records', ReasonForRun as 'Reason for Run', RecordingMode as 'Mode of Recording', ManualUploadTime as 'Manual Upload Time', ShuttleUploadTime as 'Shuttle Upload Time', " +
                              "TimeSaved as 'Time Saved', TotalTimeSaved as 'Total Time Saved', RunFailReason as 'Run fail Reason', RunTime as 'Run Time' " +
                              "FROM Tx_Log " + pstrConditionVariable;

            DataSet ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, commandText, commandParameters);
            return ds.Tables[0];
        }


        /// <summary>
        /// Gets the name of all columns in the database .
        /// </summary>
        /// <returns>returns the result as DataTable name of the column as a single COLUMN_NAME</returns>
        public DataTable GetColumnNames()
        {
            string connectionString = DBConnection.SQLDBConnection;

            // Lists the column names of Tx_log in their declared order, unlike GetColumns, which
            // returns an empty-shaped data table.
            var commandText = "SELECT COLUMN_NAME " +
                              "FROM INFORMATION_SCHEMA.COLUMNS " +
                              "WHERE TABLE_NAME = 'Tx_log' " +
                              "ORDER BY ORDINAL_POSITION";
            DataSet ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, commandText);
            return ds.Tables[0];
        }


        /// <summary>
        /// Gets the minimum activity date from the Log table
        /// </summary>
        /// <returns>Returns the minimum activity date from the Log table</returns>
        public DateTime GetMinActivityDate()
        {
            string connectionString = DBConnection.SQLDBConnection;
            var commandText = "SELECT MIN(ACTIVITYDATETIME) FROM TX_LOG";

            // MIN over an empty table returns NULL, which reaches here as DBNull.
            var obj = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, commandText);
            DateTime minActivityDate = DateTime.Now;
            // DBNull.ToString() is an empty string, so an empty log leaves the current server time
            // as the result.
            if (!string.IsNullOrEmpty(obj.ToString()))
            {
                minActivityDate = Convert.ToDateTime(obj);
            }

            return minActivityDate;

        }



        /// <summary>
        /// Returns the total time saved per interval, each interval being pstrTimeScale minutes
        /// long and counted from pstrStartDate; rows are chosen by pstrWhereClause.
        /// </summary>
        public DataTable GetROIDetails(string pstrWhereClause, string pstrTimeScale, string pstrStartDate)
        {
            string connectionString = DBConnection.SQLDBConnection;

            var commandParameters = new SqlParameter[2];
            // A null argument is sent as a database NULL; a NULL time scale makes every bucket
            // number NULL, so all rows fall into one group.
            commandParameters[0] = (new SqlParameter("@pstrTimeScale", (object)pstrTimeScale ?? DBNull.Value));
            commandParameters[1] = (new SqlParameter("@pstrStartDate", (object)pstrStartDate ?? DBNull.Value));

            // The time scale is stored in an INT variable, so it must convert to a whole number;
            // zero causes a divide-by-zero error on the server.
            var commandText = "DECLARE @INTERVAL_MINS INT " +
                                "SET @INTERVAL_MINS = @pstrTimeScale " +
                                "SELECT ACTIVITYDATETIME, TOTALTIMESAVED, " +
                                "FLOOR(DATEDIFF(MINUTE,@pstrStartDate,ACTIVITYDATETIME)/@INTERVAL_MINS) AS TIMESCALENUMBER " +
	                            "INTO #TEMP " +
                                "FROM TX_LOG " + pstrWhereClause +
                                " SELECT CONVERT(VARCHAR, DATEADD(ms, Q.MINS, CAST('00:00' AS DATETIME)), 121), TIMESCALENUMBER " +
	                            "FROM ( " +
    		                    "SELECT SUM(DATEDIFF(ms, CAST('00:00' AS DATETIME), CAST(TOTALTIMESAVED AS DATETIME))) AS MINS,TIMESCALENUMBER " +
	                            "FROM #TEMP " +
                                "GROUP BY TIMESCALENUMBER " +
                                ") Q; " +
                                "DROP TABLE #TEMP";

            // SELECT INTO returns no result set, so Tables[0] holds the grouped totals from the
            // second SELECT; the temporary table is dropped by the same batch.
            DataSet ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, commandText, commandParameters);
            return ds.Tables[0];
        }

        /// <summary>
        /// Passes a date window and the caller's axis, system and limit values to the GetROIData
        /// stored procedure and returns its first result table.
        /// </summary>
        public DataTable GetROITable(int lastXDays, string xAxis, string yAxis, string sapSystem, int topValue)
        {
            var connectionString = DBConnection.SQLDBConnection;

            //prepare for getting a roi credits By sap system table
            var roi = new DataTable();

            var resList = new DataSet();

            //parameters that we need
            var clientParameters = new SqlParameter[6];
            var startDateParam = new SqlParameter {DbType = DbType.DateTime, Direction = ParameterDirection.Input, ParameterName = "startDate", IsNullable = true};
            
            var daystoCount = new TimeSpan(lastXDays, 0, 0, 0);
                
            // The window starts lastXDays whole days before the current server time. Example: 7
            // days back from now.
            startDateParam.Value = DateTime.Now.Subtract(daystoCount);
            
            clientParameters.SetValue(startDateParam, 0);

            var endDateParam = new SqlParameter
                                   {
                                       DbType = DbType.DateTime,
                                       Direction = ParameterDirection.Input,
                                       ParameterName = "endDate",
                                       IsNullable = true
                                   };
            var endDate = DateTime.Now;
            // The end is one day after now, so rows logged later today still fall inside the
            // window.
            endDate = endDate.AddDays(1);
            endDateParam.Value = endDate;
            clientParameters.SetValue(endDateParam, 1);

            var xAxisParam = new SqlParameter
                                {
                                    DbType = DbType.String,
                                    Direction = ParameterDirection.Input,
                                    ParameterName = "xAxis",
                                    IsNullable = true, Value = xAxis
                                };
            clientParameters.SetValue(xAxisParam, 2);

            var yAxisParam = new SqlParameter { DbType = DbType.String, Direction = ParameterDirection.Input, ParameterName = "yAxis", IsNullable = true, Value = yAxis };
            clientParameters.SetValue(yAxisParam, 3);

            var sapSystemParam = new SqlParameter { DbType = DbType.String, Direction = ParameterDirection.Input, ParameterName = "sapSystem", IsNullable = true, Value = sapSystem };
            clientParameters.SetValue(sapSystemParam, 4);
            
            var topValueParam = new SqlParameter { DbType = DbType.Int32, Direction = ParameterDirection.Input, ParameterName = "topValue", IsNullable = true, Value = topValue };
            clientParameters.SetValue(topValueParam, 5);

            // resList and roi are only assigned here; their earlier values are never read.
            resList = SqlHelper.ExecuteDataset(connectionString, CommandType.StoredProcedure, "GetROIData",
                                              clientParameters);
            //return to roi variable credit table by sapsystem
            roi = resList.Tables[0];
            return roi;
        }

        /// <summary>
        /// Clears the supplied time when it holds no date.
        /// </summary>
        /// <param name="pstrTime">Input time</param>
        /// <returns>Returns the input time, or an empty string when it parses to the default date</returns>
        private string FormatDateTime(string pstrTime)
        {
            // The input is returned as given unless it is cleared below.
            string localDateTime = pstrTime;
            var date = new DateTime(1, 1, 1);
            // When parsing fails, result keeps the default DateTime, which falls on the same date
            // as the comparison value, so text that cannot be parsed is also cleared. Example:
            // "10:30" parses to today at 10:30 and is returned unchanged.
            DateTime.TryParse(pstrTime, out var result);
            // Only the date parts are compared, as strings, so any parsed value whose date equals
            // the default date is cleared whatever its time.
            if (result.Date.ToString().Equals(date.Date.ToString()))
            {
                localDateTime = string.Empty;
            }
            return localDateTime;
        }

    }
}
