/*
 * Thin static wrappers over DBConnection for the stored connection string and its encrypted form,
 * plus a probe that tests a candidate connection string by counting CONFIGURATION keys.
 */
using System;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.SQL;
using System.Data;
using System.Data.SqlClient;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    public static class CentralDBConnection
    {
        public static string GetDBConnectionString()
        {
            return DBConnection.SQLDBConnection;
        }

        public static string GetEncyptedConnectionString(string pstrConnectionString)
        {
            return DBConnection.GetEncryptedString(pstrConnectionString);
        }

        public static bool TestConnectionString(string pstrConnString)
        {
            string strSQLconnstring = pstrConnString;
            string strSQLQuery = "SELECT  COUNT([KEY]) FROM CONFIGURATION";

            bool blnDBConnection = false;
            // Returns true only when the count is above zero, so a reachable database with an
            // empty CONFIGURATION table still gives false.
            int result = Convert.ToInt32(SqlHelper.ExecuteScalar(strSQLconnstring, CommandType.Text, strSQLQuery));
            if (result > 0)
            {
                blnDBConnection = true;
            }
            return blnDBConnection;

        }

    }
}
