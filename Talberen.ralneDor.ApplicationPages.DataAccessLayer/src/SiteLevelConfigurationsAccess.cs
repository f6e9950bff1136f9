/*
 * Reads and writes key/value rows of the SITELEVELCONFIGURATION table for one site configuration
 * id. Each method builds an array of SqlParameter objects and fills their values by array index.
 * It then hands a fixed SQL statement, or the DeleteSiteLevelConfiguration stored procedure, to
 * SqlHelper using the shared connection string. Writes report success as a boolean, taken from the
 * affected-row count or from the procedure's output parameter; reads return the first table of the
 * result or null. The class has no fields, so calls can come in any order, though
 * UpdateBySiteConfigId only changes rows that AddBySiteConfigId has already inserted.
 */
namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    #region NameSpaces declared
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using Talberen.ralneDor.Logging;
    using Talberen.ralneDor.SQL;
    using System.Data.SqlTypes;
    

    #endregion


    /// <summary>
    /// Encapsulates all the data operations performed on the Database for the SiteLevelConfigurations Module
    /// Functions Covered   : Add, Update, Delete, GetBySiteConfigId, GetBySiteConfigIdandKey
    /// </summary>
    
    public sealed class SiteLevelConfigurationsAccess
    {


        /// <summary>
        /// This method inserts a new row into the SITELEVELCONFIGURATION table.
        /// </summary>
        /// <returns>true if a row was inserted</returns>
        public bool AddBySiteConfigId(int pintSiteConfigId, string pstrKey, string pstrValue, string pstrDataType, string pstrDescription, string pstrConfigurationType, string pstrCreatedBy, string pstrCreatedOn)
        {
            // Only the id, key, value and data type are logged; the description, configuration
            // type and audit fields are not.
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId + ",pstrKey: " + pstrKey + ",pstrValue: " + pstrValue + ",pstrDataType: " + pstrDataType);

            bool boolReturnValue = false;
            string DBConnection = Talberen.ralneDor.SQL.DBConnection.SQLDBConnection;
            int recordsAffected = 0;

            // The first seven parameters are created with only a type and filled by index below,
            // so the array order and the index assignments must stay in step. @pstrCreatedOn is
            // instead built from its value, so its type is inferred from the string.
            SqlParameter[] parameters = { new SqlParameter("@pintSiteConfigId", SqlDbType.Int),                                       
                                        new SqlParameter("@pstrKey", SqlDbType.NVarChar),
                                        new SqlParameter("@pstrValue", SqlDbType.NVarChar),
                                        new SqlParameter("@pstrDescription", SqlDbType.NVarChar),
                                        new SqlParameter("@pstrConfigurationType", SqlDbType.NVarChar),
                                        new SqlParameter("@pstrDataType", SqlDbType.NVarChar),
                                        new SqlParameter("@pstrCreatedBy", SqlDbType.NVarChar),
                                        new SqlParameter("@pstrCreatedOn", pstrCreatedOn) };


            // Index 3 is the description and index 5 the data type. This follows the array order,
            // not the order of the method's arguments.
            parameters[0].Value = pintSiteConfigId;
            parameters[1].Value = pstrKey;
            parameters[2].Value = pstrValue;
            parameters[3].Value = pstrDescription;
            parameters[4].Value = pstrConfigurationType;
            parameters[5].Value = pstrDataType;
            parameters[6].Value = pstrCreatedBy;

            // KEY is bracketed because it is a reserved word in T-SQL. No existence check is made
            // first, so adding a key the site already has inserts a second row unless a table
            // constraint rejects it.
            string sqlStrQuery = "INSERT INTO SITELEVELCONFIGURATION (SITELEVELCONFIGURATION.SITECONFIGID ,SITELEVELCONFIGURATION.[KEY],SITELEVELCONFIGURATION.Value,SITELEVELCONFIGURATION.DESCRIPTION,SITELEVELCONFIGURATION.CONFIGURATIONTYPE, SITELEVELCONFIGURATION.DataType, SITELEVELCONFIGURATION.CREATEDBY, SITELEVELCONFIGURATION.CREATEDON) VALUES( @pintSiteConfigId, @pstrKey, @pstrValue,@pstrDescription,@pstrConfigurationType, @pstrDataType, @pstrCreatedBy, @pstrCreatedOn)";

            // The affected-row count decides the result: a normal single-row insert gives 1 and so
            // true, while 0 gives false.
            recordsAffected = Convert.ToInt32(SqlHelper.ExecuteNonQuery(DBConnection, CommandType.Text, sqlStrQuery, parameters));
            if (recordsAffected > 0)
            {
                boolReturnValue = true;
            }

            return boolReturnValue;
        }

        
        /// <summary>
        /// Updates the value of a key for a site configuration.
        /// </summary>
        /// <returns>true if a row was updated</returns>
        public bool UpdateBySiteConfigId(int pintSiteConfigId, string pstrKey, string pstrValue, string pstrDataType, string pstrModifiedBy, string pstrModifiedOn)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId + ",pstrKey: " + pstrKey + ",pstrValue: " + pstrValue + ",pstrDataType: " + pstrDataType);

            string DBConnection = Talberen.ralneDor.SQL.DBConnection.SQLDBConnection;


            // The id parameter here is named @siteConfigId, unlike the insert's @pintSiteConfigId;
            // each name must match its own SQL text.
            SqlParameter[] parameters = { new SqlParameter("@siteConfigId", SqlDbType.Int),                                       
                                        new SqlParameter("@pstrKey", SqlDbType.NVarChar),
                                        new SqlParameter("@pstrValue", SqlDbType.NVarChar),
                                        new SqlParameter("@pstrDataType", SqlDbType.NVarChar),
                                        new SqlParameter("@pstrModifiedBy", SqlDbType.NVarChar),
                                        new SqlParameter("@pstrModifiedOn", pstrModifiedOn) };


            parameters[0].Value = pintSiteConfigId;
            parameters[1].Value = pstrKey;
            parameters[2].Value = pstrValue;
            parameters[3].Value = pstrDataType;
            parameters[4].Value = pstrModifiedBy;

            // Only Value, DataType and the modified audit columns change; DESCRIPTION and
            // CONFIGURATIONTYPE keep what was inserted. Rows are matched on both id and key, so a
            // key that does not yet exist is not created here.
            string sqlStrQuery = "UPDATE SITELEVELCONFIGURATION SET SITELEVELCONFIGURATION.Value = @pstrValue, SITELEVELCONFIGURATION.DataType = @pstrDataType, SITELEVELCONFIGURATION.MODIFIEDBY = @pstrModifiedBy, SITELEVELCONFIGURATION.MODIFIEDON = @pstrModifiedOn WHERE SITELEVELCONFIGURATION.SITECONFIGID = @siteConfigId AND  SITELEVELCONFIGURATION.[KEY] = @pstrKey ";

            bool boolReturnValue = false;
            int recordsAffected = Convert.ToInt32(SqlHelper.ExecuteNonQuery(DBConnection, CommandType.Text, sqlStrQuery, parameters));

            // Any positive count means success. If several rows share the same id and key, all are
            // updated and the result is still true; if none match, it is false.
            if (recordsAffected > 0)
            {
                boolReturnValue = true;
            }

            return boolReturnValue;
        }
        /// <summary>
        /// Deletes all entries of a site configuration.
        /// </summary>
        /// <param name="pintSiteConfigId"></param>
        public bool DeleteBySiteConfigId(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string DBConnection = Talberen.ralneDor.SQL.DBConnection.SQLDBConnection;


            SqlParameter[] parameters = { new SqlParameter("@siteConfigId", SqlDbType.Int) };


            parameters[0].Value = pintSiteConfigId;

            // Removes every key for the site configuration in one statement.
            string sqlStrQuery = "DELETE FROM SITELEVELCONFIGURATION WHERE SITELEVELCONFIGURATION.SITECONFIGID = @siteConfigId";

            bool boolReturnValue = false;
            int recordsAffected = Convert.ToInt32(SqlHelper.ExecuteNonQuery(DBConnection, CommandType.Text, sqlStrQuery, parameters));
            // A site with no rows yields a count of 0 and so false, even though nothing failed.
            if (recordsAffected > 0)
            {
                boolReturnValue = true;
            }
            return boolReturnValue;
         }



        /// <summary>
        /// Gets all entries of a site configuration.
        /// </summary>
        /// <param name="pintSiteConfigId"></param>
        public DataTable GetBySiteConfigId(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId );
            string DBConnection = Talberen.ralneDor.SQL.DBConnection.SQLDBConnection;


            SqlParameter[] parameters = { new SqlParameter("@siteConfigId", SqlDbType.Int) };
            
            parameters[0].Value = pintSiteConfigId;

            // SELECT * returns every column, so the returned table's shape follows the database
            // schema.
            string sqlStrQuery = "SELECT * FROM SITELEVELCONFIGURATION WHERE SITELEVELCONFIGURATION.SITECONFIGID = @siteConfigId";

            DataTable dtCommunicationHistory = null;
            DataSet dsCommunicationHistory = SqlHelper.ExecuteDataset(DBConnection, CommandType.Text, sqlStrQuery, parameters);
            // Null comes back only when SqlHelper returns no DataSet or one without tables. When
            // no rows match, the caller gets an empty DataTable, not null.
            if (dsCommunicationHistory != null)
            {
                if (dsCommunicationHistory.Tables.Count > 0)
                {
                    dtCommunicationHistory = dsCommunicationHistory.Tables[0];
                }
            }
            return dtCommunicationHistory;

        }
        /// <summary>
        /// Deletes a key of a site configuration through the DeleteSiteLevelConfiguration procedure.
        /// </summary>
        /// <param name="pintSiteConfigId"></param>
        public bool DeleteBySiteConfigIdandKey(int pintSiteConfigId, string pstrKey, string pstrShuttleUserNAme)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId + " pstrKey: " + pstrKey);
            string DBConnection = Talberen.ralneDor.SQL.DBConnection.SQLDBConnection;


            // The fourth parameter is a BigInt output slot that the procedure fills. The user name
            // is passed to the procedure but is not logged.
            SqlParameter[] parameters = { new SqlParameter("@siteConfigId", SqlDbType.Int), 
                                        new SqlParameter("@pstrKey", SqlDbType.NVarChar),
                                        new SqlParameter("@ShuttleUserName", SqlDbType.NVarChar),
                                        new SqlParameter("@returnvalue",SqlDbType.BigInt)};

            parameters[0].Value = pintSiteConfigId;
            parameters[1].Value = pstrKey;
            parameters[2].Value = pstrShuttleUserNAme;
            parameters[3].Direction = ParameterDirection.Output;



            // With CommandType.StoredProcedure the string is the procedure name, so the parameter
            // names must match those the procedure declares.
            string sqlStrQuery = "DeleteSiteLevelConfiguration";
            SqlHelper.ExecuteNonQuery(DBConnection, CommandType.StoredProcedure, sqlStrQuery, parameters);

            // The output value is read from parameters[3] after execution, and the affected-row
            // count is ignored. Convert.ToBoolean turns 0 into false and any other number into
            // true.
            return Convert.ToBoolean(parameters[3].Value);
        }



        /// <summary>
        /// Gets the entry of a key of a site configuration.
        /// </summary>
        /// <param name="pintSiteConfigId"></param>
        public DataTable GetBySiteConfigIdandKey(int pintSiteConfigId,string pstrKey)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId + " pstrKey: " + pstrKey);
            DataTable dtCommunicationHistory=null;
            string DBConnection = Talberen.ralneDor.SQL.DBConnection.SQLDBConnection;


            SqlParameter[] parameters = { new SqlParameter("@siteConfigId", SqlDbType.Int),
                                        new SqlParameter("@pstrKey", SqlDbType.NVarChar)
                                         };

            parameters[0].Value = pintSiteConfigId;
            parameters[1].Value = pstrKey;

            // Unlike GetBySiteConfigId, this also filters on KEY; if the same key was added twice
            // for the site, both rows come back.
            string sqlStrQuery = "SELECT * FROM SITELEVELCONFIGURATION WHERE SITELEVELCONFIGURATION.SITECONFIGID = @siteConfigId  AND SITELEVELCONFIGURATION.[KEY] = @pstrKey";

            DataSet dsCommunicationHistory = SqlHelper.ExecuteDataset(DBConnection, CommandType.Text, sqlStrQuery, parameters);
            // Same null-versus-empty rule as GetBySiteConfigId: null only when there is no DataSet
            // or table, and an empty table when the key is absent.
            if (dsCommunicationHistory != null)
            {
                if (dsCommunicationHistory.Tables.Count > 0)
                {
                    dtCommunicationHistory = dsCommunicationHistory.Tables[0];
                }
            }
            return dtCommunicationHistory;

        }

    }





}
