/*
 * Saves the application-level and site-level configuration tables into one XML file and later
 * writes them back into the configuration store. Backup copies both tables into a DataSet as
 * tables named AppSetting and SiteSetting and writes it to BackupLocation\Application
 * Settings\Application Settings.xml. Restore reads that file, sends the AppSetting rows to
 * RestoreAppSettings and the SiteSetting rows to RestoreSteLevelSettings, in that order. Both
 * paths read LocaleID, SiteURL and BackupLocation from the shared IBackupRestoreConfiguration and
 * append localized progress lines to its StringBuilderLog. Errors are caught and logged, not
 * rethrown, so the caller learns of a failure only through that log.
 */
namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    using System;
    using System.IO;
    using System.Data;
    using ApplicationPages.DataAccessLayer;
    using Localization;
    using Localization.Resources;
    using Logging;

    /// <summary>
    /// Backup and restore for Configurations
    /// </summary>
    public class ApplicationSettingsBackupRestore : IBackupRestore
    {
        /// <summary>
        /// Constant value for App setting
        /// </summary>
        private const string AppSetting = "AppSetting";

        /// <summary>
        /// Constant value for Site setting
        /// </summary>
        private const string SiteSetting = "SiteSetting";

        /// <summary>
        /// common object variable
        /// </summary>
        protected IBackupRestoreConfiguration objBackupRestoreConfiguration;

        /// <summary>
        /// Initializes a new instance of the ApplicationSettingsBackupRestore class
        /// </summary>
        /// <param name="pobjIBackupRestoreConfiguration">configurations</param>
        public ApplicationSettingsBackupRestore(IBackupRestoreConfiguration pobjIBackupRestoreConfiguration)
        {
            // Backup, Restore and both helpers read this field without a null check, so an
            // instance made with the parameterless constructor needs the field set before either
            // method runs.
            this.objBackupRestoreConfiguration = pobjIBackupRestoreConfiguration;
        }

        /// <summary>
        /// Initializes a new instance of the ApplicationSettingsBackupRestore class
        /// </summary>
        public ApplicationSettingsBackupRestore()
        {
        }

        /// <summary>
        /// Gets Operation names
        /// </summary>
        public string Operation
        {
            get
            {
                // This value is the log label, the folder name and the XML file name all at once,
                // so changing it moves where Backup writes and where Restore looks, and older
                // backups are no longer found.
                return "Application Settings";
            }
        }

        /// <summary>
        /// Backup the application settings
        /// </summary>
        public void Backup()
        {
            Logger.Debug("Entering...");
            Logger.Debug("Started Backup of " + this.Operation);
            // Declared outside the try so the catch can still localize its messages; if reading
            // LocaleID is what failed, they are looked up with locale 0.
            uint lcid = 0;
            ConfigurationManager objConfigurationManager = null;
            DataSet dsConfigurationData = null;
            DataTable dtblAppSettings = null;
            DataTable dtblSiteSettings = null;

            try
            {
                // LocaleID is converted to int and then cast to uint, the type the
                // localized-string lookups take.
                lcid = (uint)Convert.ToInt32(this.objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);

                // If either entry comes back null, ToString throws here and the catch below
                // reports it as a backup error.
                string strSiteUrl = this.objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string strBackupDirectory = this.objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
                objConfigurationManager = new ConfigurationManager();

                // With BackupLocation "D:\Backups", the folder is "D:\Backups\Application
                // Settings". Restore builds the same path, so the two must stay in step.
                string strLocalPath = Path.Combine(strBackupDirectory, this.Operation);

                Logger.Debug("Site url : " + strSiteUrl + "Backup dir :" + strBackupDirectory + "Directory path : " + strLocalPath);

                if (!Directory.Exists(strLocalPath))
                {
                    Logger.Debug("Directory Path " + strLocalPath + "doesn't exist.");
                    Directory.CreateDirectory(strLocalPath);
                    Logger.Debug("Directory Path " + strLocalPath + "created successfully.");
                }

                // The file becomes "D:\Backups\Application Settings\Application Settings.xml" in
                // the same example.
                string strFilePath = Path.Combine(strLocalPath, this.Operation + ".xml");
                // The banner format takes three arguments: a newline, the operation name and
                // another newline.
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_Stars, lcid), Environment.NewLine, this.Operation, Environment.NewLine));
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupStarted, lcid), this.Operation));

                dsConfigurationData = new DataSet();

                // Application-wide settings come from RalneDorConfiguration, and the site's own
                // settings come from ConfigurationManager for the configured site URL. Either
                // result may be null and is then left out of the file.
                dtblAppSettings = RalneDorConfiguration.GetConfiguration(null);
                dtblSiteSettings = objConfigurationManager.GetConfigurationBySite(strSiteUrl);

                if (dtblAppSettings != null)
                {
                    // The copy is renamed and added to the DataSet, leaving the fetched table
                    // untouched so the finally block can dispose it on its own. Its new name
                    // becomes the XML element name that Restore looks up.
                    DataTable dtblAppSettingsClone = dtblAppSettings.Copy();
                    dtblAppSettingsClone.TableName = ApplicationSettingsBackupRestore.AppSetting;
                    dsConfigurationData.Tables.Add(dtblAppSettingsClone);
                }

                if (dtblSiteSettings != null)
                {
                    DataTable dtblSiteSettingsClone = dtblSiteSettings.Copy();
                    dtblSiteSettingsClone.TableName = ApplicationSettingsBackupRestore.SiteSetting;
                    dsConfigurationData.Tables.Add(dtblSiteSettingsClone);
                }

                // When both tables are null nothing is written, and any file left by an earlier
                // backup stays in place.
                if (dsConfigurationData.Tables.Count > 0)
                {
                    // Passing false makes the writer replace an existing file instead of appending
                    // to it.
                    StreamWriter strmWriter = new StreamWriter(strFilePath, false);
                    // Only the data is written, not its schema, so ReadXml in Restore infers the
                    // columns. The restore helpers read every value through ToString.
                    dsConfigurationData.WriteXml(strmWriter);
                    strmWriter.Close();
                    Logger.Debug("XML file created at " + strFilePath);
                    Logger.Debug("Backup completed successfully for " + this.Operation);

                    this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupCompleted, lcid), this.Operation));
                }
                else
                {
                    Logger.Debug("No data found for backup for operation: " + this.Operation);

                    this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupNoDataFound, lcid), this.Operation));
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown. Callers that run several operations go on with
                // the next one, and this failure shows up only in the log text.
                Logger.Error("Error occured: ", ex);
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.IDM_ErrorOccured, lcid) + ex.Message);
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupCompletedWithErrors, lcid), this.Operation));
            }
            finally
            {
                if (objConfigurationManager != null)
                {
                    objConfigurationManager = null;
                }

                // The DataSet holds the copies, and the originals are disposed separately below.
                if (dsConfigurationData != null)
                {
                    dsConfigurationData.Dispose();
                }

                if (dtblAppSettings != null)
                {
                    dtblAppSettings.Dispose();
                }

                if (dtblSiteSettings != null)
                {
                    dtblSiteSettings.Dispose();
                }
            }

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Restore all application settings, which are present in an xml file provided by the user
        /// </summary>
        public void Restore()
        {
            Logger.Debug("Entering...");
            Logger.Debug("Started Restore of " + this.Operation);
            uint lcid = 0;

            try
            {
                // Here LocaleID is read first so that the start banner and every later message,
                // including those from the helpers, use the right locale.
                lcid = (uint)Convert.ToInt32(this.objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_Stars, lcid), Environment.NewLine, this.Operation, Environment.NewLine));
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreStarted, lcid), this.Operation));

                string strSiteUrl = this.objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string strBackupDirectory = this.objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();

                string strLocalPath = Path.Combine(strBackupDirectory, this.Operation);
                string strFilePath = Path.Combine(strLocalPath, this.Operation + ".xml");
                // The logged-in user for the site is passed to every update the helpers make.
                string strCurrentuser = Talberen.ralneDor.ApplicationPages.Common.SPCommonFunctions.GetLoggedInUser(strSiteUrl);

                Logger.Debug("Directory path : " + strLocalPath + "File path: " + strFilePath + "Current user: " + strCurrentuser);

                string strAppSettingKey = string.Empty;
                string strAppSettingValue = string.Empty;
                DataSet dsRestoreBackup = new DataSet();
                DataTable dtblAppSettings = null;
                DataTable dtblSiteSettings = null;

                // A missing file is not an error. The not-found message is logged and nothing is
                // changed.
                if (File.Exists(strFilePath))
                {
                    Logger.Debug("File path " + strFilePath + "is valid.");
                    // ReadXml builds one table per repeated element name, so the tables come back
                    // named AppSetting and SiteSetting as Backup set them.
                    dsRestoreBackup.ReadXml(strFilePath);

                    // Each table is optional. A file holding only one of them restores only that
                    // part, and the application settings are always applied before the site
                    // settings.
                    if (dsRestoreBackup.Tables.Contains(ApplicationSettingsBackupRestore.AppSetting))
                    {
                        dtblAppSettings = dsRestoreBackup.Tables[ApplicationSettingsBackupRestore.AppSetting];
                        this.RestoreAppSettings(dtblAppSettings, strCurrentuser, lcid);
                    }

                    if (dsRestoreBackup.Tables.Contains(ApplicationSettingsBackupRestore.SiteSetting))
                    {
                        dtblSiteSettings = dsRestoreBackup.Tables[ApplicationSettingsBackupRestore.SiteSetting];
                        this.RestoreSteLevelSettings(dtblSiteSettings, strCurrentuser, lcid, strSiteUrl);
                    }

                    // This completion message is logged even when single rows failed, because the
                    // helpers catch and report row errors themselves.
                    this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreCompleted, lcid), this.Operation));
                }
                else
                {
                    Logger.Debug("No xml file found for restore for operation: " + this.Operation + " at " + strFilePath);

                    this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreFileNotFound, lcid), strFilePath, this.Operation));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.IDM_ErrorOccured, lcid) + ex.Message);
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreCompletedWithErrors, lcid), this.Operation));
            }

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Restore all application settings. Update every setting only if its already not exists.
        /// </summary>
        /// <param name="pdtblAppSettings">App setting as datatable</param>
        /// <param name="pstrCurrentuser">User name of currently loged in user</param>
        /// <param name="puintLcid">Locale id</param>
        private void RestoreAppSettings(DataTable pdtblAppSettings, string pstrCurrentuser, uint puintLcid)
        {
            // Each row's Key and Value go to RalneDorConfiguration.UpdateKeyValue, apart from
            // these exceptions: CentralSPVersion is never restored, and the three master-page keys
            // are skipped when their value is one of the two stock file names listed for that key.
            // Keys are matched without regard to case, but values are compared ordinally with
            // case. For example, CentralDefaultMaster = "TalberenDefaultv4.master" is skipped,
            // while "Custom.master" is written.
            string strAppSettingKey = string.Empty;
            string strAppSettingValue = string.Empty;

            foreach (DataRow row in pdtblAppSettings.Rows)
            {
                // These reads sit outside the try, so a row without a Key or Value column throws
                // to Restore's catch and the remaining rows are not processed. An empty XML
                // element reads as DBNull, which turns into an empty string.
                strAppSettingKey = row["Key"].ToString();
                strAppSettingValue = row["Value"].ToString();
                Logger.Debug("Updating key: " + strAppSettingKey + " value: " + strAppSettingValue);

                try
                {
                    // For master page :- check for default master page. If user wants to upgraded to v4, don't let the user to overwrite with v3 master page.                    
                    if (!strAppSettingKey.Equals("CentralSPVersion", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (strAppSettingKey.Equals("CentralDefaultMaster", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (strAppSettingValue.Equals("TalberenDefaultv4.master") || strAppSettingValue.Equals("TalberenDefault.master"))
                            {
                                // Current version may not be V4 and setting file have default V4 value, so block it.
                            }
                            else
                            {
                                RalneDorConfiguration.UpdateKeyValue(strAppSettingKey, strAppSettingValue, pstrCurrentuser);
                            }
                        }
                        else if (strAppSettingKey.Equals("CentralDefaultAppMaster", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (strAppSettingValue.Equals("Talberenapplicationv4.master") || strAppSettingValue.Equals("Talberenapplication.master"))
                            {
                                // Current version may not be V4 and setting file have default V4 value, so block it.
                            }
                            else
                            {
                                RalneDorConfiguration.UpdateKeyValue(strAppSettingKey, strAppSettingValue, pstrCurrentuser);
                            }
                        }
                        else if (strAppSettingKey.Equals("CentralDefaultTaskMaster", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (strAppSettingValue.Equals("TalberenTaskv4.master") || strAppSettingValue.Equals("TalberenTask.master"))
                            {
                                // Current version may not be V4 and setting file have default V4 value, so block it.
                            }
                            else
                            {
                                RalneDorConfiguration.UpdateKeyValue(strAppSettingKey, strAppSettingValue, pstrCurrentuser);
                            }
                        }
                        else
                        {
                            RalneDorConfiguration.UpdateKeyValue(strAppSettingKey, strAppSettingValue, pstrCurrentuser);
                        }
                    }
                }
                catch (Exception innerex)
                {
                    Logger.Error("Error occured: ", innerex);
                    // The failed key and value go into the log, and the loop moves on to the next
                    // row.
                    this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_ErrorWhileRestoringSetting, puintLcid), strAppSettingKey, strAppSettingValue, innerex.Message));
                }
            }
        }

        /// <summary>
        /// Restore all site settings. Update every setting only if its already not exists.
        /// </summary>
        /// <param name="pdtblSiteSettings">Site setting as datatable</param>
        /// <param name="pstrCurrentuser">User name of currently loged in user</param>
        /// <param name="puintLcid">Locale id</param>
        /// <param name="pstrSiteUrl">current site</param>
        private void RestoreSteLevelSettings(DataTable pdtblSiteSettings, string pstrCurrentuser, uint puintLcid, string pstrSiteUrl)
        {
            // Each row becomes a SiteLevelConfiguration bound to the target site URL from the
            // configuration, not to any site recorded in the file, and is passed to
            // AddSiteLevelConfiguration along with the current user and a UTC timestamp.
            ConfigurationManager objConfigurationManager = new ConfigurationManager();
            SiteLevelConfiguration objSiteLevelConfiguration = null;
            string strCurDateTime = string.Empty;

            foreach (DataRow row in pdtblSiteSettings.Rows)
            {
                try
                {
                    objSiteLevelConfiguration = new SiteLevelConfiguration();
                    objSiteLevelConfiguration.SiteURL = pstrSiteUrl;
                    objSiteLevelConfiguration.Key = row["Key"].ToString();
                    objSiteLevelConfiguration.Description = row["Description"].ToString();
                    objSiteLevelConfiguration.Configurationtype = row["ConfigurationType"].ToString();
                    objSiteLevelConfiguration.DataType = row["DataType"].ToString();
                    objSiteLevelConfiguration.Value = row["Value"].ToString();
                    // The timestamp is taken again for each row, in UTC and formatted as an ISO
                    // 8601 string.
                    strCurDateTime = Talberen.ralneDor.ApplicationPages.Common.SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());

                    // Make sure configuretion library exists in target system & get the value.
                    if (row["Key"].ToString().Equals("TxRunCompletedDocLib") || row["Key"].ToString().Equals("QsDataDocLib"))
                    {
                        var spList = Talberen.ralneDor.ApplicationPages.Common.SPCommonFunctions.GetDocumentLibraryIfExistByTitle(pstrSiteUrl, row["Value"].ToString());

                        // If configuration does not exists then continue iteration with next configuration.
                        if (spList != null)
                        {
                            // Document library exists in target system, update new library ID.
                            row["Value"] = spList.ID.ToString();
                            // The row was changed in the in-memory table only, not in the file,
                            // and the object is given the ID string from it.
                            objSiteLevelConfiguration.Value = row["Value"].ToString();
                        }
                        else
                        {
                            // A skipped row still goes through the finally block, so the object
                            // reference is cleared before the next row.
                            continue;
                        }
                    }

                    objConfigurationManager.AddSiteLevelConfiguration(objSiteLevelConfiguration, pstrCurrentuser, strCurDateTime);
                }
                catch (Exception innerex)
                {
                    Logger.Error("Error occured: ", innerex);
                    // The key and value are taken from the object, so for a library key the value
                    // shown may already be the replaced ID.
                    this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_ErrorWhileRestoringSetting, puintLcid), objSiteLevelConfiguration.Key, objSiteLevelConfiguration.Value, innerex.Message));
                }
                finally
                {
                    if (objSiteLevelConfiguration != null)
                    {
                        // The reference is cleared after every row, so each row starts with a
                        // fresh object.
                        objSiteLevelConfiguration = null;
                    }
                }
            }
        }
    }
}
