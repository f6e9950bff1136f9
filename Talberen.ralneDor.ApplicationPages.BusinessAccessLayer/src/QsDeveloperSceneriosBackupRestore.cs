/*
 * Backs up and restores per-user developer metadata for a SharePoint site as an XML file. Backup
 * takes a DataTable from ShuttleServices.GetQsDevelopersListWithMetaData and writes it to
 * BackupLocation\Operation\Operation.xml. Restore reads that same path into a DataSet and applies
 * each row through ShuttleServices.UpdateQsDeveloperMetaDataListByUserName. Both methods read
 * LocaleID, SiteURL and BackupLocation from the shared configuration's ConfigurationCollection;
 * Restore also reads Overwrite. Both report progress as localized lines appended to its
 * StringBuilderLog and catch exceptions instead of throwing them, so a caller learns of failures
 * mainly through that log.
 */
using System;
using System.IO;
using System.Data;
using System.Xml;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Microsoft.SharePoint;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public class QsDeveloperSceneriosBackupRestore : IBackupRestore
    {
        /// <summary>
        /// Supplies every setting both methods read and receives every log line they write, so it
        /// must be set before Backup or Restore runs; the parameterless constructor leaves it null.
        /// </summary>
        protected IBackupRestoreConfiguration objBackupRestoreConfiguration;

        public QsDeveloperSceneriosBackupRestore(IBackupRestoreConfiguration pobjIBackupRestoreConfiguration)
        {
            objBackupRestoreConfiguration = pobjIBackupRestoreConfiguration;
        }

        public QsDeveloperSceneriosBackupRestore()
        {}

        #region IBackupRestore Members

        /// <summary>
        /// The fixed name serves as the backup subfolder, the XML file stem, the DataTable name and
        /// the argument to the log messages; with BackupLocation "D:\Backups" the file is
        /// "D:\Backups\QsDeveloper Scenerios\QsDeveloper Scenerios.xml".
        /// </summary>
        public string Operation
        {
            get
            {
                return "QsDeveloper Scenerios";
            }
        }

        public void Backup( )
        {
            Logger.Debug("Entering...");
            Logger.Debug("Started Backup of " + Operation);

            // Declared outside the try so the catch block can still localize its messages; if
            // reading LocaleID fails, those messages are looked up with LCID 0.
            uint longLCID = 0;

            try
            {
                longLCID = (uint)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);

                // The banner format gets a newline, the operation name and another newline, which
                // sets this operation's section apart from others in the shared log.
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_Stars, longLCID), System.Environment.NewLine, Operation, System.Environment.NewLine));

                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupStarted, longLCID), Operation));

                string strSiteURL = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string strBaseFolderLocation = objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
                string strFolderLocation = Path.Combine(strBaseFolderLocation, Operation);

                // Directory.CreateDirectory also creates any missing parent folders, so
                // BackupLocation itself need not exist yet.
                if (!Directory.Exists(strFolderLocation))
                {
                    // create directory if not exists
                    Directory.CreateDirectory(strFolderLocation);
                }
                // Restore builds this path the same way, so the two must change together or
                // Restore will not find the file.
                string strFilePath = Path.Combine(strFolderLocation, Operation + ".xml");

                System.Data.DataTable dtQsDevelopersListWithMetaData = ShuttleServices.GetQsDevelopersListWithMetaData(strSiteURL);

                // When no table comes back, nothing is written, and a file left by an earlier
                // backup stays in place for Restore to use.
                if (dtQsDevelopersListWithMetaData != null)
                {
                    // WriteXml uses the table name as the element name for each row.
                    dtQsDevelopersListWithMetaData.TableName = Operation;
                    // Passing false replaces any existing file instead of appending to it. No
                    // schema is written, so Restore infers its columns and reads every value back
                    // as a string.
                    StreamWriter fsWriter = new StreamWriter(strFilePath, false);
                    dtQsDevelopersListWithMetaData.WriteXml(fsWriter);
                    fsWriter.Close();
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupCompleted, longLCID), Operation));
                }
                else
                {
                    Logger.Debug("No data found for backup for operation: " + Operation);
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupNoDataFound, longLCID), Operation));
                }
            }
            catch(Exception ex)
            {
                // Any failure, including a missing configuration key or an I/O error, ends the
                // backup here; the log records the message and a completed-with-errors line
                // instead of the completed line.
                Logger.Error("Error occured: ", ex);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.IDM_ErrorOccured, longLCID) + ex.Message);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupCompletedWithErrors, longLCID), Operation));
            }
            Logger.Debug("Exiting...");
        }

        public void Restore()
        {
            // Declared outside the try so the outer catch can localize its messages even when
            // LocaleID cannot be read.
            uint longLCID = 0;
            try
            {
                longLCID = (uint)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);

                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_Stars, longLCID), System.Environment.NewLine, Operation, System.Environment.NewLine));

                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreStarted, longLCID), Operation));
                string strSiteURL = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string strBaseFolderLocation = objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
                // Convert.ToBoolean returns false for a missing (null) entry, so existing entries
                // are kept unless Overwrite is set.
                bool blnOverwrite = Convert.ToBoolean(objBackupRestoreConfiguration.ConfigurationCollection["Overwrite"]);
                string strFolderLocation = Path.Combine(strBaseFolderLocation, Operation);
                string strFilePath = Path.Combine(strFolderLocation, Operation + ".xml");

                string strLoggedInUserName = SPCommonFunctions.GetLoggedInUser(strSiteURL);
                string strLoggedInUserDateTime = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());

                ShuttleServices objShuttleServices = new ShuttleServices();
                Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration objSiteConfiguration = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration();
                int intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(strSiteURL);

                DataSet dataSetCollection = new DataSet();
                string strUserName = string.Empty;
                string strMessage = string.Empty;
                // Reset to true at the start of each row, so a skip decision affects only that
                // row.
                bool blnIsProcceed = true;

                if (File.Exists(strFilePath))
                {
                    // DTD processing is prohibited and no resolver is set, so the file cannot pull
                    // in external content; a file that contains a DTD throws an XmlException,
                    // which the outer catch logs as completed with errors.
                    XmlReaderSettings objXmlReaderSettings = new XmlReaderSettings();
                    objXmlReaderSettings.DtdProcessing = DtdProcessing.Prohibit;
                    objXmlReaderSettings.XmlResolver = null;
                    using (XmlReader objXmlReader = XmlReader.Create(strFilePath, objXmlReaderSettings))
                    {
                        // The schema is inferred from the file, so Boolean columns come back as
                        // strings such as "True" and are converted per row below.
                        dataSetCollection.ReadXml(objXmlReader);
                    }
                    foreach (DataTable dataTable in dataSetCollection.Tables)
                    {
                        foreach (DataRow dataRow in dataTable.Rows)
                        {
                            // Each row has its own try, so a bad row is logged and the loop moves
                            // on to the next row.
                            try
                            {
                                blnIsProcceed = true;
                                // Assigned before any per-row check can throw, so the per-row
                                // catch can name the user. A missing SHUTTLEUSERNAME column throws
                                // here and is logged for that row.
                                strUserName = dataRow["SHUTTLEUSERNAME"].ToString();
                                // Rows are skipped when the user is not on the site, or when the
                                // user already has an entry and Overwrite is false. For example,
                                // an existing user with Overwrite true is updated, and a user with
                                // no entry is always updated.
                                if (SPCommonFunctions.CheckUserOrGroupExistsOnSite(strSiteURL, strUserName))
                                {
                                    if (ShuttleServices.CheckDevelopersListWithMetaDataForUser(strSiteURL, strUserName, EnuProductType.ShuttleQsDeveloper))
                                    {
                                        if (!blnOverwrite)
                                        {
                                            strMessage = String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_SkipQsDeveloperScenerio, longLCID), strUserName);
                                            strMessage += SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_DeveloperRoleAlreadyExist, longLCID);                                   
                                            objBackupRestoreConfiguration.StringBuilderLog.AppendLine(strMessage);
                                            blnIsProcceed = false;
                                        }
                                    }
                                }
                                else
                                {
                                    strMessage = String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_SkipQsDeveloperScenerio, longLCID), strUserName);
                                    strMessage += SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_UserNotExistOnSharepoint, longLCID);
                                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(strMessage);
                                    blnIsProcceed = false;
                                }

                                if (blnIsProcceed)
                                {
                                    // A value that is not "True" or "False", or a missing column,
                                    // throws here and is reported for this user alone.
                                    ShuttleServices.UpdateQsDeveloperMetaDataListByUserName(strSiteURL, strUserName, Convert.ToBoolean(dataRow["IsSystemPostDesigner"]), Convert.ToBoolean(dataRow["IsDDA"]), dataRow["DevProficiencyLevel"].ToString(), strLoggedInUserName);
                                }
                            }
                            catch(Exception ex)
                            {
                                Logger.Error("Error occured: ", ex);
                                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_ErrorWhileRestoringQsDeveloperScenerio, longLCID), strUserName, ex.Message));
                            }
                        }
                    }
                    // Written once every row has been tried, even if some were skipped or failed;
                    // those rows already have their own log lines.
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreCompleted, longLCID), Operation));
                }
                else
                {
                    // A missing backup file is not treated as an error: it gets its own log line
                    // and no completed-with-errors line.
                    Logger.Debug("No xml file found for restore for operation: " + Operation + " at " + strFilePath);
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreFileNotFound, longLCID), strFilePath, Operation));
                }
            }
            catch(Exception ex)
            {
                // Catches failures outside the per-row loop, such as a missing configuration key
                // or a malformed XML file, and stops the restore.
                Logger.Error("Error occured: ", ex);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.IDM_ErrorOccured, longLCID) + ex.Message);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreCompletedWithErrors, longLCID), Operation));
            }
            Logger.Debug("Exiting...");
        }
        #endregion
    }
}
