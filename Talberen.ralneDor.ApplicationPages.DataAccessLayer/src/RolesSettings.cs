/*
 * Reads role metadata from the ROLES table, split by the ISADMINROLE flag into ordinary roles,
 * optionally filtered by product type, and admin roles, plus a name lookup by id. Each method runs
 * a single query through SqlHelper and returns the first table or a scalar.
 */
using System;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.SQL;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Talberen.ralneDor.Logging;


namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    public sealed class RolesSettings
    {
        public DataTable GetRolesList(EnuProductType objenuProductType)
        {
            Logger.Debug("Parameters:  objenuProductType: " + objenuProductType.ToString());
            string strSQLconnstring = DBConnection.SQLDBConnection;
            SqlParameter[] arrSqlParam = new SqlParameter[1];

            // The product type enum is cast to int so it compares with PRODUCTTYPEID; admin roles
            // are excluded even when they share that product type.
            arrSqlParam[0] = new SqlParameter("@objenuProductType", (int)objenuProductType);

            string strSQLQuery = "SELECT ROLEID, NAME, DESCRIPTION, PRODUCTTYPEID FROM ROLES" +
            " WHERE ISADMINROLE = 'FALSE'" +
            " AND PRODUCTTYPEID= @objenuProductType";

            DataSet objDataSet = SqlHelper.ExecuteDataset(strSQLconnstring, CommandType.Text, strSQLQuery, arrSqlParam);
            return objDataSet.Tables[0];
        }

        public DataTable GetAllRoles()
        {
            string strSQLconnstring = DBConnection.SQLDBConnection;

            // Ordinary roles for all product types, sorted by PRODUCTTYPEID so roles of one type
            // come together; order within a type is not defined.
            string strSQLQuery = "SELECT ROLEID, NAME, DESCRIPTION, PRODUCTTYPEID FROM ROLES " +
            "WHERE ISADMINROLE = 'FALSE' " +
            "ORDER BY PRODUCTTYPEID";

            DataSet objDataSet = SqlHelper.ExecuteDataset(strSQLconnstring, CommandType.Text, strSQLQuery);
            return objDataSet.Tables[0];
        }

        public string GetRoleNameByRoleID(int pintRoleID)
        {
            Logger.Debug("Parameters:  pintRoleID: " + pintRoleID);
            string strSQLconnstring = DBConnection.SQLDBConnection;
            SqlParameter[] arrSqlParam = new SqlParameter[1];

            arrSqlParam[0] = new SqlParameter("@pintRoleID", pintRoleID);
            string strSQLQuery = "SELECT NAME FROM ROLES " +
            " WHERE ROLEID = @pintRoleID";

            // If the helper returns null or DBNull for an unknown id, Convert.ToString turns it
            // into an empty string rather than null.
            return Convert.ToString(SqlHelper.ExecuteScalar(strSQLconnstring, CommandType.Text, strSQLQuery, arrSqlParam));
        }

        public DataTable GetAdminRolesList()
        {
            string strSQLconnstring = DBConnection.SQLDBConnection;
            string strSQLQuery = "SELECT ROLEID, NAME, DESCRIPTION FROM ROLES WHERE ISADMINROLE = 'TRUE'";

            DataSet objDataSet = SqlHelper.ExecuteDataset(strSQLconnstring, CommandType.Text, strSQLQuery);
            return objDataSet.Tables[0];
        }
    }
}
