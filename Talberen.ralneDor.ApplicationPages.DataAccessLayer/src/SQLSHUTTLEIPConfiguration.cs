using System;
using Microsoft.SharePoint;
using System.Data;
using System.Data.SqlClient;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.SQL;
using Talberen.ralneDor.Localization;
using System.DirectoryServices;
using System.Security.Principal;
using System.Diagnostics;


namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// Class to perfom SQLSHUTTLEIPConfiguration Data Access Functionalities
    /// </summary>
    public sealed class SQLSHUTTLEIPConfiguration 
    {
        /// <summary>
        /// To Add SQLSHUTTLE IP Configuration And Port Details
        /// </summary>
        /// <param name="pstrSqlShuttleIPAddress">SQLSHUTTLE IP Address to Add</param>
        /// <param name="pstrSqlShuttleIPPort">SQLSHUTTLE Port to Add</param>
        /// <param name="pintSiteConfigId">SiteId to Add</param>
        /// <param name="pstrShuttleUserName">User Name (created by)</param>
        /// <returns>>Returns True if Add IP and Port happens Successfully, otherwise returns False</returns>
        public bool AddSqlShuttleIPConfig(string pstrSqlShuttleIPAddress, string pstrSqlShuttleIPPort, int pintSiteConfigId, string pstrShuttleUserName)
        {
            // The user name is not written to this debug line, though the delete method does log
            // it.
            Logger.Debug("Parameters:  pstrSqlShuttleIPAddress: " + pstrSqlShuttleIPAddress + "," +
                "pstrSqlShuttleIPPort: " + pstrSqlShuttleIPPort + " pintSiteConfigId: " + pintSiteConfigId);

            string pstrSQLConnection = DBConnection.SQLDBConnection;
            // The timestamp is taken in UTC and stored as an ISO 8601 string, so every created and
            // modified value across these tables shares one format and time base.
            string createdon = SPCommonFunctions.GetISO8601FormattedString(DateTime.UtcNow);
            SqlParameter[] inSqlParamArray = new SqlParameter[5];
            inSqlParamArray[0] = new SqlParameter("@pstrSqlShuttleIPAddress", pstrSqlShuttleIPAddress);
            inSqlParamArray[1] = new SqlParameter("@pstrSqlShuttleIPPort", pstrSqlShuttleIPPort);
            inSqlParamArray[2] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            inSqlParamArray[3] = new SqlParameter("@pstrShuttleUserName", pstrShuttleUserName);
            inSqlParamArray[4] = new SqlParameter("@strCurrentDateTime", createdon);
            // The insert does not check for an existing row, so calling it twice for one site
            // stores two rows and GetSqlShuttleIPConfig then returns both.
            string strSQLQuery = "INSERT INTO SQLSHUTTLEIPCONFIGURATION(SITECONFIGID,SQLSHUTTLEIP,SQLSHUTTLEPORT,CREATEDBY,CREATEDON) " +
                " VALUES( @pintSiteConfigId, @pstrSqlShuttleIPAddress, @pstrSqlShuttleIPPort,@pstrShuttleUserName,@strCurrentDateTime)";
            bool blnInsertUpdated = false;

            int intRecordAffected = Convert.ToInt32(SqlHelper.ExecuteNonQuery(pstrSQLConnection, System.Data.CommandType.Text, strSQLQuery, inSqlParamArray));

            // Returns true once at least one row is written; a constraint violation throws rather
            // than returning false.
            if (intRecordAffected > 0)
            {
                blnInsertUpdated = true;
            }

            return blnInsertUpdated;
        }
        /// <summary>
        ///  To Update SQLSHUTTLE IP Configuration And Port Details
        /// </summary>
        /// <param name="pstrSqlShuttleIPAddress">SQLSHUTTLE IP Address to Update</param>
        /// <param name="pstrSqlShuttleIPPort">SQLSHUTTLE Port to Update</param>
        /// <param name="pintSiteConfigId">SiteId to Update</param>
        /// <param name="pstrShuttleUserName">User Name (Modified by)</param>
        /// <returns>>Returns True if Update IP and Port happens Successfully, otherwise returns False</returns>
        public bool UpdateSqlShuttleIPConfig(string pstrSqlShuttleIPAddress, string pstrSqlShuttleIPPort, int pintSiteConfigId, string pstrShuttleUserName)
        {
            Logger.Debug("Parameters:  pstrSqlShuttleIPAddress: " + pstrSqlShuttleIPAddress + "," +
                "pstrSqlShuttleIPPort: " + pstrSqlShuttleIPPort + " pintSiteConfigId: " + pintSiteConfigId);
            string pstrSQLConnection = DBConnection.SQLDBConnection;
            // Uses the same UTC ISO 8601 format as the add method so modified and created values
            // compare consistently.
            string modifiedOn = SPCommonFunctions.GetISO8601FormattedString(DateTime.UtcNow);
            SqlParameter[] inSqlParamArray = new SqlParameter[5];
            inSqlParamArray[0] = new SqlParameter("@pstrSqlShuttleIPAddress", pstrSqlShuttleIPAddress);
            inSqlParamArray[1] = new SqlParameter("@pstrSqlShuttleIPPort", pstrSqlShuttleIPPort);
            inSqlParamArray[2] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            inSqlParamArray[3] = new SqlParameter("@pstrShuttleUserName", pstrShuttleUserName);
            inSqlParamArray[4] = new SqlParameter("@strCurrentDateTime", modifiedOn);
            // Every row for the site is updated; zero rows affected, for example before any add,
            // returns false and no row is created.
            string strSQLQuery = @"   UPDATE SQLSHUTTLEIPCONFIGURATION 
                                         SET SQLSHUTTLEIP = @pstrSqlShuttleIPAddress, SQLSHUTTLEPORT = @pstrSqlShuttleIPPort, MODIFIEDBY = @pstrShuttleUserName, MODIFIEDON = @strCurrentDateTime 
                                         WHERE SITECONFIGID= @pintSiteConfigId";
            bool blnInsertUpdated = false;

            int intRecordAffected = Convert.ToInt32(SqlHelper.ExecuteNonQuery(pstrSQLConnection, System.Data.CommandType.Text, strSQLQuery, inSqlParamArray));

            if (intRecordAffected > 0)
            {
                blnInsertUpdated = true;
            }

            return blnInsertUpdated;
        }

        /// <summary>
        /// To Get SQLSHUTTLE IP Configuration And Port Details
        /// </summary>
        /// <param name="pintSiteConfigId">SiteConfiguration Id of SharePoint Site to get the details</param>
        /// <returns>Datatable containing SQLSHUTTLE IPand Port details</returns>
        public DataTable GetSqlShuttleIPConfig(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string strConString = DBConnection.SQLDBConnection;
            SqlParameter[] sqlarrParam = new SqlParameter[1];
            sqlarrParam[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            string strSQLQuery = @"SELECT SQLSHUTTLEIP,SQLSHUTTLEPORT FROM 
                                   SQLSHUTTLEIPCONFIGURATION WHERE SITECONFIGID= @pintSiteConfigId";
            // Returns an empty table rather than null when the site has no row.
            DataSet dst = SqlHelper.ExecuteDataset(strConString, CommandType.Text, strSQLQuery, sqlarrParam);
            return dst.Tables[0];
        }

        /// <summary>
        /// To Delete SQLSHUTTLE IP Configuration And Port Details
        /// </summary>
        ///  <param name="pintSiteConfigId">SiteConfigurationId to Get the details</param>
        /// <param name="pstrShuttleUserName">User Name (Created by)</param>
        /// <returns>True if IP and Port details are deleted Successfully, otherwise False</returns>
        public bool DeleteSqlShuttleIPConfig(int pintSiteConfigId, string pstrShuttleUserName)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId  + "pstrShuttleUserName: " + pstrShuttleUserName);
            bool pblnDelete = false;
            string pstrSQLConnection = DBConnection.SQLDBConnection;
            // Exceute the SP DeletesqlSHUTTLEIPConfig

            SqlParameter[] inSqlParamArray_delete = new SqlParameter[3];
            inSqlParamArray_delete[0] = new SqlParameter("@SiteConfigId", pintSiteConfigId);
            inSqlParamArray_delete[1] = new SqlParameter("@UserName",pstrShuttleUserName);
            // The procedure reports success through this output value, which is BigInt but
            // converted to bool below: zero gives false, any other number gives true.
            inSqlParamArray_delete[2] = new SqlParameter("@returnvalue", SqlDbType.BigInt);
            inSqlParamArray_delete[2].Direction = ParameterDirection.Output;

            string pstrSQClientConn = DBConnection.SQLDBConnection;
            string pstrSQLSPName = "DeletesqlSHUTTLEIPConfig";

            SqlHelper.ExecuteNonQuery(pstrSQClientConn, CommandType.StoredProcedure,
                pstrSQLSPName, inSqlParamArray_delete);
            // A NULL output value becomes false through Convert.ToBoolean, so a procedure that
            // never sets it reports a failed delete.
            pblnDelete = Convert.ToBoolean(inSqlParamArray_delete[2].Value);
            return pblnDelete;
        }

    }
}
