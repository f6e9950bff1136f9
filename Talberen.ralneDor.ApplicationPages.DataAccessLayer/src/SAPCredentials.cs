/*
 * Reads and writes rows of the SAPCREDENTIALS table, where one row is a user's SAP login for one
 * system and client at one site. The key is the site config id, user id, system id and client.
 * Each method reads the connection string from DBConnection.SQLDBConnection, builds its own
 * SqlParameter array and runs the statement through SqlHelper, so calls share no state and may
 * come in any order. Add checks that key first, then inserts or hands off to Update, which checks
 * it again before updating. Read methods return the first table of the result, except
 * GetSAPCredentials and GetUsersFromListHavingCredentials, which return the whole DataSet.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.SQL;
using System.Collections.Generic;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Localization;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// This class talks to Database to manage the SAP credentials of shuttle users
    /// </summary>
    public sealed class SAPCredentials
    {
        #region ADD Record

        /// <summary>
        /// This method add sap credentials details into database
        /// </summary>
        /// <param name="pintSiteConfigId">Site Id</param>
        /// <param name="pstrServerID">Sap Server ID</param>
        /// <param name="pstrClient">Sap Client</param>
        /// <param name="pintUID">Shuttle user id</param>
        /// <param name="pintSAPServerConfigId">Sap Server Type Id</param>
        /// <param name="pstrUserName">SAP UserName</param>
        /// <param name="pstrPassword">SAP Password</param>
        /// <param name="pstrLanguage">SAP Language</param>
        /// <param name="pstrShuttleUserName">Shuttle UserName</param>
        /// <returns>Boolean variable which contains details of data insertion i.e. True or False</returns>
        public bool Add(int pintSiteConfigId, string pstrServerID, string pstrClient, int pintUID, int pintSAPServerConfigId, string pstrUserName, string pstrPassword, string pstrLanguage, string pstrShuttleUserName)
        {
            // Stays false unless the insert reports affected rows, or unless Update returns true
            // on the existing-row path.
            bool blnAdded = false;
            string strSqlCmd;
            int result = 0;
            int intResult = 0;
            // The current time is converted to UTC before formatting, so CREATEDON holds the same
            // clock for every server time zone.
            string strCurrentDateTime = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());

            string sqlDBConnection = DBConnection.SQLDBConnection;
            // One array carries all ten values to both the count query and the insert, so the
            // parameter names here must match those used in both SQL texts; the count query uses
            // only four of them.
            SqlParameter[] param = new SqlParameter[10];
            param[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            param[1] = new SqlParameter("@pstrServerID", pstrServerID);
            param[2] = new SqlParameter("@pstrClient", pstrClient);
            param[3] = new SqlParameter("@pintUID", pintUID);
            param[4] = new SqlParameter("@pintSAPServerConfigId", pintSAPServerConfigId);
            param[5] = new SqlParameter("@pstrUserName", pstrUserName);
            param[6] = new SqlParameter("@pstrPassword", pstrPassword);
            param[7] = new SqlParameter("@pstrLanguage", pstrLanguage);
            param[8] = new SqlParameter("@pstrShuttleUserName", pstrShuttleUserName);
            param[9] = new SqlParameter("@strCurrentDateTime", strCurrentDateTime);

            // This count over site, user, system id and client decides whether to insert or
            // update; any count above zero counts as existing.
            strSqlCmd = "SELECT COUNT(SAPCREDENTIALSID) FROM SAPCREDENTIALS "
                + " WHERE SITECONFIGID = @pintSiteConfigId AND UID = @pintUID AND SYSTEMID = @pstrServerID AND CLIENT = @pstrClient ";

            intResult = Convert.ToInt32(SqlHelper.ExecuteScalar(sqlDBConnection, CommandType.Text, strSqlCmd, param));
            // A second read of the connection string, used for the insert statement below.
            string sqlDBConnection1 = DBConnection.SQLDBConnection;

            //If already not exists add it
            if (intResult == 0)
            {
                // Fills the audit columns CREATEDBY and CREATEDON from the shuttle user name and
                // the UTC timestamp; MODIFIEDBY and MODIFIEDON are not written on insert.
                strSqlCmd = "INSERT INTO SAPCREDENTIALS"
                    + " (SITECONFIGID, UID, SYSTEMID, CLIENT "
                   + " , USERNAME, PASSWORD, LANGUAGE"
                    + " , SAPSERVERCONFIGID, CREATEDBY, CREATEDON)"
                    + " VALUES( @pintSiteConfigId, @pintUID, @pstrServerID, @pstrClient,"
                    + " @pstrUserName, @pstrPassword, @pstrLanguage"
                    + " , @pintSAPServerConfigId, @pstrShuttleUserName, @strCurrentDateTime)";

                // ExecuteNonQuery returns the number of rows affected; one inserted row gives 1
                // and makes the result true.
                result = Convert.ToInt32(SqlHelper.ExecuteNonQuery(sqlDBConnection1, CommandType.Text, strSqlCmd, param));

                if (result > 0)
                {
                    blnAdded = true;
                }
            }
            else
            //Else update it
            {
                // Update takes no server config id, so on this path the SAPSERVERCONFIGID of the
                // existing row is kept; for example, Add with config id 3 on a key that already
                // has config id 5 only changes the user name, password, language and the modified
                // columns.
                blnAdded = Update(pintSiteConfigId, pstrServerID, pstrClient, pintUID, pstrUserName, pstrPassword, pstrLanguage, pstrShuttleUserName);
            }

            // True on a successful insert, otherwise whatever Update reported.
            return blnAdded;
        }
        #endregion

        #region UPDATE Record
        /// <summary>
        /// This method updates sap credentials details in database
        /// </summary>
        /// <param name="pintSiteConfigId">Site Id</param>
        /// <param name="pstrServerID">Sap Server ID</param>
        /// <param name="pstrClient">Sap Client</param>
        /// <param name="pintUID">Shuttle user id</param>
        /// <param name="pstrUserName">SAP UserName</param>
        /// <param name="pstrPassword">SAP Password</param>
        /// <param name="pstrLanguage">SAP Language</param>
        /// <param name="pstrShuttleUserName">Shuttle UserName</param>
        /// <returns>Boolean variable which contains details of data updation i.e. True or False</returns>
        public bool Update(int pintSiteConfigId, string pstrServerID, string pstrClient, int pintUID, string pstrUserName, string pstrPassword, string pstrLanguage, string pstrShuttleUserName)
        {
            // Stays false when no row matches the key, because then no UPDATE is run.
            bool blnUpdated = false;
            string strSqlCmd;
            int result = 0;
            int intResult = 0;
            // UTC ISO-8601 text written to MODIFIEDON, formatted the same way as CREATEDON in Add.
            string strCurrentDateTime = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());

            string sqlDBConnection = DBConnection.SQLDBConnection;
            // Nine values shared by the count query and the UPDATE; the names must match the
            // placeholders in both.
            SqlParameter[] param = new SqlParameter[9];
            param[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            param[1] = new SqlParameter("@pstrServerID", pstrServerID);
            param[2] = new SqlParameter("@pstrClient", pstrClient);
            param[3] = new SqlParameter("@pintUID", pintUID);
            param[4] = new SqlParameter("@pstrUserName", pstrUserName);
            param[5] = new SqlParameter("@pstrPassword", pstrPassword);
            param[6] = new SqlParameter("@pstrLanguage", pstrLanguage);
            param[7] = new SqlParameter("@pstrShuttleUserName", pstrShuttleUserName);
            param[8] = new SqlParameter("@strCurrentDateTime", strCurrentDateTime);


            // Same four-part key check as in Add; Update runs it again even when Add has already
            // counted.
            strSqlCmd = "SELECT COUNT(SAPCREDENTIALSID) FROM SAPCREDENTIALS "
                + " WHERE SITECONFIGID = @pintSiteConfigId AND UID = @pintUID AND SYSTEMID = @pstrServerID AND CLIENT = @pstrClient ";

            intResult = Convert.ToInt32(SqlHelper.ExecuteScalar(sqlDBConnection, CommandType.Text, strSqlCmd, param));

            // result1 keeps 0 unless the UPDATE runs, so a missing row returns false and Update
            // never inserts.
            strSqlCmd = string.Empty;
            int result1 = 0;
            string sqlDBConnection1 = DBConnection.SQLDBConnection;

            //If it exists update it
            if (intResult > 0)
            {
                // The WHERE clause uses the same key as the count, so every row with that key gets
                // the new user name, password, language and modified stamp.
                strSqlCmd = "UPDATE SAPCREDENTIALS "
                    + " SET  USERNAME = @pstrUserName, "
                    + " PASSWORD = @pstrPassword, "
                    + " LANGUAGE = @pstrLanguage, "
                    + " MODIFIEDBY = @pstrShuttleUserName, "
                    + " MODIFIEDON = @strCurrentDateTime "
                    + " WHERE SITECONFIGID = @pintSiteConfigId AND UID = @pintUID AND SYSTEMID = @pstrServerID AND CLIENT = @pstrClient";

                // Number of rows the UPDATE changed.
                result1 = Convert.ToInt32(SqlHelper.ExecuteNonQuery(sqlDBConnection1, CommandType.Text, strSqlCmd, param));
            }
            // At least one changed row counts as success.
            if (result1 > 0)
            {
                blnUpdated = true;
            }

            return blnUpdated;
        }
        #endregion

        #region Exists
        /// <summary>
        /// Check if it exists
        /// </summary>
        /// <param name="pintSiteConfigId">Site Id</param>
        /// <param name="pstrServerID">Sap Server ID</param>
        /// <param name="pstrClient">Sap Client</param>
        /// <param name="pintUID">Shuttle user id</param>
        /// <returns>Boolean variable from the database about existence</returns>
        public bool Exists(int pintSiteConfigId, string pstrServerID, string pstrClient, int pintUID)
        {
            // Writes the lookup key to the debug log; no credential values are logged here.
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId + ",pstrServerID: " + pstrServerID + ",pstrClient: " + pstrClient + ",pintUID: " + pintUID);

            bool blnPortalUserExists = false;
            string sqlDBConnection = DBConnection.SQLDBConnection;
            SqlParameter[] param = new SqlParameter[4];
            param[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            param[1] = new SqlParameter("@pstrServerID", pstrServerID);
            param[2] = new SqlParameter("@pstrClient", pstrClient);
            param[3] = new SqlParameter("@pintUID", pintUID);

            // Counts rows for the full four-part key; duplicate rows still give true below.
            string strQuery = "SELECT COUNT(SAPCREDENTIALSID) FROM SAPCREDENTIALS "
                + " WHERE SITECONFIGID = @pintSiteConfigId AND UID = @pintUID AND SYSTEMID = @pstrServerID AND CLIENT = @pstrClient";

            int result = Convert.ToInt32(SqlHelper.ExecuteScalar(sqlDBConnection, CommandType.Text, strQuery, param));

            // Any count above zero is reported as existing.
            if (result > 0)
            {
                blnPortalUserExists = true;
            }
            return blnPortalUserExists;

        }
        #endregion

        #region GET Record
        /// <summary>
        /// Gets the SAPCredentials dataset contains four cols username, password, language, sapserverconfigid
        /// </summary>
        /// <param name="pintSiteConfigId">Site Id</param>
        /// <param name="pstrServerID">Sap Server ID</param>
        /// <param name="pstrClient">Sap Client</param>
        /// <param name="pintUID">Shuttle user id</param>
        /// <returns></returns>
        public System.Data.DataSet GetSAPCredentials(int pintSiteConfigId, string pstrServerID, string pstrClient, int pintUID)
        {
            // Writes the lookup key to the debug log before the query.
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId + ",pstrServerID: " + pstrServerID + ",pstrClient: " + pstrClient + ",pintUID: " + pintUID);

            string sqlDBConnection = DBConnection.SQLDBConnection;
            SqlParameter[] param = new SqlParameter[4];
            param[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            param[1] = new SqlParameter("@pintUID", pintUID);
            // A null server id or client is sent as DBNull, and ISNULL in the query turns it into
            // an empty string. So null matches rows whose SYSTEMID or CLIENT is an empty string,
            // not rows where the column is NULL.
            param[2] = new SqlParameter("@pstrServerID", (object)pstrServerID ?? DBNull.Value);
            param[3] = new SqlParameter("@pstrClient", (object)pstrClient ?? DBNull.Value);

            // Returns the SAP user name, password, language and server config id for the key. When
            // nothing matches, the DataSet holds one empty table.
            string strSqlCmd = "SELECT USERNAME, PASSWORD, LANGUAGE, SAPSERVERCONFIGID FROM SAPCREDENTIALS "
                + " WHERE SITECONFIGID = @pintSiteConfigId AND UID = @pintUID AND SYSTEMID = ISNULL(@pstrServerID, '') AND CLIENT = ISNULL(@pstrClient, '')";

            // The whole DataSet is returned, so callers read Tables[0] themselves.
            DataSet objDataSet = SqlHelper.ExecuteDataset(sqlDBConnection, CommandType.Text, strSqlCmd, param);

            return objDataSet;

        }
        #endregion

        #region User SAP Credentials exists or not
        /// <summary>
        /// Check if it exists in UserSAPCredentials
        /// </summary>
        /// <param name="pintSiteConfigId">Site Id</param>
        /// <param name="pintUID">Shuttle user id</param>
        /// <returns>Boolean variable from the database about existence</returns>
        public bool ExistsForUser(int pintSiteConfigId, int pintUID)
        {
            // Writes the site and user ids to the debug log.
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId + ",pintUID: " + pintUID);

            bool blnSapCredsExists = false;
            string sqlDBConnection = DBConnection.SQLDBConnection;
            SqlParameter[] param = new SqlParameter[2];
            param[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            param[1] = new SqlParameter("@pintUID", pintUID);

            // Counts on site and user only, so a credential for any system or client makes this
            // true.
            string strQuery = "SELECT COUNT(SAPCREDENTIALSID) FROM SAPCREDENTIALS "
                + " WHERE SITECONFIGID = @pintSiteConfigId AND UID = @pintUID";

            int result = Convert.ToInt32(SqlHelper.ExecuteScalar(sqlDBConnection, CommandType.Text, strQuery, param));

            if (result > 0)
            {
                blnSapCredsExists = true;
            }
            return blnSapCredsExists;

        }
        #endregion

        #region GET Sap Credentials Details for a specific User
        /// <summary>
        /// Gets the dataset
        /// </summary>
        /// <param name="pintSiteConfigId">Site Id</param>
        /// <param name="pintUID">Shuttle user id</param>
        /// <returns></returns>
        public System.Data.DataTable GetDetailsForUser(int pintSiteConfigId, int pintUID)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: ,pintUID: " + pintUID);

            // Reads the connection string for the single query below.
            string sqlDBConnection = DBConnection.SQLDBConnection;
            SqlParameter[] param = new SqlParameter[2];
            param[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            param[1] = new SqlParameter("@pintUID", pintUID);

            // SERVERTYPE is found by a correlated lookup of the server type id in
            // SAPSERVERSCONFIGURATION through the row's site, system id and client. SAPSERVER
            // wraps the same lookup as text; for example, system PRD, client 100 and description
            // Production give 'PRD-100 (Production)'. Under SQL Server's default null
            // concatenation, a missing config row makes SAPSERVER NULL. The scalar subquery must
            // find at most one description per row. USERNAME here is the shuttle user's name,
            // while the SAP login comes back as SAPUSERNAME.
            string strSqlCmd = "SELECT (SELECT SERVERTYPES.DESCRIPTION FROM SERVERTYPES "
            + " WHERE SERVERTYPES.SERVERTYPEID in (SELECT SAPSERVERSCONFIGURATION.SERVERTYPEID "
            + " FROM SAPSERVERSCONFIGURATION "
            + " WHERE SAPSERVERSCONFIGURATION.SITECONFIGID = SAPCREDENTIALS.SITECONFIGID AND SAPSERVERSCONFIGURATION.SYSTEMID = SAPCREDENTIALS.SYSTEMID "
            + " AND SAPSERVERSCONFIGURATION.CLIENT = SAPCREDENTIALS.CLIENT)) AS SERVERTYPE "
            + ",(SYSTEMID + '-' + CLIENT + ' (' "
            + " + (SELECT SERVERTYPES.DESCRIPTION FROM SERVERTYPES "
            + " WHERE SERVERTYPES.SERVERTYPEID in (SELECT SAPSERVERSCONFIGURATION.SERVERTYPEID "
            + " FROM SAPSERVERSCONFIGURATION "
            + " WHERE SAPSERVERSCONFIGURATION.SITECONFIGID = SAPCREDENTIALS.SITECONFIGID AND SAPSERVERSCONFIGURATION.SYSTEMID = SAPCREDENTIALS.SYSTEMID "
            + " AND SAPSERVERSCONFIGURATION.CLIENT = SAPCREDENTIALS.CLIENT)) + ')') AS SAPSERVER "
            + " , SAPCREDENTIALS.USERNAME AS SAPUSERNAME, PASSWORD, LANGUAGE, SAPSERVERCONFIGID"
            + " , SYSTEMID, CLIENT, SITECONFIGID, "
            + " UID, (SELECT SHUTTLEUSERS.USERNAME FROM SHUTTLEUSERS WHERE SHUTTLEUSERS.UID = SAPCREDENTIALS.UID) AS USERNAME"
             + " FROM SAPCREDENTIALS WHERE SITECONFIGID = @pintSiteConfigId AND UID = @pintUID ORDER BY SERVERTYPE " ;

            // ExecuteDataset returns a DataSet; only its first table is handed back.
            DataSet objDataSet = SqlHelper.ExecuteDataset(sqlDBConnection, CommandType.Text, strSqlCmd, param);

            // The one SELECT gives one table; rows are sorted by SERVERTYPE.
            return objDataSet.Tables[0];
        }
        #endregion

        #region DELETE Record
        /// <summary>
        /// This method deletes a particular sap credentials record from SAPCREDENTIALS table
        /// </summary>
        /// <param name="pintSiteConfigId">Site Id</param>
        /// <param name="pstrServerID">Sap Server ID</param>
        /// <param name="pstrClient">Sap Client</param>
        /// <param name="pintUID">Shuttle user id</param>
        /// <returns>Boolean variable contains results of record deletion</returns>
        public bool DeleteCredentialsByUser(int pintSiteConfigId, string pstrServerID, string pstrClient, int pintUID)
        {
            // Writes the key of the rows to be deleted to the debug log.
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId + ",pstrServerID: " + pstrServerID + ",pstrClient: " + pstrClient + ",pintUID: " + pintUID);

            string sqlDBConnection = DBConnection.SQLDBConnection;
            SqlParameter[] param = new SqlParameter[4];
            param[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            param[1] = new SqlParameter("@pstrServerID", pstrServerID);
            param[2] = new SqlParameter("@pstrClient", pstrClient);
            param[3] = new SqlParameter("@pintUID", pintUID);

            // Removes every row with the four-part key, so duplicates go together; no audit column
            // is written on this path.
            string strSqlCmd = "DELETE FROM SAPCREDENTIALS "
                + " WHERE SITECONFIGID = @pintSiteConfigId "
                + " AND SYSTEMID = @pstrServerID AND CLIENT = @pstrClient "
                + " AND UID = @pintUID";

            bool blnDeleted = false;

            // The affected-row count says whether anything was removed; a missing key returns
            // false without error.
            int result = Convert.ToInt32(SqlHelper.ExecuteNonQuery(sqlDBConnection, CommandType.Text, strSqlCmd, param));

            if (result > 0)
            {
                blnDeleted = true;
            }
            // True only when at least one row was deleted.
            return blnDeleted;

        }
        #endregion

        #region GET Sap Credentials Details for a specific User for UI
        /// <summary>
        /// Gets the dataset
        /// </summary>
        /// <param name="pintSiteConfigId">Site Id</param>
        /// <param name="pintUID">Shuttle user id</param>
        /// <returns></returns>
        public System.Data.DataTable GetDetailsForUserUI(int pintSiteConfigId, int pintUID)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: ,pintUID: " + pintUID);

            // Reads the connection string for the query below.
            string sqlDBConnection = DBConnection.SQLDBConnection;
            SqlParameter[] param = new SqlParameter[2];
            param[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            param[1] = new SqlParameter("@pintUID", pintUID);

            // The same rows as GetDetailsForUser, but without the server type lookups and with
            // SAPCREDENTIALSID added. That id is the one DeleteCredentialsByID takes. There is no
            // ORDER BY, so row order is not fixed.
            string strSqlCmd = "SELECT SAPCREDENTIALSID, SAPCREDENTIALS.USERNAME AS SAPUSERNAME, PASSWORD, LANGUAGE"
            + " , SYSTEMID, CLIENT, SITECONFIGID, "
            + " UID, SAPSERVERCONFIGID , (SELECT SHUTTLEUSERS.USERNAME FROM SHUTTLEUSERS WHERE SHUTTLEUSERS.UID = SAPCREDENTIALS.UID) AS USERNAME"
             + " FROM SAPCREDENTIALS WHERE SITECONFIGID = @pintSiteConfigId AND UID = @pintUID";

            // Only the first table of the result is returned.
            DataSet objDataSet = SqlHelper.ExecuteDataset(sqlDBConnection, CommandType.Text, strSqlCmd, param);

            return objDataSet.Tables[0];
        }
        #endregion


        /// <summary>
        /// This method gets exact sapserverid by filtering for user and sitid with sap credentials
        /// </summary>
        /// <param name="pintSiteConfigId">Site Id</param>
        /// <param name="pintUID">UID</param>
        /// <returns>Datatable holding sap server id details</returns>
        public System.Data.DataTable GetSapServerListBySiteIdAndUserID(int pintSiteConfigId, int pintUID)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: ,pintUID: " + pintUID);

            // Reads the connection string for the query below.
            string sqlDBConnection = DBConnection.SQLDBConnection;
            SqlParameter[] param = new SqlParameter[2];
            param[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            param[1] = new SqlParameter("@pintUID", pintUID);

            // Returns one SAPSERVER text column per credential row of the user at the site, shaped
            // as description, colon, system id, dash, client; for example 'Production: PRD-100'.
            // The server type is found through the row's site, system id and client in
            // SAPSERVERSCONFIGURATION.
            string strSqlCmd = "SELECT (SELECT "
                + " SERVERTYPES.Description + ': ' +  SYSTEMID+ '-' +  CLIENT "
                + " FROM SERVERTYPES WHERE SERVERTYPES.SERVERTYPEID in (SELECT SAPSERVERSCONFIGURATION.SERVERTYPEID "
                + " FROM SAPSERVERSCONFIGURATION "
                + " WHERE SAPSERVERSCONFIGURATION.SITECONFIGID = SAPCREDENTIALS.SITECONFIGID "
                + " AND SAPSERVERSCONFIGURATION.SYSTEMID = SAPCREDENTIALS.SYSTEMID "
                + " AND SAPSERVERSCONFIGURATION.CLIENT = SAPCREDENTIALS.CLIENT))"
                + " AS SAPSERVER "
                + " FROM SAPCREDENTIALS WHERE "
                + " SITECONFIGID = @pintSiteConfigId AND UID = @pintUID";

            // One row per credential row; the first table is returned.
            DataSet objDataSet = SqlHelper.ExecuteDataset(sqlDBConnection, CommandType.Text, strSqlCmd, param);

            return objDataSet.Tables[0];
        }


        #region DELETE Record
        /// <summary>
        /// This method deletes a particular sap credentials record from SAPCREDENTIALS table
        /// </summary>
        /// <param name="pintSAPCredentialsID">Primary Key for the record</param>
        /// <param name="pstrShuttleUserName">Shuttle UserName</param>
        /// <returns>Boolean variable contains results of record deletion</returns>
        public bool DeleteCredentialsByID(int pintSAPCredentialsID, string pstrShuttleUserName)
        {
            // Only the record id is logged, not the shuttle user name.
            Logger.Debug("Parameters:  pintSAPCredentialsID: " + pintSAPCredentialsID);

            bool blnDeleted = false;
            string sqlDBConnection = DBConnection.SQLDBConnection;
            // The record id and the shuttle user name go in; the third parameter is a BigInt
            // output that the stored procedure fills.
            SqlParameter[] param = new SqlParameter[3];
            param[0] = new SqlParameter("@SAPCredentialsID", pintSAPCredentialsID);
            param[1] = new SqlParameter("@ShuttleUserName", pstrShuttleUserName);
            param[2] = new SqlParameter("@returnvalue", SqlDbType.BigInt);
            param[2].Direction = ParameterDirection.Output;

            // The delete runs through the stored procedure DeleteSAPCredentials rather than inline
            // SQL, unlike DeleteCredentialsByUser.
            string strSP = "DeleteSAPCredentials";

            // The row count from ExecuteNonQuery is ignored; the result is taken from the output
            // parameter.
            SqlHelper.ExecuteNonQuery(sqlDBConnection, CommandType.StoredProcedure, strSP, param);
            // The output value is read only after the call returns. Convert.ToBoolean maps 0 to
            // false and any other number to true.
            blnDeleted = Convert.ToBoolean(param[2].Value);

            return blnDeleted;
        }
        #endregion


        #region GET All SAP Credentials In the System
        /// <summary>
        /// Get A List of all the SAP credentials
        /// </summary>
        /// <returns>A DataTable of all SAP Credentials in the System</returns>
        public System.Data.DataTable GetAllSAPCredentialsForSite(int pintSiteConfigId)
        {
            // Writes the site id to the debug log.
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);

            string sqlDBConnection = DBConnection.SQLDBConnection;
            SqlParameter[] param = new SqlParameter[1];
            param[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);

            // The comma join with the WHERE condition is an inner join on SAPServerConfigId.
            // CLIENT and SystemID therefore come from the server configuration row, and credential
            // rows without a matching configuration are left out. The result includes password and
            // language, and the shuttle user's name as SHUTTLEUSER.
            string strSqlCmd = "SELECT SAPCREDENTIALS.SAPCREDENTIALSID, SAPCREDENTIALS.SITECONFIGID,  UID, SAPCREDENTIALS.SAPSERVERCONFIGID, SAPCREDENTIALS.Password, SAPCREDENTIALS.Language, SAPCREDENTIALS.USERNAME, SAPServersConfiguration.Client as CLIENT, SAPServersConfiguration.SystemId as SystemID, (SELECT SHUTTLEUSERS.USERNAME FROM SHUTTLEUSERS WHERE SHUTTLEUSERS.UID = SAPCREDENTIALS.UID) AS SHUTTLEUSER FROM SAPCREDENTIALS,SAPServersConfiguration WHERE SAPCREDENTIALS.SAPServerConfigId = SAPServersConfiguration.SAPServerConfigId AND SAPCREDENTIALS.SITECONFIGID = @pintSiteConfigId";

            // Only the first table of the result is returned.
            DataSet objDataSet = SqlHelper.ExecuteDataset(sqlDBConnection, CommandType.Text, strSqlCmd, param);

            return objDataSet.Tables[0];
        }


        /// <summary>
        /// Get A List of all the SAP credentials
        /// </summary>
        /// <returns>A DataTable of all SAP Credentials in the System</returns>
        public System.Data.DataTable GetAllSAPCredsForSite(int pintSiteConfigId)
        {
            // Writes the site id to the debug log.
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);

            string sqlDBConnection = DBConnection.SQLDBConnection;
            SqlParameter[] param = new SqlParameter[1];
            param[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);

            // Unlike GetAllSAPCredentialsForSite, SYSTEMID and CLIENT come from the credentials
            // row itself with no join, so rows without a server configuration are still listed.
            // Password and language are not selected.
            string strSqlCmd = "SELECT SAPCREDENTIALSID, SYSTEMID, CLIENT, SITECONFIGID,  UID, SAPSERVERCONFIGID, (SELECT SHUTTLEUSERS.USERNAME FROM SHUTTLEUSERS WHERE SHUTTLEUSERS.UID = SAPCREDENTIALS.UID) AS USERNAME FROM SAPCREDENTIALS WHERE SITECONFIGID = @pintSiteConfigId";

            DataSet objDataSet = SqlHelper.ExecuteDataset(sqlDBConnection, CommandType.Text, strSqlCmd, param);

            return objDataSet.Tables[0];
        }

        #endregion


        /// <summary>
        /// Returns all the users whose SAP credentials exists
        /// </summary>
        /// <param name="pintSiteConfigId">Site Configuration ID</param>
        /// <param name="pstrServerId">SAP Server ID</param>
        /// <param name="pstrClientId">SAP Client ID</param>
        /// <param name="pstrUsersList">Comma seperated shuttle users</param>
        /// <returns>Returns the users who have credentials from the list</returns>
        public DataSet GetUsersFromListHavingCredentials(int pintSiteConfigId, string pstrServerId, string pstrClientId, string pstrUsersList)
        {
            // Writes the raw user list to the debug log before it is split.
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId + ", pstrServerId: " + pstrServerId + ", pstrClientId: " + pstrClientId + ", pstrFormsRunnerUsers: " + pstrUsersList);

            string sqlDBConnection = DBConnection.SQLDBConnection;
            string strSqlCmd = string.Empty;
            SqlParameter[] param = new SqlParameter[3];
            param[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            param[1] = new SqlParameter("@pstrServerId", pstrServerId);
            param[2] = new SqlParameter("@pstrClientId", pstrClientId);

            // The three fixed parameters come first; one parameter per listed user is appended
            // after them.
            List<SqlParameter> paramList = new List<SqlParameter>(param);
            List<string> userParamNames = new List<string>();
            if (!string.IsNullOrEmpty(pstrUsersList))
            {
                // Entries are split on commas and trimmed, and empty ones are skipped. An entry
                // wrapped in single quotes is unwrapped and its doubled quotes are collapsed. For
                // example, " 'O''Neil' , bob,," gives O'Neil and bob. A comma inside a quoted name
                // still splits it.
                foreach (string strUser in pstrUsersList.Split(','))
                {
                    string strName = strUser.Trim();
                    if (strName.Length == 0)
                    {
                        continue;
                    }
                    if (strName.Length >= 2 && strName.StartsWith("'") && strName.EndsWith("'"))
                    {
                        strName = strName.Substring(1, strName.Length - 2).Replace("''", "'");
                    }
                    // Names are numbered by how many users were added so far, so they stay unique:
                    // @pstrUser0, @pstrUser1, and so on.
                    string strParamName = "@pstrUser" + userParamNames.Count;
                    userParamNames.Add(strParamName);
                    paramList.Add(new SqlParameter(strParamName, strName));
                }
            }
            // With no usable names the list becomes NULL. IN (NULL) is valid SQL that matches no
            // row, so the result is an empty table instead of a syntax error.
            string strUserParams = userParamNames.Count > 0 ? string.Join(", ", userParamNames.ToArray()) : "NULL";

            // Only the generated parameter names are joined into the SQL text, and the user names
            // travel as parameter values. The filter is on CREATEDBY, the shuttle user who created
            // the row, not on UID.
            strSqlCmd = "SELECT CREATEDBY FROM SAPCREDENTIALS WHERE SYSTEMID = @pstrServerId AND CLIENT = @pstrClientId AND SITECONFIGID = @pintSiteConfigId AND CREATEDBY IN (" + strUserParams + ")";

            // The list is turned back into an array so that the fixed and per-user parameters go
            // in one call.
            DataSet objDataSet = SqlHelper.ExecuteDataset(sqlDBConnection, CommandType.Text, strSqlCmd, paramList.ToArray());


            // The whole DataSet is returned; each matching row adds one CREATEDBY value, so a user
            // can appear more than once.
            return objDataSet;
        }
    }
}
