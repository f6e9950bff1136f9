using System;
using System.Data;
using System.Data.SqlClient;
using Talberen.ralneDor.SQL;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// Reads and purges entries of the ralneDor log table.
    /// </summary>
    public sealed class RalnedorLogger
    {
        /// <summary>
        /// Views the ralnedor log.
        /// </summary>
        /// <param name="pstrConditionVariable">The string condition variable; it names its values as parameters (@name).</param>
        /// <param name="parrParams">The parameters the condition names.</param>
        /// <returns></returns>
        public DataTable ViewRalnedorLog(string pstrConditionVariable, params SqlParameter[] parrParams)
        {
            Logger.Debug("Parameters:  pstrConditionVariable: " + pstrConditionVariable);
            string strConnection = DBConnection.SQLDBConnection;

            string strSqlQuery = "SELECT * FROM ralneDorLog " + pstrConditionVariable;

            //Pulling ralneDor log table contents  form the database
            DataSet dsRalnedorLogger = SqlHelper.ExecuteDataset(strConnection, CommandType.Text,
                                                                  strSqlQuery, parrParams);
            return dsRalnedorLogger.Tables[0];
        }

        /// <summary>
        /// Deletes the logs by log level.
        /// </summary>
        /// <param name="pstrLevel">The string logger level.</param>    
        public bool DeleteLogsByLevel(string pstrLevel)
        {
            string strConnection = DBConnection.SQLDBConnection;
            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@level", System.Data.SqlDbType.VarChar);
            parameters[0].Value = pstrLevel;
            string strSqlQuery = "DELETE FROM RALNEDORLOG WHERE LEVEL = @level";
            bool blnResult = false;
            //Deleting from the ralneDor log table by passing values in array
            int intResult = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strConnection,
                                                                    CommandType.Text, strSqlQuery, parameters));
            if (intResult > 0)
            {
                blnResult = true;
            }
            return blnResult;
        }

        /// <summary>
        /// Deletes the logs by log level and time.
        /// </summary>
        /// <param name="pstrLevel">The string level.</param>
        /// <param name="pstrWhereClause">The string where clause.</param>
        /// <param name="pstrUserName">Name of the string user.</param>
        /// <param name="pstrFromDate">The string from date.</param>
        /// <param name="pstrToDate">The string to date.</param>
        /// <returns></returns>
        public bool DeleteLogsByLevelAndTime(string pstrLevel, string pstrWhereClause,
                                             string pstrUserName, string pstrFromDate, string pstrToDate)
        {
            string strConnection = DBConnection.SQLDBConnection;
            SqlParameter[] arrParams = new SqlParameter[5];
            //Passing arguments to DB stored procedure using SQL Paramenters in array.
            arrParams[0] = new SqlParameter("@username", pstrUserName);
            arrParams[1] = new SqlParameter("@Level", pstrLevel);
            arrParams[2] = new SqlParameter("@fromdate", pstrFromDate);
            arrParams[3] = new SqlParameter("@todate", pstrToDate);
            arrParams[4] = new SqlParameter("@returnvalue", SqlDbType.BigInt);
            arrParams[4].Direction = ParameterDirection.Output;

            bool blnResult = false;

            //DB Stored Procedure Deletes Level  information under given conditions
            string strSqlquery = "DeleteDebugLog";
            SqlHelper.ExecuteNonQuery(strConnection, CommandType.StoredProcedure, strSqlquery, arrParams);
            blnResult = Convert.ToBoolean(arrParams[4].Value);
            return blnResult;
        }
    }
}
