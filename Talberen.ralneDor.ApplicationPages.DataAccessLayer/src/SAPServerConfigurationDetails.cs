/*
 * Stores and reads SAP server connection settings in one SQL table, using parameterized text
 * commands run through SqlHelper on the connection string from DBConnection.SQLDBConnection. Add
 * inserts a row of fourteen settings. Update overwrites the same fourteen columns of the row with
 * a given ID. Both report success as a row count above zero. The lookup by ID returns one string
 * from a scalar query. The completeness check follows a configuration ID through a second table to
 * its details row, and it counts a non-empty logon type as complete. No state is kept between
 * calls, and no method catches errors from the helper.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.SQL;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// The class has no fields. Each method builds its own parameters and query on every call, so
    /// one instance can serve any number of calls.
    /// </summary>
    public sealed class SAPServerConfigurationDetails
    {
        /// <summary>
        /// To Add SAP Server Configuration Details to DB.
        /// </summary>
        public bool Add(string pstrSystemName, string pstrAppServerAddress, string pstrSystemNumber, string pstrMsgServerGroup, string pstrMsgServerAddress,
                        string pstrSNCPartnerName, string pstrEPUrl, string pstrSNCMode, string pstrRouterString, string pstrLogonType, string pstrSNCMyName, string pstrSNCLib, string pstrSNCQop, string pstrEPLogonUsing)
        {

            // Only the first ten settings appear in this debug message. SNCMyName, SNCLib, SNCQop
            // and EPLogonUsing are stored but not logged.
            Logger.Debug("Parameters:  pstrSystemName: " + pstrSystemName + ",pstrAppServerAddress: " + pstrAppServerAddress + ",pstrSystemNumber: " + pstrSystemNumber + ",pstrMsgServerGroup: " + pstrMsgServerGroup + ",pstrMsgServerAddress: " + pstrMsgServerAddress + ",pstrSNCPartnerName: " + pstrSNCPartnerName + ",pstrEPUrl: " + pstrEPUrl + ",pstrSNCMode: " + pstrSNCMode + ",pstrRouterString: " + pstrRouterString + ",pstrLogonType: " + pstrLogonType);
            // The connection string is read again on each call rather than kept in the instance.
            var strSQL = DBConnection.SQLDBConnection;
            // The size must match the fourteen @ placeholders in the INSERT below. A new setting
            // needs a new slot, a new column and a new placeholder.
            var sqlParam = new SqlParameter[14];
            sqlParam[0] = new SqlParameter("@pstrSystemName", pstrSystemName);
            sqlParam[1] = new SqlParameter("@pstrAppServerAddress", pstrAppServerAddress);
            sqlParam[2] = new SqlParameter("@pstrSystemNumber", pstrSystemNumber);
            sqlParam[3] = new SqlParameter("@pstrMsgServerGroup", pstrMsgServerGroup);
            sqlParam[4] = new SqlParameter("@pstrMsgServerAddress", pstrMsgServerAddress);
            sqlParam[5] = new SqlParameter("@pstrSNCPartnerName", pstrSNCPartnerName);
            sqlParam[6] = new SqlParameter("@pstrEPUrl", pstrEPUrl);
            sqlParam[7] = new SqlParameter("@pstrSNCMode", pstrSNCMode);
            sqlParam[8] = new SqlParameter("@pstrRouterString", pstrRouterString);
            sqlParam[9] = new SqlParameter("@pstrLogonType", pstrLogonType);
            // SqlClient binds text-command parameters by name, not by array position. So SNCLib
            // can sit before SNCMyName here even though the method signature lists them the other
            // way round.
            sqlParam[10] = new SqlParameter("@pstrSNCLib", pstrSNCLib);
            sqlParam[11] = new SqlParameter("@pstrSNCMyName", pstrSNCMyName);
            sqlParam[12] = new SqlParameter("@pstrSNCQop", pstrSNCQop);
            sqlParam[13] = new SqlParameter("@pstrEPLogonUsing", pstrEPLogonUsing);
            // The column list and the VALUES list are paired by position. The names must line up
            // one to one: the tenth column, SNCLib, takes @pstrSNCLib.
            var strQuery = @"INSERT INTO SAPSERVERSCONFIGURATIONDETAILS" +
                                  "(SystemName, AppServerAddress, SystemNumber, MsgServerGroup, MsgServerAddress, SNCPartnerName, EPUrl, SNCMode, RouterString,LogonType,SNCLib,SNCMyName,SNCQop,EPLogonUsing) " +
                                  "VALUES" +
                                  "(@pstrSystemName, @pstrAppServerAddress, @pstrSystemNumber, @pstrMsgServerGroup, @pstrMsgServerAddress, @pstrSNCPartnerName, @pstrEPUrl, @pstrSNCMode, @pstrRouterString,@pstrLogonType,@pstrSNCLib,@pstrSNCMyName,@pstrSNCQop,@pstrEPLogonUsing)";

            // The insert affects one row when it succeeds, so intCount is 1 and the method returns
            // true. A count of 0 returns false, and a SQL error propagates as an exception
            // instead.
            var intCount = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strSQL, CommandType.Text, strQuery, sqlParam));
            var bolValue = false;
            if (intCount > 0)
            {
                bolValue = true;
            }
            return bolValue;

        }

        /// <summary>
        /// To Update SAP Server Configuration Details to DB.
        /// </summary>
        public bool Update(int pintSAPSevrerConfigurationDetailsID, string pstrSystemName, string pstrAppServerAddress, string pstrSystemNumber, string pstrMsgServerGroup, string pstrMsgServerAddress,
                        string pstrSNCPartnerName, string pstrEPUrl, string pstrSNCMode, string pstrRouterString, string pstrLogonType, string pstrSNCMyName, string pstrSNCLib, string pstrSNCQop, string pstrEPLogonUsing)
        {

            Logger.Debug("Parameters:  pintSAPSevrerConfigurationDetailsID: " + pintSAPSevrerConfigurationDetailsID + " pstrSystemName: " + pstrSystemName + ",pstrAppServerAddress: " + pstrAppServerAddress + ",pstrSystemNumber: " + pstrSystemNumber + ",pstrMsgServerGroup: " + pstrMsgServerGroup + ",pstrMsgServerAddress: " + pstrMsgServerAddress + ",pstrSNCPartnerName: " + pstrSNCPartnerName + ",pstrEPUrl: " + pstrEPUrl + ",pstrSNCMode: " + pstrSNCMode + ",pstrRouterString: " + pstrRouterString + ",pstrLogonType: " + pstrLogonType);
            var strSQL = DBConnection.SQLDBConnection;
            // There are fifteen slots: the fourteen settings plus the row ID, which is used only
            // in the WHERE clause.
            var sqlParam = new SqlParameter[15];
            sqlParam[0] = new SqlParameter("@pintSAPSevrerConfigurationDetailsID", pintSAPSevrerConfigurationDetailsID);
            sqlParam[1] = new SqlParameter("@pstrSystemName", pstrSystemName);
            sqlParam[2] = new SqlParameter("@pstrAppServerAddress", pstrAppServerAddress);
            sqlParam[3] = new SqlParameter("@pstrSystemNumber", pstrSystemNumber);
            sqlParam[4] = new SqlParameter("@pstrMsgServerGroup", pstrMsgServerGroup);
            sqlParam[5] = new SqlParameter("@pstrMsgServerAddress", pstrMsgServerAddress);
            sqlParam[6] = new SqlParameter("@pstrSNCPartnerName", pstrSNCPartnerName);
            sqlParam[7] = new SqlParameter("@pstrEPUrl", pstrEPUrl);
            sqlParam[8] = new SqlParameter("@pstrSNCMode", pstrSNCMode);
            sqlParam[9] = new SqlParameter("@pstrRouterString", pstrRouterString);
            sqlParam[10] = new SqlParameter("@pstrLogonType", pstrLogonType);
            sqlParam[11] = new SqlParameter("@pstrSNCLib", pstrSNCLib);
            sqlParam[12] = new SqlParameter("@pstrSNCMyName", pstrSNCMyName);
            sqlParam[13] = new SqlParameter("@pstrSNCQop", pstrSNCQop);
            sqlParam[14] = new SqlParameter("@pstrEPLogonUsing", pstrEPLogonUsing);
            // Every setting column is overwritten. A caller that means to change one field must
            // pass the current values of all the others, or those values are replaced.
            var strQuery = @"UPDATE SAPSERVERSCONFIGURATIONDETAILS" +
                                  " SET SystemName = @pstrSystemName, AppServerAddress = @pstrAppServerAddress, SystemNumber = @pstrSystemNumber, MsgServerGroup = @pstrMsgServerGroup, MsgServerAddress = @pstrMsgServerAddress, " +
                                  "SNCPartnerName = @pstrSNCPartnerName, EPUrl = @pstrEPUrl, SNCMode = @pstrSNCMode, RouterString = @pstrRouterString, LogonType = @pstrLogonType, " +
                                  "SNCLib = @pstrSNCLib, SNCMyName = @pstrSNCMyName, SNCQop = @pstrSNCQop, EPLogonUsing = @pstrEPLogonUsing" +
                                  " WHERE SAPSevrerConfigurationDetailsID = @pintSAPSevrerConfigurationDetailsID";

            // An ID that matches no row affects 0 rows and gives false, not an exception. So false
            // can mean either an unknown ID or no update at all.
            var intCount = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strSQL, CommandType.Text, strQuery, sqlParam));
            var bolValue = false;
            if (intCount > 0)
            {
                bolValue = true;
            }
            return bolValue;

        }

        /// <summary>
        /// To get the SAPServerConfigurationDetails of the given SAPServerConfigurationDetails ID.
        /// </summary>
        /// <param name="pintSAPSevrerConfigurationDetailsID">SAP Server Configuration Details ID</param>
        /// <returns>String containing the SAPServerConfigurationDetails of the given SAPServerConfigurationDetails ID</returns>
        public string GetSAPServerConfigurationDetailsBySAPServerConfigurationDetailsId(int pintSAPSevrerConfigurationDetailsID)
        {
            Logger.Debug("Parameters:  pintSAPSevrerConfigurationDetailsID: " + pintSAPSevrerConfigurationDetailsID);
            string strQuery;
            var strSQL = DBConnection.SQLDBConnection;
            var sqlParam = new SqlParameter[1];
            sqlParam[0] = new SqlParameter("@pintSAPSevrerConfigurationDetailsID", pintSAPSevrerConfigurationDetailsID);
            // The query names fourteen columns but filters only by the key. The parameter is the
            // only input to the SQL.
            strQuery = "SELECT SAPSERVERSCONFIGURATIONDETAILS.SystemName, SAPSERVERSCONFIGURATIONDETAILS.AppServerAddress, " +
                        "SAPSERVERSCONFIGURATIONDETAILS.SystemNumber, SAPSERVERSCONFIGURATIONDETAILS.MsgServerGroup, " +
                        "SAPSERVERSCONFIGURATIONDETAILS.MsgServerAddress, SAPSERVERSCONFIGURATIONDETAILS.SNCPartnerName, SAPSERVERSCONFIGURATIONDETAILS.EPUrl, " +
                        "SAPSERVERSCONFIGURATIONDETAILS.SNCMode, SAPSERVERSCONFIGURATIONDETAILS.RouterString, SAPSERVERSCONFIGURATIONDETAILS.LogonType, " +
                        "SAPSERVERSCONFIGURATIONDETAILS.SNCLib,SAPSERVERSCONFIGURATIONDETAILS.SNCMyName, SAPSERVERSCONFIGURATIONDETAILS.SNCQop, SAPSERVERSCONFIGURATIONDETAILS.EPLogonUsing " +
                        "FROM SAPSERVERSCONFIGURATIONDETAILS WHERE SAPSERVERSCONFIGURATIONDETAILS.SAPSERVERSCONFIGURATIONDETAILSID = @pintSAPSevrerConfigurationDetailsID";
            // Convert.ToString turns a null or DBNull result from the helper into an empty string.
            // So callers test for an empty string, not for null.
            return Convert.ToString(SqlHelper.ExecuteScalar(strSQL, CommandType.Text, strQuery, sqlParam));
        }

        /// <summary>
        /// To check whether SAP Server Configuration is Completed.
        /// </summary>
        /// <param name="pintSAPServerConfigID">SAP Server Configuration ID</param>
        /// <returns>Boolean value to determine  SAP Server Configuration is Completed.</returns>
        public bool CheckSAPServerConfigurationComplete(int pintSAPServerConfigID)
        {
            Logger.Debug("Parameters:  pintSAPServerConfigID: " + pintSAPServerConfigID);
            // This stays false unless a non-empty logon type is found. That covers no linked row,
            // a NULL column and an empty value alike.
            var bolIsSAPServerConfigurationComplete = false;
            string strQuery;
            var strSql = DBConnection.SQLDBConnection;
            var sqlParam = new SqlParameter[1];
            sqlParam[0] = new SqlParameter("@pintSAPServerConfigID", pintSAPServerConfigID);
            // The comma join with the equality in WHERE acts as an inner join. The configuration
            // row chosen by SAPSERVERCONFIGID supplies the details ID, and the matching details
            // row supplies LOGONTYPE. A configuration with no details ID gives no row.
            strQuery = "SELECT SAPSERVERCONFIGURATIONDETAILS.LOGONTYPE " +
                        "FROM SAPSERVERCONFIGURATIONDETAILS , SAPSERVERSCONFIGURATION " +
                        "WHERE SAPSERVERCONFIGURATIONDETAILS.SAPSERVERCONFIGURATIONDETAILSID = SAPSERVERSCONFIGURATION.SAPSERVERCONFIGURATIONDETAILSID " +
                        "AND SAPSERVERSCONFIGURATION.SAPSERVERCONFIGID = @pintSAPServerConfigID";
            var strSapConfigLogonType = Convert.ToString(SqlHelper.ExecuteScalar(strSql, CommandType.Text, strQuery, sqlParam));
            // For example, a logon type of "A" returns true, while "" or a missing row returns
            // false. Any other column being empty does not affect the result.
            if (!string.IsNullOrEmpty(strSapConfigLogonType))
            {
                bolIsSAPServerConfigurationComplete = true;
            }
            return bolIsSAPServerConfigurationComplete;
        }
    }
}
