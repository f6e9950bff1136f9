/*
 * SAP logon credentials are stored per site configuration, shuttle user, SAP server and client,
 * and read back as encrypted connection strings. Both SaveCredentials overloads reduce their input
 * to a user name, password and language: one takes these directly with a server config id, the
 * other parses them from an encrypted ALF string. Both then hand off to SetSAPCredentials, which
 * resolves ids, checks the server, encrypts the password and writes the row. The read methods
 * decrypt stored passwords and merge them with server settings in GetConnParams into a one-row
 * table shaped by GetConnParamTable, which ALFManager turns into an encrypted string. The first
 * SaveCredentials and GetParsedALF throw on failure, while the other public methods log errors and
 * return a default.
 */
using System;
using System.Data;

using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.ALFManagement;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using EncryptionDecryption = Talberen.UtilityFunctions.EncryptionDecryption;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    /// <summary>
    /// Holds no fields, so each call creates its own data access objects and calls on one instance
    /// do not affect each other.
    /// </summary>
    public class SAPCredentialsManager
    {
        /// <summary>
        /// Saves the SAP credentials.
        /// </summary>
        /// <param name="pstrUserName">User name of the SAP user.</param>
        /// <param name="pstrPassword">Password of the SAP user.</param>
        /// <param name="pstrLanguage">Language of the SAP user.</param>
        /// <param name="pintSapServerConfigId">SAP Server Config Id.</param>
        /// <param name="pstrSiteURL">Site URL of the SharePoint site.</param>
        /// <param name="pstrShuttleUserName">Shuttle User name.</param>
        /// <returns>True, if sucessful; otherwise false.</returns>
        public bool SaveCredentials(string pstrUserName, string pstrPassword, string pstrLanguage, int pintSapServerConfigId, string pstrSiteURL, string pstrShuttleUserName)
        {
            // The password is the one argument left out of this debug line.
            Logger.Debug(pstrUserName + ", " + pstrLanguage + ", " + pintSapServerConfigId + ", " + pstrSiteURL + ", " + pstrShuttleUserName);

            bool blnRetVal = false;

            SapServersConfiguration objSAPServer = new SapServersConfiguration();

            DataTable dtbl = objSAPServer.GetSapServerConfigurationBySapServerConfigIdIdWithDetails(pintSapServerConfigId);

            // Only the first configuration row is used. When the id matches nothing, a localized
            // exception is thrown instead of returning false, so callers of this overload must
            // catch it.
            if (dtbl.Rows.Count > 0)
            {
                // SystemName serves as the server ID and Client as the client. SetSAPCredentials
                // uses them with the site URL to look the same server up again.
                string strServerID = dtbl.Rows[0]["SystemName"].ToString();
                string strClient = dtbl.Rows[0]["Client"].ToString();

                // Returns false when the server is not found for the site, its configuration is
                // incomplete, or the site or user id could not be resolved.
                blnRetVal = SetSAPCredentials(pstrSiteURL, pstrShuttleUserName, strServerID, strClient, pstrUserName, pstrPassword, pstrLanguage);
            }
            else
            {
                string strErrorMessage = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName,
                                            () => Talberen_Common.SAPCredentialsManager_IDM_AppServerInfoNotFound);

                throw new Exception(strErrorMessage);
            }

            Logger.Debug("Exiting...");
            return blnRetVal;
        }

        /// <summary>
        /// Saves the SAP credentials.
        /// </summary>
        /// <param name="pstrSiteUrl">URL of the SharePoint Site.</param>
        /// <param name="pstrUserName">User name of the user.</param>
        /// <param name="pstrServerID">Server ID of the SAP Application Server.</param>
        /// <param name="pstrClient">Client of the SAP Application Server.</param>
        /// <param name="pstrConnectionString">SAP Logon connection string.</param>
        /// <returns>True, if sucessful; otherwise false.</returns>
        public bool SaveCredentials(string pstrSiteUrl, string pstrUserName, string pstrServerID, string pstrClient, string pstrConnectionString)
        {
            Logger.Debug(pstrSiteUrl + ", " + pstrUserName + ", " + pstrServerID + ", " + pstrClient);

            bool blnRetVal = false;

            // Any failure is logged and swallowed, including an ALF string that yields no row or
            // an exception from the data layer, so this overload returns false rather than
            // throwing.
            try
            {
                Logger.Debug("Entering...");

                //Get the parsed encrypted string.
                DataRow dtrLine = GetParsedALF(pstrConnectionString);

                //Extract the required fields.
                string strSAPUserName = dtrLine["UserName"].ToString();
                // These column names come from GetConnParamTable, which GetParsedALF fills through
                // ALFManager. The password read here is plain text, and SetSAPCredentials encrypts
                // it.
                String strPassword = dtrLine["Password"].ToString();
                string strLanguage = dtrLine["Language"].ToString();

                blnRetVal = SetSAPCredentials(pstrSiteUrl, pstrUserName, pstrServerID, pstrClient, strSAPUserName, strPassword, strLanguage);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrMsg = ex.Message;
            }

            Logger.Debug("Exiting...");
            return blnRetVal;
        }

        /// <summary>
        /// Gets the SAP Credentials.
        /// </summary>
        /// <param name="pstrSiteUrl">URL of the SharePoint site.</param>
        /// <param name="pstrUserName">Shuttle user name.</param>
        /// <param name="pstrServerID">Server ID of the SAP server.</param>
        /// <param name="pstrClient">Client ID.</param>
        /// <returns>Encrypted String of all the SAP Credentials.</returns>
        public string GetSAPCredentials(string pstrSiteUrl, string pstrUserName, string pstrServerID, string pstrClient)
        {
            Logger.Debug(pstrSiteUrl + ", " + pstrUserName + ", " + pstrServerID + ", " + pstrClient);

            string strSiteId = string.Empty;

            SiteConfiguration objSiteConfig = null;
            SAPCredentials objSapCred = null;
            ShuttleUsers objShuttleUsers = null;

            DataSet dsRetSapCred = null;

            // -1 is the not-found value checked below for both the site config id and the user id.
            int intSiteConfigId = -1;
            int intUserId = -1;

            string strConnParamsString = string.Empty;

            try
            {
                Logger.Debug("Entering...");
                //Get the SiteID
                strSiteId = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);

                objSiteConfig = new SiteConfiguration();

                //Get Site Config ID
                intSiteConfigId = objSiteConfig.GetSiteConfigIDBySiteID(strSiteId);

                //Get the UserID for the given Username.
                objShuttleUsers = new ShuttleUsers();

                intUserId = objShuttleUsers.GetUserIdByUsername(pstrUserName);

                //Get the credentials for the Server and Client from the database.
                objSapCred = new SAPCredentials();

                // If either lookup gave -1, nothing is queried and the empty string is returned.
                if (intSiteConfigId != -1 && intUserId != -1)
                {
                    dsRetSapCred = objSapCred.GetSAPCredentials(intSiteConfigId, pstrServerID, pstrClient, intUserId);

                    // Only the first matching row is used. With no row, the result stays the empty
                    // string.
                    if (dsRetSapCred.Tables.Count > 0 && dsRetSapCred.Tables[0].Rows.Count > 0)
                    {
                        //Extract and decrypt the credentials.
                        string strUsername = dsRetSapCred.Tables[0].Rows[0]["USERNAME"].ToString();
                        string strPassword = dsRetSapCred.Tables[0].Rows[0]["PASSWORD"].ToString();
                        string strLanguage = dsRetSapCred.Tables[0].Rows[0]["LANGUAGE"].ToString();
                        // The id is converted from its string form. A DBNull becomes an empty
                        // string, which makes Convert.ToInt32 throw, and the catch below then
                        // yields an empty result.
                        int intSAPServerConfigId = Convert.ToInt32(dsRetSapCred.Tables[0].Rows[0]["SAPSERVERCONFIGID"].ToString());

                        // Passwords are stored encrypted only when non-empty (see
                        // SetSAPCredentials), so an empty one is passed through without
                        // decrypting.
                        if (!string.IsNullOrEmpty(strPassword))
                        {
                            strPassword = EncryptionDecryption.EncryptionHandler.DecryptString(strPassword);
                        }

                        // GetConnParams reads the server configuration again. Depending on
                        // EPLogonUsing, it may replace the user name and password with empty
                        // strings.
                        DataTable dtblConnParams = GetConnParams(strUsername, strPassword, strLanguage, intSAPServerConfigId);

                        ALFManager objALF = new ALFManager();

                        strConnParamsString = objALF.GetEncryptedSaveStringV8(dtblConnParams);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every error ends in the empty string. Callers cannot tell a failure apart from
                // missing credentials.
                Logger.Error("Error occured: ", ex);
                string strErrMsg = ex.Message;
            }

            Logger.Debug("Exiting...");
            return strConnParamsString;
        }

        /// <summary>
        /// Gets all the credentials for the given user.
        /// </summary>
        /// <param name="pstrSiteUrl">URL of the SharePoint site.</param>
        /// <param name="pstrUserName">Shuttle user name.</param>
        /// <returns>Credentials of the user.</returns>
        public DataTable GetUserSapCredentials(string pstrSiteUrl, string pstrUserName)
        {
            SAPCredentials objSAPCred = null;
            ShuttleUsers objShuttleUsers = null;
           
            DataTable dtblCred = null;
            SiteConfiguration objSiteConfig = null;

            try
            {
                Logger.Debug("Entering...");

                objShuttleUsers = new ShuttleUsers();

                int intUserId = objShuttleUsers.GetUserIdByUsername(pstrUserName);

                objSiteConfig = new SiteConfiguration();

                int intSiteConfigId = objSiteConfig.GetSiteConfigIDBySiteUrl(pstrSiteUrl);

                objSAPCred = new SAPCredentials();

                dtblCred = objSAPCred.GetDetailsForUser(intSiteConfigId, intUserId);

                // Each row gets its own encrypted logon string in this added column. Rows whose
                // conversion fails keep DBNull there.
                dtblCred.Columns.Add("CONNECTIONSTRING", typeof(string));

                string strSAPUsername = string.Empty;
                string strPassword = string.Empty;
                string strLanguage = string.Empty;
                int intSAPServerConfigId = -1;
                string strLogonStringEncrypted = string.Empty;

                DataTable dtblConnParams = null;

                ALFManager objALF = new ALFManager();

                foreach (DataRow dtrLine in dtblCred.Rows)
                {
                    // The try is per row, so one row with an incomplete server configuration or a
                    // failing decrypt is logged and skipped. The loop still processes the
                    // remaining rows.
                    try
                    {
                        //Extract and decrypt the credentials.
                        strSAPUsername = dtrLine["SAPUSERNAME"].ToString();
                        strPassword = dtrLine["PASSWORD"].ToString();
                        strLanguage = dtrLine["LANGUAGE"].ToString();
                        intSAPServerConfigId = Convert.ToInt32(dtrLine["SAPSERVERCONFIGID"].ToString());

                        if (!string.IsNullOrEmpty(strPassword))
                        {
                            // Same rule as in GetSAPCredentials: only non-empty stored passwords
                            // are decrypted.
                            strPassword = EncryptionDecryption.EncryptionHandler.DecryptString(strPassword);
                        }

                        dtblConnParams = GetConnParams(strSAPUsername, strPassword, strLanguage, intSAPServerConfigId);

                        strLogonStringEncrypted = objALF.GetEncryptedSaveStringV8(dtblConnParams);
                        
                        //Add it to the data table.
                        dtrLine["CONNECTIONSTRING"] = strLogonStringEncrypted;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error: ", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // If the failure happens before GetDetailsForUser returns, null is returned. If it
                // happens later, the table is returned with whatever connection strings were
                // filled so far.
                Logger.Error("Error occured: ", ex);
                string strRetValue = ex.Message;
            }

            Logger.Debug("Exiting...");

            return dtblCred;
        }

        /// <summary>
        /// Gets the connection parameters as a datarow.
        /// </summary>
        /// <param name="pstrALF">The encrypted ALF string.</param>
        /// <returns>DataRow containing all the connection parameters.</returns>
        public DataRow GetParsedALF(string pstrALF)
        {
            Logger.Debug("Entering...");

            DataRow dtrRetRow = null;

            // An empty table with the expected columns is built first so that ALFManager can add
            // the parsed values into it.
            DataTable dtblConnParams = GetConnParamTable();

            ALFManager objALF = new ALFManager();

            objALF.GetLogonFieldsFromALFString(pstrALF, dtblConnParams);

            // Only the first parsed row is returned. No rows is treated as a decryption failure
            // and raises an exception with a fixed message that is not localized.
            if (dtblConnParams.Rows.Count > 0)
            {
                dtrRetRow = dtblConnParams.Rows[0];
            }
            else
            {
                throw new Exception("An error has occurred while decrypting the stored credentials.");
            }

            Logger.Debug("Exiting...");

            return dtrRetRow;
        }

        #region Private Methods
        /// <summary>
        /// Sets the SAP credentials of the user.
        /// </summary>
        /// <param name="pstrSiteUrl">URL of the SharePoint site.</param>
        /// <param name="pstrShuttleUserName">Shuttle user name.</param>
        /// <param name="pstrServerID">Server ID of the SAP application server.</param>
        /// <param name="pstrClient">Client of the SAP application server.</param>
        /// <param name="pstrUserName">SAP User name.</param>
        /// <param name="pstrPassword">Password of the SAP user.</param>
        /// <param name="pstrLanguage">Language of the SAP user.</param>
        /// <returns>True if sucessful; otherwise false.</returns>
        private bool SetSAPCredentials(string pstrSiteUrl, string pstrShuttleUserName, string pstrServerID, string pstrClient,
                                        string pstrUserName, string pstrPassword, string pstrLanguage)
        {
            string strSiteId = string.Empty;

            SiteConfiguration objSiteConfig = null;
            SAPCredentials objSAP = null;
            ShuttleUsers objShuttleUsers = null;

            int intSiteConfigId = -1;
            int intUserId = -1;
            bool blnRetVal = false;

            Logger.Debug("Entering...");

            //Get the SiteID
            strSiteId = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);

            //Get Site Config Id.
            objSiteConfig = new SiteConfiguration();

            // The site URL is turned into a site id, and that site id into a site config id. Both
            // lookups run before the server checks below.
            intSiteConfigId = objSiteConfig.GetSiteConfigIDBySiteID(strSiteId);

            //Get the UserID for the given Username.
            objShuttleUsers = new ShuttleUsers();

            intUserId = objShuttleUsers.GetUserIdByUsername(pstrShuttleUserName);

            //Check for the required SAP Application Server.
            ShuttleServices objshuttleServices = new ShuttleServices();

            // The server must exist for this site, server ID and client before its config id is
            // fetched. Otherwise the result stays false.
            bool blnAppServerExists = objshuttleServices.SAPApplicationServerExists(pstrSiteUrl, pstrServerID, pstrClient);

            if (blnAppServerExists)
            {
                //Get the ID for the Application Server.
                SapServersConfiguration objSAPServer = new SapServersConfiguration();
                int intSAPServerConfigId = objSAPServer.GetSAPServerConfigID(pstrSiteUrl, pstrServerID, pstrClient);

                //Check if the SAP Server config is complete.
                SAPServerConfigurationDetails objSAPServerConfig = new SAPServerConfigurationDetails();

                // Credentials are only added for a server whose configuration is complete.
                bool blnServerConfigComplete = objSAPServerConfig.CheckSAPServerConfigurationComplete(intSAPServerConfigId);

                if (blnServerConfigComplete == true)
                {
                    //Add the credentials to the database.
                    objSAP = new SAPCredentials();

                    // -1 from either lookup means the site or user was not found, so nothing is
                    // written.
                    if (intSiteConfigId != -1 && intUserId != -1)
                    {
                        if (!string.IsNullOrEmpty(pstrPassword))
                        {
                            // Only non-empty passwords are encrypted. The readers decrypt only
                            // non-empty values, so both sides must keep this same rule or stored
                            // passwords will not round-trip.
                            pstrPassword = EncryptionDecryption.EncryptionHandler.EncryptString(pstrPassword);
                        }

                        // The result of Add becomes the return value. The shuttle user name is
                        // passed as well as its resolved id.
                        blnRetVal = objSAP.Add(intSiteConfigId, pstrServerID, pstrClient, intUserId, intSAPServerConfigId,
                                                    pstrUserName, pstrPassword, pstrLanguage, pstrShuttleUserName);
                    }
                }
            }

            Logger.Debug("Return Value: " + blnRetVal.ToString());
            return blnRetVal;
        }


        /// <summary>
        /// Builds the one-row connection table from the stored server configuration plus the given
        /// user name, password and language. It reads only the first configuration row.
        /// </summary>
        private DataTable GetConnParams(string pstrUserName, string pstrPassword, string pstrLanguage, int pintSapServerConfigId)
        {
            Logger.Debug("Entering...");

            SapServersConfiguration objSAPServer = new SapServersConfiguration();
            DataTable dtblSAPServer = objSAPServer.GetSapServerConfigurationBySapServerConfigIdIdWithDetails(pintSapServerConfigId);

            // An empty LogonType marks the server configuration as incomplete. GetSAPCredentials
            // and the per-row loop in GetUserSapCredentials catch this exception and log it.
            if (string.IsNullOrEmpty(dtblSAPServer.Rows[0]["LogonType"].ToString()))
            {
                throw new Exception("The configuration for the selected SAP application server is not complete. Please ask your administrator to complete it.");
            }

            DataRow dtrSAPServer = dtblSAPServer.Rows[0];

            DataTable dtblConnParams = GetConnParamTable();

            // NewRow takes the schema of GetConnParamTable, so every column name assigned below
            // must exist there or the assignment throws ArgumentException.
            DataRow dtrWork = dtblConnParams.NewRow();

            dtrWork["LogonType"] = dtrSAPServer["LogonType"].ToString();

            //Check EP Logon using and set username and password accordingly.
            if (dtrSAPServer["EPLogonUsing"].ToString() == "2")
            {
                pstrUserName = string.Empty;
                pstrPassword = string.Empty;
            }

            // LogonType "2" copies the message server group and address. Any other value copies
            // the system number and application server address. Columns not set in either branch
            // stay DBNull.
            if (dtrSAPServer["LogonType"].ToString() == "2")
            {
                dtrWork["MsgServerGroup"] = dtrSAPServer["MsgServerGroup"].ToString();
                dtrWork["MsgServerAddress"] = dtrSAPServer["MsgServerAddress"].ToString();
                dtrWork["SystemName"] = dtrSAPServer["SystemName"].ToString();
            }
            else
            {
                dtrWork["SystemNumber"] = dtrSAPServer["SystemNumber"].ToString();
                dtrWork["AppServerAddress"] = dtrSAPServer["AppServerAddress"].ToString();
            }

            // SystemName and Client are copied whatever the logon type.
            dtrWork["SystemName"] = dtrSAPServer["SystemName"].ToString();
            dtrWork["Client"] = dtrSAPServer["Client"].ToString();
            dtrWork["UserName"] = pstrUserName;
            dtrWork["Password"] = pstrPassword;
            dtrWork["Language"] = pstrLanguage;
            dtrWork["EPUrl"] = dtrSAPServer["EPUrl"].ToString();
            // Convert.ToBoolean on a string accepts only "True" or "False" in any letter case.
            // Text such as "1", or the empty string from DBNull, throws FormatException.
            dtrWork["SNCMode"] = Convert.ToBoolean(dtrSAPServer["SNCMode"].ToString());
            dtrWork["SNCPartnerName"] = dtrSAPServer["SNCPartnerName"].ToString();
            // SNCLib is filled from its own library column.
            dtrWork["SNCLib"] = dtrSAPServer["SNCLib"].ToString();
            dtrWork["SNCMyName"] = dtrSAPServer["SNCMyName"].ToString();
            dtrWork["SNCQop"] = dtrSAPServer["SNCQop"].ToString();
            dtrWork["EPLogonUsing"] = dtrSAPServer["EPLogonUsing"].ToString();

            // NewRow does not attach the row, so it must be added here for ALFManager to see it.
            dtblConnParams.Rows.Add(dtrWork);

            Logger.Debug("Exiting...");
            return dtblConnParams;
        }

        /// <summary>
        /// Gets the connection parameters as a data table.
        /// </summary>
        /// <returns>Data Table.</returns>
        private DataTable GetConnParamTable()
        {
            Logger.Debug("Entering...");

            // This schema is the contract between GetConnParams, which writes it, and
            // GetParsedALF, which reads the row ALFManager fills. SNCMode is the only Boolean
            // column, and renaming any column breaks the reads by name in SaveCredentials and
            // GetConnParams.
            DataTable retval = new DataTable();

            retval.Columns.Add("LogonType", typeof(string));
            retval.Columns.Add("MsgServerGroup", typeof(string));
            retval.Columns.Add("MsgServerAddress", typeof(string));
            retval.Columns.Add("SystemNumber", typeof(string));
            retval.Columns.Add("AppServerAddress", typeof(string));
            retval.Columns.Add("SystemName", typeof(string));
            retval.Columns.Add("Client", typeof(string));
            retval.Columns.Add("UserName", typeof(string));
            retval.Columns.Add("Password", typeof(string));
            retval.Columns.Add("Language", typeof(string));
            retval.Columns.Add("EPUrl", typeof(string));
            retval.Columns.Add("SNCMode", typeof(Boolean));
            retval.Columns.Add("SNCPartnerName", typeof(string));
            retval.Columns.Add("SNCLib", typeof(string));
            retval.Columns.Add("SNCMyName", typeof(string));
            retval.Columns.Add("SNCQop", typeof(string));
            retval.Columns.Add("EPLogonUsing", typeof(string));
            retval.Columns.Add("SystemId", typeof(string));

            Logger.Debug("Exiting...");
            return retval;
        }
        #endregion

    }
}
