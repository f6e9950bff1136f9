/*
 * Reads and writes SAP server configuration rows in SQL Server, each tied to a site configuration
 * and a server type. Every method gets the shared DBConnection.SQLDBConnection string and makes
 * its own SqlHelper call, either a parameterized text query or the AddSAPServer and
 * DeleteSAPServer stored procedures, and returns a DataTable, a scalar or a flag. Lookups are
 * keyed on a site identifier, a site-config ID or a SAP server config ID; the URL-based checks
 * first resolve a site URL to a site-config ID through SPCommonFunctions and SiteConfiguration.
 * Update calls ConfigExists before it writes, and Add builds its stored procedure arguments from a
 * DataRow through GetSqlParametersForAdd.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Talberen.ralneDor.SQL;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.ApplicationPages.Common;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{

    /// <summary>
    /// Declares no fields, so no state is shared between calls and its methods can be called on any
    /// instance in any order.
    /// </summary>
    public sealed class SapServersConfiguration
    {
        #region Methods

        #region Gets
        /// <summary>
        /// Returns the SAP Server Configurations by passing SharePoint Site ID
        /// </summary>
        /// <param name="pstrSiteId">SharePoint Site ID</param>
        /// <returns>DataTable containing SAP Server Configurations</returns>
        public DataTable GetSapServerConfigurationListBySiteId(string pstrSiteId)
        {
            Logger.Debug("Parameters:  pstrSiteId: " + pstrSiteId);
            string sConnectionString = DBConnection.SQLDBConnection;
            SqlParameter[] oSqlParams = new SqlParameter[] { new SqlParameter("@pstrSiteId", pstrSiteId) };
            // SAPServer joins the server type description, a colon, the upper-cased system ID, a
            // hyphen and the client with leading spaces removed. For example, description
            // Production, system ID abc and client " 100" give "Production: ABC-100". Under SQL
            // Server's default concatenation rules, a NULL in any of the three parts makes
            // SAPServer NULL for that row. The subquery keeps only configurations whose site
            // configuration has the given SiteIdentifier, so an unknown site returns an empty
            // table rather than an error.
            string strSQL = "SELECT (" +
			"  SERVERTYPES.Description + ': ' + " +
			"  Upper(SAPSERVERSCONFIGURATION.SystemId) + '-' + " +
			"  LTrim(SAPSERVERSCONFIGURATION.Client) " +
			"  ) as SAPServer " +
			"  ,SAPSERVERSCONFIGURATION.SAPSERVERCONFIGID AS ID, SAPSERVERSCONFIGURATION.SERVERTYPEID, SAPSERVERSCONFIGURATION.SYSTEMID, SAPSERVERSCONFIGURATION.CLIENT " +
			"FROM SAPSERVERSCONFIGURATION " +
			"INNER JOIN SERVERTYPES " +
			"  ON SAPSERVERSCONFIGURATION.SERVERTYPEID = SERVERTYPES.SERVERTYPEID " +
			"WHERE SAPSERVERSCONFIGURATION.SITECONFIGID " +
			"  IN (" +
			"  SELECT SITECONFIGURATION.SITECONFIGID " +
			"  FROM SITECONFIGURATION " +
			"  WHERE SiteIdentifier = @pstrSiteId " +
			"  ) ";
            // The text holds a single SELECT, so the first table of the DataSet holds every row.
            DataSet dsInitializationValues = SqlHelper.ExecuteDataset(sConnectionString, CommandType.Text, strSQL, oSqlParams);

            // Output the result
            return dsInitializationValues.Tables[0];
        }
        /// <summary>
        /// Returns the same display column and keys as GetSapServerConfigurationListBySiteId. It
        /// adds the configuration's description and the columns of its linked details row. The
        /// details table is listed with a comma and tied in only by the final AND condition, so a
        /// configuration with no matching details row is left out of the result.
        /// </summary>
        public DataTable GetSapServerConfigurationListBySiteIdWithDetails(string pstrSiteId)
        {
            Logger.Debug("Parameters:  pstrSiteId: " + pstrSiteId);
            string sConnectionString = DBConnection.SQLDBConnection;
            SqlParameter[] oSqlParams = new SqlParameter[] { new SqlParameter("@pstrSiteId", pstrSiteId) };
            // Every column that Add reads from its DataRow, apart from ShuttleUserName, is
            // selected here; ID comes through its alias. DataColumnCollection matches names
            // regardless of case, so a row from this table supplies what GetSqlParametersForAdd
            // looks up, for example SYSTEMNUMBER for @SystemNumber.
            string strSQL = "SELECT " +
				" (" +
				"SERVERTYPES.Description + ': ' + " +
				"Upper(SAPSERVERSCONFIGURATION.SystemId) + '-' + " +
				"LTrim(SAPSERVERSCONFIGURATION.Client) " +
				") as SAPServer " +
				", SAPSERVERSCONFIGURATION.SAPSERVERCONFIGID AS ID, SAPSERVERSCONFIGURATION.DESCRIPTION " +
				", SAPSERVERSCONFIGURATION.SERVERTYPEID, SAPSERVERSCONFIGURATION.SYSTEMID, SAPSERVERSCONFIGURATION.CLIENT " +
				", SAPSERVERSCONFIGURATION.SAPSERVERCONFIGURATIONDETAILSID, SAPSERVERCONFIGURATIONDETAILS.SystemName " +
				", SAPSERVERCONFIGURATIONDETAILS.AppServerAddress " +
				", SAPSERVERCONFIGURATIONDETAILS.SYSTEMNUMBER " +
				", SAPSERVERCONFIGURATIONDETAILS.MsgServerGroup " +
				", SAPSERVERCONFIGURATIONDETAILS.MsgServerAddress " +
				", SAPSERVERCONFIGURATIONDETAILS.SNCPartnerName " +
				", SAPSERVERCONFIGURATIONDETAILS.EPUrl " +
				", SAPSERVERCONFIGURATIONDETAILS.SNCMode " +
				", SAPSERVERCONFIGURATIONDETAILS.RouterString " +
				", SAPSERVERCONFIGURATIONDETAILS.LogonType " +
				", SAPSERVERCONFIGURATIONDETAILS.SNCLib " +
				", SAPSERVERCONFIGURATIONDETAILS.SNCMyName " +
				", SAPSERVERCONFIGURATIONDETAILS.SNCQop " +
				", SAPSERVERCONFIGURATIONDETAILS.EPLogonUsing " +
				" FROM SAPSERVERCONFIGURATIONDETAILS, SAPSERVERSCONFIGURATION " +
				" 	INNER JOIN SERVERTYPES " +
				" 	  ON SAPSERVERSCONFIGURATION.SERVERTYPEID = SERVERTYPES.SERVERTYPEID " +
				"   WHERE SAPSERVERSCONFIGURATION.SITECONFIGID " +
				" 	  IN " +
				"	  (" +
				" 	  	SELECT SITECONFIGURATION.SITECONFIGID " +
				" 	  	FROM SITECONFIGURATION " +
				" 	  	WHERE SiteIdentifier = @pstrSiteId " +
				"	  ) " +
				" AND SAPSERVERSCONFIGURATION.SAPSERVERCONFIGURATIONDETAILSID = SAPSERVERCONFIGURATIONDETAILS.SAPSERVERCONFIGURATIONDETAILSID";

            // The site ID is bound as a parameter and never spliced into the text. The first table
            // holds the single SELECT's rows.
            DataSet dsInitializationValues = SqlHelper.ExecuteDataset(sConnectionString, CommandType.Text, strSQL, oSqlParams);

            // Output the result
            return dsInitializationValues.Tables[0];
        }
        /// <summary>
        /// Returns the SAP Server name by passing SAP Server Config Id
        /// </summary>
        /// <param name="pintSapServerConfigId">SAP Server Configuration ID</param>
        /// <returns>Display name of the SAP Server</returns>
        public string GetSapServerConfigurationBySapServerConfigIdId(int pintSapServerConfigId)
        {
            Logger.Debug("Parameters:  pintSapServerConfigId: " + pintSapServerConfigId);

           string strSapServerName;

            string sConnectionString = DBConnection.SQLDBConnection;
            SqlParameter[] oSqlParams = new SqlParameter[] { new SqlParameter("@pintSapServerConfigId", pintSapServerConfigId) };
            // ExecuteScalar takes only the first column of the first row. The ID selected beside
            // SAPServer is therefore not returned, and the result is the display string alone, for
            // example "Production: ABC-100".
            strSapServerName = "SELECT (" +
            "  SERVERTYPES.Description + ': ' + " +
            "  Upper(SAPSERVERSCONFIGURATION.SystemId) + '-' + " +
            "  LTrim(SAPSERVERSCONFIGURATION.Client) " +
            "  ) as SAPServer " +
          ",SAPSERVERSCONFIGURATION.SAPSERVERCONFIGID AS ID " +
            "FROM SAPSERVERSCONFIGURATION " +
            "INNER JOIN SERVERTYPES " +
            "  ON SAPSERVERSCONFIGURATION.SERVERTYPEID = SERVERTYPES.SERVERTYPEID " +
            "WHERE SAPSERVERSCONFIGURATION.SAPSERVERCONFIGID = @pintSapServerConfigId";
            // Convert.ToString turns the null scalar returned for a missing row into an empty
            // string. An unknown ID therefore gives an empty name, not null.
            string strServerName = Convert.ToString(SqlHelper.ExecuteScalar(sConnectionString, CommandType.Text, strSapServerName, oSqlParams));

            return strServerName;
        }
        /// <summary>
        /// Returns the SAP Server Configurations by passing SAP Server Config Id
        /// </summary>
        /// <param name="pintSapServerConfigId">SAP Server Configuration ID</param>
        /// <returns>DataTable containing SAP Server Configuration Details</returns>
        public DataTable GetSapServerConfigurationBySapServerConfigIdIdWithDetails(int pintSapServerConfigId)
        {
            Logger.Debug("Parameters:  pintSapServerConfigId: " + pintSapServerConfigId);
            string sConnectionString = DBConnection.SQLDBConnection;
            SqlParameter[] oSqlParams = new SqlParameter[] { new SqlParameter("@pintSapServerConfigId", pintSapServerConfigId) };
            // All joins are written as WHERE conditions on the comma-listed tables. If the
            // configuration has no details row, or its server type ID matches no SERVERTYPES row,
            // the table comes back empty. Its columns cover those Add reads from a DataRow, apart
            // from ShuttleUserName.
            string strSQL = "SELECT " +
							" (" +
							"SERVERTYPES.Description + ': ' + " +
							"Upper(SAPSERVERSCONFIGURATION.SystemId) + '-' + " +
							"LTrim(SAPSERVERSCONFIGURATION.Client) " +
							") as SAPServer " +
							", SAPSERVERSCONFIGURATION.SAPSERVERCONFIGID AS ID, SAPSERVERSCONFIGURATION.SERVERTYPEID " +
							", SAPSERVERSCONFIGURATION.SYSTEMID, SAPSERVERSCONFIGURATION.CLIENT, SAPSERVERSCONFIGURATION.DESCRIPTION, SAPSERVERSCONFIGURATION.SAPSERVERCONFIGURATIONDETAILSID, SAPSERVERCONFIGURATIONDETAILS.SystemName " +
							", SAPSERVERCONFIGURATIONDETAILS.AppServerAddress " +
							", SAPSERVERCONFIGURATIONDETAILS.SYSTEMNUMBER " +
							", SAPSERVERCONFIGURATIONDETAILS.MsgServerGroup " +
							", SAPSERVERCONFIGURATIONDETAILS.MsgServerAddress " +
							", SAPSERVERCONFIGURATIONDETAILS.SNCPartnerName " +
							", SAPSERVERCONFIGURATIONDETAILS.EPUrl " +
							", SAPSERVERCONFIGURATIONDETAILS.SNCMode " +
							", SAPSERVERCONFIGURATIONDETAILS.RouterString " +
							", SAPSERVERCONFIGURATIONDETAILS.LogonType " +
							", SAPSERVERCONFIGURATIONDETAILS.SNCLib " +
							", SAPSERVERCONFIGURATIONDETAILS.SNCMyName " +
							", SAPSERVERCONFIGURATIONDETAILS.SNCQop " +
							", SAPSERVERCONFIGURATIONDETAILS.EPLogonUsing " +
							" FROM SAPSERVERCONFIGURATIONDETAILS, SAPSERVERSCONFIGURATION, SERVERTYPES " +
							" WHERE SAPSERVERSCONFIGURATION.SAPSERVERCONFIGID = @pintSapServerConfigId " +
							" AND SAPSERVERSCONFIGURATION.SAPSERVERCONFIGURATIONDETAILSID = SAPSERVERCONFIGURATIONDETAILS.SAPSERVERCONFIGURATIONDETAILSID AND SAPSERVERSCONFIGURATION.SERVERTYPEID = SERVERTYPES.SERVERTYPEID";
            // The single SELECT's rows are in the first table. Callers usually expect at most one
            // row for one configuration ID.
            DataSet dsInitializationValues = SqlHelper.ExecuteDataset(sConnectionString, CommandType.Text, strSQL, oSqlParams);

            // Output the result 
            return dsInitializationValues.Tables[0];
        }

        #endregion

        /// <summary>
        /// Add a new SAPServerConfigurations
        /// </summary>
        public bool Add(int pintSiteConfigID, DataRow pdrowServerDetails)
        {
            // Passes 23 parameters to the AddSAPServer stored procedure and returns its
            // @ReturnValue output as a flag. Only the output is read back by position, from index
            // 21, so that index must stay in step with the array.
            Logger.Debug("Entering...");

            // Get the Connection String
            string connectionString = DBConnection.SQLDBConnection;

            // The array length must equal the highest filled index plus one (22 + 1). A new
            // parameter needs both a larger array and a free index.
            SqlParameter[] oSqlParams = new SqlParameter[23];
            // Each call looks up the DataRow column named by the parameter without its @. A
            // missing column leaves the default: -1 for int parameters and an empty string for
            // string ones. A row with no ID column, for example, sends @ID = -1.
            oSqlParams[0] = GetSqlParametersForAdd(pdrowServerDetails, "@ID", typeof(int));
            oSqlParams[1] = GetSqlParametersForAdd(pdrowServerDetails, "@SAPServerConfigurationDetailsID", typeof(int));
            oSqlParams[2] = GetSqlParametersForAdd(pdrowServerDetails, "@SystemName", typeof(string));
            oSqlParams[3] = GetSqlParametersForAdd(pdrowServerDetails, "@AppServerAddress", typeof(string));
            oSqlParams[4] = GetSqlParametersForAdd(pdrowServerDetails, "@SystemNumber", typeof(string));
            oSqlParams[5] = GetSqlParametersForAdd(pdrowServerDetails, "@MsgServerGroup", typeof(string));
            oSqlParams[6] = GetSqlParametersForAdd(pdrowServerDetails, "@MsgServerAddress", typeof(string));
            oSqlParams[7] = GetSqlParametersForAdd(pdrowServerDetails, "@SNCPartnerName", typeof(string));
            oSqlParams[8] = GetSqlParametersForAdd(pdrowServerDetails, "@EPUrl", typeof(string));
            oSqlParams[9] = GetSqlParametersForAdd(pdrowServerDetails, "@SNCMode", typeof(string));
            oSqlParams[10] = GetSqlParametersForAdd(pdrowServerDetails, "@RouterString", typeof(string));
            // The site-config ID comes from the method argument, not from the row, so the row does
            // not need a SiteConfigId column.
            oSqlParams[11] = new SqlParameter("@SiteConfigId", pintSiteConfigID);
            oSqlParams[12] = GetSqlParametersForAdd(pdrowServerDetails, "@ServerTypeId", typeof(int));
            oSqlParams[13] = GetSqlParametersForAdd(pdrowServerDetails, "@SystemId", typeof(string));
            oSqlParams[14] = GetSqlParametersForAdd(pdrowServerDetails, "@Client", typeof(string));
            oSqlParams[15] = GetSqlParametersForAdd(pdrowServerDetails, "@Description", typeof(string));
            oSqlParams[16] = GetSqlParametersForAdd(pdrowServerDetails, "@LogonType", typeof(string));
            oSqlParams[17] = GetSqlParametersForAdd(pdrowServerDetails, "@SNCLib", typeof(string));
            oSqlParams[18] = GetSqlParametersForAdd(pdrowServerDetails, "@SNCMyName", typeof(string));
            oSqlParams[19] = GetSqlParametersForAdd(pdrowServerDetails, "@SNCQop", typeof(string));
            oSqlParams[20] = GetSqlParametersForAdd(pdrowServerDetails, "@EPLogonUsing", typeof(string));
            // Declared as a BigInt output parameter, so the stored procedure fills it during
            // ExecuteNonQuery and it is read only after that call returns.
            oSqlParams[21] = new SqlParameter("@ReturnValue", SqlDbType.BigInt);
            oSqlParams[21].Direction = ParameterDirection.Output;
            // ShuttleUserName is not among the columns the WithDetails queries select, so the
            // caller must add it to the row or the parameter goes as an empty string.
            oSqlParams[22] = GetSqlParametersForAdd(pdrowServerDetails, "@ShuttleUserName", typeof(string));

            string strSQLConnection = DBConnection.SQLDBConnection;
            string strStoredProcName = "AddSAPServer";
            SqlHelper.ExecuteNonQuery(strSQLConnection, CommandType.StoredProcedure, strStoredProcName, oSqlParams);


            // Convert.ToBoolean maps any nonzero output to true and zero to false. An output of 1
            // gives true, and 0 gives false.
            bool blnReturn = Convert.ToBoolean(oSqlParams[21].Value);

            Logger.Debug("Exiting...");

            return blnReturn;
        }

        /// <summary>
        /// Check whether the specified configraution already exists
        /// </summary>
        public bool ConfigExists(int pintSiteConfigID, string pstrSystemId, string pstrClient, int pintServerTypeId)
        {
            // Counts configurations of the given site config that share the system ID and client,
            // and returns true when the count is above zero. For example, with a stored row (site
            // 5, ABC, 100), the call (5, "ABC", "100", …) counts 1 and returns true.
            Logger.Debug("Parameters:  pintSiteConfigID: " + pintSiteConfigID + ",pintServerTypeId: " + pintServerTypeId + ",pstrSystemId: " + pstrSystemId + ",pstrClient: " + pstrClient);

            // Create Prarams
            SqlParameter[] oSqlParams = new SqlParameter[3];
            oSqlParams[0] = new SqlParameter("@pintSiteConfigID", pintSiteConfigID);
            oSqlParams[1] = new SqlParameter("@pstrSystemId", pstrSystemId);
            oSqlParams[2] = new SqlParameter("@pstrClient", pstrClient);

            string strSQLConnection = DBConnection.SQLDBConnection;
            string strSQL = "SELECT COUNT(SAPSERVERCONFIGID) " +
                "FROM SAPSERVERSCONFIGURATION " +
                " WHERE SYSTEMID = @pstrSystemId " +
                "AND CLIENT = @pstrClient " +
                "AND SITECONFIGID = @pintSiteConfigID";
            bool blnReturn = false;
            // COUNT always returns exactly one row, so the scalar is never null here and
            // Convert.ToInt32 gets a number.
            int intSAPServerCount = Convert.ToInt32(SqlHelper.ExecuteScalar(strSQLConnection, CommandType.Text, strSQL, oSqlParams));

            // Set the value if exists
            if (intSAPServerCount > 0)
                blnReturn = true;

            return blnReturn;
        }

        /// <summary>
        /// Check whether the specified configraution already exists
        /// </summary>
        public bool ConfigExists(int pintSiteConfigID, string pstrSystemId, string pstrClient, int pintServerTypeId, int pintSapServerConfigID)
        {
            // Does the same count as the overload above but skips the configuration with the given
            // ID, so a row being edited does not collide with itself. If the only stored row is ID
            // 7 with ABC/100, passing 7 counts 0 and returns false, while passing 8 counts 1 and
            // returns true.
            Logger.Debug("Parameters:  pintSiteConfigID: " + pintSiteConfigID + ",pstrSystemId: " + pstrSystemId + ",pstrClient: " + pstrClient + ",pintServerTypeId: " + pintServerTypeId + ",pintSapServerConfigID: " + pintSapServerConfigID);

            // Create Prarams
            string strSQLConnection = DBConnection.SQLDBConnection;
            SqlParameter[] oSqlParams = new SqlParameter[4];
            oSqlParams[0] = new SqlParameter("@pintSiteConfigID", pintSiteConfigID);
            oSqlParams[1] = new SqlParameter("@pstrSystemId", pstrSystemId);
            oSqlParams[2] = new SqlParameter("@pstrClient", pstrClient);
            oSqlParams[3] = new SqlParameter("@pintSapServerConfigID", pintSapServerConfigID);

            // The <> condition is what removes the row being edited from the count. The other
            // three conditions match the first overload.
            string strSQL = "SELECT COUNT(SAPSERVERCONFIGID) " +
                "FROM SAPSERVERSCONFIGURATION " +
                " WHERE SYSTEMID = @pstrSystemId " +

                "AND  CLIENT = @pstrClient " +
                "AND  SITECONFIGID = @pintSiteConfigID " +
                "AND  SAPSERVERCONFIGID <> @pintSapServerConfigID";
            bool blnReturn = false;
            int intSAPServerCount = Convert.ToInt32(SqlHelper.ExecuteScalar(strSQLConnection, CommandType.Text, strSQL, oSqlParams));

            // Set the value if exists
            if (intSAPServerCount > 0)
                blnReturn = true;

            return blnReturn;
        }

        /// <summary>
        /// Update the SAP server configuration
        /// </summary>
        public bool Update(int pintSiteConfigID, int pintSapServerConfigID, int pintServerTypeId, string pstrSystemId, string pstrClient, string pstrDescription)
        {
            // Returns false without writing anything when another configuration of the same site
            // already uses the system ID and client. Otherwise it updates the row and returns true
            // only if at least one row changed.
            Logger.Debug("Parameters:  pintSiteConfigID: " + pintSiteConfigID + ",pintSapServerConfigID: " + pintSapServerConfigID + ",pintServerTypeId: " + pintServerTypeId + ",pstrSystemId: " + pstrSystemId + ",pstrClient: " + pstrClient + ",pstrDescription: " + pstrDescription);
            bool blnReturn = false;
            // Uses the overload that excludes pintSapServerConfigID, so keeping the same system ID
            // and client on the edited row is allowed.
            bool blnSAPServerAvailable = ConfigExists(pintSiteConfigID, pstrSystemId, pstrClient, pintServerTypeId, pintSapServerConfigID);
            if (!blnSAPServerAvailable)
            {
                string strSQLConnection = DBConnection.SQLDBConnection;
                SqlParameter[] oSqlParams = new SqlParameter[5];
                oSqlParams[0] = new SqlParameter("@pintServerTypeId", pintServerTypeId);
                oSqlParams[1] = new SqlParameter("@pstrSystemId", pstrSystemId);
                oSqlParams[2] = new SqlParameter("@pstrClient", pstrClient);
                oSqlParams[3] = new SqlParameter("@pstrDescription", pstrDescription);
                oSqlParams[4] = new SqlParameter("@pintSapServerConfigID", pintSapServerConfigID);

                // Changes only the server type, system ID, client and description. The site link
                // and the details link stay as they were.
                string strSQL = " UPDATE SAPSERVERSCONFIGURATION " +
                    "  SET  SERVERTYPEID = @pintServerTypeId," +
                    "  SYSTEMID = @pstrSystemId, CLIENT = @pstrClient, " +
                    " DESCRIPTION = @pstrDescription " +
                    "WHERE SAPSERVERCONFIGID = @pintSapServerConfigID";
                // ExecuteNonQuery returns the affected-row count. An ID that matches no row gives
                // 0, and Update returns false.
                int intSAPServerID = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strSQLConnection, CommandType.Text, strSQL, oSqlParams));
                if (intSAPServerID > 0)
                {
                    blnReturn = true;
                }
            }
            return blnReturn;
        }
        /// <summary>
        /// Delete the SAP configuration
        /// </summary>
        public bool Delete(int pintSapServerConfigID, string pstrShuttleUserName)
        {
            // Passes the configuration ID and a user name to the DeleteSAPServer stored procedure.
            // Delete returns true only when the reported affected-row count is positive.
            Logger.Debug("Parameters:  pintSapServerConfigID: " + pintSapServerConfigID);

            bool blnReturn = false;
            string strSQLConnection = DBConnection.SQLDBConnection;
            SqlParameter[] oSqlParams = new SqlParameter[2]; ;
            oSqlParams[0] = new SqlParameter("@sapserverconfigid", pintSapServerConfigID);
            oSqlParams[1] = new SqlParameter("@ShuttleUserName", pstrShuttleUserName);

            string strSQLConnection1 = DBConnection.SQLDBConnection;
            string strStoredProcName = "DeleteSAPServer";
            // The count is whatever ADO.NET reports for the stored procedure's statements. The
            // true/false result therefore depends on how DeleteSAPServer reports its rows.
            int intRecordsAffected = SqlHelper.ExecuteNonQuery(strSQLConnection1, CommandType.StoredProcedure, strStoredProcName, oSqlParams);

            if (intRecordsAffected > 0)
            {
                blnReturn = true;
            }
            return blnReturn;
        }
        #region Other Methods

        /// <summary>
        /// Lists the configurations of one site config, with the server type description renamed
        /// TYPE. The type condition in WHERE drops any configuration whose server type ID matches
        /// no SERVERTYPES row.
        /// </summary>
        public DataTable GetSapServerConfigurationsBySiteConfigID(int pintSiteConfigID)
        {
            Logger.Debug("Parameters:  pintSiteConfigID: " + pintSiteConfigID);

            string strSQLConnection = DBConnection.SQLDBConnection;
            SqlParameter[] oSqlParams = new SqlParameter[1]; ;
            oSqlParams[0] = new SqlParameter("@pintSiteConfigID", pintSiteConfigID);
            // The configuration's own description is aliased to DESCRIPTION. The server type's
            // DESCRIPTION appears only as TYPE.
            string strSQL = "SELECT SAPSERVERCONFIGID, SERVERTYPES.DESCRIPTION AS TYPE,SYSTEMID,CLIENT, " +
                        " SAPSERVERSCONFIGURATION.DESCRIPTION AS DESCRIPTION  FROM SAPSERVERSCONFIGURATION, SERVERTYPES  " +
                        " WHERE SAPSERVERSCONFIGURATION.SERVERTYPEID = SERVERTYPES.SERVERTYPEID  AND SAPSERVERSCONFIGURATION.SITECONFIGID = @pintSiteConfigID";
            DataSet dsInitializationValues = SqlHelper.ExecuteDataset(strSQLConnection, CommandType.Text, strSQL, oSqlParams);

            // Output the result
            return dsInitializationValues.Tables[0];
        }
        /// <summary>
        /// Returns the editable fields of one configuration straight from its table, with no joins.
        /// An unknown ID gives an empty table.
        /// </summary>
        public DataTable FillSapServerConfigurationsByServerConfigID(int pintServerConfigID)
        {
            Logger.Debug("Parameters:  pintServerConfigID: " + pintServerConfigID);

            string strSQLConnection = DBConnection.SQLDBConnection;
            SqlParameter[] oSqlParams = new SqlParameter[1];
            oSqlParams[0] = new SqlParameter("@pintServerConfigID", pintServerConfigID);
            string strSQL = "SELECT SYSTEMID, SERVERTYPEID, DESCRIPTION, CLIENT FROM SAPSERVERSCONFIGURATION " +
                " WHERE SAPSERVERCONFIGID = @pintServerConfigID";
            DataSet dsInitializationValues = SqlHelper.ExecuteDataset(strSQLConnection, CommandType.Text, strSQL, oSqlParams);

            // Output the result
            return dsInitializationValues.Tables[0];
        }

        /// <summary>
        /// Resolves the site URL to a site-config ID. It then counts configurations with the given
        /// system ID and client whose server type is Production or NonProduction. The list holds
        /// just true when one is found, or false followed by "Server Not Found" otherwise, so index
        /// 1 exists only when index 0 is false.
        /// </summary>
        public System.Collections.ArrayList CheckServerType(string pstrSiteUrl, int pintAction, string pstrSystemId, string pstrClient)
        {
            Logger.Debug("Parameters:  pstrSiteUrl: " + pstrSiteUrl + ",Action: " + pintAction + ",pstrSystemId: " + pstrSystemId + ",pstrClient: " + pstrClient);
            string strSQLConnection = DBConnection.SQLDBConnection;
            string strSQL = string.Empty;

            //Get the site config id using the site url
            string strSiteID = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);
            SiteConfiguration objSiteConfig = new SiteConfiguration();
            int intSiteConfigID = objSiteConfig.GetSiteConfigIDBySiteID(strSiteID);


            SqlParameter[] oSqlParams = new SqlParameter[5];
            oSqlParams[0] = new SqlParameter("@pstrSystemId", pstrSystemId);
            oSqlParams[1] = new SqlParameter("@intSiteConfigId", intSiteConfigID);
            oSqlParams[2] = new SqlParameter("@pstrClient", pstrClient);
            // Each enum value is converted to its integer and then to text. SQL Server compares
            // that text against SERVERTYPEID in the IN list.
            oSqlParams[3] = new SqlParameter("@productionServer", Convert.ToInt32(EnuSapServerType.Production).ToString());
            oSqlParams[4] = new SqlParameter("@nonProductionServer", Convert.ToInt32(EnuSapServerType.NonProduction).ToString());

            System.Collections.ArrayList oRetArray = new System.Collections.ArrayList();


            // Action 1 (create) and action 2 (edit) build the same query text.
            if (pintAction == 1)
            {
                //Create new
                strSQL = "SELECT COUNT(SAPSERVERCONFIGID) " +
                            "FROM SAPSERVERSCONFIGURATION " +
                             " WHERE SYSTEMID = @pstrSystemId " +
                             "AND  SiteConfigId = @intSiteConfigId " +
                             "AND  CLIENT = @pstrClient " +
                             "AND  SERVERTYPEID in (@productionServer, @nonProductionServer)";
            }
            else if (pintAction == 2)
            {
                //Edit
                strSQL = "SELECT COUNT(SAPSERVERCONFIGID) " +
                            "FROM SAPSERVERSCONFIGURATION " +
                             " WHERE SYSTEMID = @pstrSystemId " +
                               "AND  SiteConfigId = @intSiteConfigId " +
                             "AND  CLIENT = @pstrClient " +
                             "AND  SERVERTYPEID in (@productionServer, @nonProductionServer)";

            }

            bool blnReturn = false;
            int intSAPServerCount = Convert.ToInt32(SqlHelper.ExecuteScalar(strSQLConnection, CommandType.Text, strSQL, oSqlParams));

            // A positive count adds only true. A zero count adds false and then the message,
            // giving a two-element list.
            if (intSAPServerCount > 0)
            {
                blnReturn = true;
                oRetArray.Add(blnReturn);
            }
            else
            {
                oRetArray.Add(blnReturn);
                oRetArray.Add("Server Not Found");
            }


            return oRetArray;
        }



        /// <summary>
        /// Same site resolution and filter as the other CheckServerType, but it matches exactly one
        /// server type and returns a plain bool instead of a list.
        /// </summary>
        public bool CheckServerType(string pstrSiteUrl, EnuSapServerType penuSapServerType, string pstrSystemId, string pstrClient)
        {
            Logger.Debug("Parameters:  pstrSiteUrl: " + pstrSiteUrl + ",penuSapServerType: " + penuSapServerType.ToString() + ",pstrSystemId: " + pstrSystemId + ",pstrClient: " + pstrClient);

            string strSQLConnection = DBConnection.SQLDBConnection;

            //Get the site config id using the site url
            string strSiteID = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);
            SiteConfiguration objSiteConfig = new SiteConfiguration();
            int intSiteConfigID = objSiteConfig.GetSiteConfigIDBySiteID(strSiteID);

            System.Collections.ArrayList oRetArray = new System.Collections.ArrayList();

            SqlParameter[] oSqlParams = new SqlParameter[4];
            oSqlParams[0] = new SqlParameter("@pstrSystemId", pstrSystemId);
            oSqlParams[1] = new SqlParameter("@intSiteConfigId", intSiteConfigID);
            oSqlParams[2] = new SqlParameter("@pstrClient", pstrClient);
            // The enum is passed as the text of its integer value, the same way as the Production
            // and NonProduction parameters in the other overload.
            oSqlParams[3] = new SqlParameter("@serverType", Convert.ToInt32(penuSapServerType).ToString());

            string strSQL = "SELECT COUNT(SAPSERVERCONFIGID) " +
                        "FROM SAPSERVERSCONFIGURATION " +
                         " WHERE SYSTEMID = @pstrSystemId " +
                         "AND  SiteConfigId = @intSiteConfigId " +
                         "AND  CLIENT = @pstrClient " +
                         "AND  SERVERTYPEID = @serverType ";

            bool blnReturn = false;
            int intSAPServerCount = Convert.ToInt32(SqlHelper.ExecuteScalar(strSQLConnection, CommandType.Text, strSQL, oSqlParams));

            if (intSAPServerCount > 0)
            {
                blnReturn = true;
            }

            return blnReturn;
        }

        /// <summary>
        /// Reads QS_ISFMPRESENT from the first configuration that matches the site, system ID and
        /// client. When no row matches, ExecuteScalar returns null and Convert.ToBoolean(null)
        /// gives false.
        /// </summary>
        public bool CheckIfFMExists(string pstrSiteUrl, string pstrSystemId, string pstrClient)
        {
            Logger.Debug("Parameters:  pstrSiteUrl: " + pstrSiteUrl + ",pstrSystemId: " + pstrSystemId + ",pstrClient: " + pstrClient);

            string strSQLConnection = DBConnection.SQLDBConnection;

            //Get the site config id using the site url
            string strSiteID = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);
            SiteConfiguration objSiteConfig = new SiteConfiguration();
            int intSiteConfigID = objSiteConfig.GetSiteConfigIDBySiteID(strSiteID);

            SqlParameter[] oSqlParams = new SqlParameter[3];
            oSqlParams[0] = new SqlParameter("@intSiteConfigId", intSiteConfigID);
            oSqlParams[1] = new SqlParameter("@pstrSystemId", pstrSystemId);
            oSqlParams[2] = new SqlParameter("@pstrClient", pstrClient);

            // The filter is the same site, system ID and client key used by ConfigExists and
            // GetSAPServerConfigID.
            string strSQL = "SELECT QS_ISFMPRESENT FROM SAPSERVERSCONFIGURATION " +
                 "WHERE SITECONFIGID = @intSiteConfigId " +
                 "AND  SYSTEMID = @pstrSystemId " +
                 "AND CLIENT = @pstrClient";

            bool blnFMExists = false;
            blnFMExists = Convert.ToBoolean(SqlHelper.ExecuteScalar(strSQLConnection, CommandType.Text, strSQL, oSqlParams));


            return blnFMExists;
        }


        /// <summary>
        /// Does the same check as the first ConfigExists overload, but takes a site URL and
        /// resolves it to a site-config ID first. It returns true when at least one configuration
        /// uses the system ID and client on that site.
        /// </summary>
        public bool ApplicationServerExistsForSite(string pstrSiteUrl, string pstrSystemId, string pstrClient)
        {
            Logger.Debug("Parameters:  pstrSiteUrl: " + pstrSiteUrl + ",pstrSystemId: " + pstrSystemId + ",pstrClient: " + pstrClient);
            string strSQLConnection = DBConnection.SQLDBConnection;
            //Get the site config id using the site url
            string strSiteID = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);
            SiteConfiguration objSiteConfig = new SiteConfiguration();
            int intSiteConfigID = objSiteConfig.GetSiteConfigIDBySiteID(strSiteID);

            SqlParameter[] oSqlParams = new SqlParameter[3];
            oSqlParams[0] = new SqlParameter("@intSiteConfigId", intSiteConfigID);
            oSqlParams[1] = new SqlParameter("@pstrSystemId", pstrSystemId);
            oSqlParams[2] = new SqlParameter("@pstrClient", pstrClient);


            string strSQL = "SELECT COUNT(SAPSERVERCONFIGID) " +
                 "FROM SAPSERVERSCONFIGURATION " +
                 " WHERE SYSTEMID = @pstrSystemId " +
                 "AND  CLIENT = @pstrClient " +
                 "AND  SITECONFIGID = @intSiteConfigId";

            bool blnReturn = false;
            int intSAPServerCount = Convert.ToInt32(SqlHelper.ExecuteScalar(strSQLConnection, CommandType.Text, strSQL, oSqlParams));

            if (intSAPServerCount > 0)
            {
                blnReturn = true;
            }

            return blnReturn;
        }

        /// <summary>
        /// Returns the ID of the first configuration matching the site, system ID and client. If
        /// nothing matches, the null scalar goes through Convert.ToInt32 and becomes 0.
        /// </summary>
        public int GetSAPServerConfigID(string pstrSiteUrl, string pstrSystemId, string pstrClient)
        {
            Logger.Debug("Parameters:  pstrSiteUrl: " + pstrSiteUrl + ",pstrSystemId: " + pstrSystemId + ",pstrClient: " + pstrClient);

            string strSQLConnection = DBConnection.SQLDBConnection;
            //Get the site config id using the site url
            string strSiteID = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);
            SiteConfiguration objSiteConfig = new SiteConfiguration();
            int intSiteConfigID = objSiteConfig.GetSiteConfigIDBySiteID(strSiteID);

            SqlParameter[] oSqlParams = new SqlParameter[3];
            oSqlParams[0] = new SqlParameter("@intSiteConfigId", intSiteConfigID);
            oSqlParams[1] = new SqlParameter("@pstrSystemId", pstrSystemId);
            oSqlParams[2] = new SqlParameter("@pstrClient", pstrClient);

            string strSQL = "SELECT SAPSERVERCONFIGID " +
                 "FROM SAPSERVERSCONFIGURATION " +
                 " WHERE SYSTEMID = @pstrSystemId " +
                 "AND  CLIENT = @pstrClient " +
                 "AND  SITECONFIGID = @intSiteConfigId";

            // ExecuteScalar reads only the first row's ID, so one value is returned even when
            // several rows match.
            int intSAPServerConfigID = Convert.ToInt32(SqlHelper.ExecuteScalar(strSQLConnection, CommandType.Text, strSQL, oSqlParams));

            return intSAPServerConfigID;
        }
        #endregion
        #endregion

        #region Helpers
        /// <summary>
        /// Get the SQL Parameter 
        /// </summary>
        private SqlParameter GetSqlParametersForAdd(DataRow pdrow, string pstrParameterName, System.Type pobjType)
        {
            // Builds one input parameter for Add from a DataRow. It starts from a default (-1 for
            // int, an empty string for any other type), then takes the cell's value as text when
            // the row's table has a column named after the parameter.
            SqlParameter oSqlParams = null;
            if (pobjType.Equals(typeof(int)))
            {
                oSqlParams = new SqlParameter(pstrParameterName, -1);
            }
            else
            {
                oSqlParams = new SqlParameter(pstrParameterName, string.Empty);
            }

            // Removes the leading @ to get the column name: "@SystemName" looks up column
            // "SystemName". A name without @ is used as given.
            if (pstrParameterName.StartsWith("@"))
                pstrParameterName = pstrParameterName.Substring(1);

            // Only set the value if the column is part of the DataRow.  
            if (pdrow.Table.Columns.Contains(pstrParameterName))
            {
                if (pdrow[pstrParameterName] != null)
                {
                    // The value is always sent as text. An int cell of 42 goes as "42", and a
                    // database NULL arrives as DBNull and is sent as its text form.
                    oSqlParams.Value = pdrow[pstrParameterName].ToString();
                }
            }
            return oSqlParams;
        }

        #endregion

    }
}
