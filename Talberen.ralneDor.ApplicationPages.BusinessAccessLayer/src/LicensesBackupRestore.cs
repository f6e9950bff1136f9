/*
 * Backs up every licence assignment that LicenseAssignment.GetAssignmentsForBackup returns into
 * Licenses/Licenses.xml under BackupLocation. Restore reads that file and re-assigns each row in
 * turn. A row is skipped if its user is not on the "SiteURL" site or already has the product. It
 * is also skipped if its activation has no seat row, no free seat, or an expiry before today. Each
 * successful assignment is followed by an update of that activation's available count. All
 * outcomes go to the shared StringBuilderLog in the "LocaleID" locale.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq.Expressions;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    /// <summary>
    /// Backs up the licence assignments (user, product, activation) and restores them onto
    /// activations of this farm. A restored assignment takes a seat of its activation, so an
    /// activation that is missing here, expired or full assigns nothing. Assignments that exist
    /// are kept whatever the Overwrite setting.
    /// </summary>
    public class LicensesBackupRestore : IBackupRestore
    {
        /// <summary>
        /// Shared with the caller. Its ConfigurationCollection must hold BackupLocation and
        /// LocaleID, and Restore also reads SiteURL.
        /// </summary>
        protected IBackupRestoreConfiguration objBackupRestoreConfiguration;

        public LicensesBackupRestore(IBackupRestoreConfiguration pobjIBackupRestoreConfiguration)
        {
            objBackupRestoreConfiguration = pobjIBackupRestoreConfiguration;
        }

        public string Operation
        {
            get { return "Licenses"; }
        }

        /// <summary>
        /// For example, a BackupLocation of D:\Backup gives D:\Backup\Licenses\Licenses.xml.
        /// </summary>
        private string FilePath
        {
            get { return Path.Combine(Path.Combine(objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString(), Operation), Operation + ".xml"); }
        }

        /// <summary>
        /// Looks up the resource string the expression names in the given locale, formats it with
        /// the arguments, and appends one line.
        /// </summary>
        private void Log(Expression<Func<string>> pobjMessage, uint puintLocaleId, params object[] parrArgs)
        {
            objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, pobjMessage, puintLocaleId), parrArgs));
        }

        public void Backup()
        {
            Logger.Debug("Started Backup of " + Operation);
            // Starts at 0 so the catch block can log even if reading LocaleID throws.
            uint localeId = 0;
            try
            {
                localeId = (uint)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                Log(() => Talberen_Settings.BackupRestoreLog_IDM_Stars, localeId, Environment.NewLine, Operation, Environment.NewLine);
                Log(() => Talberen_Settings.BackupRestoreLog_IDM_BackupStarted, localeId, Operation);
                // The folder is created before the assignments are read, so a failed query can
                // leave an empty folder.
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                DataTable dtbl = new LicenseAssignment().GetAssignmentsForBackup();
                // DataTable.WriteXml needs a name; it also becomes the row element name,
                // "Licenses".
                dtbl.TableName = Operation;
                dtbl.WriteXml(FilePath);
                Log(() => Talberen_Settings.BackupRestoreLog_IDM_BackupCompleted, localeId, Operation);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                // Appended directly rather than through Log, so the exception text is not parsed
                // as a format string.
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.IDM_ErrorOccured, localeId) + ex.Message);
                Log(() => Talberen_Settings.BackupRestoreLog_IDM_BackupCompletedWithErrors, localeId, Operation);
            }
        }

        public void Restore()
        {
            Logger.Debug("Started Restore of " + Operation);
            uint localeId = 0;
            try
            {
                localeId = (uint)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                Log(() => Talberen_Settings.BackupRestoreLog_IDM_Stars, localeId, Environment.NewLine, Operation, Environment.NewLine);
                Log(() => Talberen_Settings.BackupRestoreLog_IDM_RestoreStarted, localeId, Operation);
                // Used both to check each user on the site and to name the logged-in user who
                // records the assignment.
                string strSiteUrl = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                if (!File.Exists(FilePath))
                {
                    Log(() => Talberen_Settings.BackupRestoreLog_IDM_RestoreFileNotFound, localeId, FilePath, Operation);
                    return;
                }
                DataSet dset = new DataSet();
                // The file carries no schema, so every column comes back as a string.
                dset.ReadXml(FilePath);
                // Both helpers are created once and reused for all rows.
                LicenseAssignment objLicenseAssignment = new LicenseAssignment();
                LicensesActivated objLicensesActivated = new LicensesActivated();
                foreach (DataTable dtbl in dset.Tables)
                {
                    foreach (DataRow drow in dtbl.Rows)
                    {
                        // These values are read before the per-row try so its catch can name the
                        // user and product. A missing column therefore throws to the outer catch
                        // and ends the restore.
                        string strUserName = drow["USERNAME"].ToString();
                        string strPID = drow["PID"].ToString();
                        string strActivationID = drow["LICENSEACTIVATIONID"].ToString();
                        try
                        {
                            // Users that are not on the site are skipped, so nothing is assigned
                            // to them.
                            if (!SPCommonFunctions.CheckUserExistsOnSite(strSiteUrl, strUserName))
                            {
                                Log(() => Talberen_Settings.BackupRestoreLog_IDM_UserNotExistOnSharepoint, localeId, strUserName);
                                continue;
                            }
                            int intUID = new ShuttleUsers().GetUserIdByUsername(strUserName);
                            // An existing assignment is kept and logged; the Overwrite setting is
                            // never read.
                            if (objLicenseAssignment.IsProductExistsByUID(intUID, strPID))
                            {
                                Log(() => Talberen_Settings.BackupRestoreLog_IDM_Licensealreadyexistforuser, localeId, strUserName, strPID);
                                continue;
                            }
                            // Seat counts and expiry are both looked up by the activation id
                            // stored in the backup row.
                            DataTable dtblSeats = objLicensesActivated.GetTotalAndAvailableCountByLicenseActivationId(strActivationID);
                            DataTable dtblExpiry = objLicensesActivated.GetExpiryDateByLicenseactivationID(strActivationID);
                            // If there is no expiry row, the text is empty and the expiry test
                            // below is skipped.
                            string strExpiry = dtblExpiry.Rows.Count > 0 ? dtblExpiry.Rows[0]["EXPIRYDATE"].ToString() : string.Empty;
                            // A row is skipped if there is no seat row, if no licences are
                            // available, or if the expiry date falls before today. The check
                            // compares dates only, so an activation that expires today still
                            // assigns and one that expired yesterday is skipped.
                            if (dtblSeats.Rows.Count == 0 || Convert.ToInt32(dtblSeats.Rows[0]["AvailableNumberOfLicenses"]) <= 0
                                || (strExpiry.Length > 0 && CommonFunctions.GetCurrentCultureDateTime(strExpiry).Date < DateTime.Now.Date))
                            {
                                Log(() => Talberen_Settings.BackupRestoreLog_IDM_SkipAssignmentForProductActivationNotFound, localeId, strUserName, strPID);
                                continue;
                            }
                            // The first item of the result converts to the success flag. The third
                            // item gives the activation id whose available count is then updated.
                            ArrayList alResult = objLicenseAssignment.AssignProductByUserIDAndLicenseActivationID(intUID, strPID, strActivationID, SPCommonFunctions.GetLoggedInUser(strSiteUrl));
                            if (Convert.ToBoolean(alResult[0]))
                                objLicensesActivated.UpdateAvailableByLicenseActivationId(alResult[2].ToString(), false);
                        }
                        catch (Exception ex)
                        {
                            // Logs the user and product of the failing row and goes on with the
                            // next one.
                            Logger.Error("Error occured: ", ex);
                            Log(() => Talberen_Settings.BackupRestoreLog_IDM_ErrorWhileRestoringLicenseAssignment, localeId, strUserName, strPID, ex.Message);
                        }
                    }
                }
                // Logged as completed even when rows failed; only errors outside the loop give the
                // "with errors" line.
                Log(() => Talberen_Settings.BackupRestoreLog_IDM_RestoreCompleted, localeId, Operation);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                // Appended directly rather than through Log, so the exception text is not parsed
                // as a format string.
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.IDM_ErrorOccured, localeId) + ex.Message);
                Log(() => Talberen_Settings.BackupRestoreLog_IDM_RestoreCompletedWithErrors, localeId, Operation);
            }
        }
    }
}
