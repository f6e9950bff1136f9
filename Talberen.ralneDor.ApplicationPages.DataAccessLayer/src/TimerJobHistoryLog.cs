/*
 * Records one timer job run as a new TimerJobHistory row. The single static method resolves the
 * site URL to a site config id through SiteConfiguration, binds the twelve column values as named
 * parameters, inserts them through SqlHelper and reports whether a row was written.
 */
using System;
using System.Data;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using System.Data.SqlClient;
using Talberen.ralneDor.SQL;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    public class TimerJobHistoryLog
    {
        #region Public Methods
        /// <summary>
        /// Inserts a timer job run, including its exception message, into TimerJobHistory table
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrExceptionMessage"></param>
        /// <returns></returns>
        public static bool UpdateTimerJobHistory(string pstrSiteUrl, string pstrTitle, string pstrDisplayName, string pstrUserName, string pstrOperation, string pstrCreatedBy, string pstrReviewedBy,
                                                DateTime lastRunTime, string pstrStatus, bool pstrIsDisabled, string pstrExceptionMessage)
        {
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + ",pstrTitle: " + pstrTitle + ",pstrDisplayName: " + pstrDisplayName + ",pstrOperation: " + pstrOperation +
                        ",pstrCreatedBy: " + pstrCreatedBy + " pstrReviewedBy: " + pstrReviewedBy + ",lastRunTime: " + lastRunTime + ",pstrStatus: " + pstrStatus +
                        ",pstrIsDisabled: " + pstrIsDisabled + ",pstrExceptionMessage: " + pstrExceptionMessage);
            bool blnResult = false;
            string strSQLconnstring = DBConnection.SQLDBConnection;
            SiteConfiguration siteConfig = new SiteConfiguration();
            // The URL is resolved before the insert; whatever id comes back is stored as
            // SiteConfigID as is, with no check in this method.
            int siteConfigId = siteConfig.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
            SqlParameter[] arrSqlParam = new SqlParameter[12];
            arrSqlParam[0] = new SqlParameter("@pintSiteConfigID", siteConfigId);
            arrSqlParam[1] = new SqlParameter("@pstrTitle", pstrTitle);
            arrSqlParam[2] = new SqlParameter("@pstrDisplayName", pstrDisplayName);
            arrSqlParam[3] = new SqlParameter("@pstrUserName", pstrUserName);
            arrSqlParam[4] = new SqlParameter("@pstrOperation", pstrOperation);
            arrSqlParam[5] = new SqlParameter("@pstrCreatedBy", pstrCreatedBy);
            arrSqlParam[6] = new SqlParameter("@pstrReviewedBy", pstrReviewedBy);
            // DateTime.MinValue marks a run time that was not supplied and is stored as NULL; any
            // other value is bound as a DateTime, so a caller passing default(DateTime) ends up
            // with NULL in LastRunTime.
            if (lastRunTime == DateTime.MinValue)
                arrSqlParam[7] = new SqlParameter("@strLastRunTime", System.DBNull.Value);
            else
                arrSqlParam[7] = new SqlParameter("@strLastRunTime", lastRunTime);
            arrSqlParam[8] = new SqlParameter("@pstrStatus", pstrStatus);
            // The bool is bound as its text form, "True" or "False", through a string parameter.
            arrSqlParam[9] = new SqlParameter("@pstrIsDisabled", pstrIsDisabled.ToString());
            arrSqlParam[10] = new SqlParameter("@pstrExceptionMessage", pstrExceptionMessage);
            // InsertTime is local server time from DateTime.Now, not UTC, whereas LastRunTime
            // keeps whatever kind the caller passed.
            arrSqlParam[11] = new SqlParameter("@InsertTime", DateTime.Now);

            // pstrCreatedBy and pstrReviewedBy map to the WorkflowCreatedBy and WorkflowReviewedBy
            // columns; the column and value lists must stay in the same order when a field is
            // added.
            string strSQLQuery = "INSERT INTO TimerJobHistory(SiteConfigID,Title,DisplayName,UserName,Operation,WorkflowCreatedBy,WorkflowReviewedBy,LastRunTime," +
                                    "Status,IsDisabled,ExceptionMessage,InsertTime) " +
                                    "VALUES(@pintSiteConfigID, @pstrTitle, @pstrDisplayName, @pstrUserName, @pstrOperation, @pstrCreatedBy, @pstrReviewedBy, @strLastRunTime, " +
                                    "@pstrStatus, @pstrIsDisabled, @pstrExceptionMessage, @InsertTime)";


            int result = SqlHelper.ExecuteNonQuery(strSQLconnstring, CommandType.Text, strSQLQuery, arrSqlParam);
            // A single-row insert yields 1 and so true; 0 gives false.
            if (result > 0)
            {
                blnResult = true;
            }
            return blnResult;
        }
        #endregion
    }
}
