#region Using Directives
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Talberen.ralneDor.SQL;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.ApplicationPages.Common;
#endregion
namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// ServerRunner Configuration DataAccessLayer
    /// </summary>
    public sealed class ServerRunnerConfiguration
    {
        /// <summary>
        /// Method used to Add the ServerRunner Configuration
        /// </summary>
        /// <param name="pintSiteConfigId"></param>
        /// <param name="pstrURL"></param>
        /// <param name="pstrCreatedBy"></param>
        /// <param name="pstrCreatedOn"></param>
        /// <returns></returns>
        public bool Add(int pintSiteConfigId, string pstrURL, string pstrCreatedBy, string pstrCreatedOn)
        {
        #region Method Signature

            //Param Desc:
            //pintSiteConfigId - Site Config ID
            //pstrURL - URL
            //pstrCreatedBy - Created By
            //pstrCreatedOn - Created On

        #endregion
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId + ",pstrURL: " + pstrURL);

            bool IsDone = false;
            string strConn = DBConnection.SQLDBConnection;

            //Preparing the Parameters to be used in INSERT Query
            SqlParameter[] arrParam = new SqlParameter[4];
            // The same array feeds both the count and the insert. The count text uses only
            // @pintSiteConfigId, and the other parameters go unused there.
            arrParam[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            arrParam[1] = new SqlParameter("@pstrURL", pstrURL);
            arrParam[2] = new SqlParameter("@pstrCreatedBy", pstrCreatedBy);
            arrParam[3] = new SqlParameter("@pstrCreatedOn", pstrCreatedOn);

            string strSql = "SELECT COUNT(SERVERRUNNERCONFIGID) FROM SERVERRUNNERCONFIGURATION " +
            " WHERE SITECONFIGID = @pintSiteConfigId";
            // Checking first keeps at most one configuration per site config id from this method.
            // If a row already exists, Add writes nothing and returns false.
            int intCount = Convert.ToInt32(SqlHelper.ExecuteScalar(strConn, CommandType.Text, strSql, arrParam));
            int intNoOfRows = 0;
            string strQuery = string.Empty;
            string strConnection = DBConnection.SQLDBConnection;

            if (intCount == 0)
            {
                strQuery = "INSERT INTO SERVERRUNNERCONFIGURATION(SITECONFIGID, SERVERRUNNERURL,CREATEDBY,CREATEDON) " +
                "VALUES(@pintSiteConfigId, @pstrURL, @pstrCreatedBy, @pstrCreatedOn)";
                // Runs only when no row exists, so false also covers the "already configured"
                // case.
                intNoOfRows = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strConnection, CommandType.Text, strQuery, arrParam));
            }

            //If the return value from insert query is greater than zero it means 
            //that the input is sent to database then return true else false
            if (intNoOfRows > 0)
            {
                IsDone = true;
            }

            return IsDone;
        }

        /// <summary>
        /// Method used to Update the ServerRunner Configuration
        /// </summary>
        /// <param name="pintSiteConfigId"></param>
        /// <param name="pstrURL"></param>
        /// <param name="pstrModifiedBy"></param>
        /// <param name="pstrModifiedOn"></param>
        /// <returns></returns>
        public bool Update(int pintSiteConfigId, string pstrURL, string pstrModifiedBy, string pstrModifiedOn)
        {
        #region Method Signature

            //Param Desc:
            //pintSiteConfigId - Site Config ID
            //pstrURL - URL

        #endregion
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId + ",pstrURL: " + pstrURL);

            bool IsDone = false;
            string strConn = DBConnection.SQLDBConnection;

            //Preparing the Parameters to be used in UPDATE Query
            SqlParameter[] arrParam = new SqlParameter[4];
            // The count query below reads only @pintSiteConfigId from this array, and the update
            // uses all four.
            arrParam[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            arrParam[1] = new SqlParameter("@pstrURL", pstrURL);
            arrParam[2] = new SqlParameter("@pstrModifiedBy", pstrModifiedBy);
            arrParam[3] = new SqlParameter("@pstrModifiedOn", pstrModifiedOn);

            string strSql = "SELECT COUNT(SERVERRUNNERCONFIGID) FROM SERVERRUNNERCONFIGURATION " +
           " WHERE SITECONFIGID = @pintSiteConfigId";
            int intCount = Convert.ToInt32(SqlHelper.ExecuteScalar(strConn, CommandType.Text, strSql, arrParam));
            string strQuery = string.Empty;
            int intNoOfRows = 0;
            string strConnection = DBConnection.SQLDBConnection;

            // Update never creates a row, so a site config id with no configuration returns false.
            if (intCount > 0)
            {

                strQuery = "UPDATE SERVERRUNNERCONFIGURATION SET " +
                    " SERVERRUNNERURL = @pstrURL, MODIFIEDBY = @pstrModifiedBy, MODIFIEDON = @pstrModifiedOn " +
                    "WHERE SITECONFIGID = @pintSiteConfigId";
                // The WHERE clause changes every row for the site config id. The count check keeps
                // this from running when there are none.
                intNoOfRows = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strConnection, CommandType.Text, strQuery, arrParam));
            }

            //If the return value from update query is greater than zero it means 
            //that the input is sent to database then return true else false
            if (intNoOfRows > 0)
            {
                IsDone = true;
            }

            return IsDone;
        }

        /// <summary>
        /// Method used to check whether the site config id exists in the ServerRunnerConfiguration Table or not
        /// </summary>
        /// <param name="pintSiteConfigId"></param>
        /// <returns></returns>
        public bool Exists(int pintSiteConfigId)
        {
        #region Method Signature

            //Param Desc:
            //pintSiteConfigId - Site Config ID

        #endregion
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);

            bool blnIsExists = false;
            string strConn = DBConnection.SQLDBConnection;

            //Preparing the Parameters to be used in IF EXISTS Selected Query
            SqlParameter[] arrParam = new SqlParameter[1];
            arrParam[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            string strSql = "SELECT COUNT(SERVERRUNNERCONFIGID) FROM SERVERRUNNERCONFIGURATION " +
            " WHERE SITECONFIGID = @pintSiteConfigId";
            // Any count above zero counts as existing, whether one row or several.
            int intCount = Convert.ToInt32(SqlHelper.ExecuteScalar(strConn, CommandType.Text, strSql, arrParam));
            
            //If the return value from count query is greater than zero it means
            //that the site config id exists in the ServerRunnerConfiguration table else not
            if (intCount > 0)
            {
                blnIsExists = true;
            }

            return blnIsExists;
        }

        /// <summary>
        /// Method used to Delete the ServerRunner Configuration Information
        /// </summary>
        /// <param name="pintSiteConfigId"></param>
        /// <returns></returns>
        public bool Delete(int pintSiteConfigId, string pstrUserName)
        {
        #region Method Signature

            //Param Desc:
            //pintSiteConfigId - Site Config ID

        #endregion
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);

            bool IsDone = false;
            string strConnection = DBConnection.SQLDBConnection;

            SqlParameter[] arrParam = new SqlParameter[3];
            arrParam[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            arrParam[1] = new SqlParameter("@username", pstrUserName);
            // The output parameter is part of the array passed to the count query as well, where
            // the text does not use it.
            arrParam[2] = new SqlParameter("@returnvalue", SqlDbType.BigInt);
            arrParam[2].Direction = ParameterDirection.Output;
            string strSql = "SELECT COUNT(SERVERRUNNERCONFIGID) FROM SERVERRUNNERCONFIGURATION " +
           " WHERE SITECONFIGID = @pintSiteConfigId";
            int intCount = Convert.ToInt32(SqlHelper.ExecuteScalar(strConnection, CommandType.Text, strSql, arrParam));

            // With no configuration the procedure is never called and the method returns false.
            if (intCount > 0)
            {
                string strSQL = "DeleteServerRunnerConfiguration";
                SqlHelper.ExecuteNonQuery(strConnection, CommandType.StoredProcedure, strSQL, arrParam);
                // Nonzero means success. A DBNull output, when the procedure does not set it,
                // makes Convert.ToBoolean throw.
                IsDone = Convert.ToBoolean(arrParam[2].Value);
            }

            return IsDone;
        }

        /// <summary>
        /// Method used to Retrieve the Stored ServerRunner Configuration Information for the specified Site Config ID
        /// </summary>
        /// <param name="pintSiteConfigId"></param>
        /// <returns></returns>
        public DataTable GetConfiguration(int pintSiteConfigId)
        {
        #region Signature

            //Param Desc:
            //pintSiteConfigId - Site Config ID

        #endregion
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);

            // Starts empty, so a site config id with no configuration leaves Tables.Count at zero
            // and the method returns null rather than an empty table.
            DataSet ds = new DataSet();
            string strConnection = DBConnection.SQLDBConnection;

            //Adding parameter to SP's parameters
            SqlParameter[] arrParam = new SqlParameter[1];
            arrParam[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);

            string strSql = "SELECT COUNT(SERVERRUNNERCONFIGID) FROM SERVERRUNNERCONFIGURATION " +
            " WHERE SITECONFIGID = @pintSiteConfigId";
            int intCount = Convert.ToInt32(SqlHelper.ExecuteScalar(strConnection, CommandType.Text, strSql, arrParam));

            if (intCount > 0)
            {
                // SYSTEMPOSTUSER is NULL when no user has the stored UID. The subquery raises an
                // error if more than one SHUTTLEUSERS row shares that UID.
                strSql = "SELECT SERVERRUNNERURL, AUTOPOST, REVIEWERORCREATOR, SYSTEMPOST, UID, " +
                "(SELECT USERNAME FROM SHUTTLEUSERS WHERE SHUTTLEUSERS.UID = SERVERRUNNERCONFIGURATION.UID) " +
                "AS SYSTEMPOSTUSER " +
                "FROM SERVERRUNNERCONFIGURATION " +
                " WHERE SITECONFIGID = @pintSiteConfigId";
                ds = SqlHelper.ExecuteDataset(strConnection, CommandType.Text, strSql, arrParam);
            }

            //Checking if the dataset count is greater than zero, if it is the return the dataset else return null
            if (ds.Tables.Count > 0)
            {
                // Callers must handle null when the site has no configuration.
                return ds.Tables[0];
            }
            return null;
        }

        /// <summary>
        /// Method used to Update the Preferences Of Site 
        /// </summary>
        /// <param name="pstrUpdateQuery"></param>
        /// <returns>bool</returns>
        public bool UpdatePrefrencesBySiteID(string pstrUpdateQuery)
        {
            #region Signature
            //Param Desc:
            //pstrUpdateQuery- Query to update Preferences
            #endregion

            Logger.Debug("Parameters:  pstrUpdateQuery: " + pstrUpdateQuery);

            bool blnIsUpdated = false;
            string strConn = DBConnection.SQLDBConnection;
            string strSql = pstrUpdateQuery;

            // The whole statement comes from the caller. True when it changes at least one row.
            int intNoOfRows = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strConn, true, CommandType.Text, strSql));

            if (intNoOfRows > 0)
            {
                blnIsUpdated = true;
            }

            return blnIsUpdated;
        }


        /// <summary>
        /// Method used to Get the Autopost Preference Of Site 
        /// </summary>
        /// <param name="pintSiteConfigID"></param>
        /// <returns>bool</returns>
        public bool GetAutoPostPreference(int pintSiteConfigID)
        {
            #region Signature
            //Param Desc:
            //pintSiteConfigID- Site Config ID

            #endregion

            Logger.Debug("Parameters:  pintSiteConfigID: " +pintSiteConfigID);
            string DBConnString = DBConnection.SQLDBConnection;

            SqlParameter[] arrParam = new SqlParameter[1];
            // The id is sent as a string, so SQL Server converts it to match SITECONFIGID during
            // the comparison.
            arrParam[0] = new SqlParameter("@pintSiteConfigID", pintSiteConfigID.ToString());

            string strSql = "SELECT AUTOPOST FROM SERVERRUNNERCONFIGURATION" +
            " WHERE SITECONFIGID= @pintSiteConfigID";

            // With no matching row ExecuteScalar gives null, which Convert.ToBoolean turns into
            // false, so a missing configuration reads as no autopost. A NULL AUTOPOST value
            // returns DBNull, which throws.
            bool blnIsAutopost = Convert.ToBoolean(SqlHelper.ExecuteScalar(DBConnString,
                    CommandType.Text, strSql,arrParam));
            
            return  blnIsAutopost;
        }


        /// <summary>
        /// Method used to Get the ALL Server Runner Configs
        /// </summary>
        /// <returns>dtsServerRunner</returns>
        public DataSet GetAllServerRunnerConfigs()
        {
            string strDBConnString = DBConnection.SQLDBConnection;
            string strSql = "SELECT * FROM SERVERRUNNERCONFIGURATION ";
          
            // Returns the whole DataSet rather than a table, unlike GetConfiguration.
            DataSet dtsServerRunner = SqlHelper.ExecuteDataset(strDBConnString,
                   CommandType.Text, strSql);

            return dtsServerRunner;
        }


        /// <summary>
        /// Method used to Update the Preferences for this SiteConfigId
        /// </summary>
        /// <param name="blnAutoPost"></param>
        /// <param name="blnSystemPost"></param>
        /// <param name="blnRevOrCreator"></param>
        /// <param name="intUid"></param>
        /// <param name="intSiteConfigId"></param>
        /// <returns></returns>
        public bool UpdatePrefrences(bool blnAutoPost, bool blnSystemPost, bool blnRevOrCreator, int intUid, int intSiteConfigId)
        {
        #region Method Signature

            //Param Desc:
            //blnAutoPost - Prefrence Settings
            //blnSystemPost - Prefrence Settings
            //blnRevOrCreator - Prefrence Settings
            //intUid - Map Unknown Users To Record SharePoint Users
            //intSiteconfigId - Site Configuration Id

        #endregion

            bool blnIsUpdated = false;
            string strConn = DBConnection.SQLDBConnection;
            // Booleans concatenate as 'True' or 'False', which SQL Server converts to 1 or 0 for
            // bit columns. The quoted integers are converted to the column types in the same way.
            string strSql = "UPDATE SERVERRUNNERCONFIGURATION SET " +
                " AUTOPOST = '" + blnAutoPost + "'," +
                " SystemPost = '" + blnSystemPost + "'," +
                " REVIEWERORCREATOR = '" + blnRevOrCreator + "'," +
                " UID = '" + intUid + "'" +" where SiteConfigID = '" + intSiteConfigId + "'";

            // Every row with this SiteConfigID is updated. True when at least one changed.
            int intNoOfRows = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strConn, true, CommandType.Text, strSql));
            if (intNoOfRows > 0)
            {
                blnIsUpdated = true;
            }

            return blnIsUpdated;
        }

        /// <summary>
        /// Returns every result set the procedure produces, so the caller receives the DataSet
        /// rather than a single table.
        /// </summary>
        public DataSet GetConfigurationForBackup(int pintSiteConfigId, EnuProductType pEnuProductType)
        {
            #region Signature

            //Param Desc:
            //pintSiteConfigId - Site Config ID
            //pEnuProductType - Product Type


            #endregion
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);

            DataSet ds = new DataSet();
            string strConnection = DBConnection.SQLDBConnection;

            //Adding parameter to SP's parameters
            SqlParameter[] arrParam = new SqlParameter[2];
            arrParam[0] = new SqlParameter("@pintSiteConfigID", pintSiteConfigId);
            // The product type goes to the procedure as its underlying integer, so renumbering
            // EnuProductType changes what the procedure receives.
            arrParam[1] = new SqlParameter("@pintProductType", (int)pEnuProductType);

            string strSql = "BackupServerRunnerConfigurations";
            DataSet dtsBackup = SqlHelper.ExecuteDataset(strConnection,CommandType.StoredProcedure, strSql, arrParam);
            
            return dtsBackup;
        }
 
    }
}
