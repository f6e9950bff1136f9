/*
 * Reads the timer service status lookup table and returns every status ID with its description in
 * a DataSet, using one query with no parameters.
 */
using System.Data;
using System.Data.SqlClient;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    public sealed class TimerServiceStatusMaster
    {
        /// <summary>
        /// Get Status Master List 
        /// </summary>
        /// <returns>DataSet</returns> 
        public DataSet GetStatusList()
        {
            var strSQL = SQL.DBConnection.SQLDBConnection;
            var strQuery = @"SELECT STATUSID, DESCRIPTION FROM TIMERSERVICESTATUSMASTER";
            return SQL.SqlHelper.ExecuteDataset(strSQL, CommandType.Text, strQuery);
        }
    }
}
