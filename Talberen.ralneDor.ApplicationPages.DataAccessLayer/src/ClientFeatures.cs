/*
 * Reads and writes per-site client feature settings in SQL Server. CLIENTFEATURES holds the
 * feature definitions, and CONTROLLEDCLIENTFEATURES links a site configuration id to a feature
 * with a server-control flag and a default value. Each method takes the connection string from
 * DBConnection, builds a parameterized text command and runs it through SqlHelper, so no state is
 * kept between calls. Reads return a DataTable or DataSet, and writes return true when at least
 * one row changed.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Globalization;
using Talberen.ralneDor.SQL;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.ApplicationPages.Common;


namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// Stateless and sealed: every call opens its own command, so one instance can be reused for
    /// any number of calls.
    /// </summary>
    public sealed class ClientFeatures
    {
        /// <summary>
        /// This method returns list of client features by SiteId and Category
        /// </summary>
        /// <returns>DataTable</returns>
        public DataTable GetListOfCLientFeaturesBySiteIdAndCategory(int pintSiteConfigId, string pstrCategory)
        {
            // Calling ToString on the category throws NullReferenceException for a null category,
            // so a null fails here before any query runs.
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId + ",pstrCategory: " + pstrCategory.ToString());
            string strSQLDBConnection = DBConnection.SQLDBConnection;

            int intLCID = CultureInfo.CurrentUICulture.LCID;

            SqlParameter[] parameters = new SqlParameter[2];
            parameters[0] = new SqlParameter("@siteConfigId", SqlDbType.Int);
            parameters[0].Value = pintSiteConfigId;
            // The category is bound as a parameter rather than concatenated into the SQL text, so
            // its characters never alter the statement.
            parameters[1] = new SqlParameter("@category", SqlDbType.NVarChar);
            parameters[1].Value = pstrCategory;

            // The comma join with the ID equality in WHERE acts as an inner join, so features with
            // no CONTROLLEDCLIENTFEATURES row for this site are left out. For example, if category
            // "X" has five features and the site controls two of them, two rows come back.
            string strSQLCmd = "SELECT CLIENTFEATURES.CLIENTFEATUREID, CLIENTFEATURES.CATEGORY, CLIENTFEATURES.Feature as \'FEATURE\' ,CLIENTFEATURES.DATATYPE, CONTROLLEDCLIENTFEATURES.CONTROLLEDBYSERVER,CONTROLLEDCLIENTFEATURES.DEFAULTVALUE " +
                "FROM CLIENTFEATURES, CONTROLLEDCLIENTFEATURES " +
                "WHERE CONTROLLEDCLIENTFEATURES.CLIENTFEATUREID = CLIENTFEATURES.CLIENTFEATUREID AND CLIENTFEATURES.CATEGORY = @category AND CONTROLLEDCLIENTFEATURES.SITECONFIGID = @siteConfigId";

            DataSet colFeatures = null;

            colFeatures = (DataSet)SqlHelper.ExecuteDataset(strSQLDBConnection, CommandType.Text, strSQLCmd, parameters);
            // Only the first table of the result set is used, and it is passed to
            // SPResources.GetLocalizedTable, whose result is returned in place of the raw table.
            return SPResources.GetLocalizedTable(colFeatures.Tables[0]);
        }

   /// <summary>
   /// Same join as the category lookup but for every category, and it also returns FEATUREKEY. The
   /// whole DataSet is returned unlocalized, so callers read Tables[0] themselves.
   /// </summary>
   public DataSet GetListOfCLientFeaturesBySiteId(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string strSQLDBConnection = DBConnection.SQLDBConnection;

            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@siteConfigId", SqlDbType.Int);
            parameters[0].Value = pintSiteConfigId;

            string strSQLCmd = "SELECT CLIENTFEATURES.CLIENTFEATUREID, CLIENTFEATURES.CATEGORY, CLIENTFEATURES.FEATURE,CLIENTFEATURES.DATATYPE,CLIENTFEATURES.FEATUREKEY, CONTROLLEDCLIENTFEATURES.CONTROLLEDBYSERVER,CONTROLLEDCLIENTFEATURES.DEFAULTVALUE " +
                "FROM CLIENTFEATURES, CONTROLLEDCLIENTFEATURES " +
                "WHERE CONTROLLEDCLIENTFEATURES.CLIENTFEATUREID = CLIENTFEATURES.CLIENTFEATUREID AND CONTROLLEDCLIENTFEATURES.SITECONFIGID = @siteConfigId ";

            DataSet colFeatures = null;
            colFeatures = (DataSet)SqlHelper.ExecuteDataset(strSQLDBConnection, CommandType.Text, strSQLCmd, parameters);
            return colFeatures;
        }

        /// <summary>
        /// This method returns all client features
        /// </summary>
        /// <returns>DataTable</returns>
        public DataTable GetListOfCLientFeatures()
        {
            string strSQLDBConnection = DBConnection.SQLDBConnection;
            DataSet colFeatures = null;

            // No WHERE clause: every catalog row is returned, whether or not any site controls it,
            // and DEFAULTVALUE here comes from CLIENTFEATURES rather than from the per-site table.
            string strSQLCmd = "SELECT CLIENTFEATURES.CLIENTFEATUREID, CLIENTFEATURES.CATEGORY, CLIENTFEATURES.FEATURE,  CLIENTFEATURES.DEFAULTVALUE FROM CLIENTFEATURES ";

            colFeatures = (DataSet)SqlHelper.ExecuteDataset(strSQLDBConnection, CommandType.Text, strSQLCmd);
            return colFeatures.Tables[0];
        }

        /// <summary>
        /// Inserts one site-to-feature link without first checking for an existing row for the same
        /// pair. Whether a duplicate is rejected depends on the table's constraints. The created-by
        /// and created-on values are stored but not written to the debug log.
        /// </summary>
        public bool AddClientFeatureBySiteConfigId(int pintSiteConfigId, int pintClientFeatureId, string pstrDefaultValue, bool pblnControlledByServer, string pstrCreatedBy, string pstrCreatedOn)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId +
                ",pintClientFeatureId: " + pintClientFeatureId +
                ",pstrDefaultValue: " + pstrDefaultValue +
                ",pblnControlledByServer: " + pblnControlledByServer
                );

            bool blnResult = false;
            string strSQLDBConnection = DBConnection.SQLDBConnection;
            int intRowsAffected = 0;

            SqlParameter[] parameters = new SqlParameter[6];
            parameters[0] = new SqlParameter("@siteConfigId", SqlDbType.Int);
            parameters[0].Value = pintSiteConfigId;
            parameters[1] = new SqlParameter("@clientFeatureId", SqlDbType.Int);
            parameters[1].Value = pintClientFeatureId;
            parameters[2] = new SqlParameter("@controlledByServer", SqlDbType.Bit);
            parameters[2].Value = pblnControlledByServer;
            parameters[3] = new SqlParameter("@defaultValue", SqlDbType.NVarChar);
            parameters[3].Value = pstrDefaultValue;

            parameters[4] = new SqlParameter("@pstrCreatedBy", SqlDbType.NVarChar);
            parameters[4].Value = pstrCreatedBy;
            // This constructor infers the SQL type from the value, so the string date is sent as
            // NVarChar and any conversion to the column's type happens on the server.
            parameters[5] = new SqlParameter("@pstrCreatedOn", pstrCreatedOn);

            string strSQLCmd = "INSERT INTO CONTROLLEDCLIENTFEATURES " +
                "(CONTROLLEDCLIENTFEATURES.SITECONFIGID ,CONTROLLEDCLIENTFEATURES.CLIENTFEATUREID,CONTROLLEDCLIENTFEATURES.CONTROLLEDBYSERVER, CONTROLLEDCLIENTFEATURES.DEFAULTVALUE, CONTROLLEDCLIENTFEATURES.CREATEDBY, CONTROLLEDCLIENTFEATURES.CREATEDON) " +
                "VALUES( @siteConfigId, @clientFeatureId, @controlledByServer, @defaultValue, @pstrCreatedBy, @pstrCreatedOn)";

            intRowsAffected = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strSQLDBConnection, CommandType.Text, strSQLCmd, parameters));
            // Returns true only when the insert reports at least one affected row.
            if (intRowsAffected > 0)
            {
                blnResult = true;
            }

            return blnResult;
        }


        /// <summary>
        /// Counts the links for the site and reports whether there is at least one. For example, a
        /// count of 3 gives true and a count of 0 gives false.
        /// </summary>
        public bool IsClientFeaturExistForSite(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            bool blnResult = false;
            string strSQLDBConnection = DBConnection.SQLDBConnection;

            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@siteConfigId", SqlDbType.Int);
            parameters[0].Value = pintSiteConfigId;

            string strSQLCmd = "SELECT COUNT(CONTROLLEDCLIENTFEATURES.SITECONFIGID) " +
                               "FROM CONTROLLEDCLIENTFEATURES " +
                               " WHERE CONTROLLEDCLIENTFEATURES.SITECONFIGID = @siteConfigId";

            // COUNT always yields a single row, so ExecuteScalar has a value to convert even when
            // the site has no links.
            int intCLientFeatureCount = Convert.ToInt32(SqlHelper.ExecuteScalar(strSQLDBConnection, CommandType.Text,
                strSQLCmd, parameters));

            if (intCLientFeatureCount > 0)
            {
                blnResult = true;
            }

            return blnResult;
        }

        /// <summary>
        /// Changes only an existing link identified by both the site id and the feature id. It
        /// never inserts, so a pair with no row leaves the table unchanged.
        /// </summary>
        public bool UpdateClientFeatureBySiteConfigId(int pintSiteConfigId, int pintClientFeatureId, bool pblnControlledByServer, string pstrDefaultValue, string pstrModifiedBy, string pstrModifiedOn)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId +
                ",pintClientFeatureId: " + pintClientFeatureId +
                ",pstrDefaultValue: " + pstrDefaultValue +
                ",pblnControlledByServer: " + pblnControlledByServer
                );

            string strSQLDBConnection = DBConnection.SQLDBConnection;

            SqlParameter[] parameters = new SqlParameter[6];
            parameters[0] = new SqlParameter("@siteConfigId", SqlDbType.Int);
            parameters[0].Value = pintSiteConfigId;
            parameters[1] = new SqlParameter("@clientFeatureId", SqlDbType.Int);
            parameters[1].Value = pintClientFeatureId;
            parameters[2] = new SqlParameter("@controlledByServer", SqlDbType.Bit);
            parameters[2].Value = pblnControlledByServer;
            parameters[3] = new SqlParameter("@defaultValue", SqlDbType.NVarChar);
            parameters[3].Value = pstrDefaultValue;

            parameters[4] = new SqlParameter("@pstrModifiedBy", SqlDbType.NVarChar);
            parameters[4].Value = pstrModifiedBy;
            parameters[5] = new SqlParameter("@pstrModifiedOn", pstrModifiedOn);

            // Both keys are in WHERE, so at most the rows for that one site and feature pair are
            // updated.
            string strSQLCmd = "UPDATE CONTROLLEDCLIENTFEATURES SET CONTROLLEDCLIENTFEATURES.CONTROLLEDBYSERVER = @controlledByServer, CONTROLLEDCLIENTFEATURES.DEFAULTVALUE = @defaultValue, CONTROLLEDCLIENTFEATURES.MODIFIEDBY = @pstrModifiedBy, CONTROLLEDCLIENTFEATURES.MODIFIEDON = @pstrModifiedOn "
                                + "WHERE CONTROLLEDCLIENTFEATURES.SITECONFIGID = @siteConfigId AND  CONTROLLEDCLIENTFEATURES.CLIENTFEATUREID = @clientFeatureId ";

            bool blnResult = false;
            int intRowsAffected = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strSQLDBConnection, CommandType.Text, strSQLCmd, parameters));

            // False means no row matched the pair, for example when the feature was never added
            // for the site.
            if (intRowsAffected > 0)
            {

                blnResult = true;
            }
            return blnResult;
        }

        /// <summary>
        /// Removes every feature link for the site in one statement. The CLIENTFEATURES catalog
        /// rows are not touched.
        /// </summary>
        public bool DeleteClientFeatureBySiteConfigId(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string strSQLDBConnection = DBConnection.SQLDBConnection;

            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@siteConfigId", SqlDbType.Int);
            parameters[0].Value = pintSiteConfigId;

            string strSQLCmd = "DELETE FROM CONTROLLEDCLIENTFEATURES WHERE CONTROLLEDCLIENTFEATURES.SITECONFIGID = @siteConfigId";

            bool blnResult = false;
            int intRowsAffected = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strSQLDBConnection, CommandType.Text, strSQLCmd, parameters));

            // A site with no links returns false even though the delete itself succeeded.
            if (intRowsAffected > 0)
            {

                blnResult = true;
            }

            return blnResult;
        }
    }
}
