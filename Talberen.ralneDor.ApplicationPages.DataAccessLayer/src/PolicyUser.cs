/*
 * Maintains the POLICYUSER link table that ties shuttle user names to policies: listing a policy's
 * users with the policy name, adding a link, checking whether a link exists and deleting it. Each
 * call runs one command through SqlHelper with named parameters, and the write methods turn the
 * affected-row count into a boolean.
 */
using System;
using System.Data;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.SQL;
using System.Data.SqlClient;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    public sealed class PolicyUser
    {
        public DataTable GetUserGroupListByPolicyId(int pintPolicyId)
        {
            Logger.Debug("Parameters:  pintPolicyId: " + pintPolicyId);
            string strSQLconnstring = DBConnection.SQLDBConnection;
            SqlParameter[] arrSqlParam = new SqlParameter[1];

            arrSqlParam[0] = new SqlParameter("@pintPolicyId", pintPolicyId);
            // Implicit inner join: a policy with no POLICYUSER rows returns an empty table, and
            // every row repeats the policy NAME next to one user name.
            string strSQLQuery = "SELECT POLICY.NAME AS NAME, " +
            "POLICYUSER.SHUTTLEUSERNAME AS SHUTTLEUSERNAME " +
            "FROM POLICY,POLICYUSER WHERE POLICYUSER.POLICYID = POLICY.POLICYID " +
            "AND  POLICY.POLICYID = @pintPolicyId ";

            DataSet objDataSet = SqlHelper.ExecuteDataset(strSQLconnstring, CommandType.Text, strSQLQuery, arrSqlParam);
            return objDataSet.Tables[0];
        }

        /// <summary>
        /// Does not look for an existing link first, so whether a duplicate is rejected depends on
        /// the table's constraints; unlike the lookup and delete methods, the name is bound without
        /// DBConnection.RemoveEscSeqs.
        /// </summary>
        public bool Add(int pintPolicyId, string pShuttleUserName)
        {
            Logger.Debug("Parameters:  pintPolicyId: " + pintPolicyId + ",pShuttleUserName: " + pShuttleUserName);
            string strSQLconnstring = DBConnection.SQLDBConnection;
            SqlParameter[] arrSqlParam = new SqlParameter[2];



            arrSqlParam[0] = new SqlParameter("@pintPolicyId", pintPolicyId);
            arrSqlParam[1] = new SqlParameter("@pShuttleUserName", pShuttleUserName);
            string strSQLQuery = "INSERT INTO POLICYUSER(POLICYID ,SHUTTLEUSERNAME) " +
            "VALUES( @pintPolicyId, @pShuttleUserName)";
            bool blnInsertUser = false;
            int result = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strSQLconnstring, CommandType.Text, strSQLQuery, arrSqlParam));
            // One inserted row gives a count of 1 and so true; a count of 0 gives false.
            if (result > 0)
            {
                blnInsertUser = true;
            }
            return blnInsertUser;
        }

        public bool UserExistsByPid(string pstrShuttleUserName, int pintPolicyId)
        {
            Logger.Debug("Parameters:  pintPolicyId: " + pintPolicyId + ",pstrShuttleUserName: " + pstrShuttleUserName);
            string strSQLconnstring = DBConnection.SQLDBConnection;
            SqlParameter[] arrSqlParam = new SqlParameter[2];

            // Parameters are bound by name, so filling index 1 before index 0 does not change
            // which value each placeholder receives.
            arrSqlParam[1] = new SqlParameter("@pstrShuttleUserName", DBConnection.RemoveEscSeqs(pstrShuttleUserName));
            arrSqlParam[0] = new SqlParameter("@pintPolicyId", pintPolicyId);

            string strSQLQuery = "SELECT COUNT(SHUTTLEUSERNAME) " +
            "FROM POLICYUSER  WHERE SHUTTLEUSERNAME = @pstrShuttleUserName AND POLICYID= @pintPolicyId ";
            bool blnUserExists = false;
            // COUNT returns 0 when no link exists, giving false; any positive count, duplicates
            // included, gives true.
            int result = Convert.ToInt32(SqlHelper.ExecuteScalar(strSQLconnstring, CommandType.Text, strSQLQuery, arrSqlParam));
            if (result > 0)
            {
                blnUserExists = true;
            }
            return blnUserExists;
        }

        public bool DeletralneDorUserNameByPolicyId(string pstrShuttleUserName, int pintPolicyId)
        {
            Logger.Debug("Parameters:  pintPolicyId: " + pintPolicyId + ",pstrShuttleUserName: " + pstrShuttleUserName);
            string strSQLconnstring = DBConnection.SQLDBConnection;
            SqlParameter[] arrSqlParam = new SqlParameter[2];

            arrSqlParam[1] = new SqlParameter("@pstrShuttleUserName", DBConnection.RemoveEscSeqs(pstrShuttleUserName));
            arrSqlParam[0] = new SqlParameter("@pintPolicyId", pintPolicyId);
            string strSQLQuery = "DELETE  " +
            "FROM POLICYUSER  WHERE SHUTTLEUSERNAME = @pstrShuttleUserName AND POLICYID = @pintPolicyId ";

            bool blnUserDeleted = false;
            // Deletes every matching row, so duplicate links all go; true when at least one row
            // was removed, false when the link did not exist.
            int result = SqlHelper.ExecuteNonQuery(strSQLconnstring, CommandType.Text, strSQLQuery, arrSqlParam);
            if (result > 0)
            {
                blnUserDeleted = true;
            }
            return blnUserDeleted;

        }
    }
}
