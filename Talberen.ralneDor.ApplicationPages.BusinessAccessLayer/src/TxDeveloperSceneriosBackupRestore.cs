/*
 * Backs up a site's developer records and their metadata to an XML file, and later restores them.
 * Both methods read their settings from the injected configuration: LocaleID, SiteURL and
 * BackupLocation, plus Overwrite for restore. They write localized progress lines to its shared
 * StringBuilderLog and debug or error entries to Logger. Backup fetches a DataTable from
 * ShuttleServices and serializes it. Restore reads the file back and, for each row, checks the
 * user against the site and the developers list before updating that user's metadata. Errors are
 * caught and written to the log rather than rethrown, so callers learn of failures only from the
 * log text.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Microsoft.SharePoint;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Logging;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using System.Web.Services;
using Talberen.ralneDor.ALFManagement;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using System.DirectoryServices;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public class TxDeveloperSceneriosBackupRestore : IBackupRestore
    {
        /// <summary>
        /// Supplies the settings and the log buffer that both methods append to; the caller keeps
        /// the same object, so it sees every line written here.
        /// </summary>
        protected IBackupRestoreConfiguration objBackupRestoreConfiguration;

        public TxDeveloperSceneriosBackupRestore(IBackupRestoreConfiguration pobjIBackupRestoreConfiguration)
        {
            objBackupRestoreConfiguration = pobjIBackupRestoreConfiguration;
        }

        /// <summary>
        /// Leaves the configuration field null; Backup and Restore dereference it, so it must be
        /// set before either one is called.
        /// </summary>
        public TxDeveloperSceneriosBackupRestore() { }

        /// <summary>
        /// Used as the subfolder name, the XML file's base name, the table name and the log label.
        /// With BackupLocation "D:\Bak" the file is "D:\Bak\TxDeveloper Scenerios\TxDeveloper
        /// Scenerios.xml". Changing this value changes where Restore looks, so files written under
        /// the old name would no longer be found.
        /// </summary>
        public string Operation
        {
            get { return "TxDeveloper Scenerios"; }
        }

        public void Backup()
        {
            Logger.Debug("Entering...");
            Logger.Debug("Started Backup of " + Operation);
            // Starts at 0 so the catch block can still look up localized text if reading LocaleID
            // fails.
            uint lcid = 0;
            try
            {
                // Convert.ToInt32 turns a null setting into 0, while a non-numeric one throws
                // FormatException, which the outer catch handles with lcid still 0.
                lcid = (uint)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                // The banner format takes three arguments, a newline, Operation and another
                // newline, which frame the operation name in the log.
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_Stars, lcid), Environment.NewLine, Operation, Environment.NewLine));
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupStarted, lcid), Operation));

                //Fetch the backup configuration data
                string siteURL = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string bakupLocation = objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
                string directoryPath = Path.Combine(bakupLocation, Operation);
                Logger.Debug("Site url " + siteURL + "Backup dir " + bakupLocation + "Directory path " + directoryPath);

                //Create the directory if not exists
                if (!Directory.Exists(directoryPath))
                {
                    Logger.Debug("Directory Path " + directoryPath + "does not exist.");
                    // CreateDirectory also creates any missing parent folders of BackupLocation.
                    Directory.CreateDirectory(directoryPath);
                    Logger.Debug("Directory Path " + directoryPath + "created successfully.");
                }
                string filePath = Path.Combine(directoryPath, Operation + ".xml");
                Logger.Debug("File path " + filePath);
                // A null result is the only "no data" case handled below; an empty but non-null
                // table is still written as a file.
                DataTable dtExportQSData = ShuttleServices.GetTxDevelopersListWithMetaData(siteURL);

                if (dtExportQSData != null)
                {
                    // DataTable.WriteXml refuses to serialize a table with no name, and the name
                    // also becomes the element wrapping each row.
                    dtExportQSData.TableName = Operation;

                    // The false argument replaces any earlier backup file instead of appending to
                    // it.
                    System.IO.StreamWriter writer = new System.IO.StreamWriter(filePath, false);
                    // Only data is written, with no schema, so ReadXml in Restore infers every
                    // column as a string.
                    dtExportQSData.WriteXml(writer);
                    writer.Close();

                    Logger.Debug("Xml created successfully.");

                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupCompleted, lcid), Operation));
                }
                else
                {
                    Logger.Debug("No data found for backup for operation: " + Operation);
                    // Reports the missing data through the log and ends without creating a file;
                    // the directory may already have been created above.
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupNoDataFound, lcid), Operation));
                }

            }
            catch (Exception oEx)
            {
                // Any failure, including directory creation, the data fetch or the file write,
                // ends here; the log shows the message followed by "completed with errors".
                Logger.Error("Error occured: ", oEx);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.IDM_ErrorOccured, lcid) + oEx.Message);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupCompletedWithErrors, lcid), Operation));
            }
            Logger.Debug("Exiting...");
        }

        public void Restore()
        {
            Logger.Debug("Entering...");
            Logger.Debug("Started Restore of " + Operation);
            uint lcid = 0;
            try
            {
                lcid = (uint)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_Stars, lcid), Environment.NewLine, Operation, Environment.NewLine));
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreStarted, lcid), Operation));

                string siteURL = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                // Reads from the same BackupLocation key that Backup writes to, so both resolve to
                // the same folder and file.
                string restoreLocation = objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
                // A missing Overwrite setting converts to false, so by default developers already
                // in the list are skipped.
                bool overwrite = Convert.ToBoolean(objBackupRestoreConfiguration.ConfigurationCollection["Overwrite"]);
                string directoryPath = Path.Combine(restoreLocation, Operation);
                // Despite its name, this holds the full file path and matches the filePath that
                // Backup builds.
                string qsDirectoryPath = Path.Combine(directoryPath, Operation + ".xml");

                // Recorded as the user who made the change when metadata is updated below.
                string currentUserAlias = SPCommonFunctions.GetLoggedInUser(siteURL);
                string currentTime = SPCommonFunctions.GetISO8601FormattedString(System.DateTime.Now.ToUniversalTime());

                Logger.Debug("site url " + siteURL + "restore location " + restoreLocation + "Directory path "
                    + directoryPath + "OverWrite " + overwrite + "file Path " + qsDirectoryPath);

                ShuttleServices shuttleService = new ShuttleServices();
                SiteConfiguration config = new SiteConfiguration();
                int siteConfigId = config.GetSiteConfigIDBySiteUrl(siteURL);
                Logger.Debug("Site config id " + siteConfigId);

                DataSet dsQsData = new DataSet();
                string currentScenerioInProgress = string.Empty;
                string addToLogParameter = string.Empty;

                bool isValid = true;
                if (File.Exists(qsDirectoryPath))
                {
                    Logger.Debug("File path " + qsDirectoryPath + "exists.");
                    // Because the file has no schema, every value read here is a string, e.g.
                    // "true" for IsSystemPostDesigner.
                    dsQsData.ReadXml(qsDirectoryPath);
                    // Walks every table in the file, not only one named after Operation.
                    foreach (DataTable dt in dsQsData.Tables)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            // A per-row try lets one bad row be logged and skipped while the
                            // remaining rows are still restored.
                            try
                            {
                                // Reset for each row so that a skip decision does not carry over
                                // to the next user.
                                isValid = true;
                                currentScenerioInProgress = dr["SHUTTLEUSERNAME"].ToString();
                                // Starts the log line with the skip message for this user; the
                                // specific reason is appended only when the row is actually
                                // skipped.
                                addToLogParameter = string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_SkipTxDeveloperScenerio, lcid), currentScenerioInProgress);
                                Logger.Debug("User Name" + currentScenerioInProgress + "Message " + addToLogParameter);
                                // Three outcomes. A user not on the site is skipped with a "not on
                                // SharePoint" reason. A user already in the developers list is
                                // skipped when Overwrite is false. Otherwise, whether the user is
                                // new to the list or Overwrite is true, the metadata is updated.
                                if (SPCommonFunctions.CheckUserOrGroupExistsOnSite(siteURL, currentScenerioInProgress))
                                {
                                    Logger.Debug("User Name" + currentScenerioInProgress + "exists on site.");
                                    if (ShuttleServices.CheckDevelopersListWithMetaDataForUser(siteURL, currentScenerioInProgress, EnuProductType.TxDeveloper))
                                    {
                                        Logger.Debug("User " + currentScenerioInProgress + "exists in Developers List");
                                        if (!overwrite)
                                        {
                                            addToLogParameter += SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_DeveloperRoleAlreadyExist, lcid);
                                            objBackupRestoreConfiguration.StringBuilderLog.AppendLine(addToLogParameter);
                                            isValid = false;
                                        }
                                    }
                                }
                                else
                                {
                                    // Checking the site first means users missing from the site
                                    // are never looked up in the developers list.
                                    addToLogParameter += SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_UserNotExistOnSharepoint, lcid);
                                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(addToLogParameter);
                                    isValid = false;
                                }
                                //update developer meta data
                                if (isValid)
                                {
                                    // Convert.ToBoolean parses the string "true" or "false" from
                                    // the XML; a non-boolean string or a missing value throws, and
                                    // the per-row catch reports it.
                                    ShuttleServices.UpdateTxDeveloperMetaDataListByUserName(siteURL, currentScenerioInProgress, Convert.ToBoolean(dr["IsSystemPostDesigner"]), currentUserAlias);
                                    Logger.Debug("Tx Developer MetaData updated successfully.");
                                }
                            }
                            catch (Exception oEx)
                            {
                                Logger.Error("Error occured: ", oEx);
                                // Logs the user name with the error message so the failing row can
                                // be identified.
                                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_ErrorWhileRestoringQsDeveloperScenerio, lcid), currentScenerioInProgress, oEx.Message));
                            }
                        }
                    }
                    // Logged once the file has been processed, even if some rows were skipped or
                    // failed; those rows appear only as their own log lines.
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreCompleted, lcid), Operation));
                }
                else
                {
                    Logger.Debug("No xml file found for restore for operation: " + Operation + " at " + qsDirectoryPath);
                    // No rows are touched when the file is absent; the log line names the path
                    // that was expected.
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreFileNotFound, lcid), qsDirectoryPath, Operation));
                }
            }
            catch (Exception oEx)
            {
                // Catches failures outside the row loop, such as bad settings, an unreadable XML
                // file or the site configuration lookup.
                Logger.Error("Error occured: ", oEx);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.IDM_ErrorOccured, lcid) + oEx.Message);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreCompletedWithErrors, lcid), Operation));
            }

            Logger.Debug("Exiting...");
        }
    }
}
