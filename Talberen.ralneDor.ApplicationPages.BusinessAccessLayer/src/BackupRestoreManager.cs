/*
 * Backs up or restores a fixed set of configuration areas, each handled by its own IBackupRestore
 * object. BackupRestore reads the "Action" entry and dispatches to Backup or Restore. Those run
 * every handler whose Operation name appears in the "Operations" text. Initialize must run before
 * the handlers are used: it builds them all around one configuration object and puts a fresh
 * StringBuilder on it, so the handlers share one log. After a run, that log text is uploaded to a
 * SharePoint list and an email about it is sent to the configured user.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.ALFManagement;
using Talberen.ralneDor.Mail;
using Talberen.ralneDor.ApplicationPages.Common;
using Microsoft.SharePoint;
using System.Globalization;
using System.Web.Security;
using System.IO;
using System.Resources;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Microsoft.SharePoint.Utilities;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public class BackupRestoreManager
    {

        /// <summary>
        /// Handlers in the order Initialize adds them, which is the order Backup and Restore run
        /// them; Initialize clears the list before refilling it, so entries never pile up across
        /// calls.
        /// </summary>
        private IList<IBackupRestore> ilstBackupRestoreItems = new List<IBackupRestore>();
        /// <summary>
        /// Created anew on each Initialize and handed to the configuration, so each call to
        /// Initialize starts an empty log.
        /// </summary>
        private StringBuilder stringBuilderLog = null;

        /// <summary>
        /// Initialize the object with parameters configured. 
        /// </summary>
        /// <param name="objBackupRestoreConfiguration"></param>
        public void Initialize(IBackupRestoreConfiguration objBackupRestoreConfiguration)
        {
            stringBuilderLog = new StringBuilder();

            // Handlers get the log through the configuration object, so it must be attached before
            // they are constructed below.
            objBackupRestoreConfiguration.StringBuilderLog = stringBuilderLog;

            ilstBackupRestoreItems.Clear();

            ilstBackupRestoreItems.Add(new LDAPBackupRestore(objBackupRestoreConfiguration));
            ilstBackupRestoreItems.Add(new RolesBackupRestore(objBackupRestoreConfiguration));
            ilstBackupRestoreItems.Add(new ApplicationServersBackupRestore(objBackupRestoreConfiguration));
            ilstBackupRestoreItems.Add(new FilesBackupRestore(objBackupRestoreConfiguration));
            ilstBackupRestoreItems.Add(new LicensesBackupRestore(objBackupRestoreConfiguration));
            ilstBackupRestoreItems.Add(new PoliciesBackupRestore(objBackupRestoreConfiguration));
            ilstBackupRestoreItems.Add(new SAPCredentialsBackupRestore(objBackupRestoreConfiguration));
            ilstBackupRestoreItems.Add(new ServerRunnerConfigBackupRestore(objBackupRestoreConfiguration));
            ilstBackupRestoreItems.Add(new SitePreferencesBackupRestore(objBackupRestoreConfiguration));
            ilstBackupRestoreItems.Add(new ApplicationSettingsBackupRestore(objBackupRestoreConfiguration));
            ilstBackupRestoreItems.Add(new EmailTemplatesBackupRestore(objBackupRestoreConfiguration));
            ilstBackupRestoreItems.Add(new ClientFeaturesBackupRestore(objBackupRestoreConfiguration));
            ilstBackupRestoreItems.Add(new AuthorizationFieldSettingsBackupRestore(objBackupRestoreConfiguration));
            ilstBackupRestoreItems.Add(new DeveloperProficiencyLevelBackupRestore(objBackupRestoreConfiguration));
            ilstBackupRestoreItems.Add(new QsDeveloperSceneriosBackupRestore(objBackupRestoreConfiguration));
            ilstBackupRestoreItems.Add(new TxDeveloperSceneriosBackupRestore(objBackupRestoreConfiguration));
            ilstBackupRestoreItems.Add(new SystemUsageLevelSettingsBackupRestore(objBackupRestoreConfiguration));
        }


        /// <summary>
        /// calls the Backup or Restore functionality w.r.t to the backup restore configuration .
        /// </summary>
        /// <param name="pconfiguration">parameters for backup and restore operations</param>
        /// <returns>returns true or false</returns>
        public bool BackupRestore(IBackupRestoreConfiguration pconfiguration)
        {
            Logger.Debug("Entering...");

            // Enum.Parse is case-sensitive and throws on an unknown name; a defined value other
            // than Backup or Restore skips the switch and returns false.
            ActionType lenuActionType = (ActionType)System.Enum.Parse(typeof(ActionType), pconfiguration.ConfigurationCollection["Action"].ToString());
            string lstrOperations = pconfiguration.ConfigurationCollection["Operations"].ToString();
            Logger.Debug("Operation :" + lstrOperations);
            bool lblnRtVal = false;
            switch (lenuActionType)
            {
                case ActionType.Backup:
                    lblnRtVal = Backup(pconfiguration, lstrOperations);
                    break;
                case ActionType.Restore:
                    lblnRtVal = Restore(pconfiguration, lstrOperations);
                    break;
            }
            Logger.Debug("Return vaalue: " + lblnRtVal);
            return lblnRtVal;
        }

        /// <summary>
        /// Creates the backup directory for all backup operations and calls the initialize method to initialize the object
        /// with the specified parameters for all objects .
        /// </summary>
        /// <param name="configuration">The parameters for the backup process</param>
        /// <param name="items">The list of operations to be performed</param>
        /// <returns>returns true or false</returns>
        public bool Backup(IBackupRestoreConfiguration configuration, string items)
        {
            try
            {
                Logger.Debug("Entering...");
                // The unchanged root is kept here because the zip is written beside the
                // timestamped folder, not inside it.
                string lstrBackupLocation = configuration.ConfigurationCollection["BackupLocation"].ToString();
                // The stamp has one-second resolution, so two backups within the same second aim
                // at the same folder name.
                string lstrbackupfolder = @"\Backup" + DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture);
                string lstrFolderlocation = configuration.ConfigurationCollection["BackupLocation"].ToString() + lstrbackupfolder;
                Logger.Debug("backupLocation : " + lstrBackupLocation + "backupfolder: " + lstrbackupfolder + "folderlocation : " + lstrFolderlocation);

                if (Directory.Exists(lstrFolderlocation))
                {
                    Directory.Delete(lstrFolderlocation);
                }

                Directory.CreateDirectory(lstrFolderlocation);
                // Overwrites the caller's entry so handlers write into the new subfolder; after
                // the call the collection holds the subfolder path, not the root.
                configuration.ConfigurationCollection["BackupLocation"] = lstrFolderlocation;
                //Initialize the objects with configuration;
                Initialize(configuration);
                foreach (IBackupRestore objBackupRestore in ilstBackupRestoreItems)
                {
                    try
                    {
                        // Matching is by substring, so a handler runs whenever its Operation text
                        // occurs anywhere in the Operations string, whatever separator is used.
                        if (items.Contains(objBackupRestore.Operation))
                        {
                            objBackupRestore.Backup();
                        }
                    }
                    catch (Exception ex)
                    {


                        // A failing handler is logged and skipped so the remaining areas are still
                        // backed up; such failures do not change the true result.
                        Logger.Error(ex.Message);
                    }
                }
                // Runs before zipping because a non-empty directory path makes it also save
                // BackupRestoreLog.txt into the folder, so the log ends up inside the zip.
                WriteLogFileInSharepoint(configuration, lstrFolderlocation);
                // For example, root R with folder "\Backup" plus stamp gives R\Backup<stamp>.zip,
                // while the working folder R\Backup<stamp> is removed once zipped.
                string zippath = lstrBackupLocation + lstrbackupfolder + ".zip";
                ZipBase.CreateZip(lstrFolderlocation, zippath);
                Directory.Delete(lstrFolderlocation, true);



                return true;


            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                // Rethrowing with "throw ex" resets the stack trace to this line.
                throw ex;

            }

        }

        public bool Restore(IBackupRestoreConfiguration configuration, string items)
        {
            Logger.Debug("Entering...");
            string lstrRestoreFolder = string.Empty;
            // Declared outside the try so the catch block can use it to localize its message; if
            // LocaleID cannot be read it stays 0.
            uint lintlocaleId = 0;
            try
            {
                string lstrRestoreFilePath = configuration.ConfigurationCollection["RestoreFile"].ToString();
                string lstrDirLocation = System.IO.Path.GetDirectoryName(lstrRestoreFilePath);
                lintlocaleId = (uint)Convert.ToInt32(configuration.ConfigurationCollection["LocaleID"].ToString());
                // The unzip folder is named after the file and sits beside it; for example,
                // C:\Bk\Backup1.zip unzips into C:\Bk\Backup1.
                lstrRestoreFolder = lstrDirLocation + @"\" + System.IO.Path.GetFileNameWithoutExtension(lstrRestoreFilePath);
                Logger.Debug("Restorefile " + lstrRestoreFilePath + "Directory name : " + lstrDirLocation + "Restore folder Location " + lstrRestoreFolder);
                if (!Directory.Exists(lstrRestoreFolder))
                {
                    Logger.Debug("Folder Location " + lstrRestoreFolder + "does not exist.");
                    Directory.CreateDirectory(lstrRestoreFolder);
                    Logger.Debug("Folder Location " + lstrRestoreFolder + "created successfully.");

                }
                ZipBase.UnzipDiskFile(lstrRestoreFolder, lstrRestoreFilePath);
                Logger.Debug("File " + lstrRestoreFolder + "unzipped successfully.");
                // Handlers read their files from this entry, so it must point at the unzipped
                // folder before they run.
                configuration.ConfigurationCollection["BackupLocation"] = lstrRestoreFolder;
                // Handlers left from an earlier call on this instance are reused as they are. They
                // still hold the configuration object they were built with, so only a fresh
                // manager gets handlers built around this call's configuration.
                if (ilstBackupRestoreItems.Count <= 0)
                {
                    Initialize(configuration);
                }

                foreach (IBackupRestore objBackupRestore in ilstBackupRestoreItems)
                {
                    try
                    {
                        if (items.Contains(objBackupRestore.Operation))
                        {
                            // As in Backup, a handler failure is logged and the loop goes on, so
                            // the method can still return true after some areas failed.
                            objBackupRestore.Restore();
                        }

                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                // Only failures outside the handler loop, such as a bad path or a failed unzip,
                // reach here; the message is added to the shared log so it shows up in the
                // uploaded log file.
                configuration.StringBuilderLog.AppendLine(Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Talberen.ralneDor.Localization.Resources.Talberen_Settings.IDM_ErrorOccured, lintlocaleId) + ex.Message);
                return false;
            }
            finally
            {
                // The finally block runs on both success and failure, so the log is always
                // uploaded. An empty path means no local copy is saved, and the unzipped folder is
                // deleted afterward.
                WriteLogFileInSharepoint(configuration, string.Empty);
                if (!string.IsNullOrEmpty(lstrRestoreFolder) && System.IO.Directory.Exists(lstrRestoreFolder))
                {
                    System.IO.Directory.Delete(lstrRestoreFolder, true);
                }
            }
            

            return true;
        }

        /// <summary>
        /// Uploads the shared log to the site's "Backup Restore Log Files" list and sends the
        /// notification email; when pstrDirectoryPath is not empty, it also saves the log there as
        /// BackupRestoreLog.txt.
        /// </summary>
        private void WriteLogFileInSharepoint(IBackupRestoreConfiguration pconfiguration, string pstrDirectoryPath)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Directory Path " + pstrDirectoryPath);
            string lstrFileName = string.Empty;
            ShuttleServices objShuttleservice = new ShuttleServices();
            string strLog = pconfiguration.StringBuilderLog.ToString();
            // The log is encoded as UTF-8 once and the same bytes are used both for the SharePoint
            // upload and for the local file.
            byte[] byteArray = Encoding.UTF8.GetBytes(strLog);
            string lstrSiteurl = pconfiguration.ConfigurationCollection["SiteURL"].ToString();
            string lstrLocalFilePath = Path.Combine(pstrDirectoryPath, "BackupRestoreLog.txt");
            Logger.Debug("Site url " + lstrSiteurl + "File Path " + lstrLocalFilePath);
            SPFolder currentFolder = null;
            SPList currentList = null;
            SPFile currentFile = null;
            using (MemoryStream stream = new MemoryStream(byteArray))
            {
                using (SPSite site = new SPSite(lstrSiteurl))
                {

                    using (SPWeb lpWeb = site.OpenWeb())
                    {

                        lstrFileName = CommonFunctions.CombineUrl(lstrSiteurl, "BackupRestoreLogFiles");
                        // Using DateTime ticks in the name makes each upload a new file, so the
                        // overwrite flag in Files.Add rarely comes into play.
                        lstrFileName = CommonFunctions.CombineUrl(lstrFileName, "BackRestore_" + DateTime.Now.Ticks.ToString() + ".txt");

                        Logger.Debug("File Url " + lstrFileName);
                        currentList = lpWeb.Lists["Backup Restore Log Files"];
                        currentFolder = currentList.RootFolder;
                        currentFile = currentFolder.Files.Add(lstrFileName, stream, true);

                        Logger.Debug("File " + lstrFileName + "added successfully.");
                        // Log file will be written into zipped backup folder.
                        if (string.IsNullOrEmpty(pstrDirectoryPath) == false)
                        {
                            using (FileStream fs = new FileStream(lstrLocalFilePath, FileMode.Create))
                            {
                                // MemoryStream.WriteTo copies the whole buffer regardless of the
                                // stream position, so the local copy is complete even though
                                // Files.Add has already read the stream.
                                stream.WriteTo(fs);
                            }
                        }
                    }
                }
                // The uploaded file is checked in only if SharePoint left it checked out, so the
                // log becomes visible in the list.
                if (SPCommonFunctions.IsFileCheckedOut(currentFile))
                {
                    currentFile.CheckIn(string.Empty);
                }
                Logger.Debug("File checked in successfully.");
                // The email refers to the log's list URL, so it is sent only after the upload has
                // succeeded.
                SendLogEmail(pconfiguration, lstrFileName);
            }
        }


        /// <summary>
        /// Any failure here is logged and swallowed, so a mail problem never turns a finished
        /// backup or restore into an error.
        /// </summary>
        private void SendLogEmail(IBackupRestoreConfiguration pconfiguration, string pstrLogFileName)
        {
            Logger.Debug("Entering...");

            Logger.Debug("log file name : " + pstrLogFileName);
            string lstrSiteURL = pconfiguration.ConfigurationCollection["SiteURL"].ToString();
            string lstrUserName = pconfiguration.ConfigurationCollection["UserName"].ToString();
            int intlocale = Convert.ToInt32(pconfiguration.ConfigurationCollection["LocaleID"]);

            Logger.Debug("Site url " + lstrSiteURL + "User Name " + lstrUserName + "Lcid " + intlocale);

            try
            {
                using (SPSite sp = new SPSite(lstrSiteURL))
                {
                    using (SPWeb currentweb = sp.OpenWeb())
                    {
                        string strSubject = string.Empty;
                        string strBody = string.Empty;
                        // The recipient address comes from resolving the configured UserName on
                        // the site.
                        SPUser user = SPCommonFunctions.EnsureUser(lstrUserName, lstrSiteURL);
                        SPUser spUservalue = currentweb.CurrentUser;

                        // EmailBody fills in the subject and body through the ref parameters,
                        // using the log file URL and the locale.
                        EmailBody.BackupRestoreLogEmail(pstrLogFileName, ref  strSubject, ref  strBody, intlocale);
                        // The third argument tells SendEmail not to HTML-encode the body, so the
                        // text built by EmailBody is sent as it is.
                        SPUtility.SendEmail(currentweb, true, false, user.Email, strSubject, strBody);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }
    }
}
