/*
 * Writes every email template, body included, to an XML file and later reapplies the templates
 * from that file. Backup takes the table from ManageEmailTemplates.GetEmailTemplatesWithBody and
 * writes it to BackupLocation\Email Templates\Email Templates.xml. Restore reads the same path
 * back and, only when the Overwrite setting is true, calls UpdateEmailTemplate for each row of
 * every table in the file. Both methods read their settings from the shared
 * IBackupRestoreConfiguration and append localized progress and error lines to its
 * StringBuilderLog instead of rethrowing.
 */
namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    using System;
    using System.IO;
    using System.Data;
    using Localization;
    using Localization.Resources;
    using Logging;

    /// <summary>
    /// Backup and restore for Email Templates
    /// </summary>
    public class EmailTemplatesBackupRestore : IBackupRestore
    {
        /// <summary>
        /// common object variable
        /// </summary>
        protected IBackupRestoreConfiguration objBackupRestoreConfiguration;

        /// <summary>
        /// Initializes a new instance of the EmailTemplatesBackupRestore class
        /// </summary>
        /// <param name="pobjIBackupRestoreConfiguration">configurations</param>
        public EmailTemplatesBackupRestore(IBackupRestoreConfiguration pobjIBackupRestoreConfiguration)
        {
            // Backup and Restore use this field without a null check, so the parameterless
            // constructor leaves the instance unusable unless the field is set later.
            this.objBackupRestoreConfiguration = pobjIBackupRestoreConfiguration;
        }

        /// <summary>
        /// Initializes a new instance of the EmailTemplatesBackupRestore class
        /// </summary>
        public EmailTemplatesBackupRestore()
        {
        }

        /// <summary>
        /// Gets Email Templates string 
        /// </summary>
        public string Operation
        {
            get
            {
                // This name is also the folder and file name, so Backup and Restore both depend on
                // it not changing.
                return "Email Templates";
            }
        }

        /// <summary>
        /// Backup Email templates
        /// </summary>
        public void Backup()
        {
            Logger.Debug("Entering...");
            Logger.Debug("Started Backup of " + this.Operation);
            uint lcid = 0;

            try
            {
                // LocaleID is read before the other settings so that the messages that follow,
                // including those in the catch, are localized.
                lcid = (uint)Convert.ToInt32(this.objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);

                string strSiteUrl = this.objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string strBackupDirectory = this.objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_Stars, lcid), Environment.NewLine, this.Operation, Environment.NewLine));
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupStarted, lcid), this.Operation));

                // With BackupLocation "D:\Backups", the file is "D:\Backups\Email Templates\Email
                // Templates.xml", the path Restore reads.
                string strLocalPath = Path.Combine(strBackupDirectory, this.Operation);

                if (!Directory.Exists(strLocalPath))
                {
                    Directory.CreateDirectory(strLocalPath);
                }

                string strFilePath = Path.Combine(strLocalPath, this.Operation + ".xml");

                Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ManageEmailTemplates objManageEmailTemplates = new ManageEmailTemplates();
                DataTable dtblEmailTemplates = objManageEmailTemplates.GetEmailTemplatesWithBody();

                // A null table gives the no-data message and writes no file; an empty but non-null
                // table is still written.
                if (dtblEmailTemplates != null)
                {
                    // The writer replaces any earlier file, because false turns off appending.
                    StreamWriter strmWriter = new StreamWriter(strFilePath, false);
                    dtblEmailTemplates.WriteXml(strmWriter);
                    strmWriter.Close();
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
                Logger.Error("Error occured: ", ex);
                // Failures are reported in the log, and the exception is not passed on to the
                // caller.
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.IDM_ErrorOccured, lcid) + ex.Message);
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupCompletedWithErrors, lcid), this.Operation));
            }

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Restore all the Email Templates, which are present in an xml file provided by the user.
        /// </summary>
        public void Restore()
        {
            Logger.Debug("Entering...");
            uint lcid = 0;

            try
            {
                lcid = (uint)Convert.ToInt32(this.objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_Stars, lcid), Environment.NewLine, this.Operation, Environment.NewLine));
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreStarted, lcid), this.Operation));
                string strSiteUrl = this.objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string strBackupDirectory = this.objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
                // Convert.ToBoolean turns a null entry into false and parses "true" or "false" in
                // any case; any other text throws FormatException, which the outer catch reports.
                bool blnOverwrite = Convert.ToBoolean(this.objBackupRestoreConfiguration.ConfigurationCollection["Overwrite"]);

                string strLocalPath = Path.Combine(strBackupDirectory, this.Operation);

                string strFilePath = Path.Combine(strLocalPath, this.Operation + ".xml");
                string strCurrentuser = Talberen.ralneDor.ApplicationPages.Common.SPCommonFunctions.GetLoggedInUser(strSiteUrl);
                Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ManageEmailTemplates objManageEmailTemplates = new ManageEmailTemplates();
                DataSet dsRestoreBackup = new DataSet();

                if (File.Exists(strFilePath))
                {
                    dsRestoreBackup.ReadXml(strFilePath);
                    // Every table in the file is processed whatever its name, unlike the lookup by
                    // table name used for application settings.
                    foreach (DataTable dtbl in dsRestoreBackup.Tables)
                    {
                        foreach (DataRow row in dtbl.Rows)
                        {
                            try
                            {
                                // Call update method                                
                                if (blnOverwrite)
                                {
                                    // LocaleID is converted from the text ReadXml produces to int,
                                    // and Key, Subject and Value are passed on as strings.
                                    objManageEmailTemplates.UpdateEmailTemplate(Convert.ToInt32(row["LocaleID"]), row["Key"].ToString(), row["Subject"].ToString(), row["Value"].ToString());
                                }
                                else
                                {
                                    this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_SkipEmailTemplates, lcid));
                                }
                            }
                            catch (Exception innerex)
                            {
                                Logger.Error("Error occured: ", innerex);
                                // The message format takes five arguments: key, locale ID,
                                // subject, value and the error text. After logging it, the loop
                                // continues with the next row.
                                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_ErrorWhileRestoringEmailTemplates, lcid), row["Key"], row["LocaleID"], row["Subject"], row["Value"], innerex.Message));
                            }
                        }
                    }

                    // This line is logged even if every row failed or was skipped.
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
                // Errors before or around the row loop, such as a failed ReadXml, end the restore
                // here with a completed-with-errors message.
                Logger.Error("Error occured: ", ex);
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.IDM_ErrorOccured, lcid) + ex.Message);
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreCompletedWithErrors, lcid), this.Operation));
            }

            Logger.Debug("Exiting...");
        }
    }
}
