/*
 * Backs up and restores a site's system usage level settings as an XML file in a folder named
 * after the operation, inside a configured backup location. Both Backup and Restore read the
 * locale, site URL and backup location from the injected configuration, turn the URL into a site
 * configuration id, and add localized progress lines to the configuration's shared log builder.
 * Backup writes the settings table returned for that id, and Restore reads the file back and
 * updates each row only when Overwrite is true. Exceptions are logged and written to the shared
 * log instead of being thrown, so the caller learns the outcome from the log text.
 */
using System;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Logging;
using System.IO;
using System.Data;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public class SystemUsageLevelSettingsBackupRestore : IBackupRestore
    {
        /// <summary>
        /// Supplies the ConfigurationCollection keys LocaleID, SiteURL, BackupLocation and
        /// Overwrite, and the StringBuilderLog that both methods append to. The parameterless
        /// constructor leaves this unassigned, and both methods dereference it.
        /// </summary>
        protected IBackupRestoreConfiguration objBackupRestoreConfiguration;

        public SystemUsageLevelSettingsBackupRestore(IBackupRestoreConfiguration pobjIBackupRestoreConfiguration)
        {
            objBackupRestoreConfiguration = pobjIBackupRestoreConfiguration;
        }

        public SystemUsageLevelSettingsBackupRestore()
        {

        }

        /// <summary>
        /// Gets the current Operation.
        /// <remarks>This property gets the name of current operation</remarks>
        /// </summary>
        public string Operation
        {
            get
            {
                // Used as the folder name, the file base name and the label in log messages. For
                // example, a BackupLocation of D:\Bak gives D:\Bak\System Usage Level
                // Settings\System Usage Level Settings.xml. Changing it would stop Restore from
                // finding files made by earlier backups.
                return "System Usage Level Settings";
            }
        }

        /// <summary>
        /// Backup method.
        /// <remarks>this method creates and writes the SQL data for backup to a file.</remarks>
        /// </summary>
        public void Backup()
        {
            Logger.Debug("Entering...");

            Logger.Debug("Started Backup of " + Operation);
            // Declared outside the try so that the catch block can still localize its messages,
            // using 0 if the LocaleID read failed.
            uint localeId = 0;
            try
            {
                localeId = (uint)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                // The Stars resource is formatted with a line break, the operation name and a line
                // break, which sets this operation's entries apart in the shared log.
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_Stars, localeId), Environment.NewLine, Operation, Environment.NewLine));
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupStarted, localeId), Operation));

                string strSiteUrl = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string strBackupLocation = objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();

                string directoryPath = Path.Combine(strBackupLocation, Operation);

                Logger.Debug("Site url " + strSiteUrl + "Backup dir " + strBackupLocation + "Directory path " + directoryPath);

                // CreateDirectory also creates any missing parent folders, so the backup location
                // itself does not have to exist yet.
                if (!Directory.Exists(directoryPath))
                {
                    Logger.Debug("Directory Path " + directoryPath + "does not exist.");
                    Directory.CreateDirectory(directoryPath);
                    Logger.Debug("Directory Path " + directoryPath + "created successfully.");
                }

                string filePath = Path.Combine(directoryPath, Operation + ".xml");

                Logger.Debug("File path " + filePath);
                QsSystemUsage objQsSystemUsage = new QsSystemUsage();
                SiteConfiguration objSiteConfiguration = new SiteConfiguration();
                // The id looked up from the site URL filters the settings, so only this site's
                // rows are written.
                int iSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(strSiteUrl);
                Logger.Debug("Site config id " + iSiteConfigID);
                DataTable dt = objQsSystemUsage.GetSystemUsageLevelSettingsBySiteConfigId(iSiteConfigID);
                // Only a null result counts as no data. An empty, non-null table is still written
                // to the file.
                if (dt != null)
                {
                    // Passing false truncates any existing file, so each backup replaces the
                    // previous one instead of appending to it.
                    StreamWriter w = new StreamWriter(filePath, false);
                    // WriteXml is called without a mode, so no schema is written. Restore
                    // therefore reads the values back as strings and converts them itself.
                    dt.WriteXml(w);
                    w.Close();
                    Logger.Debug("Xml created successfully.");
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupCompleted, localeId), Operation));
                }
                else
                {
                    Logger.Debug("No data found for backup for operation: " + Operation);
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupNoDataFound, localeId), Operation));
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as folder creation, the database lookup or the file write,
                // ends the backup here. The exception is not rethrown, so the caller goes on with
                // the log reporting errors.
                Logger.Error("Error occured: ", ex);

                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.IDM_ErrorOccured, localeId) + ex.Message);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupCompletedWithErrors, localeId), Operation));
            }

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Restore method.
        /// <remarks>This method read the backup file and restore the settings.</remarks>
        /// </summary>
        public void Restore()
        {
            Logger.Debug("Entering...");

            Logger.Debug("Started Restore of " + Operation);
            uint localeId = 0;
            try
            {
                localeId = (uint)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_Stars, localeId), Environment.NewLine, Operation, Environment.NewLine));
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreStarted, localeId), Operation));


                string strSiteUrl = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string strBackupLocation = objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
                // A missing or null value converts to false, which turns the restore into a skip.
                // A string other than true or false throws FormatException, which the outer catch
                // handles.
                bool overWrite = Convert.ToBoolean(objBackupRestoreConfiguration.ConfigurationCollection["Overwrite"]);

                string directoryPath = Path.Combine(strBackupLocation, Operation);

                string xmlFilePath = Path.Combine(directoryPath, Operation + ".xml");

                // The logged-in user's name is passed to each Update call.
                string strLoginName = SPCommonFunctions.GetLoggedInUser(strSiteUrl);
                string dtModDtNow = SPCommonFunctions.GetISO8601FormattedString(System.DateTime.Now.ToUniversalTime());

                Logger.Debug("site url " + strSiteUrl + "restore location " + strBackupLocation + "Directory path " + directoryPath + "OverWrite " + overWrite + "file Path " + xmlFilePath);

                ShuttleServices objShuttleServices = new ShuttleServices();
                SiteConfiguration objSiteConfiguration = new SiteConfiguration();
                int iSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(strSiteUrl);
                Logger.Debug("Site config id " + iSiteConfigID);
                QsSystemUsage objQsSystemUsage = new QsSystemUsage();
                DataSet ds = new DataSet();
                // Declared outside the row loop so that the per-row catch can report it. If
                // parsing fails, it still holds the previous row's value, or 0 on the first row.
                EnuQuerySystemUsageLevel enuQuerySystemUsageLevel = 0;
                // A missing file is not treated as an exception. It is reported with the
                // file-not-found message, and the completed message is not written.
                if (File.Exists(xmlFilePath))
                {
                    Logger.Debug("File path " + xmlFilePath + "exists.");
                    // ReadXml infers the schema, so the inferred columns hold strings, and every
                    // inferred table is walked below.
                    ds.ReadXml(xmlFilePath);
                    foreach (DataTable dt in ds.Tables)
                    {
                        foreach (DataRow drRow in dt.Rows)
                        {
                            // Each row has its own try, so one bad row is logged and the remaining
                            // rows are still restored.
                            try
                            {
                                // There is no insert path. When Overwrite is false, every row is
                                // skipped and the skip message is added once per row.
                                if (overWrite)
                                {
                                    // SystemUsageMstrID is parsed as an enum name or a numeric
                                    // string. For example, "2" gives the enum value 2.
                                    enuQuerySystemUsageLevel = (EnuQuerySystemUsageLevel)Enum.Parse(typeof(EnuQuerySystemUsageLevel), drRow["SystemUsageMstrID"].ToString());
                                    // Convert.ToInt32 on the string cells turns "500" into 500. A
                                    // missing column or a non-numeric value throws, which the
                                    // row's catch handles.
                                    objQsSystemUsage.Update(enuQuerySystemUsageLevel, iSiteConfigID, Convert.ToInt32(drRow["MaxResultRows"]), Convert.ToInt32(drRow["TimeOut"]), strLoginName);
                                    Logger.Debug("System usage level updated successfully.");
                                }
                                else
                                {
                                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_SkipSystemUsageLevel, localeId));
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("Error occured: ", ex);
                                // The message is formatted with the level, the raw MaxResultRows
                                // and TimeOut cells, and the exception text, which identifies the
                                // row that failed.
                                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_ErrorWhileRestoringSystemusageLevelSetting, localeId), enuQuerySystemUsageLevel.ToString(), drRow["MaxResultRows"], drRow["TimeOut"], ex.Message));
                            }
                        }
                    }
                    // Added once the file has been processed, even when some rows failed. Row
                    // failures show up only in their own messages above.
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreCompleted, localeId), Operation));
                }
                else
                {
                    Logger.Debug("No xml file found for restore for operation: " + Operation + " at " + xmlFilePath);
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreFileNotFound, localeId), xmlFilePath, Operation));
                }

            }
            catch (Exception ex)
            {
                // Reading the configuration, looking up the site id or reading the XML fails here.
                // This aborts every row that has not yet been processed.
                Logger.Error("Error occured: ", ex);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.IDM_ErrorOccured, localeId) + ex.Message);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreCompletedWithErrors, localeId), Operation));
            }

            Logger.Debug("Exiting...");
        }
    }
}
