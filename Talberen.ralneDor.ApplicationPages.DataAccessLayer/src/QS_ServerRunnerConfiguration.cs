/*
 * Stores one server runner URL per site configuration in QS_SERVERRUNNERCONFIGURATION, and reads,
 * checks or removes it. Every method first counts the rows whose SITECONFIGID matches the given
 * id, then acts on that count. Add inserts only when the count is zero. Update, Delete and
 * GetConfiguration act only when it is above zero, and Exists returns the count test itself. No
 * state is kept between calls, so Exists tells a caller which of Add or Update can take effect for
 * a site.
 */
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
    /// Class to perfom Server Runner configuration Data Access Functionalities 
    /// </summary>
    public sealed class Qs_ServerRunnerConfiguration    
    {
        /// <summary>
        /// Method to add Server Runner URL 
        /// </summary>
        /// <param name="pintSiteConfigId">SiteId</param>
        /// <param name="pstrURL">Server Runner Url</param>
        /// <param name="pstrCreatedBy">Created By</param>
        /// <param name="pstrCreatedOn">Created On</param>
        /// <returns>Returns the status of the Method </returns>
        public bool Add(int pintSiteConfigId, string pstrURL, string pstrCreatedBy, string pstrCreatedOn)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId + "," +
                "pstrURL: " + pstrURL);
            bool isSuccess = false;
            string pstrSQLConnection = DBConnection.SQLDBConnection;
            // The same four parameters serve both statements: the count query, which reads only
            // @pintSiteConfigId, and the insert, which uses all four.
            SqlParameter[] inSqlParamArray = new SqlParameter[4];
            inSqlParamArray[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            inSqlParamArray[1] = new SqlParameter("@pstrURL", pstrURL);
            inSqlParamArray[2] = new SqlParameter("@pstrCreatedBy", pstrCreatedBy);
            inSqlParamArray[3] = new SqlParameter("@pstrCreatedOn", pstrCreatedOn);
            string strSQLQuery = @"SELECT COUNT(SERVERRUNNERCONFIGID) FROM QS_SERVERRUNNERCONFIGURATION 
                                        WHERE SITECONFIGID = @pintSiteConfigId ";
            // ExecuteScalar returns the count as an object, and Convert.ToInt32 turns it into the
            // number that picks the branch below.
            int intRecordExist = Convert.ToInt32(SqlHelper.ExecuteScalar(pstrSQLConnection, CommandType.Text, strSQLQuery, inSqlParamArray));
            
            int intRecordAffected = 0;
            string strSQLQUery = string.Empty;
            string strSQLConnection = DBConnection.SQLDBConnection;
            
            // The insert runs only when the site has no row yet, so Add never adds a second row
            // for a site. With an existing row, intRecordAffected stays 0 and the method returns
            // false without touching the table.
            if (intRecordExist == 0)
            {
                // pstrCreatedOn is stored exactly as the caller formatted it; this method does not
                // build a timestamp itself.
                strSQLQUery = @"INSERT INTO QS_SERVERRUNNERCONFIGURATION(SITECONFIGID, SERVERRUNNERURL,CREATEDBY,CREATEDON) VALUES(@pintSiteConfigId, @pstrURL, @pstrCreatedBy, @pstrCreatedOn)";
                intRecordAffected = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strSQLConnection, System.Data.CommandType.Text, strSQLQUery, inSqlParamArray));
            }
            // Worked example: a count of 0 lets the insert affect 1 row, giving true. A count of 1
            // skips the insert, leaving 0 rows affected and giving false.
            if (intRecordAffected > 0)
            {
                isSuccess = true;
            }

            return isSuccess;
        }      


        /// <summary>
        /// Method to update Server Runner URL 
        /// </summary>
        /// <param name="pintSiteConfigId">SiteId</param>
        /// <param name="pstrURL">Server Runner Url</param>
        /// <param name="pstrModifiedBy">Modified By</param>
        /// <param name="pstrModifiedOn">Modified On</param>
        /// <returns>Returns the status of the Method</returns>
        public bool Update(int pintSiteConfigId, string pstrURL, string pstrModifiedBy, string pstrModifiedOn)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId + "," +
                "pstrURL: " + pstrURL);
            bool isSuccess = false;
            string pstrSQLConnection = DBConnection.SQLDBConnection;
            SqlParameter[] inSqlParamArray = new SqlParameter[4];
            inSqlParamArray[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            inSqlParamArray[1] = new SqlParameter("@pstrURL", pstrURL);
            inSqlParamArray[2] = new SqlParameter("@pstrModifiedBy", pstrModifiedBy);
            inSqlParamArray[3] = new SqlParameter("@pstrModifiedOn", pstrModifiedOn);
            string strSQLQuery = @"SELECT COUNT(SERVERRUNNERCONFIGID) FROM QS_SERVERRUNNERCONFIGURATION 
                                        WHERE SITECONFIGID = @pintSiteConfigId ";
            int intRecordExist = Convert.ToInt32(SqlHelper.ExecuteScalar(pstrSQLConnection, CommandType.Text, strSQLQuery, inSqlParamArray));
            string strSQLQUery = string.Empty;
            int intRecordAffected = 0;
            string strSQLConnection = DBConnection.SQLDBConnection;
            // This is the mirror of Add: the update runs only when a row already exists. Calling
            // it for a site with no row returns false and creates nothing.
            if (intRecordExist > 0)
            {
                // The WHERE clause matches every row for the site. If more than one exists, they
                // all get the new URL and the affected count exceeds 1, which still yields true.
                strSQLQUery = @"UPDATE QS_SERVERRUNNERCONFIGURATION 
                                SET  SERVERRUNNERURL = @pstrURL, MODIFIEDBY = @pstrModifiedBy, MODIFIEDON = @pstrModifiedOn 
                                WHERE SITECONFIGID = @pintSiteConfigId";
                intRecordAffected = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strSQLConnection, System.Data.CommandType.Text, strSQLQUery, inSqlParamArray));
            }
            if (intRecordAffected > 0)
            {
                isSuccess = true;
            }

            return isSuccess;
        }


        /// <summary>
        ///  Method to check if a Server Runner configuration exists for the site
        /// </summary>
        /// <param name="pintSiteConfigId">SiteId</param>
        /// <returns>Returns boolean</returns>
        public bool Exists(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            bool isSuccess = false;
            string pstrSQLConnection = DBConnection.SQLDBConnection;
            SqlParameter[] inSqlParamArray = new SqlParameter[1];
            inSqlParamArray[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            string strSQLQuery = @"SELECT COUNT(SERVERRUNNERCONFIGID) FROM QS_SERVERRUNNERCONFIGURATION 
                                        WHERE SITECONFIGID = @pintSiteConfigId ";
            int intRecordExist = Convert.ToInt32(SqlHelper.ExecuteScalar(pstrSQLConnection, CommandType.Text, strSQLQuery, inSqlParamArray));
            // A count of 1 or more means a configuration exists; 0 leaves the result false.
            if (intRecordExist > 0)
            {
                isSuccess = true;
            }
            return isSuccess;
        }


        /// <summary>
        /// Method to delete Server Runner configuration 
        /// </summary>
        /// <param name="pintSiteConfigId">SiteId</param>
        /// <param name="pstrUserName">User Name</param>
        /// <returns>Returns the staus of the method</returns>
        public bool Delete(int pintSiteConfigId, string pstrUserName)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            bool isDelete = false;
            
            string strSQLConnection = DBConnection.SQLDBConnection;

            // @returnvalue is a BigInt output parameter filled by the stored procedure. The same
            // array also feeds the count query, which reads only the site id.
            SqlParameter[] inSqlParamArray = new SqlParameter[3];
            inSqlParamArray[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            inSqlParamArray[1] = new SqlParameter("@username", pstrUserName);
            inSqlParamArray[2] = new SqlParameter("@returnvalue", SqlDbType.BigInt);
            inSqlParamArray[2].Direction = ParameterDirection.Output;
            string strSQLQuery = @"SELECT COUNT(SERVERRUNNERCONFIGID) FROM QS_SERVERRUNNERCONFIGURATION 
                                        WHERE SITECONFIGID = @pintSiteConfigId ";
            int intRecordExist = Convert.ToInt32(SqlHelper.ExecuteScalar(strSQLConnection, CommandType.Text, strSQLQuery, inSqlParamArray));

            // The stored procedure is called only when a row exists, so deleting for a site with
            // no configuration returns false without calling it.
            if (intRecordExist > 0)
            {
                string pstrSQLSPName = "DeleteQSServerRunnerConfiguration";
                SqlHelper.ExecuteNonQuery(strSQLConnection, CommandType.StoredProcedure, pstrSQLSPName, inSqlParamArray);
                // The result comes from the procedure's output value, not from an affected-row
                // count. Convert.ToBoolean maps 0 to false and any other number, such as 1, to
                // true. A DBNull output would make it throw instead.
                isDelete = Convert.ToBoolean(inSqlParamArray[2].Value);
            }
            return isDelete;
        }


        /// <summary>
        /// Get Configuration on Edit
        /// </summary>
        /// <param name="pintSiteConfigId">SiteConfigurationId to Get the details</param>
        /// <returns>Returns the DataTable </returns>
        public DataTable GetConfiguration(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            // Starting from an empty DataSet keeps Tables.Count at 0 when the site has no row,
            // which is what makes the method return null below.
            DataSet pdstConfiguration = new DataSet();
            
            string pstrSQLConnection = DBConnection.SQLDBConnection;
            SqlParameter[] inSqlParamArray = new SqlParameter[1];
            inSqlParamArray[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            string strSQLQuery = @"SELECT COUNT(SERVERRUNNERCONFIGID) FROM QS_SERVERRUNNERCONFIGURATION 
                                        WHERE SITECONFIGID = @pintSiteConfigId ";
            int intRecordExist = Convert.ToInt32(SqlHelper.ExecuteScalar(pstrSQLConnection, CommandType.Text, strSQLQuery, inSqlParamArray));
            if (intRecordExist > 0)
            {
                // strSQLQuery and the parameter array are reused for this second query, which
                // returns only the SERVERRUNNERURL column.
                strSQLQuery = @"SELECT SERVERRUNNERURL FROM QS_SERVERRUNNERCONFIGURATION 
                                        WHERE SITECONFIGID = @pintSiteConfigId ";
                pdstConfiguration = SqlHelper.ExecuteDataset(pstrSQLConnection, CommandType.Text, strSQLQuery, inSqlParamArray);
            }
            // Callers must handle null for a site without configuration. Otherwise they get the
            // first table, with one row per matching record.
            if (pdstConfiguration.Tables.Count > 0)
            {
                return pdstConfiguration.Tables[0];
            }
            else
            {
                return null;

            }

        }
    }
}
