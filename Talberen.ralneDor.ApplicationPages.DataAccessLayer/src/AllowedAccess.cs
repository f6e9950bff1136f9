#region Using Directives
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Talberen.ralneDor.SQL;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.ApplicationPages.Common;
#endregion
namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// Allowed Access DataAccessLayer
    /// </summary>
    public sealed class AllowedAccess
    {
        /// <summary>
        /// Method used to add the Allowed Access in the Allowed Access Table
        /// </summary>
        /// <param name="pintPolicyId"></param>
        /// <param name="penuAccessType"></param>
        /// <param name="pintMonth"></param>
        /// <param name="plngDay"></param>
        /// <param name="pdtTimeFrom"></param>
        /// <param name="pdtTimeTo"></param>
        /// <returns></returns>
        public bool Add(int pintPolicyId, EnuSAPAccessType penuSAPAccessType, int pintMonth, long plngDay, DateTime pdtTimeFrom, DateTime pdtTimeTo)
        {
        #region Method Signature

            //Param Desc:
            //pintPolicyId - Policy ID
            //pintAccessType - Type of Access
            //pintMonth - Month
            //plngDay - Day
            //pdtTimeFrom - Time From
            //pdtTimeTo - Time To

        #endregion
Logger.Debug("Parameters:  pintPolicyId: " + pintPolicyId + ",penuSAPAccessType: " + penuSAPAccessType + ",pintMonth: " + pintMonth + ",plngDay: " + plngDay + ",pdtTimeFrom: " + pdtTimeFrom + ",pdtTimeTo: " + pdtTimeTo);

           string strConn = DBConnection.SQLDBConnection;
           // The enum is stored as its integer value, so renumbering or reordering
           // EnuSAPAccessType members changes the meaning of rows already written.
           int intAccessType = Convert.ToInt32(penuSAPAccessType);

            SqlParameter[] arrParam = new SqlParameter[6];
            arrParam[0] = new SqlParameter("@policyId", SqlDbType.Int);
            arrParam[0].Value = pintPolicyId;
            arrParam[1] = new SqlParameter("@accessType", SqlDbType.Int);
            arrParam[1].Value = intAccessType;
            arrParam[2] = new SqlParameter("@month", SqlDbType.Int);
            arrParam[2].Value = pintMonth;
            // Day is sent as BigInt so the full 64-bit range of plngDay reaches the column without
            // narrowing.
            arrParam[3] = new SqlParameter("@day", SqlDbType.BigInt);
            arrParam[3].Value = plngDay;
            // SqlDbType.DateTime only holds dates from 1753 onward, so a default DateTime (year 1)
            // for either time bound fails when the command runs.
            arrParam[4] = new SqlParameter("@timeFrom", SqlDbType.DateTime);
            arrParam[4].Value = pdtTimeFrom;
            arrParam[5] = new SqlParameter("@timeTo", SqlDbType.DateTime);
            arrParam[5].Value = pdtTimeTo;
            
            //Assigning the Query to string in strSql variable
            string strSQL = "INSERT INTO ALLOWEDACCESS(POLICYID, ACCESSTYPE, MONTH, DAY, TIMEFROM, TIMETO) " +
                           "VALUES( @policyId, @accessType, @month, @day, @timeFrom, @timeTo)";

            bool IsDone = false;
            // A single-row insert reports 1 affected row, so true means the row was written.
            int intNoOfRows = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strConn, CommandType.Text, strSQL, arrParam));

            //If the return value from insert query is greater than zero it means 
            //that the input is sent to database then return true else false
            if (intNoOfRows > 0)
            {
                IsDone = true;
            }

            return IsDone;
        }
        /// <summary>
        /// Method used to Delete the Allowed Access information for the specified Policy Id
        /// </summary>
        /// <param name="intPolicyId"></param>
        /// <returns></returns>
        public bool Delete(int pintPolicyId)
        {
        #region Method Signature

            //Param Desc:
            //pintPolicyId - Policy ID

        #endregion
Logger.Debug("Parameters:  pintPolicyId: " + pintPolicyId);

            string strConn = DBConnection.SQLDBConnection;
            
            SqlParameter[] arrParam = new SqlParameter[1];
            arrParam[0] = new SqlParameter("@policyId", SqlDbType.Int);
            arrParam[0].Value = pintPolicyId;

            //Assigning the Query to string in strSql variable
            string strSQL = "DELETE FROM ALLOWEDACCESS WHERE POLICYID = @policyId";
            bool IsDone = false;

            //If the return value from the DELETE query is greater than zero it means 
            //that the connection is successfull and the deletion is done then return true else false
            int intNoOfRows = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strConn, CommandType.Text, strSQL, arrParam));

            // Zero rows means the policy had no allowed access, which also returns false.
            if (intNoOfRows > 0)
            {
                IsDone = true;
            }
            return IsDone;
        }
        /// <summary>
        /// Method used to get the day names
        /// </summary>
        /// <returns></returns>
        public DataTable GetDayNameList()
        {
            string strConn = DBConnection.SQLDBConnection;

            //Assigning the Query to string in strSql variable
            string strSql = "SELECT * FROM DAYNAMES";
            // SELECT * returns whatever columns the table has, so callers binding by column name
            // depend on the table schema.
            DataSet ds = SqlHelper.ExecuteDataset(strConn, CommandType.Text, strSql);

            return ds.Tables[0];
        }
        /// <summary>
        /// Method used to get the month names
        /// </summary>
        /// <returns></returns>
        public DataTable GetMonthNameList()
        {
            string strConn = DBConnection.SQLDBConnection;

            //Assigning the Query to string in strSql variable
            string strSql = "SELECT * FROM MONTHNAMES";
            DataSet ds = SqlHelper.ExecuteDataset(strConn, CommandType.Text, strSql);

            return ds.Tables[0];
        }
    }
}
