/*
 * Backs up a site's authorization field settings to an XML file and restores them from that file.
 * Both methods read LocaleID, SiteURL and BackupLocation from the configuration object given to
 * the constructor, and Restore also reads Overwrite. Both append localized progress lines to that
 * object's StringBuilderLog. Backup maps the site URL to a site config ID, fetches the rows
 * through Qs_Security and writes them as XML. Restore reads the same file back and, for each row,
 * skips, updates or adds an entry, depending on whether it already exists and on the Overwrite
 * flag.
 */
#region + Using Directives

using System;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;
using SPResources = Talberen.ralneDor.Localization.SPResources;
using Talberen.ralneDor.Localization.Resources;
using System.Data;
using System.IO;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;

using Qs_SecurityResources = Talberen.ralneDor.Localization.Resources.Talberen_Settings;
using SSR_Resources = Talberen.ralneDor.Localization.Resources.Talberen_Settings;

#endregion

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public class AuthorizationFieldSettingsBackupRestore : IBackupRestore
    {
        /// <summary>
        /// Shared by Backup and Restore: supplies the ConfigurationCollection values and the
        /// StringBuilderLog that collects user-facing progress text. Only the one-argument
        /// constructor sets it, and both methods dereference it.
        /// </summary>
        protected IBackupRestoreConfiguration objBackupRestoreConfiguration;
        public AuthorizationFieldSettingsBackupRestore(IBackupRestoreConfiguration pobjIBackupRestoreConfiguration)
        {
            this.objBackupRestoreConfiguration = pobjIBackupRestoreConfiguration;
        }
        /// <summary>
        /// Leaves the configuration null, so Backup and Restore cannot run on an instance built
        /// this way unless the field is set later.
        /// </summary>
        public AuthorizationFieldSettingsBackupRestore()
        { }
        /// <summary>
        /// This fixed name serves as the log label, the backup subfolder name and the XML file's
        /// base name, so Backup and Restore resolve the same path; changing it makes Restore miss
        /// files written under the old name.
        /// </summary>
        public string Operation
        {
            get { return "Authorization Field Settings"; }
        }
        public void Backup()
        {
            Logger.Debug("Entering...");
            Logger.Debug("Started Backup of " + this.Operation);
            // Declared before the try so the catch block can localize its messages; if reading
            // LocaleID throws, those messages are looked up with locale 0.
            uint ConfigLocaleID = 0;
            try
            {
                // The value is converted to int and then cast to uint, so in the default unchecked
                // context a negative setting such as -1 wraps to 4294967295.
                ConfigLocaleID = (uint)Convert.ToInt32(this.objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                string strSiteUrl = this.objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string strBackupPath = this.objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
                // The banner format receives a newline, the operation name and another newline as
                // its three arguments, so the name is framed on its own line.
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_Stars, ConfigLocaleID), Environment.NewLine, Operation, Environment.NewLine));
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupStarted, ConfigLocaleID), Operation));
                // With BackupLocation "D:\Backups" this gives "D:\Backups\Authorization Field
                // Settings", and the file below becomes "...\Authorization Field
                // Settings\Authorization Field Settings.xml".
                string strBackUpDir = Path.Combine(strBackupPath, Operation);
                // The folder is created first because the StreamWriter below cannot create missing
                // directories.
                if (!Directory.Exists(strBackUpDir))
                {
                    Directory.CreateDirectory(strBackUpDir);
                }
                string strBackUpFile = Path.Combine(strBackUpDir, Operation + ".xml");
                string strCurrentUser = SPCommonFunctions.GetLoggedInUser(strSiteUrl);

                SiteConfiguration objSteConfig = new SiteConfiguration();
                int intSiteID = objSteConfig.GetSiteConfigIDBySiteUrl(strSiteUrl);
                Qs_Security objQSSecurity = new Qs_Security();
                // The rows are scoped to this site's config ID and passed the current user
                // resolved just above.
                DataTable dtQs_Securitys = objQSSecurity.GetAuthorizationFieldsBySiteConfigId(intSiteID, strCurrentUser);
                // Only a null result counts as "no data"; an empty table still produces an XML
                // file and a "completed" log line.
                if (dtQs_Securitys != null)
                {
                    // The false argument replaces any earlier backup file instead of appending to
                    // it.
                    StreamWriter streamWriter = new StreamWriter(strBackUpFile, false);
                    dtQs_Securitys.WriteXml(streamWriter);
                    streamWriter.Close();
                    Logger.Debug("XML file created at " + strBackUpFile);

                    Logger.Debug("Backup completed successfully for " + Operation);
                    this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupCompleted, ConfigLocaleID), Operation));
                }
                else
                {
                    Logger.Debug("No data found for backup for operation: " + Operation);
                    this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupNoDataFound, ConfigLocaleID), Operation));

                }
            }
            catch (Exception exception)
            {
                Logger.Error("Error occured: ", exception);
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.IDM_ErrorOccured, ConfigLocaleID) + exception.Message);
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupCompletedWithErrors, ConfigLocaleID), Operation));
            }
            Logger.Debug("Exiting...");
        }
        public void Restore()
        {
            Logger.Debug("Entering...");
            Logger.Debug("Started Restore of " + this.Operation);
            uint ConfigLocaleID = 0;
            try
            {
                ConfigLocaleID = (uint)Convert.ToInt32(this.objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString(SSR_Resources.ResourceManager.BaseName, () => SSR_Resources.BackupRestoreLog_IDM_Stars, ConfigLocaleID), Environment.NewLine, Operation, Environment.NewLine));
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString(SSR_Resources.ResourceManager.BaseName, () => SSR_Resources.BackupRestoreLog_IDM_RestoreStarted, ConfigLocaleID), Operation));
                string strSiteUrl = this.objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string strBackupPath = this.objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
                // Convert.ToBoolean turns a null setting into false, so a missing flag means
                // existing entries are skipped rather than overwritten.
                bool blnOverwrite = Convert.ToBoolean(this.objBackupRestoreConfiguration.ConfigurationCollection["Overwrite"]);
                Logger.Debug("site url : " + strSiteUrl +
                    "Backup location " + strBackupPath +
                    " Overwrite : " + blnOverwrite);
                // Rebuilds exactly the folder and file path used by Backup, so Restore only finds
                // files written there.
                string strBackUpDir = Path.Combine(strBackupPath, Operation);
                string strBackUpFile = Path.Combine(strBackUpDir, Operation + ".xml");
                string strCurrentUser = SPCommonFunctions.GetLoggedInUser(strSiteUrl);
                Logger.Debug("Dir Path : " + strBackUpDir +
                    "File Path " + strBackUpFile +
                    "Current user :" + strCurrentUser);

                string strModifiedBy = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());

                SiteConfiguration objSteConfig = new SiteConfiguration();
                int intSiteID = objSteConfig.GetSiteConfigIDBySiteUrl(strSiteUrl);
                DataSet dsRestoreData = new DataSet();
                Qs_Security objQSSecurity = new Qs_Security();
                // These are declared outside the loops so that the per-row catch below can report
                // the values of the row that failed.
                int intId = 0;
                string strTableName = string.Empty;
                string strObjectName = string.Empty;
                string strFieldName = string.Empty;
                string strFieldText = string.Empty;
                string strAuthoText = string.Empty;
                // A missing backup file is not treated as an error: it is logged as "file not
                // found" and nothing is changed.
                if (File.Exists(strBackUpFile))
                {
                    Logger.Debug("File path " + strBackUpFile + "is valid.");
                    dsRestoreData.ReadXml(strBackUpFile);
                    // Every table in the file is processed, and every row must carry the five
                    // columns read below.
                    foreach (DataTable table in dsRestoreData.Tables)
                    {
                        foreach (DataRow dRow in table.Rows)
                        {
                            // These reads and the existence check sit outside the per-row try, so
                            // a missing column or a failing CheckIfExist reaches the outer catch
                            // and stops the rest of the restore.
                            strTableName = dRow["TableName"].ToString();
                            strObjectName = dRow["ObjectName"].ToString();
                            strFieldName = dRow["FieldName"].ToString();
                            strFieldText = dRow["FieldText"].ToString();
                            strAuthoText = dRow["AuthoText"].ToString();
                            // A positive result is treated as the ID of a matching entry for this
                            // site; zero or less means no match.
                            intId = objQSSecurity.CheckIfExist(strTableName, strObjectName, strFieldName, strFieldText, strAuthoText, intSiteID);
                            Logger.Debug("QS Security id " + intId);
                            try
                            {
                                // The choice works like this: if an entry exists and Overwrite is
                                // false, the row is skipped and logged; if it exists and Overwrite
                                // is true, it is updated by that ID; otherwise it is added under
                                // the site's config ID.
                                if (intId > 0 && blnOverwrite == false)
                                {
                                    this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString(SSR_Resources.ResourceManager.BaseName, () => SSR_Resources.BackupRestoreLog_IDM_SkipAuthorizationField, ConfigLocaleID), strTableName, strObjectName, strFieldName, strFieldText, strAuthoText, blnOverwrite));
                                    continue;
                                }
                                if (intId > 0)
                                {
                                    objQSSecurity.Update(dRow["TableName"].ToString(), dRow["ObjectName"].ToString(), dRow["FieldName"].ToString(), dRow["FieldText"].ToString(), dRow["AuthoText"].ToString(), intId, strCurrentUser);
                                    Logger.Debug("QS Security updated successfully.");
                                }
                                else
                                {
                                    objQSSecurity.Add(dRow["TableName"].ToString(), dRow["ObjectName"].ToString(), dRow["FieldName"].ToString(), dRow["FieldText"].ToString(), dRow["AuthoText"].ToString(), intSiteID, strCurrentUser);
                                    Logger.Debug("QS Security added successfully.");
                                }
                            }
                            catch (Exception exc)
                            {
                                Logger.Error("Error occured: ", exc);
                                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString(SSR_Resources.ResourceManager.BaseName, () => SSR_Resources.BackupRestoreLog_IDM_ErrorWhileRestoringAuthorizationField, ConfigLocaleID), strTableName, strObjectName, strFieldName, strFieldText, strAuthoText, exc.Message));
                            }
                        }
                    }
                    // Logged as completed even if individual rows failed in the per-row catch;
                    // those failures only appear as separate log lines.
                    this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString(SSR_Resources.ResourceManager.BaseName, () => SSR_Resources.BackupRestoreLog_IDM_RestoreCompleted, ConfigLocaleID), Operation));
                }
                else
                {
                    Logger.Debug("No xml file found for restore for operation: " + Operation + " at " + strBackUpFile);
                    this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString(SSR_Resources.ResourceManager.BaseName, () => SSR_Resources.BackupRestoreLog_IDM_RestoreFileNotFound, ConfigLocaleID), strBackUpFile, Operation));
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Error occured: ", exception);
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString(SSR_Resources.ResourceManager.BaseName, () => SSR_Resources.IDM_ErrorOccured, ConfigLocaleID) + exception.Message);
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString(SSR_Resources.ResourceManager.BaseName, () => SSR_Resources.BackupRestoreLog_IDM_RestoreCompletedWithErrors, ConfigLocaleID), Operation));
            }
            Logger.Debug("Exiting...");
        }

    }
}
