/*
 * Builds per-site pick lists from the TX_LOG and QS_LOG tables. Each method binds the site config
 * id as its one parameter, runs a UNION over both tables through SqlHelper and returns the first
 * result table. The three methods differ only in the column they select.
 */
using System.Data;
using System.Data.SqlClient;
using Talberen.ralneDor.SQL;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;


namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    public sealed class Log
    {
        public DataTable GetShuttleUserNamesList(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string strSQLconnstring = DBConnection.SQLDBConnection;
            SqlParameter[] arrSqlParam = new SqlParameter[1];

            arrSqlParam[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);

            // UNION, not UNION ALL, removes duplicates, so a shuttle user name found in both
            // tables, or many times in one, comes back as a single row; both halves are filtered
            // by the same @pintSiteConfigId.
            string strSQLQuery = "SELECT SHUTTLEUSERNAME FROM TX_LOG " +
            "WHERE SITECONFIGID= @pintSiteConfigId " +
            "UNION SELECT SHUTTLEUSERNAME FROM QS_LOG " +
            "WHERE SITECONFIGID= @pintSiteConfigId ";

            DataSet objDataSet = SqlHelper.ExecuteDataset(strSQLconnstring, CommandType.Text, strSQLQuery, arrSqlParam);
            return objDataSet.Tables[0];
        }

        public DataTable GetSAPUserList(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string strSQLconnstring = DBConnection.SQLDBConnection;
            SqlParameter[] arrSqlParam = new SqlParameter[1];

            arrSqlParam[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);

            // As above, repeats across and within both logs collapse to one row per distinct
            // SAPUSER value for the site.
            string strSQLQuery = "SELECT SAPUSER FROM TX_LOG " +
            "WHERE SITECONFIGID= @pintSiteConfigId " +
            "UNION SELECT SAPUSER FROM QS_LOG " +
            "WHERE SITECONFIGID= @pintSiteConfigId ";

            DataSet objDataSet = SqlHelper.ExecuteDataset(strSQLconnstring, CommandType.Text, strSQLQuery, arrSqlParam);
            return objDataSet.Tables[0];
        }

        public DataTable GetSAPSystemsList(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string strSQLconnstring = DBConnection.SQLDBConnection;
            SqlParameter[] arrSqlParam = new SqlParameter[1];

            arrSqlParam[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);

            // Distinct SAPSystem values for the site; an unknown site id matches no rows in either
            // table, giving an empty result.
            string strSQLQuery = "SELECT SAPSystem FROM TX_LOG " +
            "WHERE SITECONFIGID= @pintSiteConfigId " +
            "UNION SELECT SAPSystem FROM QS_LOG " +
            "WHERE SITECONFIGID= @pintSiteConfigId ";

            DataSet objDataSet = SqlHelper.ExecuteDataset(strSQLconnstring, CommandType.Text, strSQLQuery, arrSqlParam);
            return objDataSet.Tables[0];
        }
    }
}
