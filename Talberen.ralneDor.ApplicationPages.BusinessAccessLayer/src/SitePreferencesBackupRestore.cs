/*
 * Backs up the preference tables of one site to an XML file and restores them by writing one SQL
 * UPDATE per table. Both Backup and Restore take their settings from the shared
 * IBackupRestoreConfiguration and append localized progress lines to its log. Each run resolves
 * the site's config id from its URL. Backup writes the DataSet as XML under a folder named after
 * Operation. Restore reads that same file back and, only when overwriting is allowed, passes the
 * first row of each table to SavePreferences. SavePreferences checks the table name and builds the
 * UPDATE.
 */
using System;
using System.Linq;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Logging;
using System.Data;
using System.IO;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public class SitePreferencesBackupRestore : IBackupRestore
    {
        //Tables
        private const string SitePreferences = "SitePreferences";
        private const string TxSitePreferences = "Tx_SitePreferences";
        private const string QsSitePreferences = "Qs_SitePreferences";

        /// <summary>
        /// Restore never writes these audit and key columns from the file. A column is skipped when
        /// its upper-cased name is found anywhere in this comma-separated string.
        /// </summary>
        private const string ColumsToskip = "MODIFIEDBY,MODIFIEDON,CREATEDBY,CREATEDON,SITECONFIGID,";

        /// <summary>
        /// Must be set before Backup or Restore is called; the parameterless constructor leaves it
        /// null.
        /// </summary>
        protected IBackupRestoreConfiguration objBackupRestoreConfiguration;

        #region C'Tor

        /// <summary>
        /// Constructor
        /// </summary>
        public SitePreferencesBackupRestore(IBackupRestoreConfiguration pobjIBackupRestoreConfiguration)
        {
            objBackupRestoreConfiguration = pobjIBackupRestoreConfiguration;
        }

        public SitePreferencesBackupRestore()
        {
        }

        #endregion

        /// <summary>
        /// Used as the folder name, the XML file name and the operation name in every log line, so
        /// Backup and Restore find the same file.
        /// </summary>
        public string Operation
        {
            get
            {
                return "Site Preferences";
            }
        }

        public void Backup()
        {
            Logger.Debug("Entering...");
            Logger.Debug("Started Backup of " + Operation);

            UInt32 uintLcid = 0;
            try
            {
                // Convert.ToInt32 returns 0 for a missing key, so the log falls back to locale 0.
                uintLcid = (UInt32)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);

                //Log
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_Stars, uintLcid), Environment.NewLine, Operation, Environment.NewLine));
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupStarted, uintLcid), Operation));

                // A missing "SiteURL" or "BackupLocation" key makes ToString throw; the catch
                // below records this as a failed backup.
                string strSiteURL = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string backupLocation = objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();

                SiteConfiguration objSiteConfig = new SiteConfiguration();
                int SiteConfigId = objSiteConfig.GetSiteConfigIDBySiteUrl(strSiteURL);
                Logger.Debug("Site config id " + SiteConfigId);

                // With BackupLocation "D:\Backups" this gives "D:\Backups\Site Preferences\Site
                // Preferences.xml".
                string strDirectory = Path.Combine(backupLocation, Operation);
                string strFilePath = Path.Combine(strDirectory, Operation + ".xml");
                Logger.Debug("Site url " + strSiteURL + "Backup dir " + backupLocation + "Directory path " + strDirectory + "File path " + strFilePath);

                SitePrefrences objsitePreferences = new SitePrefrences();
                //Get datasets of all the tables to be backed up
                DataSet dsPreferences = objsitePreferences.BackupSitePreferences(SiteConfigId, 0);

                // The file is written only when the first result table has rows; otherwise no file
                // is written and "no data" is logged.
                if (dsPreferences != null && dsPreferences.Tables.Count > 0 && dsPreferences.Tables[0].Rows.Count > 0)
                {
                    if (!Directory.Exists(strDirectory))
                    {
                        Logger.Debug("Directory Path " + strDirectory + "does not exist.");
                        Directory.CreateDirectory(strDirectory);
                        Logger.Debug("Directory Path " + strDirectory + "created successfully.");
                    }
                    // Renames the default result-set names to the real table names. These become
                    // the XML element names, which Restore reads back and uses as UPDATE targets.
                    if (dsPreferences.Tables.Contains("Table"))
                    {
                        dsPreferences.Tables["Table"].TableName = SitePreferences;
                    }
                    if (dsPreferences.Tables.Contains("Table1"))
                    {
                        dsPreferences.Tables["Table1"].TableName = TxSitePreferences;
                    }
                    if (dsPreferences.Tables.Contains("Table2"))
                    {
                        dsPreferences.Tables["Table2"].TableName = QsSitePreferences;
                    }
                    // Passing false replaces any earlier backup file instead of appending to it.
                    StreamWriter xmlStreamWriter = new StreamWriter(strFilePath, false);
                    dsPreferences.WriteXml(xmlStreamWriter);
                    xmlStreamWriter.Close();

                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupCompleted, uintLcid), Operation));
                }
                else
                {
                    Logger.Debug("No data found for backup for operation: " + Operation);
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupNoDataFound, uintLcid), Operation));
                }
            }
            catch (Exception ex)
            {
                // Any failure is turned into log lines, so the caller goes on with other
                // operations rather than seeing an exception.
                Logger.Error("Error occured: ", ex);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.IDM_ErrorOccured, uintLcid) + ex.Message);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupCompletedWithErrors, uintLcid), Operation));
            }
            Logger.Debug("Exiting...");
        }

        public void Restore()
        {
            Logger.Debug("Entering...");
            Logger.Debug("Started Restore of " + Operation);

            UInt32 uintLcid = 0;

            try
            {
                // Reads the locale first so the log lines below, including those in the catch, use
                // it.
                uintLcid = (UInt32)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);

                //Log
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_Stars, uintLcid), Environment.NewLine, Operation, Environment.NewLine));
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreStarted, uintLcid), Operation));

                string strSiteURL = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string restoreLocation = objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();

                string strDirectory = Path.Combine(restoreLocation, Operation);
                string strFilePath = Path.Combine(strDirectory, Operation + ".xml");
                // Convert.ToBoolean returns false for a missing key, so without an "Overwrite"
                // setting nothing is restored.
                bool bOverwrite = Convert.ToBoolean(objBackupRestoreConfiguration.ConfigurationCollection["Overwrite"]);
                Logger.Debug("site url " + strSiteURL + "restore location " + restoreLocation + "Directory path " + strDirectory + "OverWrite " + bOverwrite + "file Path " + strFilePath);

                DataSet dsPreferences = new DataSet();
                SiteConfiguration objSiteConfig = new SiteConfiguration();
                // The id of the target site is used, not the one stored in the file. This lets a
                // backup from one site restore onto another.
                int SiteConfigId = objSiteConfig.GetSiteConfigIDBySiteUrl(strSiteURL);
                Logger.Debug("Site config id " + SiteConfigId);
                if (File.Exists(strFilePath))
                {
                    Logger.Debug("File path " + strFilePath + "exists.");
                    // ReadXml rebuilds one DataTable per element name, giving back the names set
                    // during Backup.
                    dsPreferences.ReadXml(strFilePath);
                    if (bOverwrite)
                    {
                        // Only row 0 of each table is applied, since each UPDATE covers the whole
                        // site by config id. Empty tables are skipped.
                        foreach (DataTable dt in dsPreferences.Tables)
                        {
                            if (dt.Rows.Count > 0)
                            {
                                SavePreferences(strSiteURL, dt.Rows[0], SiteConfigId, uintLcid);
                                Logger.Debug("Preferences saved successfully.");
                            }
                        }

                    }
                    else
                    {
                        // With overwrite off, the file is found but only this message is logged.
                        objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_SitePreferences, uintLcid));
                    }
                }
                else
                {
                    Logger.Debug("No xml file found for restore for operation: " + Operation + " at " + strFilePath);
                    // A missing file is not treated as an error; the "restore completed" line
                    // below is still added.
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreFileNotFound, uintLcid), strFilePath, Operation));
                }
                //Log
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreCompleted, uintLcid), Operation));
            }
            catch (Exception Ex)
            {
                Logger.Error("Error occured: ", Ex);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.IDM_ErrorOccured, uintLcid) + Ex.Message);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreCompletedWithErrors, uintLcid), Operation));
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Builds and runs one UPDATE for a table. For SitePreferences with columns Theme="Dark"
        /// and CREATEDBY="x", it gives UPDATE [SitePreferences] SET [Theme] = 'Dark', MODIFIEDBY =
        /// '…', MODIFIEDON = '…' WHERE SITECONFIGID = '7'. Errors are logged per table and not
        /// rethrown, so Restore goes on to the next table.
        /// </summary>
        private void SavePreferences(string pstrSiteURL, DataRow pdrow, int pintSiteConfigId, uint puintLcid)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: Site url " + pstrSiteURL + "Site config id " + pintSiteConfigId + "Lcid " + puintLcid);
            SitePrefrences objsitePreferences = null;
            objsitePreferences = new SitePrefrences();

            string strLoggedInUser = SPCommonFunctions.GetLoggedInUser(pstrSiteURL);
            // The modification time is stored in UTC as an ISO 8601 string.
            string sDate = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());

            string strTableName = pdrow.Table.TableName;

            try
            {
                // Only the three known preference table names may go into the query; anything else
                // from the file is rejected and logged by the catch.
                if (!IsPreferencesTable(strTableName))
                {
                    throw new InvalidDataException("Unexpected table name in restore file: " + strTableName);
                }

                string strQuery = " UPDATE [" + strTableName.Replace("]", "]]") + "] SET ";
                string strColumnName = string.Empty;
                string strColumnValue = string.Empty;

                foreach (DataColumn dc in pdrow.Table.Columns)
                {
                    if (!ColumsToskip.Contains(dc.ColumnName.ToUpper()))
                    {
                        strColumnName = dc.ColumnName;
                        strColumnValue = pdrow[dc.ColumnName].ToString();

                        // Closing brackets in names and single quotes in values are doubled. For
                        // example, column a]b becomes [a]]b] and value O'Neil becomes 'O''Neil'.
                        // DBNull values turn into empty strings.
                        strQuery += " [" + strColumnName.Replace("]", "]]") + "] = '" + strColumnValue.Replace("'", "''") + "', ";
                    }
                }
                // Removes the trailing ", " left by the last column in the loop.
                strQuery = strQuery.Substring(0, strQuery.Length - 2);

                // The audit columns skipped above are set here from the current user and time. A
                // null user becomes an empty string.
                strQuery = strQuery + ", MODIFIEDBY = '" + (strLoggedInUser ?? string.Empty).Replace("'", "''") + "', MODIFIEDON = '" + sDate + "'";
                // SITECONFIGID is in the skip list, so the row keeps its key and only the current
                // site's row is updated.
                strQuery = strQuery + " WHERE SITECONFIGID = '" + pintSiteConfigId + "'";

                objsitePreferences.UpdateSitePrefrencesBySiteID(strQuery);
                Logger.Debug("Site prefrences updated successfully.");
                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_ErrorWhileRestoringPrefrenceforTable, puintLcid), strTableName, ex.Message));
            }
        }

        /// <summary>
        /// Checks the name against the three table names, ignoring case. The name came from the
        /// restore file, so this is the only gate before it is used in SQL.
        /// </summary>
        private static bool IsPreferencesTable(string pstrTableName)
        {
            return string.Equals(pstrTableName, SitePreferences, StringComparison.OrdinalIgnoreCase)
                || string.Equals(pstrTableName, TxSitePreferences, StringComparison.OrdinalIgnoreCase)
                || string.Equals(pstrTableName, QsSitePreferences, StringComparison.OrdinalIgnoreCase);
        }
    }
}
