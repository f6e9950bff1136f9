/*
 * Represents one row of the QueuedJobLog table and provides the SQL Server reads and writes over
 * it. Callers fill the properties and call Add to insert a log entry. The instance queries list
 * the distinct operations and the products logged for a site configuration. The static helpers
 * find the newest outcome row for a file, returning its message or whether its job used the
 * out-of-box workflow, and build the filtered job history. Queries that take a user name limit
 * non-admin callers to rows they created or reviewed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.SQL;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// The properties are plain backing fields with no checks, so whatever a caller assigns is what
    /// Add writes.
    /// </summary>
    public class QueuedJobLog
    {
        /// <summary>
        /// Ints default to 0 and strings to empty rather than null, so an unset field is sent to
        /// the database as 0 or an empty string.
        /// </summary>
        private int _timerJobQueueingID = 0;
        private DateTime _lastActivityTime;
        private string _status = string.Empty;
        private string _message = string.Empty;
        private string _operation = string.Empty;
        private string _userName = string.Empty;
        private string _createdBy = string.Empty;
        private string _reviewedBy = string.Empty;
        private int _siteConfigID = 0;
        private string _fileName = string.Empty;
        /// <summary>
        /// Zero means no product; GetTimerJobHistory also treats a product id of 0 as "do not
        /// filter".
        /// </summary>
        private int _productId = 0;

        public int TimerJobQueueingID
        {
            get { return _timerJobQueueingID; }
            set { _timerJobQueueingID = value; }
        }

        public int SiteConfigID
        {
            get { return _siteConfigID; }
            set { _siteConfigID = value; }
        }

        public int ProductId
        {
            get { return _productId; }
            set { _productId = value; }
        }

        public DateTime LastActivityTime
        {
            get { return _lastActivityTime; }
            set { _lastActivityTime = value; }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public string CreatedBy
        {
            get { return _createdBy; }
            set { _createdBy = value; }
        }

        public string ReviewedBy
        {
            get { return _reviewedBy; }
            set { _reviewedBy = value; }
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
            }
        }

        public string Operation
        {
            get
            {
                return _operation;
            }
            set { _operation = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        /// <summary>
        /// Used to insert record details.
        /// </summary>
        public bool Add()
        {
            // Returns true only when the insert reports at least one affected row; errors from
            // SqlHelper are not caught here and reach the caller.
            bool blnSuccess = false;
            string strConn = DBConnection.SQLDBConnection;
            SqlParameter[] param = new SqlParameter[11];

            // Parameters are bound by name, so their order here need not match the column order in
            // the INSERT statement.
            param[0] = new SqlParameter("@TimerJobQueueingID", _timerJobQueueingID);
            param[1] = new SqlParameter("@LastActivityTime", _lastActivityTime);
            param[2] = new SqlParameter("@Status", _status);
            param[3] = new SqlParameter("@Message", _message);
            param[4] = new SqlParameter("@Operation", _operation);
            param[5] = new SqlParameter("@UserName", _userName);
            param[6] = new SqlParameter("@CreatedBy", _createdBy);
            param[7] = new SqlParameter("@ReviewedBy", _reviewedBy);
            param[8] = new SqlParameter("@SiteConfigID", _siteConfigID);
            param[9] = new SqlParameter("@FileName", _fileName);
            param[10] = new SqlParameter("@ProductId", _productId);

            string strQuery = "INSERT INTO QueuedJobLog(TimerJobQueueingID,LastActivityTime,Status,Message,Operation,UserName,FileName,CreatedBy,ReviewedBy,SiteConfigId,ProductId) VALUES(@TimerJobQueueingID,@LastActivityTime,@Status,@Message,@Operation,@UserName,@FileName,@CreatedBy,@ReviewedBy,@SiteConfigID,@ProductId)";
            // ExecuteNonQuery returns the affected row count, which is 1 for a successful
            // single-row insert.
            int intRetVal = SqlHelper.ExecuteNonQuery(strConn, CommandType.Text, strQuery, param);
            if (intRetVal > 0)
            {
                blnSuccess = true;
            }
            return blnSuccess;
        }

        /// <summary>
        /// Used to get Job error codes list. The operation stores the error codes.
        /// </summary>
        /// <param name="pintSiteConfigId">Site Configuration Id</param>
        /// <returns>Datatable having error codes of the Job history</returns>
        public DataTable GetErrorCodesList(int pintSiteConfigId, bool blnIsSiteAdmin, string pstrUserName)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string strConn = DBConnection.SQLDBConnection;
            // @UserName is always supplied, even for site admins whose query never references it;
            // an unused parameter does not affect the result.
            SqlParameter[] param = new SqlParameter[2];
            param[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            param[1] = new SqlParameter("@UserName", pstrUserName);
            // Returns the distinct Operation values logged for the site configuration, not an
            // error-code column.
            string strQuery = "SELECT DISTINCT(OPERATION) FROM QUEUEDJOBLOG WHERE SITECONFIGID = @pintSiteConfigId";
            if (!blnIsSiteAdmin)
            {
                // Non-admins see only operations on rows where they are the creator or the
                // reviewer.
                strQuery += " AND (CreatedBy = @UserName OR ReviewedBy = @UserName) ";
            }
            DataSet ds = SqlHelper.ExecuteDataset(strConn, CommandType.Text, strQuery, param);
            // Assumes the dataset has a first table; the result may have zero rows when nothing
            // matches.
            return ds.Tables[0];
        }

        /// <summary>
        /// gets product names list
        /// </summary>
        public DataTable GetProductNamesList(int pintSiteConfigId, bool pblnIsSiteAdmin, string pstrUserName)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string strConn = DBConnection.SQLDBConnection;
            SqlParameter[] param = new SqlParameter[2];
            param[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            param[1] = new SqlParameter("@UserName", pstrUserName);
            // The batch first opens a symmetric key via a certificate so DECRYPTBYKEY can decrypt
            // PRODUCTS.PID. The decrypted value is converted to VARCHAR(50) and compared with
            // QUEUEDJOBLOG.PRODUCTID, joining each log row to its product name.
            string strQuery = " OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert SELECT DISTINCT(PRODUCTID), PRODUCTS.NAME as ProductName FROM QUEUEDJOBLOG,PRODUCTS WHERE SITECONFIGID = @pintSiteConfigId AND CONVERT(VARCHAR(50),DECRYPTBYKEY(PID)) = QUEUEDJOBLOG.PRODUCTID";
            if (!pblnIsSiteAdmin)
            {
                // Appended after the decrypt condition, so for non-admins the creator/reviewer
                // filter is ANDed onto the join.
                strQuery += " AND (CreatedBy = @UserName OR ReviewedBy = @UserName) ";
            }

            DataSet ds = SqlHelper.ExecuteDataset(strConn, CommandType.Text, strQuery, param);
            DataTable dtblResult = ds.Tables[0];

            Logger.Debug("Exiting...");
            return dtblResult;
        }

        /// <summary>
        /// Used to get talberen server error
        /// </summary>
        /// <param name="pstrFileUrl">File name/ file url</param>
        /// <param name="pstrOperation">operation</param>
        /// <returns>Latest result message logged for the file</returns>
        public static string GetTalberenServerError(string pstrFileUrl, string pstrOperation)
        {
            Logger.Debug("Entering...");
            string strOutput = string.Empty;
            string strConn = DBConnection.SQLDBConnection;
            // These literals must match the Operation text written into the log. Only rows ending
            // in failure or success count as a final outcome.
            string strOperationFailed = "Failed";
            string strOperationCallBack = "Job completed successfully";
            SqlParameter[] param = new SqlParameter[3];

            param[0] = new SqlParameter("@FileName", pstrFileUrl);
            param[1] = new SqlParameter("@OperationFailed", strOperationFailed);
            param[2] = new SqlParameter("@OperationCallBack", strOperationCallBack);

            // ORDER BY ID desc with TOP(1) picks the most recently inserted matching row.
            // pstrOperation is not used in the query.
            string strQuery = "SELECT TOP(1) MESSAGE FROM QueuedJobLog WHERE FILENAME = @FileName AND (Operation = @OperationFailed OR Operation = @OperationCallBack) ORDER BY ID desc";
            DataSet ds = SqlHelper.ExecuteDataset(strConn, CommandType.Text, strQuery, param); ;
            // With no matching row, or no MESSAGE column, the method returns an empty string
            // instead of null.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                if (ds.Tables[0].Columns.Contains("MESSAGE"))
                {
                    strOutput = ds.Tables[0].Rows[0]["MESSAGE"].ToString();
                }
            }

            return strOutput;
        }

        /// <summary>
        /// Used to get identify if the process is out of box workflow. Here we just take only the file url name
        /// as unique value becuase some time job id may be taken as zero and then query will fail.
        /// </summary>
        /// <param name="pstrFileUrl">File name/url</param>
        /// <returns>True if the job ran through the out of box workflow</returns>
        public static bool CheckIfOutOfTheBoxWorkflow(string pstrFileUrl)
        {
            Logger.Debug("Entering...");
            Logger.Debug("File Url : " + pstrFileUrl);
            // Stays 0 when no outcome row is found, and 0 is still passed to
            // GetJobDetailsFromJobId below.
            int intQueueID = 0;
            bool blnOutOfBox = false;
            try
            {
                string strConn = DBConnection.SQLDBConnection;
                string strOperationFailed = "Failed";
                string strValidationFailed = "Validation Failed";
                string strOperationCallBack = "Job completed successfully";
                SqlParameter[] param = new SqlParameter[4];

                param[0] = new SqlParameter("@FileName", pstrFileUrl);
                param[1] = new SqlParameter("@OperationFailed", strOperationFailed);
                param[2] = new SqlParameter("@ValidationFailed", strValidationFailed);
                param[3] = new SqlParameter("@OperationCallBack", strOperationCallBack);

                // Unlike GetTalberenServerError, this also accepts "Validation Failed" rows. The
                // newest by ID is taken.
                string strQuery = "SELECT TOP(1) TimerJobQueueingID FROM QueuedJobLog WHERE FILENAME = @FileName AND (Operation = @OperationFailed OR Operation = @OperationCallBack OR Operation = @ValidationFailed) ORDER BY ID desc";
                // The nested checks below let an empty or missing result fall through with the
                // queue id left at 0.
                DataSet ds = SqlHelper.ExecuteDataset(strConn, CommandType.Text, strQuery, param);
                if (ds != null)
                {
                    if (ds.Tables.Count > 0)
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            if (ds.Tables[0].Columns.Contains("TimerJobQueueingID"))
                            {
                                // A DBNull value converts to an empty string, which makes
                                // Convert.ToInt32 throw. The catch below then logs it and the
                                // method returns false.
                                intQueueID = Convert.ToInt32(ds.Tables[0].Rows[0]["TimerJobQueueingID"].ToString());
                            }
                        }
                    }
                }

                Logger.Debug("Queue ID : " + intQueueID);
                // Looks up the job's details by queue id in the TimerJobQueueing data. The first
                // row's OutOfBoxWorkflow column decides the result.
                TimerJobQueueing qjqObj = new TimerJobQueueing();
                DataTable dtRows = qjqObj.GetJobDetailsFromJobId(intQueueID);
                if (dtRows != null)
                {
                    if (dtRows.Rows.Count > 0)
                    {
                        // Convert.ToBoolean accepts "True"/"False" in any case; any other text
                        // throws and ends up in the catch, giving false.
                        blnOutOfBox = Convert.ToBoolean(dtRows.Rows[0]["OutOfBoxWorkflow"].ToString());
                    }
                }

                Logger.Debug("out of box wrkflow : " + blnOutOfBox);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
            }

            return blnOutOfBox;
        }

        /// <summary>
        /// Used to get Job history
        /// </summary>
        /// <param name="pintSiteConfigID">SiteConfigID </param>
        /// <param name="blnIsAdmin">Is site admin</param>
        /// <param name="pstrCurrentUser">current user</param>
        /// <param name="pintProductId">product id</param>
        /// <param name="pstrOperation">operation</param>
        /// <param name="pstrFileName">file name</param>
        /// <param name="pstrUserName">executed by user name</param>
        /// <returns>Datatable having Job history</returns>
        public static DataTable GetTimerJobHistory(int pintSiteConfigID, bool blnIsAdmin, string pstrCurrentUser, int pintProductId, string pstrOperation, string pstrFileName, string pstrUserName)
        {
            Logger.Debug("Parameters:  pintSiteConfigID: " + pintSiteConfigID + ",blnIsAdmin: " + blnIsAdmin.ToString() + ",pstrCurrentUser: " + pstrCurrentUser);
            DataTable dtblLog = null;
            string strConn = DBConnection.SQLDBConnection;
            string strWhereClause = string.Empty;
            List<SqlParameter> param = new List<SqlParameter>();

            // Both current times are sent as ISO 8601 strings. The query adds their difference to
            // LastActivityTime to show it in the user's local time. Example: user time 14:00 and
            // UTC 12:00 add two hours, so a stored 09:00 displays as 11:00.
            param.Add(new SqlParameter("@CurrentUTCDateTime", SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime())));
            param.Add(new SqlParameter("@CurrentUserDateTime", SPCommonFunctions.GetISO8601FormattedString(SPCommonFunctions.GetCurrentDateTimeForUser())));

            if (!blnIsAdmin)
            {
                strWhereClause = " AND (CreatedBy = @CurrentUser OR  ReviewedBy = @CurrentUser)";
                // A null current user becomes an empty string, so the filter then matches only
                // rows whose CreatedBy or ReviewedBy is empty.
                param.Add(new SqlParameter("@CurrentUser", (object)pstrCurrentUser ?? string.Empty));
            }

            // Each optional filter is ANDed only when it has a value; with none set and an admin
            // caller, every row for the site configuration is returned.
            if (!String.IsNullOrEmpty(pstrOperation))
            {
                strWhereClause = strWhereClause + " AND OPERATION = @Operation";
                param.Add(new SqlParameter("@Operation", pstrOperation));
            }
            if (!String.IsNullOrEmpty(pstrFileName))
            {
                // LIKE matches patterns only if the caller includes % or _ wildcards; a plain name
                // gives an exact match.
                strWhereClause = strWhereClause + " AND FileName LIKE @FileName";
                param.Add(new SqlParameter("@FileName", pstrFileName));
            }
            if (!String.IsNullOrEmpty(pstrUserName))
            {
                // This filters on CreatedBy, the executing user, independent of the non-admin
                // creator/reviewer restriction above.
                strWhereClause = strWhereClause + " AND CREATEDBY = @ExecutedBy";
                param.Add(new SqlParameter("@ExecutedBy", pstrUserName));
            }
            if (pintProductId != 0)
            {
                strWhereClause = strWhereClause + " AND PRODUCTID = @ProductId";
                // The product id is sent as a string; SQL Server converts it when comparing with
                // PRODUCTID.
                param.Add(new SqlParameter("@ProductId", pintProductId.ToString()));
            }

            // The site configuration id is an int, so it is concatenated into the text while every
            // other value goes through parameters. The column aliases with spaces become the
            // DataTable column names callers read.
            string strQuery = "SELECT FileName AS FileName, USERNAME, OPERATION, CreatedBy AS \"CREATED BY\", ReviewedBy AS \"REVIEWED BY\", (LastActivityTime + @CurrentUserDateTime - @CurrentUTCDateTime) AS \"LAST RUN TIME\", STATUS AS STATUS, Message, ProductId FROM QueuedJobLog WHERE SITECONFIGID = " + pintSiteConfigID + strWhereClause;
            // Newest activity first; sorting uses the stored LastActivityTime, not the shifted
            // display value.
            strQuery += " ORDER BY LastActivityTime DESC";
            
            Logger.Debug("Where clause " + strWhereClause);

            DataSet ds = SqlHelper.ExecuteDataset(strConn, CommandType.Text, strQuery, param.ToArray()); ;
            // Returns null rather than an empty table when the dataset is missing or has no
            // tables, so callers must check for null.
            if (ds != null && ds.Tables.Count > 0)
            {
                dtblLog = ds.Tables[0];
            }
            Logger.Debug("Exiting...");
            return dtblLog;
        }
    }
}
