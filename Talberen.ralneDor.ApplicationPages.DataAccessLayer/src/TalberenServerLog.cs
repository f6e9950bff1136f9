using System;
using Microsoft.SharePoint;
using System.Data.SqlClient;
using System.Data;
using Talberen.ralneDor.SQL;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Logging;




namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// Contains data access methods for reading, updating and deleting Talberen Server log. 
    /// </summary>
    public class TalberenServerLog
    {


        /// <summary>
        /// Method to clean sessionid in Form log where session id is not blank and not null, in order to record the latest clean up date
        /// </summary>
        /// <param name="pEnuProductType">Product types are constants values numbered
        ///  1001 - TransactionServer
        ///  1002 -  TransactionDesigner,
        ///  1003 -  QueryServer,
        ///  1004 -  QueryDesigner,
        ///  1005 -  AccessAdmin,
        ///  1006  -  ManagementDashBoard,
        ///  5001 -  ralneDorWebService
        /// </param>
        /// <returns>Returns SessionID </returns>
        public string VerifySessionIDCleanUp(EnuProductType pEnuProductType)
        {
            // Returns an empty string when neither log table has a non-blank session id, because
            // ExecuteScalar then yields null and the assignment below is skipped.
            string pstrSessionID = string.Empty;
            string strSQLConnection = DBConnection.SQLDBConnection;
            string strSQLQuery = string.Empty;
            // Only the transaction and query product types map to a log table; AccessAdmin,
            // ManagementDashBoard and ralneDorWebService fall to the default branch and throw.
            switch (pEnuProductType)
            {
                case EnuProductType.TransactionServer:
                case EnuProductType.TransactionDesigner:
                    // Both the empty-string and the IS NOT NULL test are needed, since a cleaned
                    // row holds '' rather than NULL and would otherwise be picked as the latest
                    // session.
                    strSQLQuery = "Select top 1 sessionid from Tx_Forms_Log where SessionId != '' and SessionId is not null order by Tx_Forms_Log_Id desc";
                    break;
                case EnuProductType.QueryServer:
                case EnuProductType.QueryDesigner:
                    strSQLQuery = "Select top 1 sessionid from Qs_Forms_Log where SessionId != '' and SessionId is not null order by Qs_Forms_Log_Id desc";
                    break;
                default:
                    throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName,
                            () => Resources.Talberen_Common.TalberenServerLog_IDM_InvalidProductType));
            }

            // Ordering by the identity column descending makes "top 1" the most recently inserted
            // row, not the most recent session by time.
            object objSessionID = SqlHelper.ExecuteScalar(strSQLConnection, System.Data.CommandType.Text, strSQLQuery);

            // A DBNull result would still pass this test, and Convert.ToString turns DBNull into
            // an empty string, so the caller sees the same value as for no rows.
            if (objSessionID != null)
            {
                pstrSessionID = Convert.ToString(objSessionID);
            }

            return pstrSessionID;
        }

        /// <summary>
        /// Method to update sessionid in form log with given session id.
        /// </summary>
        /// <param name="pstrSessionID">Session ID in form log to be updated with blank wher ever session id matching with session id</param>
        /// <param name="pEnuProductType">Product types are constants values numbered
        ///  1001 - TransactionServer
        ///  1002 -  TransactionDesigner,
        ///  1003 -  QueryServer,
        ///  1004 -  QueryDesigner,
        ///  1005 -  AccessAdmin,
        ///  1006  -  ManagementDashBoard,
        ///  5001 -  ralneDorWebService      
        /// </param>
        /// <returns>Returns till session id is cleaned or not</returns>
        public bool CleanSessionID(string pstrSessionID, EnuProductType pEnuProductType)
        {
            string strSQLConnection = DBConnection.SQLDBConnection;
            string strSQLQuery = string.Empty;
            bool blnSessionCleanUp = false;

            // The product-to-table mapping must stay in step with VerifySessionIDCleanUp, or the
            // id read there would be cleared in the other table.
            switch (pEnuProductType)
            {
                case EnuProductType.TransactionServer:
                case EnuProductType.TransactionDesigner:
                    strSQLQuery = "Update Tx_Forms_Log set SessionId = '' where SessionId = @SessionId ";
                    break;
                case EnuProductType.QueryServer:
                case EnuProductType.QueryDesigner:
                    strSQLQuery = "Update Qs_Forms_Log set SessionId = '' where SessionId = @SessionId ";
                    break;
                default:
                    throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName,
                            () => Resources.Talberen_Common.TalberenServerLog_IDM_InvalidProductType));
            }

            // A null session id is sent as an empty string, so the update then matches rows that
            // were already cleaned.
            SqlParameter[] inSqlParamArray = new SqlParameter[1];
            inSqlParamArray[0] = new SqlParameter("@SessionId", (object)pstrSessionID ?? string.Empty);

            int intRecordAffected = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strSQLConnection, System.Data.CommandType.Text, strSQLQuery, inSqlParamArray));

            // Returns false both when no row carries the id and when the id was already blank
            // everywhere, so false does not mean the update failed.
            if (intRecordAffected > 0)
            {
                blnSessionCleanUp = true;
            }

            return blnSessionCleanUp;
        }

        /// <summary>
        /// Method to add a new log to Talberen Log database.
        /// </summary>
        /// <param name="pstrLogXML">String contains the complete log details</param>
        /// <param name="pEnuProductType">Product types are constants values numbered
        ///  1001 - TransactionServer
        ///  1002 -  TransactionDesigner,
        ///  1003 -  QueryServer,
        ///  1004 -  QueryDesigner,
        ///  1005 -  AccessAdmin,
        ///  1006  -  ManagementDashBoard,
        ///  5001 -  ralneDorWebService      
        /// </param>
        /// <returns>
        /// returns created log id.
        /// </returns>
        public int InsertLog(string pstrLogXML, EnuProductType pEnuProductType)
        {
            // Stays -1 only if the call below throws before the output value is read.
            int pintLogID = -1;
            string strSQLConnection = DBConnection.SQLDBConnection;
            string pstrSQLSP = string.Empty;

            SqlParameter[] inSqlParamArray = new SqlParameter[2];
            inSqlParamArray[0] = new SqlParameter("@LogXML", pstrLogXML);
            // The output parameter is declared BigInt but narrowed to int by Convert.ToInt32
            // below, which throws OverflowException once the log id passes Int32.MaxValue, for
            // example 2147483648.
            inSqlParamArray[1] = new SqlParameter("@@ReturnValue", SqlDbType.BigInt);
            inSqlParamArray[1].Direction = ParameterDirection.Output;

            // Unlike the other methods there is no default branch here, so for any other product
            // type the procedure name stays empty and the failure comes from the database call
            // instead of a localized message.
            switch (pEnuProductType)
            {
                case EnuProductType.TransactionServer:
                case EnuProductType.TransactionDesigner:
                    pstrSQLSP = "tx_AddTalberenServerLog";
                    break;
                case EnuProductType.QueryServer:
                case EnuProductType.QueryDesigner:
                    pstrSQLSP = "qs_AddTalberenServerLog";
                    break;

            }
            SqlHelper.ExecuteNonQuery(strSQLConnection, System.Data.CommandType.StoredProcedure,
                pstrSQLSP, inSqlParamArray);
            // The output value is read only after ExecuteNonQuery returns, since SQL Server fills
            // output parameters at the end of the call.
            pintLogID = Convert.ToInt32(inSqlParamArray[1].Value);

            return pintLogID;
        }

        /// <summary>
        /// Gets the talberen server url for log timer service.
        /// </summary>
        /// <returns></returns>
        public string GetTalberenServerURLforLogTimerService()
        {
            string pstrServerURL = string.Empty;
            string strSQLConnection = DBConnection.SQLDBConnection;
            string pstrSQLSP = "GetServerURLforLogTimerService";
            // Convert.ToString maps both a null result and DBNull to an empty string, so callers
            // get "" rather than null when no URL is stored.
            pstrServerURL = Convert.ToString(SqlHelper.ExecuteScalar(strSQLConnection,
               System.Data.CommandType.StoredProcedure, pstrSQLSP));
            return pstrServerURL;
        }


        /// <summary>
        /// Method to return the form log from Talberen Log database.
        /// returns datatable with Count of products by step
        /// Step - 0
        /// Step - 1 or more
        /// </summary>
        /// <param name="pintProductId">Product Id</param>
        public DataTable GetTalberenServerFormLog(int pintProductId)
        {
            string strConnectionString = string.Empty;
            strConnectionString = DBConnection.SQLDBConnection;
            SqlParameter[] sqlarrParam = new SqlParameter[1];
            sqlarrParam[0] = new SqlParameter("@PID", pintProductId);
            string strSQL = "GetTalberenServerFormLog";
            // Only the first result set is returned; any further tables the procedure produces are
            // dropped.
            DataSet dst = SqlHelper.ExecuteDataset(strConnectionString, CommandType.StoredProcedure, strSQL, sqlarrParam);
            return dst.Tables[0];
        }

    }
}
