/*
 * Reads the SERVERTYPES lookup table, returning either every id with its description or the
 * description for one id. Each call goes through SqlHelper using the shared DBConnection string.
 */
using System;
using System.Linq;
using Talberen.ralneDor.Logging;
using System.Data;
using Talberen.ralneDor.SQL;
using System.Data.SqlClient;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    public sealed class ServerTypes
    {

        /// <summary>
        ///  This method gets server types
        /// </summary>
        /// <returns></returns>
        public DataTable GetServerTypeList()
        {
            string strSQLconnstring = DBConnection.SQLDBConnection;
            // No ORDER BY, so row order is whatever the database returns.
            string strSQLQuery = "SELECT SERVERTYPEID, DESCRIPTION FROM SERVERTYPES";
            
            DataSet objDataSet=SqlHelper.ExecuteDataset(strSQLconnstring,CommandType.Text, strSQLQuery);
            return objDataSet.Tables[0];
        }


        /// <summary>
        ///  This method retrieves the Server type for the given Server type id from Server types table.
        /// </summary>
        /// <returns></returns>
        public string GetServerTypeByServerTypeId(int pintServerTypeId)
        {

            Logger.Debug("Parameters:  pintServerTypeId: " + pintServerTypeId);

            string strSQLconnstring = DBConnection.SQLDBConnection;
            SqlParameter[] arrSqlParam = new SqlParameter[1];

            arrSqlParam[0] = new SqlParameter("@pintServerTypeId", pintServerTypeId);

            string strSQLQuery = "SELECT DESCRIPTION FROM SERVERTYPES " +
            "WHERE SERVERTYPEID = @pintServerTypeId";

            // An id with no row yields an empty string, since Convert.ToString maps a null or
            // DBNull scalar to String.Empty; callers cannot tell this apart from a blank
            // description.
            return Convert.ToString(SqlHelper.ExecuteScalar(strSQLconnstring, CommandType.Text, strSQLQuery, arrSqlParam));

        }

    }


}
