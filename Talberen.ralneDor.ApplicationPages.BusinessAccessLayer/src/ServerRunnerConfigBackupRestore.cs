/*
 * Backs up and restores the server runner configuration of one site through an XML file, and
 * writes localized progress and error lines to the shared log on the injected configuration
 * object. Backup looks up the site's configuration ID from its URL, loads up to three result
 * tables and renames them TxConfig, QsConfig and SqlConfig. It then writes them to a folder and
 * file both named after Operation under the backup location. Restore reads that same file and
 * hands the first row of each table it finds to its own add/update helper. Each helper checks that
 * its server answers before it inserts, or overwrites only when the Overwrite setting allows.
 */
#region Using Directives

using System;
using System.Web;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.IO;
using System.Collections;

using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
#endregion

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    /// <summary>
    /// Implements IBackupRestore for the server runner settings. The constants below tie Backup to
    /// Restore, because the table names written to the XML are the names Restore looks up.
    /// </summary>
    public class ServerRunnerConfigBackupRestore:IBackupRestore
    {
        /// <summary>
        /// Name of the transaction section table in the XML file; also passed into the skip message
        /// so the log says which section was skipped.
        /// </summary>
        private const string TxConfig = "TxConfig";
        private const string QsConfig = "QsConfig";
        private const string SqlConfig = "SqlConfig";

        /// <summary>
        /// Supplies the settings collection (LocaleID, SiteURL, BackupLocation, Overwrite) and the
        /// StringBuilderLog every method appends to. Backup and Restore read it on their first
        /// lines, so it must be set before they are called.
        /// </summary>
        protected IBackupRestoreConfiguration objBackupRestoreConfiguration;

        /// <summary>
        /// Stores the caller's configuration object, which carries both the input settings and the
        /// output log.
        /// </summary>
        public ServerRunnerConfigBackupRestore(IBackupRestoreConfiguration pobjIBackupRestoreConfiguration)
        {
            this.objBackupRestoreConfiguration = pobjIBackupRestoreConfiguration;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ServerRunnerConfigBackupRestore()
        {
            
        }

        /// <summary>
        /// Returns the operation name
        /// </summary>
        public string Operation
        {
            // Used for log text and as both the folder name and the file name stem, so changing it
            // moves where Backup writes and where Restore looks.
            get
            {
                return "Talberen Server Configuration";
            }
        }

        /// <summary>
        /// Backup server runner configuration to xml file
        /// </summary>
        public void Backup()
        {
            // Gets the site's configuration ID, fetches the transaction shuttle configuration as a
            // data set, renames its tables and writes it to Operation.xml under
            // BackupLocation\Operation, logging start, completion or errors to the shared log.
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            Talberen.ralneDor.Logging.Logger.Debug("Started Backup of " + this.Operation);
            // Declared outside the try so the catch block can still localize its messages; if
            // reading LocaleID fails it stays 0.
            uint intLCID = 0;
            try
            {
                // LocaleID is converted to int first and then cast to uint, the type the
                // localization call takes.
                intLCID = (uint)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);

                //Display headers
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_Stars, intLCID), Environment.NewLine, this.Operation, Environment.NewLine));
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupStarted, intLCID), this.Operation));

                // Both values come from the settings collection; a missing key throws here and
                // lands in the catch, which logs BackupCompletedWithErrors.
                string lstrSiteURL = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string lstrBackupLocation = objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();

                Talberen.ralneDor.Logging.Logger.Debug("Site url " + lstrSiteURL + "Backup dir " + lstrBackupLocation);

                SiteConfiguration lobjSiteConfiguration = new SiteConfiguration();

                // The site URL is resolved to the numeric ID that keys all three configuration
                // sections.
                int lintSiteConfigID = lobjSiteConfiguration.GetSiteConfigIDBySiteUrl(lstrSiteURL);
                Talberen.ralneDor.Logging.Logger.Debug("Site config id " +lintSiteConfigID);

                // With BackupLocation "C:\Backup" this gives "C:\Backup\Talberen Server
                // Configuration" and the file "C:\Backup\Talberen Server Configuration\Talberen
                // Server Configuration.xml"; Restore builds the same path.
                string lstrDirectoryPath = Path.Combine(lstrBackupLocation, this.Operation);
                string lstrFilePath = Path.Combine(lstrDirectoryPath, this.Operation + ".xml");

                Talberen.ralneDor.Logging.Logger.Debug("Directory path " + lstrDirectoryPath + "File path "+ lstrFilePath);

                // One call returns all sections as separate tables of a single data set.
                DataSet lobjDataSet = new ServerRunnerConfiguration().GetConfigurationForBackup(lintSiteConfigID, EnuProductType.TransactionShuttle);
                   
                // A null data set counts as no data and is reported with BackupNoDataFound instead
                // of an error.
                if (lobjDataSet != null)
                {
                    // When the data set exists but holds no tables, no file is written and no
                    // completion line is added.
                    if (lobjDataSet.Tables.Count > 0)
                    {
                        // The folder is created on first use so the StreamWriter below can open a
                        // file inside it.
                        if (!Directory.Exists(lstrDirectoryPath))
                        {
                            Talberen.ralneDor.Logging.Logger.Debug("Directory Path " + lstrDirectoryPath + "does not exist.");
                            Directory.CreateDirectory(lstrDirectoryPath);
                            Talberen.ralneDor.Logging.Logger.Debug("Directory Path " + lstrDirectoryPath + "created successfully.");
                        }

                        // Each unnamed result table is renamed only if present, in fixed order:
                        // Table becomes TxConfig, Table1 QsConfig, Table2 SqlConfig. Restore finds
                        // the sections by these names, so the order of result tables from the data
                        // layer must match.
                        if (lobjDataSet.Tables["Table"] != null)
                        {
                            lobjDataSet.Tables["Table"].TableName = Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ServerRunnerConfigBackupRestore.TxConfig;
                        }

                        if (lobjDataSet.Tables["Table1"] != null)
                        {
                            lobjDataSet.Tables["Table1"].TableName = Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ServerRunnerConfigBackupRestore.QsConfig;
                        }

                        if (lobjDataSet.Tables["Table2"] != null)
                        {
                            lobjDataSet.Tables["Table2"].TableName = Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ServerRunnerConfigBackupRestore.SqlConfig;
                        }

                        // The second argument false makes the writer replace any earlier backup
                        // file rather than append to it.
                        StreamWriter stream = new StreamWriter(lstrFilePath, false);
                        lobjDataSet.WriteXml(stream);
                        stream.Close();

                        Talberen.ralneDor.Logging.Logger.Debug("Xml file created successfully.");

                        //Display message 
                        objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupCompleted, intLCID), this.Operation));
                    }
                }
                else
                {
                    // Reached only when the data layer returned null.
                    Talberen.ralneDor.Logging.Logger.Debug("No data found for backup for operation: " + this.Operation);
                  
                        //Display error message 
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupNoDataFound, intLCID), this.Operation));
                }
            }
            catch (Exception ex)
            {
                // Any failure, including bad settings, a lookup error or an I/O error, is logged
                // with its exception, and the user log gets the message plus a
                // completed-with-errors line.
                Talberen.ralneDor.Logging.Logger.Error("Error occured: ", ex);

                //Display error message 
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.IDM_ErrorOccured, intLCID) + ex.Message);
                // Marks the whole operation as finished with errors, following the generic error
                // line above.
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupCompletedWithErrors, intLCID), this.Operation));
            }

            Talberen.ralneDor.Logging.Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Restores server runner configuration 
        /// </summary>
        public void Restore()
        {
            // Reads the XML written by Backup and restores each section it contains, in the order
            // TxConfig, QsConfig, SqlConfig, into the site whose URL is configured now, which need
            // not be the site that was backed up.
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            Talberen.ralneDor.Logging.Logger.Debug("Started Restore of " + this.Operation);
            // Kept outside the try so the outer catch can localize its message even if LocaleID
            // cannot be read.
            uint intLCID = 0;
            
            try
            {
                intLCID = (uint)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);

                //Display headers
                this.objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_Stars, intLCID), Environment.NewLine, this.Operation, Environment.NewLine));
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreStarted, intLCID), this.Operation));

                string lstrSiteURL = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string lstrRestoreLocation = objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
                // Convert.ToBoolean on a missing (null) Overwrite value returns false, so existing
                // sections are then kept and reported as skipped.
                bool lblnOverWrite = Convert.ToBoolean(objBackupRestoreConfiguration.ConfigurationCollection["Overwrite"]);

                // Must match the path Backup builds; both take BackupLocation as the base folder.
                string lstrDirectoryPath = Path.Combine(lstrRestoreLocation, this.Operation);
                string lstrFilePath = Path.Combine(lstrDirectoryPath, this.Operation + ".xml");

                Talberen.ralneDor.Logging.Logger.Debug("site url " + lstrSiteURL + "restore location " + lstrRestoreLocation + "Directory path " + lstrDirectoryPath + "OverWrite " + lblnOverWrite
                                                         + "file Path " +lstrFilePath);

                SiteConfiguration lobjSiteConfiguration = new SiteConfiguration();
                // Configuration rows are written against the ID of the current site URL.
                int lintSiteConfigID = lobjSiteConfiguration.GetSiteConfigIDBySiteUrl(lstrSiteURL);
                Talberen.ralneDor.Logging.Logger.Debug("Site config id " + lintSiteConfigID);

                // A missing file is not an error: it logs RestoreFileNotFound with the path and
                // ends without touching the database.
                if (File.Exists(lstrFilePath))
                {
                    DataSet lobjDataSet = new DataSet();
                    // ReadXml rebuilds the tables from their element names. A malformed file
                    // throws here, outside the section try blocks, and goes to the outer catch.
                    lobjDataSet.ReadXml(lstrFilePath);
                    DataTable lobjDTTxConfig=null;
                    DataTable lobjDTQuery=null;
                    DataTable lobjDTSqlShuttleConfig=null;
                    DataRow lobjDataRow = null;

                    if (lobjDataSet != null)
                    {
                        Talberen.ralneDor.Logging.Logger.Debug("File path " + lstrFilePath + "exists.");
                        // The user name and the UTC ISO 8601 timestamp are computed once, so all
                        // three sections are stamped with the same user and time.
                        string strLoggedInUserName = SPCommonFunctions.GetLoggedInUser(lstrSiteURL);
                        string strDateTime = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());

                        // Each section below has its own try/catch, so a failure in one is logged
                        // and the next section is still attempted. This outer try catches anything
                        // thrown between them, and the RestoreCompleted line is appended
                        // afterwards either way.
                        try
                        {
                            if (lobjDataSet.Tables.Count > 0)
                            {
                                // Sections missing from the file are skipped without a message, so
                                // a file with only some sections restores only those.
                                if (lobjDataSet.Tables.Contains(Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ServerRunnerConfigBackupRestore.TxConfig))
                                {
                                    lobjDTTxConfig = lobjDataSet.Tables[Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ServerRunnerConfigBackupRestore.TxConfig];

                                    // Only the first row of the table is used; more rows are
                                    // ignored and an empty table is skipped.
                                    if (lobjDTTxConfig.Rows.Count > 0)
                                    {
                                        try
                                        {
                                            //Get Rows
                                            lobjDataRow = lobjDTTxConfig.Rows[0];
                                            //Add/update TxConfig
                                            AddUpdateTxConfig(lstrSiteURL, lblnOverWrite, lintSiteConfigID, lobjDataRow, strLoggedInUserName, strDateTime, intLCID);
                                           
                                            Talberen.ralneDor.Logging.Logger.Debug("Server runner config for transaction added/updated successfully.");
                                        }
                                        catch (Exception ex)
                                        {
                                            Talberen.ralneDor.Logging.Logger.Error("Error occured: ", ex);

                                            objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_ErrorWhileRestoringServerConfigurations, intLCID), ex.Message));
                                        }
                                    }
                                }

                                // The query section gets the same treatment, passing its first row
                                // to AddUpdateQsConfig, which does not need the site URL.
                                if (lobjDataSet.Tables.Contains(Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ServerRunnerConfigBackupRestore.QsConfig))
                                {
                                    lobjDTQuery = lobjDataSet.Tables[Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ServerRunnerConfigBackupRestore.QsConfig];
                                    if (lobjDTQuery.Rows.Count > 0)
                                    {
                                        try
                                        {
                                            //Get Rows
                                            lobjDataRow = lobjDTQuery.Rows[0]; 
                                            //Add/update QsConfig
                                            AddUpdateQsConfig(lblnOverWrite, lintSiteConfigID, lobjDataRow, strLoggedInUserName, strDateTime, intLCID);

                                            Talberen.ralneDor.Logging.Logger.Debug("Server runner config for query added/updated successfully.");
                                        }
                                        catch (Exception ex)
                                        {
                                            Talberen.ralneDor.Logging.Logger.Error("Error occured: ", ex);

                                            objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_ErrorWhileRestoringServerConfigurations, intLCID), ex.Message));
                                        }
                                    }
                                }

                                // The SQL section is last; its helper checks the server by IP and
                                // port instead of by runner URL.
                                if (lobjDataSet.Tables.Contains(Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ServerRunnerConfigBackupRestore.SqlConfig))
                                {
                                    lobjDTSqlShuttleConfig = lobjDataSet.Tables[Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ServerRunnerConfigBackupRestore.SqlConfig];
                                    if (lobjDTSqlShuttleConfig.Rows.Count > 0)
                                    {
                                        try
                                        {
                                            //Get Rows
                                            lobjDataRow = lobjDTSqlShuttleConfig.Rows[0]; 
                                            //Add/update SqlConfig
                                            AddUpdateSqlConfig(lstrSiteURL, lblnOverWrite, lintSiteConfigID, lobjDataRow, strLoggedInUserName, strDateTime, intLCID);

                                            Talberen.ralneDor.Logging.Logger.Debug("Server runner config for sql shuttle added/updated successfully.");
                                        }
                                        catch (Exception ex)
                                        {
                                            Talberen.ralneDor.Logging.Logger.Error("Error occured: ", ex);

                                            objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_ErrorWhileRestoringServerConfigurations, intLCID), ex.Message));
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Catches failures outside the per-section handlers and logs them with
                            // the same server-configuration error text.
                            Talberen.ralneDor.Logging.Logger.Error("Error occured: ", ex);

                            //Display error message 
                            objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_ErrorWhileRestoringServerConfigurations, intLCID), ex.Message));
                        }
                               
                    }
                   
                    //Display message 
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreCompleted, intLCID), this.Operation));
                }
                else
                {
                    // Reached when no backup file exists at the computed path.
                    Talberen.ralneDor.Logging.Logger.Debug("No xml file found for restore for operation: " + this.Operation + " at " + lstrFilePath);
                  
                    //Display error message 
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreFileNotFound, intLCID), lstrFilePath, this.Operation));
                }
            }
            catch (Exception ex)
            {
                // Failures before or while reading the file end here and add a
                // completed-with-errors line after the generic error.
                Talberen.ralneDor.Logging.Logger.Error("Error occured: ", ex);

                //Display error message 
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.IDM_ErrorOccured, intLCID) + ex.Message);
                // Closes the operation in the log with the errors status.
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreCompletedWithErrors, intLCID), this.Operation));
            }

            Talberen.ralneDor.Logging.Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Adds/Updates the TxConfig
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="pblnOverWrite"></param>
        /// <param name="pintSiteConfigID"></param>
        /// <param name="pdrow"></param>
        /// <param name="pstrLoggedInUserName"></param>
        /// <param name="pstrCurrentDateTime"></param>
        private void AddUpdateTxConfig(string pstrSiteURL, bool pblnOverWrite, int pintSiteConfigID, DataRow pdrow, string pstrLoggedInUserName, string pstrCurrentDateTime, uint puintLcid)
        {
            // Restores the transaction section in two stages. It first writes the runner URL,
            // inserting when no configuration exists or updating when Overwrite is set. Only when
            // that write happened does it restore the posting preferences and the shuttle user.
            // When the runner URL does not answer, nothing is written.
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            Talberen.ralneDor.Logging.Logger.Debug("Parameters: site url "+ pstrSiteURL + "Over Write " +pblnOverWrite
                                                     + "Site config id " + pintSiteConfigID + "Logged In user name " + pstrLoggedInUserName
                                                     + "Current date time " + pstrCurrentDateTime + "Lcid" + puintLcid);
            // Collects the message text for the skip cases; it stays empty when the section is
            // restored.
            string strError = string.Empty;
            CentralServerRunnerCofig objCentralServerRunnerCofig = new CentralServerRunnerCofig();
            // TestConnection returns a list whose item 0 is read as the connected flag and whose
            // item 1 is appended to the skip message as the reason.
            ArrayList objResult = objCentralServerRunnerCofig.TestConnection(pdrow["SERVERRUNNERURL"].ToString().Trim());
            bool blnConnected = Convert.ToBoolean(objResult[0]);
            Talberen.ralneDor.Logging.Logger.Debug("Test connection " + blnConnected);

            //If not connected
            if (blnConnected == false)
            {
                // The skip message is formatted with the section name, e.g. "TxConfig", so the log
                // says which part was left out.
                strError = string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_SkipTalberenServer, puintLcid), Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ServerRunnerConfigBackupRestore.TxConfig);
                strError += objResult[1].ToString();

                //Display error message 
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(strError);
            }
            else
            {
                // The existing configuration is read before any change, so later steps can fall
                // back to its stored user name.
                ServerRunnerConfiguration lobjServerRunnerConfiguration = new ServerRunnerConfiguration();
                DataTable lDTConfiguration = lobjServerRunnerConfiguration.GetConfiguration(pintSiteConfigID);
                // Set only when the URL row was actually inserted or updated; it keeps the
                // preferences from being changed when an existing configuration is kept.
                bool blnCanProceed = false;
                // A non-null table is treated as an existing configuration for this site.
                if (lDTConfiguration != null) //Config already exist
                {
                    if (pblnOverWrite)  //Yes overwrite
                    {
                        blnCanProceed = true;

                        //Update 
                        lobjServerRunnerConfiguration.Update(pintSiteConfigID, pdrow["SERVERRUNNERURL"].ToString(), pstrLoggedInUserName, pstrCurrentDateTime);
                        Talberen.ralneDor.Logging.Logger.Debug("Server runner configuration updated successfully.");
                    }
                    else  //overwrite false
                    {
                        // Overwrite is off, so the stored configuration is kept and a skip line
                        // with the already-exists text is logged; the preferences below are not
                        // applied.
                        strError = string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_SkipTalberenServer, puintLcid), Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ServerRunnerConfigBackupRestore.TxConfig);
                        strError += SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_ConfigAlreadyExist, puintLcid);
                       
                       //Display error message 
                        objBackupRestoreConfiguration.StringBuilderLog.AppendLine(strError);
                    }
                }
                else  //config does not exist
                {

                    // No configuration exists yet, so the section is inserted whatever the
                    // Overwrite value is.
                    blnCanProceed = true;

                    //Insert
                    lobjServerRunnerConfiguration.Add(pintSiteConfigID, pdrow["SERVERRUNNERURL"].ToString(), pstrLoggedInUserName, pstrCurrentDateTime);
                    Talberen.ralneDor.Logging.Logger.Debug("Server runner configuration added successfully.");
                }

                if (blnCanProceed)
                {
                    // Stays 0 unless System Post is on, so that is the user ID stored with the
                    // preferences when System Post is off.
                    int lintShuttleUserId = 0;

                    // The flags come from the XML as text and are parsed with Convert.ToBoolean,
                    // which accepts "True" or "False" in any case and throws on anything else; a
                    // throw here is caught by the TxConfig handler in Restore.
                    bool lblnAutoPost = Convert.ToBoolean(pdrow["AUTOPOST"].ToString());
                    bool lblnSystemPost = Convert.ToBoolean(pdrow["SYSTEMPOST"].ToString());
                    bool lblnReviewerOrCreator = Convert.ToBoolean(pdrow["REVIEWERORCREATOR"].ToString());

                    Talberen.ralneDor.Logging.Logger.Debug("Auto post " + lblnAutoPost + "System post " + lblnSystemPost);


                    // A user is resolved only when System Post is on.
                    if (lblnSystemPost)  // if System Post is true
                    {
                        string lstrUserName = pdrow["USERNAME"].ToString();

                        Talberen.ralneDor.Logging.Logger.Debug("reviewer or creator " + lblnReviewerOrCreator);

                        // When the user named in the backup does not exist on the current site and
                        // a configuration was already present, the user name stored in that
                        // configuration is used instead; otherwise the backed-up name is kept.
                        if (!SPCommonFunctions.CheckUserExistsOnSite(pstrSiteURL, lstrUserName))
                        {
                            Talberen.ralneDor.Logging.Logger.Debug("User " +lstrUserName+ "exists on site.");
                            // Takes the user name from the first row of the stored configuration.
                            if (lDTConfiguration != null)
                            {
                                //User not on site: take user name from existing settings
                                lstrUserName = lDTConfiguration.Rows[0]["UserName"].ToString();
                                lblnReviewerOrCreator = Convert.ToBoolean(pdrow["REVIEWERORCREATOR"].ToString());
                            }
                        }
                        ShuttleUsers lobjShuttleUsers = new ShuttleUsers();
                        // The chosen user name is mapped to a shuttle user ID, using the existing
                        // entry if there is one and otherwise adding the user.
                        if (lobjShuttleUsers.UserExists(lstrUserName))
                        {
                            Talberen.ralneDor.Logging.Logger.Debug("User " +lstrUserName+ "is a shuttle user.");
                            lintShuttleUserId = lobjShuttleUsers.GetUserIdByUsername(lstrUserName);
                        }
                        else
                        {
                            // Adding the user here means that restoring System Post can create a
                            // shuttle user record as a side effect.
                            Talberen.ralneDor.Logging.Logger.Debug("User " +lstrUserName+ "is not a shuttle user.");
                            //Insert user to Shuttle users
                            lintShuttleUserId = lobjShuttleUsers.AddUser(lstrUserName);
                        }
                    }

                    //Update settings. (Auto Post, System Post, Reviewer or creator, Username)
                    //this will just update data dirctly in DB. (DON'T Call old XML web service here)
                    lobjServerRunnerConfiguration.UpdatePrefrences(lblnAutoPost, lblnSystemPost, lblnReviewerOrCreator, lintShuttleUserId, pintSiteConfigID);
                    // Reached after UpdatePrefrences, which writes the flags and user ID together
                    // for this site.
                    Talberen.ralneDor.Logging.Logger.Debug("Server runner configuration updated successfully.");
                }
            }
        }

        /// <summary>
        /// Adds/Updates the QsConfig
        /// </summary>
        /// <param name="pblnOverWrite"></param>
        /// <param name="pintSiteConfigID"></param>
        /// <param name="pdrow"></param>
        /// <param name="pstrLoggedInUserName"></param>
        /// <param name="pstrCurrentDateTime"></param>
        private void AddUpdateQsConfig(bool pblnOverWrite, int pintSiteConfigID, DataRow pdrow, string pstrLoggedInUserName, string pstrCurrentDateTime, uint puintLcid)
        {
            // Restores the query section: it checks that the runner URL answers, then inserts the
            // URL when no configuration exists or updates it when Overwrite is set. Unlike the
            // transaction section, it has no preferences or user step.
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            Talberen.ralneDor.Logging.Logger.Debug("Parameters: "); 
            string strError = string.Empty;
           
            CentralServerRunnerCofig objCentralServerRunnerCofig = new CentralServerRunnerCofig();
            // Uses the same TestConnection result layout as the transaction section: item 0 is the
            // flag and item 1 the reason.
            ArrayList objResult = objCentralServerRunnerCofig.TestConnection(pdrow["SERVERRUNNERURL"].ToString().Trim());
            bool blnConnected = Convert.ToBoolean(objResult[0]);
            Talberen.ralneDor.Logging.Logger.Debug("Test connection " + blnConnected);

            //If not connected
            if (blnConnected == false)
            {
                // The skip message names QsConfig and ends with the connection failure text.
                strError = string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_SkipTalberenServer, puintLcid), Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ServerRunnerConfigBackupRestore.QsConfig);
                strError += objResult[1].ToString();

                //Display error message 
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(strError);
            }
            else
            {
                // Uses the query-specific configuration class for the same site ID.
                Qs_ServerRunnerConfiguration lobjServerRunnerConfiguration = new Qs_ServerRunnerConfiguration();
                DataTable lDTConfiguration = lobjServerRunnerConfiguration.GetConfiguration(pintSiteConfigID);

                // As in the transaction section, a non-null table counts as an existing
                // configuration.
                if (lDTConfiguration != null) //Config already exist
                {
                    if (pblnOverWrite)  //Yes overwrite
                    {
                        //Update 
                        lobjServerRunnerConfiguration.Update(pintSiteConfigID, pdrow["SERVERRUNNERURL"].ToString(), pstrLoggedInUserName, pstrCurrentDateTime);
                        Talberen.ralneDor.Logging.Logger.Debug("Server runner configuration for query updated successfully.");
                    }
                    else  //overwrite false
                    {
                        // Overwrite is off and a configuration exists, so it is left as is and a
                        // skip line is logged.
                        strError = string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_SkipTalberenServer, puintLcid), Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ServerRunnerConfigBackupRestore.QsConfig);
                        strError += SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_ConfigAlreadyExist, puintLcid);

                        //Display error message 
                        objBackupRestoreConfiguration.StringBuilderLog.AppendLine(strError);
                    }
                }
                else  //config does not exist
                {
                    //Insert
                    lobjServerRunnerConfiguration.Add(pintSiteConfigID, pdrow["SERVERRUNNERURL"].ToString(), pstrLoggedInUserName, pstrCurrentDateTime);
                    Talberen.ralneDor.Logging.Logger.Debug("Server runner configuration for query added successfully.");
                }
            }
        }

        /// <summary>
        /// Adds/Updates the SqlConfig
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="pblnOverWrite"></param>
        /// <param name="pintSiteConfigID"></param>
        /// <param name="pdrow"></param>
        /// <param name="pstrLoggedInUserName"></param>
        /// <param name="pstrCurrentDateTime"></param>
        private void AddUpdateSqlConfig(string pstrSiteURL, bool pblnOverWrite, int pintSiteConfigID, DataRow pdrow, string pstrLoggedInUserName, string pstrCurrentDateTime, uint puintLcid)
        {
            // Restores the SQL section: it pings the server at IP:port, then inserts or, when
            // Overwrite is set, updates the stored IP and port for the site. Unlike the other
            // sections it does not pass a timestamp to the data layer.
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            Talberen.ralneDor.Logging.Logger.Debug("Parameters: ");
            string strError = string.Empty;
            //check if sql shuttle running
            string strSqlShuttleUrl = pdrow["SQLSHUTTLEIP"].ToString().Trim() + ":" + pdrow["SQLSHUTTLEPORT"].ToString().Trim();
            // A false ping skips the section and writes nothing to the database.
            if (ScheduledJobService.PingServerRunnerObject(strSqlShuttleUrl) == false)
            {
                strError = string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_SkipTalberenServer, puintLcid), Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ServerRunnerConfigBackupRestore.SqlConfig);
                // Appends a second localized message formatted with the pinged address as its
                // first argument and an empty string as its second.
                strError += string.Format( SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_DeveloperRoleAlreadyExist, puintLcid), strSqlShuttleUrl,string.Empty);
                
                //Display error message 
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(strError);
            }
            else
            {
                // Reads the stored SQL shuttle IP configuration for this site before deciding
                // between insert and update.
                SQLSHUTTLEIPConfiguration objSQLSHUTTLEIPConfiguration = new SQLSHUTTLEIPConfiguration();
                DataTable lDTConfiguration = objSQLSHUTTLEIPConfiguration.GetSqlShuttleIPConfig(pintSiteConfigID);

                // Here an existing configuration means a non-null table with at least one row, so
                // an empty table leads to an insert.
                if (lDTConfiguration != null && lDTConfiguration.Rows.Count > 0) //Config already exist
                {
                    if (pblnOverWrite)  //Yes overwrite
                    {
                        //Update 
                        objSQLSHUTTLEIPConfiguration.UpdateSqlShuttleIPConfig(pdrow["SQLSHUTTLEIP"].ToString(), pdrow["SQLSHUTTLEPORT"].ToString(), pintSiteConfigID, pstrLoggedInUserName);
                    }
                    else  //overwrite false
                    {
                        // Overwrite is off, so the stored IP and port are kept and a skip line is
                        // logged.
                        strError = string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_SkipTalberenServer, puintLcid), Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.ServerRunnerConfigBackupRestore.SqlConfig);
                        strError += SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_ConfigAlreadyExist, puintLcid);
                       
                        //Display error message 
                        objBackupRestoreConfiguration.StringBuilderLog.AppendLine(strError);
                    }
                }
                else  //config does not exist
                {
                    //Insert
                    objSQLSHUTTLEIPConfiguration.AddSqlShuttleIPConfig(pdrow["SQLSHUTTLEIP"].ToString(), pdrow["SQLSHUTTLEPORT"].ToString(), pintSiteConfigID, pstrLoggedInUserName);

                }
                // Logged only on the path where the server answered; the unreachable path returns
                // without it.
                Talberen.ralneDor.Logging.Logger.Debug("Exiting...");
            }
        }
    }
}
