/*
 * Stores and reads per-site authorization field rows in the QS_SECURITY table, where rows with
 * SiteConfigId 0 form a default set shared by every site. GetAuthorizationFieldsBySiteConfigId
 * copies that default set into a site the first time it finds the site has no rows, then returns
 * the site's rows. GetAuthorizationTableBySiteUrl turns a URL into a site config id and falls back
 * to the default rows without copying them. Add, Update, CheckIfExist and the two delete methods
 * work on one row or on a whole site. No state is kept between calls: each method reads the
 * connection string from DBConnection and sends its own SQL through SqlHelper.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.SQL;
using Microsoft.SharePoint;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// Data access for authorization fields (QS_SECURITY)
    /// </summary>
    public  sealed class Qs_Security
    {

        /// <summary>
        /// Retrieves authorization fields collection
        /// </summary>
        /// <param name="pintSiteConfigId"></param>
        /// <param name="pstrAdminName"></param>
        /// <returns></returns>
        public DataTable GetAuthorizationFieldsBySiteConfigId(int pintSiteConfigId, string pstrAdminName)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string strSQLConnection = DBConnection.SQLDBConnection;
            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            // The count only decides whether the site must be seeded from the defaults. If the
            // scalar comes back null, Convert.ToInt32 turns it into 0, which also leads to
            // seeding.
            string strSQL = "SELECT COUNT(SITECONFIGID) FROM QS_SECURITY WHERE SITECONFIGID = @pintSiteConfigId";
            int iCount = Convert.ToInt32(Talberen.ralneDor.SQL.SqlHelper.ExecuteScalar(strSQLConnection, CommandType.Text, strSQL, parameters));

            // Copy from  default table to table if that is for the site is empty 
            if (iCount < 1)
            {

                // CreatedOn is stored as text: the current time converted to UTC and formatted as
                // an ISO 8601 string by SPCommonFunctions.
                string strDate = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());
                parameters = new SqlParameter[3];
                parameters[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
                parameters[1] = new SqlParameter("@pstrAdminName", pstrAdminName);
                parameters[2] = new SqlParameter("@strCurrentDateTime", strDate);
                // Copies every default row (SiteConfigId 0) into the site, replacing only
                // SiteConfigId, CreatedBy and CreatedOn. For example, if site 5 has no rows and
                // there are 12 default rows, 12 rows are inserted with SiteConfigId 5. If the
                // default set is also empty, nothing is inserted, the returned table is empty, and
                // the next call tries the copy again.
                strSQL = "insert into qs_security(TableName,ObjectName,FieldName,FieldText,AuthoText,SiteConfigId,CreatedBy,CreatedOn) select TableName,ObjectName,FieldName,FieldText,AuthoText,@pintSiteConfigId,@pstrAdminName,@strCurrentDateTime from qs_security where SiteConfigId=0";
                SqlHelper.ExecuteNonQuery(strSQLConnection, CommandType.Text, strSQL, parameters);
            }
            // Retrieve authorization fields collecion
            parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            // QS_SECURITYID is returned because it is the key that Update and
            // DeleteAuthorizationFieldsById take.
            strSQL = "SELECT QS_SECURITYID, TABLENAME, OBJECTNAME, FIELDNAME, FIELDTEXT, AUTHOTEXT "
            + " FROM QS_SECURITY "
            + " WHERE SITECONFIGID = @pintSiteConfigId ";

            DataSet dsQsSecurity = SqlHelper.ExecuteDataset(strSQLConnection, CommandType.Text, strSQL, parameters);
            // Only the first table of the result set is returned. It has one row per field for the
            // site, or no rows if the site and the default set were both empty.
            return dsQsSecurity.Tables[0];
        }

        /// <summary>
        /// Update the Security field value
        /// </summary>
        /// <param name="pstrTableName"></param>
        /// <param name="pstrAuthorizationObject"></param>
        /// <param name="pstrFieldName"></param>
        /// <param name="pstrFieldText"></param>
        /// <param name="pstrAuthorizationText"></param>
        /// <param name="pintQs_SecurityID"></param>
        /// <param name="pstrAdminName"></param>
        /// <returns></returns>
        public bool Update(string pstrTableName, string pstrAuthorizationObject, string pstrFieldName, string pstrFieldText, string pstrAuthorizationText, int pintQs_SecurityID, string pstrAdminName)
        {
            Logger.Debug("Parameters:  pstrTableName: " + pstrTableName + ",pstrAuthorizationObject: " + pstrAuthorizationObject + ",pstrFieldName: " + pstrFieldName + ",pstrFieldText: " + pstrFieldText + ",pstrAuthorizationText: " + pstrAuthorizationText + ",pintQs_SecurityID: " + pintQs_SecurityID);
            string strSQLConnection = DBConnection.SQLDBConnection;
            // MODIFIEDON is given the same UTC, ISO 8601 text format that the insert statements
            // use for CREATEDON.
            string strDate = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());

            SqlParameter[] parameters = new SqlParameter[8];
            parameters[0] = new SqlParameter("@pstrTableName", pstrTableName);
            parameters[1] = new SqlParameter("@pstrAuthorizationObject", pstrAuthorizationObject);
            parameters[2] = new SqlParameter("@pstrFieldName", pstrFieldName);
            parameters[3] = new SqlParameter("@pstrFieldText", pstrFieldText);
            parameters[4] = new SqlParameter("@pstrAuthorizationText", pstrAuthorizationText);
            parameters[5] = new SqlParameter("@pintQs_SecurityID", pintQs_SecurityID);
            parameters[6] = new SqlParameter("@pstrAdminName", pstrAdminName);
            parameters[7] = new SqlParameter("@strCurrentDateTime", strDate);
            // The row is matched by its primary key only. SITECONFIGID is not in the SET list, so
            // an updated row stays with the site it already belongs to.
            string strSQL = "UPDATE QS_SECURITY "
            + " SET TABLENAME = @pstrTableName, "
            + " OBJECTNAME = @pstrAuthorizationObject, "
            + " FIELDNAME = @pstrFieldName, "
            + " FIELDTEXT = @pstrFieldText, "
            + " AUTHOTEXT = @pstrAuthorizationText, "
            + " MODIFIEDBY = @pstrAdminName, "
            + " MODIFIEDON = @strCurrentDateTime "
            + " WHERE QS_SECURITYID = @pintQs_SecurityID ";
            bool blnReturn = false;
            // ExecuteNonQuery's affected-row count decides the result. An id with no matching row
            // gives 0, so the method returns false; a match gives 1, so it returns true.
            int iResult = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strSQLConnection, CommandType.Text, strSQL, parameters));
            if (iResult > 0)
            {
                blnReturn = true;
            }
            return blnReturn;
        }

        /// <summary>
        /// Adds new Authorization field
        /// </summary>
        /// <param name="pstrTableName"></param>
        /// <param name="pstrAuthorizationObject"></param>
        /// <param name="pstrFieldName"></param>
        /// <param name="pstrFieldText"></param>
        /// <param name="pstrAuthorizationText"></param>
        /// <param name="pintSiteConfigId"></param>
        /// <param name="pstrAdminName"></param>
        /// <returns></returns>
        public bool Add(string pstrTableName, string pstrAuthorizationObject, string pstrFieldName, string pstrFieldText, string pstrAuthorizationText, int pintSiteConfigId, string pstrAdminName)
        {
            Logger.Debug("Parameters:  pstrTableName: " + pstrTableName + ",pstrAuthorizationObject: " + pstrAuthorizationObject + ",pstrFieldName: " + pstrFieldName + ",pstrFieldText: " + pstrFieldText + ",pstrAuthorizationText: " + pstrAuthorizationText + ",pintSiteConfigId: " + pintSiteConfigId);
            bool blnReturn = false;
            string strSQLConnection = DBConnection.SQLDBConnection;
            string strDate = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());

            SqlParameter[] parameters = new SqlParameter[8];
            parameters[0] = new SqlParameter("@pstrTableName", pstrTableName);
            parameters[1] = new SqlParameter("@pstrAuthorizationObject", pstrAuthorizationObject);
            parameters[2] = new SqlParameter("@pstrFieldName", pstrFieldName);
            parameters[3] = new SqlParameter("@pstrFieldText", pstrFieldText);
            parameters[4] = new SqlParameter("@pstrAuthorizationText", pstrAuthorizationText);
            parameters[5] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            parameters[6] = new SqlParameter("@pstrAdminName", pstrAdminName);
            parameters[7] = new SqlParameter("@strCurrentDateTime", strDate);
            // Nothing here rejects a row that matches an existing one. CheckIfExist looks up the
            // same six values, so a caller can test for a duplicate before adding.
            string strSQL = "INSERT INTO QS_SECURITY"
            + "(TABLENAME, OBJECTNAME, FIELDNAME, FIELDTEXT, AUTHOTEXT, SITECONFIGID,CREATEDBY,CREATEDON)"
            + " VALUES("
            + " @pstrTableName, @pstrAuthorizationObject, @pstrFieldName, @pstrFieldText, @pstrAuthorizationText, @pintSiteConfigId,@pstrAdminName,@strCurrentDateTime "
            + ")";

            // Returns true when the insert reports at least one affected row.
            int iResult = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strSQLConnection, CommandType.Text, strSQL, parameters));
            if (iResult > 0)
            {
                blnReturn = true;
            }
            return blnReturn;
        }

        /// <summary>
        /// Checks if the security data already exist
        /// </summary>
        /// <param name="pstrTableName"></param>
        /// <param name="pstrAuthorizationObject"></param>
        /// <param name="pstrFieldName"></param>
        /// <param name="pstrFieldText"></param>
        /// <param name="pstrAuthorizationText"></param>
        /// <param name="pintSiteConfigId"></param>
        /// <returns></returns>
        public int CheckIfExist(string pstrTableName, string pstrAuthorizationObject, string pstrFieldName, string pstrFieldText, string pstrAuthorizationText, int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pstrTableName: " + pstrTableName + ",pstrAuthorizationObject: " + pstrAuthorizationObject + ",pstrFieldName: " + pstrFieldName + ",pstrFieldText: " + pstrFieldText + ",pstrAuthorizationText: " + pstrAuthorizationText + ",pintSiteConfigId: " + pintSiteConfigId);
            string strSQLConnection = DBConnection.SQLDBConnection;
            string strDate = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());

            SqlParameter[] parameters = new SqlParameter[6];
            parameters[0] = new SqlParameter("@pstrTableName", pstrTableName);
            parameters[1] = new SqlParameter("@pstrAuthorizationObject", pstrAuthorizationObject);
            parameters[2] = new SqlParameter("@pstrFieldName", pstrFieldName);
            parameters[3] = new SqlParameter("@pstrFieldText", pstrFieldText);
            parameters[4] = new SqlParameter("@pstrAuthorizationText", pstrAuthorizationText);
            parameters[5] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            // A row counts as existing only when all five text columns and the site id are equal
            // to the given values. A row that differs only in FieldText, for example, is not
            // found.
            string strSQL = "SELECT Qs_SecurityID "
            + "FROM QS_SECURITY "
            + "WHERE TableName=@pstrTableName"
            + " AND ObjectName = @pstrAuthorizationObject"
            + " AND FieldName = @pstrFieldName"
            + " AND FieldText = @pstrFieldText"
            + " AND AuthoText = @pstrAuthorizationText"
            + " AND SiteConfigId = @pintSiteConfigId";

            // If the scalar comes back null, as it does when no row matches, Convert.ToInt32 gives
            // 0, so 0 means "not found" and any other value is the row's QS_SECURITYID. If several
            // rows match, only the first value returned is used.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(strSQLConnection, CommandType.Text, strSQL, parameters));
        }

        /// <summary>
        /// Deleted all the authorization fields based on the configid
        /// </summary>
        /// <param name="pintSiteConfigId"></param>
        /// <returns></returns>
        public bool DeleteAuthorizationFieldsBySiteConfigId(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string strSQLConnection = DBConnection.SQLDBConnection;
            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            // Removes every field row for the site. Passing 0 deletes the default set, which both
            // the seeding copy and the URL fallback read from.
            string strSQL = "DELETE FROM QS_SECURITY"
            + " WHERE SITECONFIGID = @pintSiteConfigId ";
            bool blnReturn = false;
            // Returns false when the site had no rows to delete, so false does not by itself mean
            // that an error occurred.
            int iReturn = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strSQLConnection, CommandType.Text, strSQL, parameters));
            if (iReturn > 0)
            {
                blnReturn = true;
            }
            return blnReturn;
        }

        /// <summary>
        /// This method retrieves the authorization table based on the site Url
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public DataSet GetAuthorizationTableBySiteUrl(string pstrSiteUrl)
        {
            Logger.Debug("Parameters:  pstrSiteUrl: " + pstrSiteUrl);
            // The URL is resolved in two steps, first to a site id string and then to the site
            // config id kept by SiteConfiguration. The query below filters on whatever id comes
            // back.
            string strSiteId = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            int iSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteId);
           
            string strSQLConnection = DBConnection.SQLDBConnection;
            //retrieve authorization values
            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@intSiteConfigId",iSiteConfigId);
            // Unlike GetAuthorizationFieldsBySiteConfigId, this query selects SITECONFIGID but not
            // QS_SECURITYID, and the whole DataSet is returned rather than only its first table.
            string strSQL = "SELECT TABLENAME, OBJECTNAME, FIELDNAME, FIELDTEXT, AUTHOTEXT, SITECONFIGID "
            + " FROM QS_SECURITY "
            + " WHERE SITECONFIGID = @intSiteConfigId ";

            DataSet dsSecurity = SqlHelper.ExecuteDataset(strSQLConnection, CommandType.Text, strSQL, parameters);
            // When the site has no rows of its own, the default rows are read instead but are not
            // copied into the site. Callers can tell this happened because the returned rows carry
            // SITECONFIGID 0.
            if (dsSecurity.Tables[0].Rows.Count == 0)
            {
                strSQL = "SELECT TABLENAME, OBJECTNAME, FIELDNAME, FIELDTEXT, AUTHOTEXT, SITECONFIGID "
                + " FROM QS_SECURITY "
                + " WHERE SITECONFIGID = '0' ";
                // The site id is written into the SQL text as a literal, so this call needs no
                // parameter array.
                dsSecurity = SqlHelper.ExecuteDataset(strSQLConnection, CommandType.Text, strSQL);
            }
            return dsSecurity;
        }

        /// <summary>
        /// This method deletes the authorization field based on the id
        /// </summary>
        /// <param name="pintQs_SecurityID"></param>
        /// <param name="pstrSiteAdminName"></param>
        /// <returns></returns>
        public bool DeleteAuthorizationFieldsById(int pintQs_SecurityID, string pstrSiteAdminName)
        {
            Logger.Debug("Parameters:  pintQs_SecurityID: " + pintQs_SecurityID);
            string strSQLConnection = DBConnection.SQLDBConnection;
            Boolean retVal = false;
            //Runs stored procedures and returns whether the execution is successful or not
            SqlParameter[] parameters = new SqlParameter[3];
            // The stored procedure DeleteQs_Security receives the row id and the user name, and
            // reports its outcome through the BigInt output parameter @returnvalue rather than
            // through an affected-row count.
            parameters[0] = new SqlParameter("@Qs_SecurityID", pintQs_SecurityID);
            parameters[1] = new SqlParameter("@UserName", pstrSiteAdminName);
            parameters[2] = new SqlParameter("@returnvalue", SqlDbType.BigInt);
            parameters[2].Direction = ParameterDirection.Output;
            string strSQL = "DeleteQs_Security";
            // The count returned by ExecuteNonQuery is ignored here. The result is read from the
            // output parameter after the call returns.
            SqlHelper.ExecuteNonQuery(strSQLConnection, CommandType.StoredProcedure, strSQL, parameters);
            // Convert.ToBoolean maps a non-zero value to true and 0 to false. If the procedure
            // leaves the output unset, its Value is DBNull and the conversion throws
            // InvalidCastException.
            retVal = Convert.ToBoolean(parameters[2].Value);
            return retVal;
        }
    }
}
