/*
 * Backs up the site's client feature settings to an XML file and restores them from it. Backup and
 * Restore both read LocaleID, SiteURL and BackupLocation from the configuration passed to the
 * one-argument constructor, and they append localized progress lines to that configuration's
 * StringBuilderLog. Restore also reads Overwrite. Backup writes the DataSet from ShuttleServices
 * to BackupLocation\Client Features\Client Features.xml, and Restore reads the same path back.
 * When Overwrite is true, Restore calls FillControlledClientFeatureTable for each row before
 * updating that row through ShuttleServices. The parameterless constructor leaves the
 * configuration field unset.
 */
using System;
using System.Data;
using System.IO;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    /// <summary>
    ///Implements the Backup and Restore for 'ClientFeatures' activities
    /// </summary>
    public class ClientFeaturesBackupRestore : IBackupRestore
    {

        /// <summary>
        /// Shared by Backup and Restore. ConfigurationCollection supplies the LocaleID, SiteURL,
        /// BackupLocation and Overwrite entries, and StringBuilderLog gathers the user-facing log
        /// text both methods build.
        /// </summary>
        protected IBackupRestoreConfiguration objBackupRestoreConfiguration;

        public ClientFeaturesBackupRestore(IBackupRestoreConfiguration pobjIBackupRestoreConfiguration)
        {
            objBackupRestoreConfiguration = pobjIBackupRestoreConfiguration;
        }

        public ClientFeaturesBackupRestore()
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
                // This value is used in log text and also as both the folder name and the file
                // name. Changing it changes where Backup writes and where Restore looks, so files
                // from an earlier backup would no longer be found. For example, BackupLocation
                // D:\Backups gives D:\Backups\Client Features\Client Features.xml.
                return "Client Features";
            }
        }

        /// <summary>
        /// Backup method
        /// </summary>
        public void Backup()
        {
            Logger.Debug("Entering...");
            Logger.Debug("Started Backup of " + this.Operation);
            // Declared outside the try so the catch block can still localize its messages. If
            // reading LocaleID throws, it stays 0.
            uint intLocaleID = 0;
            try
            {
                // Convert.ToInt32 turns a null entry into 0, so a missing LocaleID gives locale 0
                // rather than an exception.
                intLocaleID = (uint)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                string strSiteURL = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string strBackupLocation = objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();

                // The banner format takes three arguments (newline, operation name, newline),
                // which set the section header apart in the combined log.
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_Stars, intLocaleID), Environment.NewLine, Operation, Environment.NewLine));
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_BackupStarted, intLocaleID), Operation));

                string strOperationFolder = Path.Combine(strBackupLocation, Operation);
                // Creates the operation folder only when it is missing. CreateDirectory also
                // creates any missing parent folders under BackupLocation.
                if (!Directory.Exists(strOperationFolder))
                {
                    Directory.CreateDirectory(strOperationFolder);
                }
                string strFilePath = Path.Combine(strOperationFolder, Operation + ".xml");

                ShuttleServices objShuttleService = new ShuttleServices();
                DataSet objClientFeturesDataSet;
                objClientFeturesDataSet =  objShuttleService.GetClientFeturesValuesBySite((strSiteURL));

                // Only a null DataSet counts as no data. A DataSet with empty tables is still
                // written out as an XML file.
                if (objClientFeturesDataSet != null)
                {
                    // Passing false replaces any file left by an earlier backup instead of
                    // appending to it.
                    StreamWriter objStreamWriter = new StreamWriter(strFilePath, false);
                    // WriteXml with a TextWriter writes the data without an inline schema. Restore
                    // therefore gets inferred string columns back, which is why it converts each
                    // value by column name.
                    objClientFeturesDataSet.WriteXml(objStreamWriter);
                    objStreamWriter.Close();
                    Logger.Debug("XML file created at " + strFilePath);
                    Logger.Debug("Backup completed successfully for " + Operation);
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
                // Any failure in the backup is logged and reported in StringBuilderLog as
                // completed with errors instead of being rethrown. Callers learn of it only
                // through the log text.
                Logger.Error("Error occured: ", ex);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.IDM_ErrorOccured, intLocaleID) +ex.Message);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_BackupCompletedWithErrors, intLocaleID), Operation));
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Restore method
        /// </summary>
        public void Restore()
        {
            Logger.Debug("Entering...");
            // Kept outside the try so the outer catch can localize its messages even if the
            // LocaleID read fails.
            uint intLocaleID = 0;
            try
            {
                intLocaleID = (uint)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_Stars, intLocaleID), Environment.NewLine, Operation, Environment.NewLine));
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_RestoreStarted, intLocaleID), Operation));
                
                string strSiteURL = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string strBackupLocation = objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
                // Convert.ToBoolean turns a null entry into false. A missing Overwrite setting
                // therefore means no feature is changed, and only the notice message is logged for
                // each row.
                bool blnOverwrite = Convert.ToBoolean(objBackupRestoreConfiguration.ConfigurationCollection["Overwrite"]);
                string strOperationFolder = Path.Combine(strBackupLocation, Operation);
                string strFilePath = Path.Combine(strOperationFolder, Operation + ".xml");
                // The user and the UTC ISO 8601 timestamp are computed once, so every row updated
                // in this run carries the same user and time.
                string strUserName = SPCommonFunctions.GetLoggedInUser(strSiteURL);
                string strFormattedTime = SPCommonFunctions.GetISO8601FormattedString(System.DateTime.Now.ToUniversalTime());

                ShuttleServices objShuttleService = new ShuttleServices();
                SiteConfiguration objSiteConfiguration = new SiteConfiguration();
                // The site configuration id is resolved once from the URL. It is used both for
                // seeding and for every row update.
                int intSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteUrl(strSiteURL);
                DataSet objClientFeaturesDataSet = new DataSet();

                // A missing backup file is reported as file not found, not treated as an error,
                // and nothing is changed.
                if (System.IO.File.Exists(strFilePath))
                {
                    objClientFeaturesDataSet.ReadXml(strFilePath);
                    // Walks every table and row the file produced. Each row must have
                    // ClientFeatureId, ControlledByServer and DefaultValue columns, or that row
                    // fails inside the per-row try.
                    foreach (DataTable objDataTable in objClientFeaturesDataSet.Tables)
                    {
                        foreach (DataRow objDataRow in objDataTable.Rows)
                        {
                            // The per-row try lets one bad row log its own error while the
                            // remaining rows are still restored.
                            try
                            {
                                if (blnOverwrite==true)
                                {
                                    // Called for every row, not once per restore. It adds the
                                    // master feature list for the site only when
                                    // IsClientFeaturExistForSite reports none, so in later calls
                                    // it usually just checks.
                                    FillControlledClientFeatureTable(intSiteConfigId, strUserName);
                                    objShuttleService.UpdateClientFeatureBySiteConfigId(intSiteConfigId, Convert.ToInt32(objDataRow["ClientFeatureId"]), Convert.ToBoolean(objDataRow["ControlledByServer"]), objDataRow["DefaultValue"].ToString(), strUserName, strFormattedTime);
                                }
                                else
                                {
                                    // With Overwrite off, this localized notice is appended once
                                    // for each row in the file, and no data is changed.
                                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_ManageClientFeatures, intLocaleID));
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("Error occured: ", ex);
                                // The error line repeats the row's ClientFeatureId,
                                // ControlledByServer and DefaultValue along with the exception
                                // message, so the failing feature can be found in the log.
                                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_ErrorWhileRestoringClientFeature, intLocaleID), objDataRow["ClientFeatureId"].ToString(), objDataRow["ControlledByServer"], objDataRow["DefaultValue"].ToString(), ex.Message));
                            }
                        }
                    }
                    // Restore completed is appended even when some rows failed. Those failures
                    // show only in the per-row error lines above it.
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
                Logger.Error("Error occured: ", ex);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.IDM_ErrorOccured, intLocaleID) + ex.Message);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_RestoreCompletedWithErrors, intLocaleID), Operation));
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        ///     Fill Controlled ClientFeature Table
        /// </summary>
        protected void FillControlledClientFeatureTable(int pintSiteConfigId, string pstrCurrentuser)
        {
            // Seeds the site's client feature rows. If IsClientFeaturExistForSite returns false,
            // each row of GetListOfCLientFeatures is added for the site, using that row's
            // ClientFeatureId and DefaultValue, a false flag, the given user and a fresh
            // timestamp.
            int intClientFeatureID = 0;
            ClientFeatures objClientFeatuers = null;
            bool blnResult = false;
            string strDefaultValue = string.Empty;
            bool blnCntFeatureExit = false;
            DataTable dt = null;
            string strFormattedTime = string.Empty;

            try
            {
                Logger.Debug("Entering...");
                objClientFeatuers = new ClientFeatures();
                blnCntFeatureExit = objClientFeatuers.IsClientFeaturExistForSite(pintSiteConfigId);
                if (!blnCntFeatureExit)
                {
                    Logger.Debug("Feature does not exist.");
                    dt = objClientFeatuers.GetListOfCLientFeatures();
                    foreach (DataRow dr in dt.Rows)
                    {
                        intClientFeatureID = Convert.ToInt32(dr["ClientFeatureId"]);
                        strDefaultValue = dr["DefaultValue"].ToString();
                        // The timestamp is taken again for each row, so rows seeded in one call
                        // can carry slightly different times.
                        strFormattedTime = SPCommonFunctions.GetISO8601FormattedString(System.DateTime.Now.ToUniversalTime());
                        blnResult = objClientFeatuers.AddClientFeatureBySiteConfigId(pintSiteConfigId, intClientFeatureID, strDefaultValue, false, pstrCurrentuser, strFormattedTime);
                    }
                }
                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                // Errors are only logged here. Restore is not told about them and goes on to call
                // UpdateClientFeatureBySiteConfigId for the row regardless.
                Logger.Error("Error occured: ", ex);
            }
            finally
            {
                objClientFeatuers = null;
            }
        }

        #endregion
    }
}
