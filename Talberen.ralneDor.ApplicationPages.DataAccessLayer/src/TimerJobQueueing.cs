/*
 * Reads and writes timer-job queue rows in SQL Server, both through the AddUpdateTimerJobToQueue,
 * GetJobsForServerExecution and GetAllPendingJobs stored procedures and through inline statements
 * against the TimerJobQueueing table. Each public method follows the same path: it takes the
 * connection string from DBConnection.SQLDBConnection, binds its arguments into a SqlParameter
 * array, runs one command through SqlHelper.ExecuteNonQuery or SqlHelper.ExecuteDataset, and turns
 * the outcome into an int, a bool or the first DataTable of the result. The class holds no fields,
 * so calls share no state and need no particular order. The update and delete methods report
 * success as "at least one row affected". The product-list reader and GetJobsByStatusId open a
 * symmetric key in the same batch so that encrypted product ids can be joined to the queue rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using Talberen.ralneDor.ApplicationPages.Common;
using System.Web;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.SQL;


namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// This class handle all the tasks required for Timer Job Queueing
    /// </summary>
    public sealed class TimerJobQueueing
    {
        #region Methods

        /// <summary>
        /// This method will be used to queue a timerjob to the database
        /// </summary>
        /// <param name="pintTimerJobQueueingID"></param>
        /// <param name="pstrSiteURL"></param>
        /// <param name="pstrFileURL"></param>
        /// <param name="penumTimerJobStatus"></param>
        /// <param name="pintRecurrence"></param>
        /// <param name="pdtExecutionDateTime"></param>
        /// <param name="pstrRunner"></param>
        /// <returns></returns>
        public int AddUpdate(int pintTimerJobQueueingID, string pstrFileURL, int pintSiteConfigId,
            TimerJobStatus penumTimerJobStatus, int pintRecurrence, DateTime pdtExecutionDateTime, string pstrRunner, string pstrCreatedBy, string pstrReviewedBy, string pstrServerRunnerGuid, string pstrSiteURL, string pstrWebApplicationGuid, bool pblnIsEnabled, string pstrJobType, bool blnOutOfboxWorkflow, DateTime dtLastRunTime, string pstrCronString, string pstrSAPServer, string pstrSAPClient, int pintProductId, int pintTriggerType, string pstrResultFileName, string pstrJobInfo)
        {
            Logger.Debug("Entering...");
            // The log labels pstrAutoPostStatus and pintTryNumber carry the status and recurrence
            // values. Because ToString() is called on pstrRunner and pstrServerRunnerGuid, a null
            // in either throws NullReferenceException here, before any database call is made.
            Logger.Debug("Parameters:  pstrFileURL: " + pstrFileURL + ",pstrAutoPostStatus: " + penumTimerJobStatus.ToString() + ",pintTryNumber: " + pintRecurrence.ToString() + ",pintSiteConfigId: " + pintSiteConfigId + ",pdtExecutionDateTime: " + pdtExecutionDateTime.ToString() + ",pstrRunner: " + pstrRunner.ToString() + ",pstrServerRunnerGuid: " + pstrServerRunnerGuid.ToString() + "pblnIsEnabled: " + pblnIsEnabled.ToString());

            string dbconnection = DBConnection.SQLDBConnection;
            // There are 24 slots: 23 input parameters at indexes 0 to 22, and the output parameter
            // in the last slot (24 - 1 = 23). Adding an input means enlarging this array.
            // Otherwise the Length - 1 assignment below overwrites the new input's slot.
            SqlParameter[] sqlPrm = new SqlParameter[24];
            sqlPrm[0] = new SqlParameter("@TimerJobQueueingID", SqlDbType.Int);
            sqlPrm[0].Value = pintTimerJobQueueingID;

            sqlPrm[1] = new SqlParameter("@FileURL", SqlDbType.NVarChar);
            // FileURL is the only value passed through DBConnection.RemoveEscSeqs before binding.
            // Every other string is sent exactly as the caller gave it.
            sqlPrm[1].Value = DBConnection.RemoveEscSeqs(pstrFileURL);

            sqlPrm[2] = new SqlParameter("@SiteConfigId", SqlDbType.Int);
            sqlPrm[2].Value = pintSiteConfigId;

            sqlPrm[3] = new SqlParameter("@StatusID", SqlDbType.Int);
            // Convert.ToInt32 stores the enum's underlying number. Renumbering TimerJobStatus
            // therefore changes what is written to StatusID, and the literal StatusID comparisons
            // in the lookups further down compare against these integers.
            sqlPrm[3].Value = Convert.ToInt32(penumTimerJobStatus);

            sqlPrm[4] = new SqlParameter("@Recurrence", SqlDbType.Int);
            sqlPrm[4].Value = pintRecurrence;

            sqlPrm[5] = new SqlParameter("@ExecutionTime", SqlDbType.DateTime);
            // The caller's DateTime is sent as SqlDbType.DateTime without any time-zone
            // conversion. GetJobsByStatusId later shifts this column by the user's offset from UTC
            // when it displays it.
            sqlPrm[5].Value = pdtExecutionDateTime;

            sqlPrm[6] = new SqlParameter("@Runner", SqlDbType.VarChar);
            sqlPrm[6].Value = pstrRunner;

            sqlPrm[7] = new SqlParameter("@ServerRunnerGuid", SqlDbType.VarChar);
            sqlPrm[7].Value = pstrServerRunnerGuid;

            sqlPrm[8] = new SqlParameter("@SiteURL", SqlDbType.VarChar);
            sqlPrm[8].Value = pstrSiteURL;

            sqlPrm[9] = new SqlParameter("@WebApplicationID", SqlDbType.VarChar);
            sqlPrm[9].Value = pstrWebApplicationGuid;

            // SqlDbType.Bit takes the bool directly. The same flag is later toggled on its own by
            // ResumeSuspendJob.
            sqlPrm[10] = new SqlParameter("@IsEnabled", SqlDbType.Bit);
            sqlPrm[10].Value = pblnIsEnabled;

            sqlPrm[11] = new SqlParameter("@JobType", SqlDbType.VarChar);
            sqlPrm[11].Value = pstrJobType;
          

            // Bit parameter carrying blnOutOfboxWorkflow. The detail queries below read it back as
            // the OutOfBoxWorkflow column.
            sqlPrm[12] = new SqlParameter("@OutOfBoxWorkflow", SqlDbType.Bit);
            sqlPrm[12].Value = blnOutOfboxWorkflow;

            sqlPrm[13] = new SqlParameter("@CreatedBy", SqlDbType.VarChar);
            sqlPrm[13].Value = pstrCreatedBy;

            sqlPrm[14] = new SqlParameter("@ReviewedBy", SqlDbType.VarChar);
            sqlPrm[14].Value = pstrReviewedBy;

            // DateTime.MinValue acts as the "never run" marker and is sent as DBNull, so the
            // column becomes NULL. This also matters because year 1 lies outside the range SQL
            // Server's datetime type accepts, so sending MinValue itself would fail. Any other
            // value, for example a real last-run moment, is sent unchanged.
            if (dtLastRunTime == DateTime.MinValue)
            {
                sqlPrm[15] = new SqlParameter("@LastRunTime", SqlDbType.DateTime);
                sqlPrm[15].Value = DBNull.Value;
            }
            else
            {
                sqlPrm[15] = new SqlParameter("@LastRunTime", SqlDbType.DateTime); 
                sqlPrm[15].Value = dtLastRunTime;
            }

            // The cron string, SAP fields, product id, trigger type, result file name and job info
            // are bound as given. UpdateJobInfo can later overwrite CronString, TriggerType and
            // JobInfo without touching the rest.
            sqlPrm[16] = new SqlParameter("@CronString", SqlDbType.VarChar);
            sqlPrm[16].Value = pstrCronString;

            sqlPrm[17] = new SqlParameter("@SAPServer", SqlDbType.VarChar);
            sqlPrm[17].Value = pstrSAPServer;

            sqlPrm[18] = new SqlParameter("@SAPClient", SqlDbType.VarChar);
            sqlPrm[18].Value = pstrSAPClient;

            sqlPrm[19] = new SqlParameter("@ProductId", SqlDbType.Int);
            sqlPrm[19].Value = pintProductId;

            sqlPrm[20] = new SqlParameter("@TriggerType", SqlDbType.Int);
            sqlPrm[20].Value = pintTriggerType;

            sqlPrm[21] = new SqlParameter("@ResultFileName", SqlDbType.VarChar);
            sqlPrm[21].Value = pstrResultFileName;

            sqlPrm[22] = new SqlParameter("@JobInfo", SqlDbType.VarChar);
            sqlPrm[22].Value = pstrJobInfo;

            // The output is declared BigInt, but it is read back into an int. A returned value
            // above int.MaxValue makes Convert.ToInt32 throw OverflowException.
            sqlPrm[sqlPrm.Length - 1] = new SqlParameter("@ReturnValue", SqlDbType.BigInt);
            sqlPrm[sqlPrm.Length - 1].Direction = ParameterDirection.Output;

            string strSql = "AddUpdateTimerJobToQueue";
            // The row count from ExecuteNonQuery is ignored here. The method's result comes only
            // from the output parameter, which holds its value only after the command has run.
            SqlHelper.ExecuteNonQuery(dbconnection, CommandType.StoredProcedure, strSql, sqlPrm);

            // Convert.ToInt32 over the output parameter's Value gives the method's return value.
            int intReturn = Convert.ToInt32(sqlPrm[sqlPrm.Length - 1].Value);
            Logger.Debug("Exiting...");
            return intReturn;
        }

        /// <summary>
        /// This method will be used to return table of all the jobs from queueing table which are ready for execution.
        /// </summary>
        /// <param name="pintAutoPostQueueMaxLength"></param>
        /// <returns></returns>
        public DataTable GetJobsForServerExecution(int pintAutoPostQueueMaxLength, string pstrWebApplicationID, int pintProductId)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  pintAutoPostQueueMaxLength : " + pintAutoPostQueueMaxLength + " pstrWebApplicationID : " + pstrWebApplicationID);

            string strConnectionString = DBConnection.SQLDBConnection;
            // Three parameters: the maximum queue length, the product id and the web application
            // id. Which rows count as ready is decided inside the stored procedure, not here.
            SqlParameter[] sqlPrm = new SqlParameter[3];

            sqlPrm[0] = new SqlParameter("@AutoPostQueueMaxLength", SqlDbType.Int);
            sqlPrm[0].Value = pintAutoPostQueueMaxLength;

            sqlPrm[1] = new SqlParameter("@ProductId", SqlDbType.Int);
            sqlPrm[1].Value = pintProductId;

            sqlPrm[2] = new SqlParameter("@WebApplicationID", SqlDbType.VarChar);
            sqlPrm[2].Value = pstrWebApplicationID;

            // Starts as null, not as an empty table. When the procedure returns no DataSet or no
            // tables, callers receive null and must check for it.
            DataTable objDataTable = null;
            string strSql = "GetJobsForServerExecution";
            // All filtering and limiting by @AutoPostQueueMaxLength happens in the
            // GetJobsForServerExecution procedure.
            DataSet objDataSet = SqlHelper.ExecuteDataset(strConnectionString, CommandType.StoredProcedure, strSql, sqlPrm);
            Logger.Debug("Exiting...");

            if (objDataSet != null)
            {
                if (objDataSet.Tables.Count > 0)
                {
                    // Only the first result set is used. Any further tables the procedure returns
                    // are dropped.
                    objDataTable = objDataSet.Tables[0];
                }
            }
            Logger.Debug("Exiting...");
            return objDataTable;
        }

        /// <summary>
        /// This method will be used to return all pending jobs.
        /// </summary>
        /// <param name="pintAutoPostQueueMaxLength"></param>
        /// <param name="pstrWebApplicationID"></param>
        /// <param name="pintProductId"></param>
        /// <returns></returns>
        public DataTable GetAllPendingJobs(int pintAutoPostQueueMaxLength, string pstrWebApplicationID, int pintProductId)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  pintAutoPostQueueMaxLength : " + pintAutoPostQueueMaxLength + " pstrWebApplicationID : " + pstrWebApplicationID);

            string strConnectionString = DBConnection.SQLDBConnection;
            // Binds the same three parameters as GetJobsForServerExecution. The two methods differ
            // only in the procedure they call.
            SqlParameter[] sqlPrm = new SqlParameter[3];

            sqlPrm[0] = new SqlParameter("@AutoPostQueueMaxLength", SqlDbType.Int);
            sqlPrm[0].Value = pintAutoPostQueueMaxLength;

            sqlPrm[1] = new SqlParameter("@ProductId", SqlDbType.Int);
            sqlPrm[1].Value = pintProductId;

            sqlPrm[2] = new SqlParameter("@WebApplicationID", SqlDbType.VarChar);
            sqlPrm[2].Value = pstrWebApplicationID;

            // As in GetJobsForServerExecution, a missing DataSet or an empty Tables collection
            // yields null rather than an empty table.
            DataTable objDataTable = null;
            string strSql = "GetAllPendingJobs";
            DataSet objDataSet = SqlHelper.ExecuteDataset(strConnectionString, CommandType.StoredProcedure, strSql, sqlPrm);
            Logger.Debug("Exiting...");

            if (objDataSet != null)
            {
                if (objDataSet.Tables.Count > 0)
                {
                    // Only the first table of the GetAllPendingJobs result is returned.
                    objDataTable = objDataSet.Tables[0];
                }
            }
            Logger.Debug("Exiting...");
            return objDataTable;
        }

        /// <summary>
        /// This method used to get the job details from the server runner guid
        /// </summary>
        /// <param name="pstrGuid"></param>
        /// <returns></returns>
        public DataTable GetJobDetailsFromServerRunnerGuid(string pstrGuid)
        {
            Logger.Debug("Entering...");
            Logger.Debug(" entering for " + pstrGuid);
            string strConnectionString = DBConnection.SQLDBConnection;
            // Pre-created empty table, so this method never returns null. A lookup that matches
            // nothing gives a table with zero rows.
            DataTable objDataTable = new DataTable();

            SqlParameter[] sqlPrm = new SqlParameter[1];
            // The two-argument SqlParameter constructor infers the SQL type from the value; for a
            // string that is NVarChar.
            sqlPrm[0] = new SqlParameter("@ServerRunnerGuid", pstrGuid);
            // Inline query rather than a stored procedure. The WHERE clause alone does not stop
            // several rows from sharing one ServerRunnerGuid, so callers may see more than one
            // row.
            string strSql = "SELECT TimerJobQueueingID, Recurrence, SiteConfigId, ServerRunnerGuid, WebApplicationID, IsEnabled, JobType, FileURL, StatusID, ExecutionTime, Runner, SiteURL, OutOfBoxWorkflow, CreatedBy, ReviewedBy, CronString, SAPServer, SAPClient, ProductId, ResultFileName, TriggerType, JobInfo FROM TimerJobQueueing WHERE ServerRunnerGuid = @ServerRunnerGuid";

            DataSet objDataSet = SqlHelper.ExecuteDataset(strConnectionString, CommandType.Text, strSql, sqlPrm);

            // The braceless outer if governs the whole inner block, so the debug line and the
            // assignment run only when a DataSet with at least one table came back.
            if (objDataSet != null)
                if (objDataSet.Tables.Count > 0)
                {
                    Logger.Debug("table found for " + pstrGuid);
                    objDataTable = objDataSet.Tables[0];
                }

            Logger.Debug("exiting for " + pstrGuid);
            return objDataTable;
        }


        /// <summary>
        /// This method used to get the job details from the file url
        /// </summary>
        /// <param name="pstrFileUrl"></param>
        /// <returns></returns>
        public DataTable GetJobDetailsFronFileUrl(string pstrFileUrl)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  pstrFileUrl : " + pstrFileUrl);
            string strConnectionString = DBConnection.SQLDBConnection;
            // Empty default table, so callers get zero rows, not null, when the query yields no
            // DataSet.
            DataTable objDataTable = new DataTable();

            SqlParameter[] sqlPrm = new SqlParameter[1];
            sqlPrm[0] = new SqlParameter("@FileUrl", pstrFileUrl);
            // Only rows whose StatusID equals 1 are returned, so jobs with the same URL in any
            // other status are left out. GetTimerJobQueuingID filters differently and excludes
            // status 3 instead.
            string strSql = "SELECT TimerJobQueueingID, Recurrence, SiteConfigId, ServerRunnerGuid, WebApplicationID, IsEnabled, JobType, FileURL, StatusID, ExecutionTime, Runner, SiteURL, OutOfBoxWorkflow, CreatedBy, ReviewedBy, CronString, SAPServer, SAPClient, ProductId, ResultFileName, TriggerType, JobInfo FROM TimerJobQueueing WHERE FileURL = @FileUrl AND StatusID = 1";

            DataSet objDataSet = SqlHelper.ExecuteDataset(strConnectionString, CommandType.Text, strSql, sqlPrm);

            if (objDataSet != null)
                if (objDataSet.Tables.Count > 0)
                    objDataTable = objDataSet.Tables[0];
            Logger.Debug("Exiting...");
            return objDataTable;
        }

        /// <summary>
        /// This method will be used to update the execution date and time of specified job.
        /// </summary>
        /// <param name="pintQueueingID"></param>
        /// <param name="objExecutionDateTime"></param>
        /// <returns></returns>
        public bool UpdateExectionDateTime(int pintQueueingID, System.DateTime objExecutionDateTime)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pintQueueingID : " + pintQueueingID + " objExecutionDateTime : " + objExecutionDateTime.ToString());
            // Stays false unless the UPDATE touches at least one row.
            bool blnReturn = false;

            string strConnectionString = DBConnection.SQLDBConnection;
            SqlParameter[] sqlPrm = new SqlParameter[2];
            sqlPrm[0] = new SqlParameter("@QueueingID", pintQueueingID);
            // The DateTime is bound through type inference and written unchanged to ExecutionTime.
            // No other column is altered.
            sqlPrm[1] = new SqlParameter("@ExecutionDateTime", objExecutionDateTime);

            string strSql = "UPDATE TimerJobQueueing SET ExecutionTime = @ExecutionDateTime  WHERE TimerJobQueueingID = @QueueingID";
            int intRowsAffected = SqlHelper.ExecuteNonQuery(strConnectionString, CommandType.Text, strSql, sqlPrm);
            // A queue id with no matching row yields false. Database errors are not caught here
            // and propagate from SqlHelper to the caller.
            if (intRowsAffected > 0)
                blnReturn = true;
            Logger.Debug("Exiting...");
            return blnReturn;
        }

        /// <summary>
        /// This method will be used to update the execution date and time of specified job.
        /// </summary>
        /// <param name="pintQueueingID"></param>
        /// <param name="objExecutionDateTime"></param>
        /// <returns></returns>
        public bool UpdateJobInfo(int pintQueueingID, System.DateTime objExecutionDateTime, string pstrCronString, string pstrJobInfo, int pintTriggerType)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pintQueueingID : " + pintQueueingID + " objExecutionDateTime : " + objExecutionDateTime.ToString());
            bool blnReturn = false;

            string strConnectionString = DBConnection.SQLDBConnection;
            // Five parameters, one for each column changed plus the id used in the WHERE clause.
            SqlParameter[] sqlPrm = new SqlParameter[5];
            sqlPrm[0] = new SqlParameter("@QueueingID", pintQueueingID);
            sqlPrm[1] = new SqlParameter("@ExecutionDateTime", objExecutionDateTime);
            sqlPrm[2] = new SqlParameter("@CronString", pstrCronString);
            sqlPrm[3] = new SqlParameter("@TriggerType", pintTriggerType);
            sqlPrm[4] = new SqlParameter("@JobInfo", pstrJobInfo);

            // Despite the summary, this statement overwrites four columns at once (ExecutionTime,
            // CronString, TriggerType and JobInfo) for a single job id. LastRunTime, IsEnabled and
            // the status stay as they were.
            string strSql = "UPDATE TimerJobQueueing SET ExecutionTime = @ExecutionDateTime, CronString = @CronString, TriggerType = @TriggerType, JobInfo = @JobInfo  WHERE TimerJobQueueingID = @QueueingID";
            int intRowsAffected = SqlHelper.ExecuteNonQuery(strConnectionString, CommandType.Text, strSql, sqlPrm);
            // True when at least one row changed. An unknown id gives false.
            if (intRowsAffected > 0)
                blnReturn = true;
            Logger.Debug("Exiting...");
            return blnReturn;
        }

        /// <summary>
        /// This method will be used to enable or disable the job
        /// </summary>
        /// <param name="pintQueueingID"></param>
        /// <param name="pblnIsEnable"></param>
        /// <returns></returns>
        public bool ResumeSuspendJob(int pintQueueingID, bool pblnIsEnable)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  pintQueueingID : " + pintQueueingID + " pblnIsEnable : " + pblnIsEnable);
            bool blnReturn = false;

            string strConnectionString = DBConnection.SQLDBConnection;
            SqlParameter[] sqlPrm = new SqlParameter[2];
            sqlPrm[0] = new SqlParameter("@QueueingID", pintQueueingID);
            // The bool is inferred as a bit parameter: true writes 1 to IsEnabled, false writes 0.
            sqlPrm[1] = new SqlParameter("@IsEnable", pblnIsEnable);

            // Only IsEnabled changes. ExecutionTime and StatusID keep their values, so a resumed
            // job continues from its stored schedule.
            string strSql = "UPDATE TimerJobQueueing SET IsEnabled = @IsEnable  WHERE TimerJobQueueingID = @QueueingID";
            int intRowsAffected = SqlHelper.ExecuteNonQuery(strConnectionString, CommandType.Text, strSql, sqlPrm);
            // Returns false when no job has this id.
            if (intRowsAffected > 0)
                blnReturn = true;
            Logger.Debug("Exiting...");
            return blnReturn;
        }

        /// <summary>
        /// This method will be used to delete the specified job from the database.
        /// </summary>
        /// <param name="pstrJobId"></param>
        /// <returns></returns>
        public bool DeleteJobByJobId(int pstrJobId)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  pstrJobId : " + pstrJobId);
            string strConnectionString = DBConnection.SQLDBConnection;
            // The int id is formatted into the statement text instead of being bound. That is why
            // ExecuteNonQuery below is called without a parameter array.
            string strSql = "DELETE FROM TimerJobQueueing WHERE TimerJobQueueingID = " + pstrJobId;
            bool blnReturn = false;

            int intRowsAffected = SqlHelper.ExecuteNonQuery(strConnectionString, CommandType.Text, strSql);
            // True once at least one row is deleted. A second delete of the same id finds nothing
            // and returns false.
            if (intRowsAffected > 0)
                blnReturn = true;
            Logger.Debug("Exiting...");
            return blnReturn;
        }

        /// <summary>
        /// This method will be used to get TimerJobQueuingID based  on the FileUrl
        /// </summary>
        /// <param name="strFileUrl"></param>
        /// <returns></returns>
        public int GetTimerJobQueuingID(string strFileUrl)
        {
            // Default result used when the query yields no rows.
            int intResult = 0;
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  FileUrl : " + strFileUrl);
            string strConnectionString = DBConnection.SQLDBConnection;

            // The empty default table keeps the Rows.Count check below from failing when no
            // DataSet comes back.
            DataTable objDataTable = new DataTable();

            SqlParameter[] sqlPrm = new SqlParameter[1];
            sqlPrm[0] = new SqlParameter("@FileURL", strFileUrl);
            // Matches rows with the exact FileURL value and any StatusID other than 3. Status 1,
            // which GetJobDetailsFronFileUrl requires, is included here along with every other
            // non-3 status.
            string strSql = "SELECT TimerJobQueueingID FROM TimerJobQueueing WHERE FileURL = @FileURL AND StatusID != 3";

            DataSet objDataSet = SqlHelper.ExecuteDataset(strConnectionString, CommandType.Text, strSql, sqlPrm);

            if (objDataSet != null)
                if (objDataSet.Tables.Count > 0)
                    objDataTable = objDataSet.Tables[0];
            Logger.Debug("Exiting...");
            // When no job outside status 3 exists for the URL, 0 is returned.
            // With several matches, the first returned row's id is used.
            if (objDataTable.Rows.Count > 0)
                intResult = Convert.ToInt32(objDataTable.Rows[0]["TimerJobQueueingID"].ToString());
            return intResult;
        }


        /// <summary>
        /// This method given job details based on the queueing id
        /// </summary>
        /// <param name="pintQueueingID"></param>
        /// <returns></returns>
        public DataTable GetJobDetailsFromJobId(int pintQueueingID)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  pintQueueingID : " + pintQueueingID);
            string strConnectionString = DBConnection.SQLDBConnection;
            DataTable objDataTable = new DataTable();

            SqlParameter[] sqlPrm = new SqlParameter[1];
            sqlPrm[0] = new SqlParameter("@QueueingID", pintQueueingID);
            // The id is concatenated into the query text. A correlated subquery adds a Status
            // column holding the TimerServiceStatusMaster description for the row's StatusID; if
            // no master row matches, Status is NULL. Unlike the other detail queries, this one
            // omits SAPServer, SAPClient and ResultFileName.
            string strSql = "SELECT TimerJobQueueingID, Recurrence, SiteConfigId, ServerRunnerGuid, WebApplicationID, IsEnabled, JobType, FileURL, StatusID,(select Description from dbo.TimerServiceStatusMaster where StatusID=TimerJobQueueing.StatusID) AS Status, ExecutionTime, Runner, SiteURL, OutOfBoxWorkflow, CreatedBy, ReviewedBy, ProductId, CronString, TriggerType, JobInfo, Recurrence FROM TimerJobQueueing WHERE TimerJobQueueingID = " + pintQueueingID;

            DataSet objDataSet = SqlHelper.ExecuteDataset(strConnectionString, CommandType.Text, strSql);

            // As in the other detail readers, a missing DataSet leaves the empty default table in
            // place, never null.
            if (objDataSet != null)
                if (objDataSet.Tables.Count > 0)
                    objDataTable = objDataSet.Tables[0];
            Logger.Debug("Exiting...");
            return objDataTable;
        }

        /// <summary>
        /// This method will be used to return all the jobs which have specified status id.
        /// </summary>
        /// <param name="pintSiteConfigID"></param>
        /// <param name="pstrUserName"></param>
        /// <param name="pblnIsAdmin"></param>
        /// <param name="pintStatusId"></param>
        /// <returns></returns>
        public DataTable GetJobsByStatusId(int pintSiteConfigID,
            string pstrUserName,
            bool pblnIsAdmin, int pintStatusId, int pintProductId)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  pintSiteConfigID : " + pintSiteConfigID + " pstrUserName : " + pstrUserName + "pblnIsAdmin : " + pblnIsAdmin);
            string strConnectionString = DBConnection.SQLDBConnection;
            DataTable objDataTable = new DataTable();

            // Six parameters are always bound. The query text below refers to @StatusId and
            // @ProductID only when their filters are appended.
            SqlParameter[] sqlPrm = new SqlParameter[6];

            sqlPrm[0] = new SqlParameter("@SiteConfigID", pintSiteConfigID);
            sqlPrm[1] = new SqlParameter("@UserName", pstrUserName);
            sqlPrm[2] = new SqlParameter("@StatusId", pintStatusId);
            // The current UTC time and the user's current local time are both sent as ISO 8601
            // strings, so SQL Server can turn their difference into the user's offset from UTC.
            sqlPrm[3] = new SqlParameter("@CurrentUTCDateTime", SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime()));
            sqlPrm[4] = new SqlParameter("@CurrentUserDateTime", SPCommonFunctions.GetISO8601FormattedString(SPCommonFunctions.GetCurrentDateTimeForUser())); 
            sqlPrm[5] = new SqlParameter("@ProductID", pintProductId); 

            string sql = string.Empty;
            string strAdd = string.Empty;

            // A status id of 0 means "all statuses" and adds no filter. For example, pintStatusId
            // = 2 with pintProductId = 0 gives strAdd = " AND StatusID = @StatusId" and no product
            // condition.
            if (pintStatusId == 0)
                strAdd = string.Empty;
            else
                strAdd = " AND StatusID = @StatusId";


            // A product id of 0 likewise means "all products". A non-zero id is appended after any
            // status filter.
            if (pintProductId == 0)
                strAdd += string.Empty;
            else
                strAdd += " AND ProductId = @ProductID";


            // OPEN SYMMETRIC KEY runs in the same batch as the SELECT, so DECRYPTBYKEY can read
            // Products.PID; without the key open it returns NULL and no rows join. Time columns
            // are shifted by the user's offset: a user time of 14:00 with UTC 12:00 adds two
            // hours, so a stored 09:00 shows as 11:00. Rows whose PID does not decrypt to the
            // job's ProductId drop out of the comma join.
            sql = ""
                + " OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert"
                + " SELECT TimerJobQueueingID, JobType, FileURL, StatusID,(select Description from dbo.TimerServiceStatusMaster where StatusID=TimerJobQueueing.StatusID) AS Status, CreatedBy, ReviewedBy," +
                " (ExecutionTime + @CurrentUserDateTime - @CurrentUTCDateTime) as ExecutionTime," +
                " (LastRunTime + @CurrentUserDateTime - @CurrentUTCDateTime) as LastRunTime," +
                " IsEnabled," +
                " Products.Name as ProductName" + 
                 " FROM TimerJobQueueing,Products WHERE SiteConfigId = @SiteConfigID" + strAdd +
                 " AND CONVERT(VARCHAR(50),DECRYPTBYKEY(PID)) = TimerJobQueueing.ProductId ";
            // Non-admin users see only jobs they created or reviewed. Admins see every job for the
            // site configuration.
            if (pblnIsAdmin == false)
            {
                sql += " AND (CreatedBy = @UserName OR ReviewedBy = @UserName) ";
            }
            // Sorts on the ProductName alias defined in the select list.
            sql += " ORDER BY PRODUCTNAME"; 
            DataSet objDataSet = SqlHelper.ExecuteDataset(strConnectionString, CommandType.Text, sql, sqlPrm);

            if (objDataSet != null)
                if (objDataSet.Tables.Count > 0)
                    objDataTable = objDataSet.Tables[0];
            Logger.Debug("Exiting...");
            return objDataTable;
        }

        /// <summary>
        /// This method will retrieve all the Jobs which are assigned to particular user and associated Product for that user
        /// </summary>
        /// <param name="pintSiteConfigId"></param>
        /// <param name="pblnIsSiteAdmin"></param>
        /// <param name="pstrUserName"></param>
        /// <returns></returns>
        public DataTable GetProductsList(int pintSiteConfigId, bool pblnIsSiteAdmin, string pstrUserName)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId + " pblnIsSiteAdmin : " + pblnIsSiteAdmin + " pstrUserName : " + pstrUserName);

            // Delegates entirely to the private GetProductNamesList and returns its table
            // unchanged.
            DataTable objDataTable = GetProductNamesList(pintSiteConfigId, pblnIsSiteAdmin, pstrUserName);

            Logger.Debug("Exiting...");
            return objDataTable;
        }

        /// <summary>
        /// This method will return the Name of the products which are assigned to users from queueing table
        /// </summary>
        /// <param name="pintSiteConfigId"></param>
        /// <param name="pblnIsSiteAdmin"></param>
        /// <param name="pstrUserName"></param>
        /// <returns></returns>
        private DataTable GetProductNamesList(int pintSiteConfigId, bool pblnIsSiteAdmin, string pstrUserName)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId + " pblnIsSiteAdmin : " + pblnIsSiteAdmin + " pstrUserName : " + pstrUserName);

            string strConnectionString = DBConnection.SQLDBConnection;            

            SqlParameter[] sqlPrm = new SqlParameter[2];
            // The parameter is named @pintSiteConfigId here, and the query text below must use
            // that same name.
            sqlPrm[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            sqlPrm[1] = new SqlParameter("@UserName", pstrUserName);


            // Opens the same symmetric key as GetJobsByStatusId. DISTINCT collapses the jobs down
            // to one row per product id and name that appears in this site configuration's queue.
            string strSql = " OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert SELECT DISTINCT(PRODUCTID), PRODUCTS.NAME as ProductName FROM TIMERJOBQUEUEING,PRODUCTS WHERE SITECONFIGID = @pintSiteConfigId AND CONVERT(VARCHAR(50),DECRYPTBYKEY(PID)) = TIMERJOBQUEUEING.PRODUCTID";

            // As in GetJobsByStatusId, non-admin users are limited to products on jobs they
            // created or reviewed.
            if (pblnIsSiteAdmin == false)
            {
                strSql += " AND (CreatedBy = @UserName OR ReviewedBy = @UserName) ";
            }

            DataSet objDataSet = SqlHelper.ExecuteDataset(strConnectionString, CommandType.Text, strSql, sqlPrm);
            // Unlike the other readers, this line indexes Tables[0] directly, so a null DataSet or
            // one without tables raises an exception instead of giving an empty result.
            DataTable objDataTable = objDataSet.Tables[0];

            Logger.Debug("Exiting...");
            return objDataTable;
        }
        #endregion
    }
}
