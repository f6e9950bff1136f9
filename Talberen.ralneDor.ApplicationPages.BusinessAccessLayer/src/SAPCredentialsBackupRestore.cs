/*
 * Backs up and restores the SAP credentials stored for one site, as one of the operations run
 * through IBackupRestore. Backup and Restore both read the site URL, backup folder and locale id
 * from the shared configuration object, resolve the site's configuration id, and build the same
 * folder and file path from the Operation text. Backup writes every credential row of the site to
 * one XML file. Restore reads that file back and, row by row, uses ValidateUserAndServer to
 * confirm that the SAP server and user exist in the current environment before saving the
 * credential. Outcomes go to the Logger and, localized, to the configuration's shared
 * StringBuilderLog.
 */
using System;
using System.Data;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.ApplicationPages.Common;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    /// <summary>
    /// Backup/Restore SAP Credentials
    /// </summary>
    public class SAPCredentialsBackupRestore : IBackupRestore
    {
        /// <summary>
        /// Supplies the ConfigurationCollection entries (LocaleID, SiteURL, BackupLocation and, for
        /// Restore, Overwrite) and the StringBuilderLog that every method here appends to. Backup,
        /// Restore and ValidateUserAndServer all dereference it, so it has to be set through the
        /// constructor that takes it before any of them is called.
        /// </summary>
        protected IBackupRestoreConfiguration objBackupRestoreConfiguration;
        
        /// <summary>
        /// Overloaded Constructor of Backup Restore for storing the Backup Restore Configuration
        /// </summary>
        /// <param name="pobjIBackupRestoreConfiguration">
        /// Backup Restore Configuration Object holding information for Backup/Restore operation
        /// </param>
        public SAPCredentialsBackupRestore(IBackupRestoreConfiguration pobjIBackupRestoreConfiguration)
        {
            // The reference is kept as passed, so log lines appended here show up in the same
            // StringBuilderLog the supplier holds.
            objBackupRestoreConfiguration = pobjIBackupRestoreConfiguration;
        }

        /// <summary>
        /// Default Constructor for Backup Restore
        /// </summary>

        public SAPCredentialsBackupRestore()
        {

        }

        /// <summary>
        /// Returns the name of the operation in the string format
        /// </summary>
        public string Operation
        {
            // This text is also the folder name and the file base name under the backup location,
            // and the Operation argument in the log messages. Changing it moves where Backup
            // writes and where Restore looks, so older backups would no longer be found.
            get { return "SAP Credentials"; }
        }

        /// <summary>
        /// Backs up SAP Credentials at specified location
        /// </summary>
        public void Backup()
        {
            Logger.Debug("Entering...");
            Logger.Debug("Started Backup of " + Operation);
            // Declared outside the try and preset to 0 so the catch block can still pass a locale
            // to the localized error messages when reading LocaleID is what failed.
            uint luintLCID = 0;
            try
            {
                // The setting goes through Convert.ToInt32 and is then cast to uint; for example a
                // stored "1033" becomes 1033 and selects that locale for every message below.
                luintLCID = (uint)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                Logger.Debug("Locale Id : " + luintLCID);
                // The header format takes three arguments, a newline, the operation name and
                // another newline, so the section stands apart from earlier operations in the
                // shared log.
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(
                                    string.Format(SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName,
                                        () => Resources.Talberen_Settings.BackupRestoreLog_IDM_Stars, luintLCID),
                                        Environment.NewLine, Operation, Environment.NewLine));
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(
                    string.Format(SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName,
                        () => Resources.Talberen_Settings.BackupRestoreLog_IDM_BackupStarted, luintLCID), Operation));

                string strSiteURL = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string lstrBackUpLocation = objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
                Logger.Debug("Site Url : " + strSiteURL + " Back up location : " + lstrBackUpLocation);
                SiteConfiguration objSiteConfiguration = new SiteConfiguration();
                // The site configuration id is the key for the credential query below, so only
                // credentials belonging to this site are backed up.
                int lintSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteUrl(strSiteURL);
                Logger.Debug(" Site config id : " + lintSiteConfigId);
                // With a backup location of C:\Backup this gives C:\Backup\SAP Credentials, and
                // the next line gives C:\Backup\SAP Credentials\SAP Credentials.xml, which is the
                // same path Restore builds.
                string dirPath = System.IO.Path.Combine(lstrBackUpLocation, Operation);
                string lstrFilePath = System.IO.Path.Combine(dirPath, Operation + ".xml");
                Logger.Debug("Directory Path : " + dirPath + "File Path : " + lstrFilePath);

                //getting all the sap credentials for the site
                SAPCredentials objSAPCredentials = new SAPCredentials();
                DataTable dt = objSAPCredentials.GetAllSAPCredentialsForSite(lintSiteConfigId);
                // The folder is created and the file written only when rows exist; with no rows
                // just the no-data message is logged and nothing on disk is touched.
                if (dt != null && dt.Rows.Count > 0)
                {
                    Logger.Debug("SAP Credentials exists on the site.");

                    //Create the directory if it does not exist.
                    if (!System.IO.Directory.Exists(dirPath))
                    {
                        Logger.Debug("Directory : " + dirPath + " does not exist.");
                        System.IO.Directory.CreateDirectory(dirPath);
                        Logger.Debug("Directory : " + dirPath + " created successfully.");
                    }

                    // The false argument makes the writer replace any existing file, so a repeated
                    // backup overwrites the previous one instead of appending to it.
                    System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(lstrFilePath, false);
                    // WriteXml on a TextWriter writes the rows without a schema; Restore reads
                    // them with DataSet.ReadXml and takes each field with ToString, so the column
                    // names written here must match those Restore reads (SystemId, Client,
                    // SHUTTLEUSER, UserName, Password, Language).
                    dt.WriteXml(streamWriter);
                    streamWriter.Close();
                    Logger.Debug("Xml Doc created successfully.");
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(
                                    string.Format(SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName,
                                        () => Resources.Talberen_Settings.BackupRestoreLog_IDM_BackupCompleted, luintLCID), Operation));
                }
                else
                {
                    Logger.Debug("No data found for backup for operation: " + Operation);
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(
                                    string.Format(SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName,
                                        () => Resources.Talberen_Settings.BackupRestoreLog_IDM_BackupNoDataFound, luintLCID), Operation));
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above ends the backup here. It is logged, its
                // message is appended after the localized error text, and the section is marked
                // completed with errors. Nothing is rethrown, so the outcome shows only in the
                // log.
                Logger.Error("Error occured: ", ex);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName,
                                                                              () => Resources.Talberen_Settings.IDM_ErrorOccured, luintLCID)
                                                                          + ex.Message);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(
                                    string.Format(SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName,
                                        () => Resources.Talberen_Settings.BackupRestoreLog_IDM_BackupCompletedWithErrors, luintLCID), Operation));
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Restore the SAP Credentials of the backed up application
        /// </summary>
        public void Restore()
        {
            Logger.Debug("Entering...");
            Logger.Debug("Started Restore of " + Operation);
            uint luintLCID = 0;
            try
            {
                // Same conversion as in Backup; luintLCID stays 0 for the catch block if this line
                // throws.
                luintLCID = (uint)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                Logger.Debug("Locale Id : " + luintLCID);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(
                            string.Format(SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName,
                                () => Resources.Talberen_Settings.BackupRestoreLog_IDM_Stars, luintLCID),
                                Environment.NewLine, Operation, Environment.NewLine));
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(
                    string.Format(SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName,
                        () => Resources.Talberen_Settings.BackupRestoreLog_IDM_RestoreStarted, luintLCID), Operation));

                SAPCredentials objSAPCredentials = new SAPCredentials();                
                string strSiteURL = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string lstrBackUpLocation = objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
                // Overwrite decides whether a credential that already exists for the user, system
                // and client is saved again or skipped; Convert.ToBoolean accepts either a bool or
                // the strings "True"/"False".
                bool lblnOverride = Convert.ToBoolean(objBackupRestoreConfiguration.ConfigurationCollection["Overwrite"]);
                // Built exactly as in Backup, so Restore looks for the file that Backup wrote for
                // the same backup location.
                string dirPath = System.IO.Path.Combine(lstrBackUpLocation, Operation);
                string lstrFilePath = System.IO.Path.Combine(dirPath, Operation + ".xml");
                Logger.Debug("Site Url : " + strSiteURL + "Backup Location " + lstrBackUpLocation + " bln Overwrite" + lblnOverride +
                             "directory path " + dirPath + "file Path : " + lstrFilePath);

                SiteConfiguration objSiteConfiguration = new SiteConfiguration();
                int lintSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteUrl(strSiteURL);
                // Starts at -1 and is reassigned through ref by ValidateUserAndServer for every
                // row before SaveCredentials reads it, so a value from an earlier row is never
                // used for a later one.
                int lintSapServerConfigID = -1;
                // Set by ValidateUserAndServer only on its true path, which is the only path on
                // which Exists reads it.
                int lintUid = 0;

                string strSystemId = string.Empty;
                string strClient = string.Empty;
                string strCurrentUser = string.Empty;
                string strAppendMessage = string.Empty;
                string strUserName = string.Empty;
                
                strCurrentUser = SPCommonFunctions.GetLoggedInUser(strSiteURL);
                Logger.Debug("Site Config Id :" + lintSiteConfigId + "Current User :" + strCurrentUser);
                SAPCredentialsManager objSAPCredMgr = new SAPCredentialsManager();

                DataSet ds = new DataSet();
                // When the file is missing, only the RestoreFileNotFound message, with the path
                // and the operation name, is logged and no credentials are changed.
                if (System.IO.File.Exists(lstrFilePath))
                {
                    //Reading the xml document file.
                    ds.ReadXml(lstrFilePath);
                    Logger.Debug("Xml Read successfully.");
                    // A file with no tables or no rows skips the loop and goes straight to the
                    // RestoreCompleted message.
                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        DataTable dt = ds.Tables[0];
                        // Each row has its own try, so a failure in one row logs
                        // ErrorWhileRestoringCredential for that row and the loop moves on to the
                        // next.
                        foreach (DataRow drw in dt.Rows)
                        {
                            try
                            {
                                strSystemId = drw["SystemId"].ToString();
                                strClient = drw["Client"].ToString();
                                strUserName = drw["SHUTTLEUSER"].ToString();
                                Logger.Debug("System Id :" + strSystemId + "Client : " + strClient + "Shuttle user : " + strUserName);
                                //Validation of user and sap server
                                if(ValidateUserAndServer(drw, strSiteURL, ref lintSapServerConfigID, ref lintUid, luintLCID))
                                {
                                    Logger.Debug("User and SAP server Validated.");
                                    // An existing credential is skipped only when Overwrite is
                                    // false. With Overwrite true, SaveCredentials is called
                                    // whether or not one exists, so replacing it is left to
                                    // SaveCredentials.
                                    if (objSAPCredentials.Exists(lintSiteConfigId, strSystemId, strClient, lintUid) && !lblnOverride)
                                    {
                                        Logger.Debug("SAP credentials for the user exists and overwrite option is false.");
                                        strAppendMessage = string.Format(
                                                           SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName,
                                                           () => Resources.Talberen_Settings.BackupRestoreLog_IDM_SkipUserSapCredential,
                                                           luintLCID), drw["UserName"], drw["SystemId"], drw["Client"]);
                                        strAppendMessage = strAppendMessage + SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName,
                                                           () => Resources.Talberen_Settings.BackupRestoreLog_IDM_credentialAlreadyExist,
                                                           luintLCID);
                                        objBackupRestoreConfiguration.StringBuilderLog.AppendLine(strAppendMessage);
                                        continue;
                                    }

                                    //Restoring the credentials
                                    try
                                    {
                                        Logger.Debug("SAP credentials for the user does not exist.");
                                        // The Password column is passed through DecryptString here
                                        // before saving, so it has to hold a value in the form
                                        // that method accepts; Backup writes that column exactly
                                        // as the query returned it.
                                        string lstrSapPassword = Talberen.UtilityFunctions.EncryptionDecryption.EncryptionHandler.DecryptString(drw["Password"].ToString());
                                        // UserName, the decrypted password and Language come from
                                        // the row, while SHUTTLEUSER is passed last, as the
                                        // account that ValidateUserAndServer checked on the site.
                                        bool lblnReturn = objSAPCredMgr.SaveCredentials(drw["UserName"].ToString(), lstrSapPassword, drw["Language"].ToString(), lintSapServerConfigID, strSiteURL, strUserName);
                                        Logger.Debug("Credentials saved : " + lblnReturn);

                                        // A false result is reported as a skipped credential and
                                        // the loop moves to the next row.
                                        if (!lblnReturn)
                                        {
                                            strAppendMessage = string.Format(
                                                                SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName,
                                                                () => Resources.Talberen_Settings.BackupRestoreLog_IDM_SkipUserSapCredential,
                                                                luintLCID), drw["UserName"], drw["SystemId"], drw["Client"]);
                                            // This suffix comes from the Talberen_Products
                                            // resource set and not from Talberen_Settings, so that
                                            // resource key has to stay in the Products resources.
                                            strAppendMessage = strAppendMessage + SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName,
                                                                () => Resources.Talberen_Products.ManageSAPCredentials_IDM_SavingFailed,
                                                                luintLCID);
                                            objBackupRestoreConfiguration.StringBuilderLog.AppendLine(strAppendMessage);
                                            continue;
                                        }
                                    }
                                    catch (Exception ex1)
                                    {
                                        // This inner catch covers only decryption and saving. The
                                        // row is reported as skipped with the raw exception text
                                        // appended, unlike the outer catch, which uses its own
                                        // four-argument message.
                                        Logger.Error("Error occured: ", ex1);
                                        strAppendMessage = string.Format(
                                                            SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName,
                                                            () => Resources.Talberen_Settings.BackupRestoreLog_IDM_SkipUserSapCredential,
                                                            luintLCID), drw["UserName"], drw["SystemId"], drw["Client"]);
                                        strAppendMessage = strAppendMessage + ex1.Message;
                                        objBackupRestoreConfiguration.StringBuilderLog.AppendLine(strAppendMessage);
                                        continue;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // The outer catch handles failures in reading columns, in
                                // validation and in Exists. For example, a file without a SystemId
                                // column throws on the first row and logs one such line for each
                                // row.
                                Logger.Error("Error occured: ", ex);
                                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(
                                                            SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName,
                                                            () => Resources.Talberen_Settings.BackupRestoreLog_IDM_ErrorWhileRestoringCredential,
                                                            luintLCID), drw["UserName"], drw["SystemId"], drw["Client"], ex.Message));
                            }
                        }
                    }
                    // Logged whenever the file existed, even when every row was skipped or failed
                    // on its own; only an exception outside the row loop produces
                    // RestoreCompletedWithErrors instead.
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(
                                    string.Format(SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName,
                                        () => Resources.Talberen_Settings.BackupRestoreLog_IDM_RestoreCompleted, luintLCID), Operation));

                }
                else
                {
                    Logger.Debug("No xml file found for restore for operation: " + Operation + " at " + lstrFilePath);
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(
                                    string.Format(SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName,
                                        () => Resources.Talberen_Settings.BackupRestoreLog_IDM_RestoreFileNotFound, luintLCID), lstrFilePath, Operation));
                }
            }
            catch (Exception ex)
            {
                // Reached when reading settings, resolving the site or user, or parsing the XML
                // throws; rows already saved before the failure stay saved.
                Logger.Error("Error occured: ", ex);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName,
                                                                              () => Resources.Talberen_Settings.IDM_ErrorOccured, luintLCID)
                                                                            + ex.Message);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(
                                    string.Format(SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName,
                                        () => Resources.Talberen_Settings.BackupRestoreLog_IDM_RestoreCompletedWithErrors, luintLCID), Operation));
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Method to validate the user and SAP Server defined in the restore file.
        /// SAP credentials will not be restored if the user does not exist or the SAP server is not
        /// defined in the current environment.
        /// </summary>
        /// <returns>
        /// Returns <c>True</c>if the user and SAP server are defined in the current environment. 
        /// Otherwise returns <c>False</c>.
        /// </returns>
        /// <param name="pdrowDetails"> Row that holds the SAP Credential info</param>
        /// <param name="pstrSiteURL">URL of the current site</param>
        /// <param name="pintSapServerConfigId">To get the SAP Server config id of the current site</param>
        /// <param name="pintUid">To get the user id</param>
        /// <param name="puintLcid">Locale id used for the messages appended to the log</param>
        private bool ValidateUserAndServer(DataRow pdrowDetails, string pstrSiteURL, ref int pintSapServerConfigId,
                                                                       ref int pintUid, uint puintLcid)
        {
            Logger.Debug("Entering...");
            string strUser = string.Empty;
            string strSysId = string.Empty;
            string strClient = string.Empty;
            string strAppend = string.Empty;
            // Created up front but only used after both the SAP server check and the site user
            // check have passed.
            ShuttleUsers sUsers = new ShuttleUsers();

            // The checks use the SHUTTLEUSER column, not UserName, so it is the site account that
            // must exist, while the SAP login in UserName is not checked here.
            strUser = pdrowDetails["SHUTTLEUSER"].ToString();
            strSysId = pdrowDetails["SystemId"].ToString();
            strClient = pdrowDetails["Client"].ToString();
            Logger.Debug("System Id :" + strSysId + "Client : " + strClient + "Shuttle user : " + strUser);

            // Check whether SAP Server is defined. If not return false.
            SapServersConfiguration sapConfiguration = new SapServersConfiguration();
            // Assigned through ref before the check, so the caller receives the looked-up id on
            // both outcomes. A value of 0 or below is treated as no SAP server being defined for
            // this system id and client on the site.
            pintSapServerConfigId = sapConfiguration.GetSAPServerConfigID(pstrSiteURL, strSysId, strClient);
            Logger.Debug("SAP Server config ID : " + pintSapServerConfigId);
            if (pintSapServerConfigId <= 0)
            {
                // The log line is the SkipUserSapCredential prefix (user, system, client) followed
                // by SapServerNotFound (system, client), so every skip reason starts the same way.
                strAppend = string.Format(SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName,
                                         () => Resources.Talberen_Settings.BackupRestoreLog_IDM_SkipUserSapCredential,
                                         puintLcid), strUser, strSysId, strClient);
                strAppend = strAppend + string.Format(SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName,
                                                      () => Resources.Talberen_Settings.BackupRestoreLog_IDM_SapServerNotFound,
                                                      puintLcid), strSysId, strClient);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(strAppend);
                return false;
            }

            //Check whether the user exists on the current sharepoint site. If not return false.
            if (!SPCommonFunctions.CheckUserExistsOnSite(pstrSiteURL, strUser))
            {
                Logger.Debug("User :" + strUser + "does not exist on site - " + pstrSiteURL);
                strAppend = string.Format(SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName,
                                         () => Resources.Talberen_Settings.BackupRestoreLog_IDM_SkipUserSapCredential, puintLcid), strUser, strSysId, strClient);
                strAppend = strAppend + SPResources.GetLocalizedString(Resources.Talberen_Settings.ResourceManager.BaseName,
                                         () => Resources.Talberen_Settings.BackupRestoreLog_IDM_UserNotExistOnSharepoint, puintLcid);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(strAppend);
                return false;
            }

            // A site user who is not yet in ShuttleUsers is added, and AddUser's return value
            // becomes the id. This means validation can create a record even when the row is later
            // skipped by Exists or fails to save.
            if (sUsers.UserExists(strUser))
            {
                Logger.Debug("user exists on site.");
                pintUid = sUsers.GetUserIdByUsername(strUser);
            }
            else
            {
                Logger.Debug("user does not exist on site.");
                pintUid = sUsers.AddUser(strUser);
            }
            Logger.Debug("User ID " + pintUid);
            // True is returned only after both checks passed and pintUid has been assigned from
            // the lookup or the add.
            return true;
        }
    }
}
