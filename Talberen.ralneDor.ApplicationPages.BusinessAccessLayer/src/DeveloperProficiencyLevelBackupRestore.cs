/*
 * Backs up and restores one site's query developer proficiency level settings through an XML file
 * at BackupLocation/Operation/Operation.xml. Backup finds the site's config id from "SiteURL",
 * reads its level rows and writes them to that file. Restore reads the file back and passes each
 * row's values to QsDevProfLvl.Update for the current site. Both methods write localized lines
 * into the shared StringBuilderLog in the "LocaleID" locale. Neither method lets an exception
 * escape: a failure ends in a "completed with errors" log line. Restore expects the column names
 * that Backup wrote.
 */
using System;
using System.Data;
using System.IO;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    /// <summary>
    /// Backs up and restores one site's query developer proficiency level settings. Restore only
    /// updates the levels the site has, and only when Overwrite is set.
    /// </summary>
    public class DeveloperProficiencyLevelBackupRestore : IBackupRestore
    {
        /// <summary>
        /// Shared with the caller. Its ConfigurationCollection must hold BackupLocation, LocaleID
        /// and SiteURL, and Restore also reads Overwrite. All log lines go into its
        /// StringBuilderLog.
        /// </summary>
        protected IBackupRestoreConfiguration objBackupRestoreConfiguration;

        public DeveloperProficiencyLevelBackupRestore(IBackupRestoreConfiguration pobjIBackupRestoreConfiguration)
        {
            objBackupRestoreConfiguration = pobjIBackupRestoreConfiguration;
        }

        /// <summary>
        /// Names both the backup folder and the file, and fills the {n} slots of the start and end
        /// log messages.
        /// </summary>
        public string Operation
        {
            get { return "Developer Proficiency Level"; }
        }

        /// <summary>
        /// Recomputed from the hashtable on each read. For example, a BackupLocation of D:\Backup
        /// gives D:\Backup\Developer Proficiency Level\Developer Proficiency Level.xml.
        /// </summary>
        private string FilePath
        {
            get { return Path.Combine(Path.Combine(objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString(), Operation), Operation + ".xml"); }
        }

        /// <summary>
        /// Uses the looked-up message as a composite format string with the arguments, and appends
        /// it as one line.
        /// </summary>
        private void Log(string pstrMessage, params object[] parrArgs)
        {
            objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(pstrMessage, parrArgs));
        }

        /// <summary>
        /// Looks up the resource string named by the property the expression points to, in the
        /// given locale.
        /// </summary>
        private static string Text(System.Linq.Expressions.Expression<Func<string>> pobjMessage, uint puintLocaleId)
        {
            return SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, pobjMessage, puintLocaleId);
        }

        public void Backup()
        {
            Logger.Debug("Started Backup of " + Operation);
            // Starts at 0 so the catch blocks can still log if reading LocaleID throws. Those
            // lines then use locale 0.
            uint localeId = 0;
            try
            {
                // A missing LocaleID key yields null, and Convert.ToInt32(null) is 0.
                localeId = (uint)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                // The stars message gets a newline, the operation name and a newline as arguments,
                // which frame a section header in the log.
                Log(Text(() => Talberen_Settings.BackupRestoreLog_IDM_Stars, localeId), Environment.NewLine, Operation, Environment.NewLine);
                Log(Text(() => Talberen_Settings.BackupRestoreLog_IDM_BackupStarted, localeId), Operation);
                int intSiteConfigID = new SiteConfiguration().GetSiteConfigIDBySiteUrl(objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString());
                DataTable dtbl = new QsDevProfLvl().GetDevProfLevelSettingsBySiteConfigId(intSiteConfigID);
                // Creates every missing folder level and does nothing if the folder exists. It
                // must run before WriteXml, which does not create folders.
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                // DataTable.WriteXml needs a table name, and this name becomes the element name of
                // each row in the file.
                dtbl.TableName = "DevProfLevel";
                // Written without a schema, so ReadXml in Restore sees every column as text. That
                // is why Restore converts each value.
                dtbl.WriteXml(FilePath);
                Log(Text(() => Talberen_Settings.BackupRestoreLog_IDM_BackupCompleted, localeId), Operation);
            }
            catch (Exception ex)
            {
                // Any failure, including a missing BackupLocation or SiteURL key, ends the whole
                // backup here. A file may or may not have been written.
                Logger.Error("Error occured: ", ex);
                Log(Text(() => Talberen_Settings.IDM_ErrorOccured, localeId) + ex.Message);
                Log(Text(() => Talberen_Settings.BackupRestoreLog_IDM_BackupCompletedWithErrors, localeId), Operation);
            }
        }

        public void Restore()
        {
            Logger.Debug("Started Restore of " + Operation);
            uint localeId = 0;
            try
            {
                localeId = (uint)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                Log(Text(() => Talberen_Settings.BackupRestoreLog_IDM_Stars, localeId), Environment.NewLine, Operation, Environment.NewLine);
                Log(Text(() => Talberen_Settings.BackupRestoreLog_IDM_RestoreStarted, localeId), Operation);
                string strSiteUrl = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                // A missing Overwrite key converts from null to false, so every row is only
                // logged.
                bool blnOverWrite = Convert.ToBoolean(objBackupRestoreConfiguration.ConfigurationCollection["Overwrite"]);
                // The file is checked before any database lookup, so a missing backup costs only a
                // log line.
                if (!File.Exists(FilePath))
                {
                    Log(Text(() => Talberen_Settings.BackupRestoreLog_IDM_RestoreFileNotFound, localeId), FilePath, Operation);
                    return;
                }
                int intSiteConfigID = new SiteConfiguration().GetSiteConfigIDBySiteUrl(strSiteUrl);
                // The logged-in user of the site is passed to each Update call.
                string strLoginName = SPCommonFunctions.GetLoggedInUser(strSiteUrl);
                QsDevProfLvl objQsDevProfLvl = new QsDevProfLvl();
                DataSet dset = new DataSet();
                // With no schema in the file, ReadXml infers the table from the row elements and
                // holds every value as a string.
                dset.ReadXml(FilePath);
                // Every table the file yields is walked, though Backup writes only one.
                foreach (DataTable dtbl in dset.Tables)
                {
                    foreach (DataRow drow in dtbl.Rows)
                    {
                        // This read sits outside the per-row try. A missing or non-numeric
                        // DevProfLevelMstrID throws to the outer catch and stops the rest of the
                        // restore, rather than skipping the row.
                        EnuDevProfLevel enuLevel = (EnuDevProfLevel)Convert.ToInt32(drow["DevProfLevelMstrID"]);
                        try
                        {
                            // Without Overwrite, each level is only logged and skipped, so the
                            // restore changes nothing.
                            if (!blnOverWrite)
                            {
                                Log(Text(() => Talberen_Settings.BackupRestoreLog_IDM_DeveloperProficiencyLevel, localeId), enuLevel);
                                continue;
                            }
                            // Boolean columns must hold text Convert.ToBoolean accepts, such as
                            // "true" or "False". Other text throws and is caught for this row
                            // only.
                            objQsDevProfLvl.Update(enuLevel, intSiteConfigID, Convert.ToBoolean(drow["ALLOWJOINSCREATIONDELETION"]), Convert.ToBoolean(drow["ALLOWCLUSTERPOOLJOINS"]),
                                Convert.ToBoolean(drow["ENABLEQUERYCREATIONONINFOSET"]), Convert.ToInt32(drow["MAXTABLESINQB"]), strLoginName,
                                Convert.ToBoolean(drow["ENABLELEFTOUTERJOIN"]), Convert.ToBoolean(drow["AllowManualJoinMismatchField"]));
                        }
                        catch (Exception ex)
                        {
                            // Logs the failing level and carries on with the next row.
                            Logger.Error("Error occured: ", ex);
                            Log(Text(() => Talberen_Settings.BackupRestoreLog_IDM_ErrorWhileRestoringDevProfLevel, localeId), enuLevel, ex.Message);
                        }
                    }
                }
                // Logged as completed even when some rows failed; only errors outside the row loop
                // produce the "with errors" line.
                Log(Text(() => Talberen_Settings.BackupRestoreLog_IDM_RestoreCompleted, localeId), Operation);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                Log(Text(() => Talberen_Settings.IDM_ErrorOccured, localeId) + ex.Message);
                Log(Text(() => Talberen_Settings.BackupRestoreLog_IDM_RestoreCompletedWithErrors, localeId), Operation);
            }
        }
    }
}
