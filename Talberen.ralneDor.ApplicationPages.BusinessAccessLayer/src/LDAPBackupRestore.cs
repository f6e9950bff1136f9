/*
 * Backs up the LDAP connection settings to an XML file and restores them. Backup takes the table
 * from LDAPConnections.GetLDAPConnection, replaces the first row's Password with Cryptor.Encrypt
 * output, and writes the table to BackupLocation\LDAP Configuration\LDAP Configuration.xml.
 * Restore reads the first row of that file and decrypts the password. Only when a test connection
 * with those values succeeds does it add a connection, or replace the existing one if Overwrite is
 * true. Both methods use the configuration from the one-argument constructor and append localized
 * messages to its StringBuilderLog.
 */
using System;
using System.Data;
using System.IO;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.ApplicationPages.Common;


namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public class LDAPBackupRestore : IBackupRestore
    {

        /// <summary>
        /// Holds the ConfigurationCollection entries (LocaleID, SiteURL, BackupLocation, Overwrite)
        /// and the StringBuilderLog that both methods write their user-facing messages into.
        /// </summary>
        protected IBackupRestoreConfiguration objBackupRestoreConfiguration;

        /// <summary>
        /// Constructor for LDAPBackupRestore
        /// </summary>
        public LDAPBackupRestore(IBackupRestoreConfiguration pobjIBackupRestoreConfiguration)
        {
            objBackupRestoreConfiguration = pobjIBackupRestoreConfiguration;
        }

        public LDAPBackupRestore()
        {
        }

        #region IBackupRestore Members

        /// <summary>
        /// Name of the operation 
        /// </summary>
        public string Operation
        {
            get 
            { 
                // Used in log text and as the folder and file name. For BackupLocation D:\Backups
                // the file is D:\Backups\LDAP Configuration\LDAP Configuration.xml, and changing
                // this string means Restore no longer finds backups written under the old name.
                return "LDAP Configuration";
            }
        }

        /// <summary>
        /// Backup methode for LDAP
        /// </summary>
        public void Backup()
        {
            Logger.Debug("Entering...");
            Logger.Debug("Started Backup of " + Operation);
            // Declared before the try so the catch can still build localized messages. It stays 0
            // if reading LocaleID throws.
            uint intLocaleID = 0;
            try
            {
                intLocaleID = (uint)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_Stars, intLocaleID), Environment.NewLine, Operation, Environment.NewLine));
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_BackupStarted, intLocaleID), Operation));
                string strSiteURL = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string strBackupLocation = objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
                string strOperationFolder = Path.Combine(strBackupLocation, Operation);
                Logger.Debug("Site url " + strSiteURL + "Backup dir " + strBackupLocation + "Directory path " + strOperationFolder);
                if (!Directory.Exists(strOperationFolder))
                {
                    Logger.Debug("Directory path " + strOperationFolder + "does not exist.");
                    Directory.CreateDirectory(strOperationFolder);
                    Logger.Debug("Directory path " + strOperationFolder + "created successfully.");
                }
                string strFilePath = Path.Combine(strOperationFolder, Operation + ".xml");
                
                // Backup encrypts with this Cryptor and Restore decrypts with a new instance. The
                // two must give matching results across instances, or restored passwords will not
                // match.
                Cryptor objCrypto = new Cryptor();

                LDAPConnections objPerformLDAPConn = new LDAPConnections();
                DataTable objConnectionDOT = objPerformLDAPConn.GetLDAPConnection();

                // A null or empty table is reported as no data. No file is written in that case,
                // so any XML from an earlier backup stays on disk.
                if (objConnectionDOT != null && objConnectionDOT.Rows.Count > 0)
                {
                    if (!Directory.Exists(strOperationFolder))
                    {
                        Logger.Debug("Directory path " + strOperationFolder + "does not exist.");
                        Directory.CreateDirectory(strOperationFolder);
                        Logger.Debug("Directory path " + strOperationFolder + "created successfully.");
                    }

                    // Only row 0's Password is replaced, and only in the table read here. That
                    // happens before the write, so the file holds the encrypted text rather than
                    // the plain password.
                    objConnectionDOT.Rows[0]["Password"] = objCrypto.Encrypt(objConnectionDOT.Rows[0]["Password"].ToString());
                    // Passing false replaces any earlier backup file instead of appending to it.
                    StreamWriter objStreamWriter = new StreamWriter(strFilePath, false); 
                    // Restore later loads this output with DataSet.ReadXml and uses only the first
                    // row of its first table.
                    objConnectionDOT.WriteXml(objStreamWriter);
                    objStreamWriter.Close();
                    Logger.Debug("Xml document created successfully.");
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_BackupCompleted, intLocaleID), Operation));
                }
                else
                {
                    Logger.Debug("No data found for backup for operation: " + Operation);
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_BackupNoDataFound, intLocaleID), Operation));
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as completed with errors instead of being
                // rethrown, so the caller sees it only through StringBuilderLog.
                Logger.Error("Error occured: ", ex);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.IDM_ErrorOccured, intLocaleID) + ex.Message);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_BackupCompletedWithErrors, intLocaleID), Operation));
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Restore Methode for LDAP connection
        /// </summary>
        public void Restore() 
        {
            Logger.Debug("Entering...");
            Logger.Debug("Restore Backup of " + Operation);
            // Kept outside the try so the outer catch can still localize its messages.
            uint intLocaleID = 0;
            try
            {
                intLocaleID = (uint)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_Stars, intLocaleID), Environment.NewLine, Operation, Environment.NewLine));
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_RestoreStarted, intLocaleID), Operation));
                string strSiteURL = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string strBackupLocation = objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
                // Convert.ToBoolean turns a null entry into false. Without an Overwrite setting,
                // an existing connection is therefore left unchanged.
                bool blnOverWrite = Convert.ToBoolean(objBackupRestoreConfiguration.ConfigurationCollection["Overwrite"]);
                Logger.Debug("Site url " + strSiteURL + "Backup dir " + strBackupLocation + "blnOverWrite " + blnOverWrite);

                Cryptor objCrypto = new Cryptor();
                LDAPConnections objConnections = new LDAPConnections(); 
                string strOperationFolder = Path.Combine(strBackupLocation, Operation);
                string strFilePath = Path.Combine(strOperationFolder, Operation + ".xml");
                Logger.Debug("file path " + strFilePath + "Directory Path " + strOperationFolder);

                // A missing file is logged as restore file not found, and nothing else happens.
                if (System.IO.File.Exists(strFilePath))
                {
                    Logger.Debug("File path " + strFilePath + "exists.");
                    DataSet objLdapConnections = new DataSet();
                    objLdapConnections.ReadXml(strFilePath);
                    // Requires at least one table with at least one row. If the file holds none,
                    // nothing is restored, but RestoreCompleted is still appended below.
                    if (objLdapConnections != null && objLdapConnections.Tables.Count > 0 && objLdapConnections.Tables[0].Rows.Count > 0)
                    {
                        Logger.Debug("LDAP Connection found.");
                        string strCurrentUser = SPCommonFunctions.GetLoggedInUser(strSiteURL);
                        string strFormattedTime = SPCommonFunctions.GetISO8601FormattedString(System.DateTime.Now.ToUniversalTime());

                        // Only the first row is used. Its SERVERNAME, USERNAME, Password,
                        // DomainName and TargetOU columns are read by name, so the file must keep
                        // those column names.
                        DataTable dtResults = objLdapConnections.Tables[0];

                        DataTable dotLdapConn;
                        DataRow dr = dtResults.Rows[0];
                        string strpassword = dr["Password"].ToString();

                        // Reverses the encryption done in Backup. The plain password is what gets
                        // tested and then stored through LDAPConnections.
                        strpassword = objCrypto.Decrypt(strpassword);
                        bool blnResult = false;
                        LDAPConnect objLDAPConnect = new LDAPConnect();
                        // The restored settings are tried against the server before any stored
                        // data is touched, so settings that cannot connect never replace working
                        // ones.
                        blnResult = objLDAPConnect.TestLDAPConnection(dr["SERVERNAME"].ToString(), dr["USERNAME"].ToString(), strpassword, dr["DomainName"].ToString(), dr["TargetOU"].ToString());
                        Logger.Debug("Test connection result " + blnResult);
                        if(!blnResult)
                        {
                            // A failed test returns at once. Nothing is changed, and no completed
                            // or error message is appended to StringBuilderLog, so the log shows
                            // only the restore-started lines.
                            return;
                        }
                        dotLdapConn = objConnections.GetLDAPConnection();
                        // Any row in the current connection table counts as an existing
                        // connection.
                        if (dotLdapConn.Rows.Count > 0)
                        {
                            // If a connection exists and Overwrite is off, nothing is changed, yet
                            // the completed message is still logged below.
                            if(blnOverWrite)
                            {
                                objConnections.UpdateLDAPConnection(dr["SERVERNAME"].ToString(), dr["USERNAME"].ToString(), strpassword, dr["DomainName"].ToString(), dr["TargetOU"].ToString(), strCurrentUser, strFormattedTime);
                                Logger.Debug("LDAP connection updated successfully."); 
                            }
                        }
                        else
                        {
                            // When no connection is stored, the restored one is added whether or
                            // not Overwrite is set.
                            objConnections.AddLDAPConnection(dr["SERVERNAME"].ToString(), dr["USERNAME"].ToString(), strpassword, dr["DomainName"].ToString(), dr["TargetOU"].ToString(), strCurrentUser, strFormattedTime);
                            Logger.Debug("LDAP connection added successfully."); 
                        }
                    }
                    // Appended whether the connection was added, updated, left alone, or the file
                    // had no rows.
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_RestoreCompleted, intLocaleID), Operation));
                }
                else
                {
                    Logger.Debug("No xml file found for restore for operation: " + Operation + " at " + strFilePath);
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_RestoreFileNotFound, intLocaleID), strFilePath, Operation));
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including a failed Decrypt or a missing column, end up here. They
                // are logged and reported as completed with errors rather than rethrown.
                Logger.Error("Error occured: ", ex);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.IDM_ErrorOccured, intLocaleID) + ex.Message);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_RestoreCompletedWithErrors, intLocaleID), Operation));
            }
            Logger.Debug("Exiting...");
        }

        #endregion
    }
}
