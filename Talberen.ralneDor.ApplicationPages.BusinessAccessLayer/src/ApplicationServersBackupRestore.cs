/*
 * Saves one site's application server configuration rows to an XML file and restores them into a
 * site, as one IBackupRestore operation. Backup and Restore both read their inputs (locale, site
 * URL, backup folder, and for Restore the Overwrite flag) from the shared configuration object's
 * ConfigurationCollection. Both append localized progress lines to that object's StringBuilderLog,
 * so the object must be supplied before either method is called. Backup writes the site's table to
 * a fixed path under the backup folder, and Restore reads that same path back, deciding per row
 * whether to skip, update or add a server. Exceptions raised inside each method's try block are
 * logged and written to the log text instead of propagating.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;

using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Logging;
using System.Data;
using Talberen.ralneDor.Localization;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    /// <summary>
    /// To Back Up Application Server
    /// </summary>
    public class ApplicationServersBackupRestore : IBackupRestore
    {
        #region Constructor
        /// <summary>
        /// Shared source of settings and sink for the user-facing log; Backup and Restore
        /// dereference it on their first configuration read, so it must be set through the
        /// constructor below before either runs.
        /// </summary>
        protected IBackupRestoreConfiguration objBackupRestoreConfiguration;
        /// <summary>
        /// Stores the configuration object that supplies the settings and collects the log text for
        /// both operations.
        /// </summary>
        public ApplicationServersBackupRestore(IBackupRestoreConfiguration pobjIBackupRestoreConfiguration)
        {
            this.objBackupRestoreConfiguration = pobjIBackupRestoreConfiguration;
        }
        /// <summary>
        /// Leaves the configuration field unset, so an instance built this way cannot run Backup or
        /// Restore until the field is assigned.
        /// </summary>
        public ApplicationServersBackupRestore()
        {

        }
        #endregion
        /// <summary>
        /// gets the operation name
        /// </summary>
        public string Operation
        {
            // This text also names the backup subfolder and the XML file, so changing it changes
            // where Backup writes and where Restore looks.
            get { return "Application Servers"; }
        }

        /// <summary>
        /// To Back Up Application Server
        /// </summary>
        public void Backup()
        {
            // Declared before the try block so the catch block can still localize its messages; if
            // reading LocaleID fails, it stays 0 and that value is passed to the lookups.
            uint intLocaleId = 0;
            try
            {
                Talberen.ralneDor.Logging.Logger.Debug("Entering...");
                Logger.Debug("Started Backup of " + Operation);
                intLocaleId = (uint)Convert.ToInt32(this.objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                // The Stars resource is formatted with three arguments (newline, operation name,
                // newline), which frames a section header for this operation in the log.
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(
                    string.Format(Localization.SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_Stars, intLocaleId)
                    , Environment.NewLine, Operation, Environment.NewLine));
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(Localization.SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_BackupStarted, intLocaleId), Operation));



                string strSiteURL;
                strSiteURL = this.objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string strBackupLocation;
                strBackupLocation = this.objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
                string strSiteID = this.objBackupRestoreConfiguration.ConfigurationCollection["SiteID"].ToString();
                // The server query below is keyed by the site id derived from the site URL.
                string strSiteId = SPCommonFunctions.GetSiteIDBySiteUrl(strSiteURL);
                Logger.Debug("Site url : " + strSiteURL + "Backup Dir : " + strBackupLocation + " site ID " + strSiteID + "str site id : " + strSiteId);
                SapServersConfiguration objSapServersConfiguration = new SapServersConfiguration();

                // A null or empty result takes the else branch, so no folder or file is created
                // and any file from an earlier backup at that path is left as it was.
                DataTable dtbl = objSapServersConfiguration.GetSapServerConfigurationListBySiteIdWithDetails(strSiteId);
                if (dtbl != null && dtbl.Rows.Count > 0)
                {
                    Logger.Debug("Found Application servers Count" + dtbl.Rows.Count.ToString());
                    // For example, a BackupLocation of D:\bak gives the folder D:\bak\Application
                    // Servers, and the file becomes D:\bak\Application Servers\Application
                    // Servers.xml.
                    string strDirPath = Path.Combine(strBackupLocation, Operation);
                    if (!Directory.Exists(strDirPath))
                    {
                        Logger.Debug("Dir  Path : " + strDirPath + "dors not exist.");
                        Directory.CreateDirectory(strDirPath);
                        Logger.Debug("Dir  Path : " + strDirPath + "Created successfully. ");
                    }
                    string strFilePath = Path.Combine(strDirPath, Operation + ".xml");

                    // The append argument is false, so an existing file at this path is replaced
                    // rather than extended.
                    StreamWriter writer = new StreamWriter(strFilePath, false);
                    // The column names written here are the ones Restore reads back by name, such
                    // as ServerTypeId, SystemId and Client, so renaming a column in the query
                    // result breaks restore of files made after the change.
                    dtbl.WriteXml(writer);
                    writer.Close();
                    Logger.Debug("XML file created at " + strFilePath);
                    Logger.Debug("Backup completed successfully for " + Operation);
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(
                        string.Format(Localization.SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_BackupCompleted, intLocaleId), Operation));
                }
                else
                {
                    Logger.Debug("No data found for backup for operation: " + Operation);
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(
                        string.Format(Localization.SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_BackupNoDataFound, intLocaleId), Operation));
                }

            }
            catch (Exception ex)
            {
                // Any failure above (bad LocaleID, missing configuration key, query, folder or
                // file error) ends up here, and the log records the message plus a
                // completed-with-errors line instead of the normal completion line.
                Talberen.ralneDor.Logging.Logger.Error("Error occured: ", ex);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(Localization.SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.IDM_ErrorOccured, intLocaleId) + ex.Message);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(Localization.SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_BackupCompletedWithErrors, intLocaleId), Operation));

            }
            Talberen.ralneDor.Logging.Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Restore Application Servers
        /// </summary> 
        public void Restore()
        {
            // Unlike Backup, the entry lines are logged before the try block, but the locale is
            // still read inside it so a bad LocaleID is reported through the catch below.
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            Logger.Debug("Started Restore of " + Operation);
            uint intLocaleId = 0;
            try
            {

                intLocaleId = (uint)Convert.ToInt32(this.objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(
                string.Format(Localization.SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_Stars, intLocaleId)
                , Environment.NewLine, Operation, Environment.NewLine));
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(Localization.SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_RestoreStarted, intLocaleId), Operation));



                string strSiteURL;
                strSiteURL = this.objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string strBackupLocation;
                strBackupLocation = this.objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
                bool blnOverwrite;
                // Convert.ToBoolean turns a null entry into false, so a missing Overwrite setting
                // means existing servers are skipped; a string other than True or False throws and
                // is handled by the outer catch.
                blnOverwrite = Convert.ToBoolean(this.objBackupRestoreConfiguration.ConfigurationCollection["Overwrite"]);

                Logger.Debug("site url : " + strSiteURL + "Backup location " + strBackupLocation + " Overwrite : " + blnOverwrite);

                DataSet dsSAPServerData = new DataSet();
                SapServersConfiguration objSapServersConfiguration = new SapServersConfiguration();

                string strDirPath = Path.Combine(strBackupLocation, Operation);
                // Builds the same folder and file path that Backup writes, so the two methods stay
                // paired only while Operation and the path scheme match.
                string strFilePath = Path.Combine(strDirPath, Operation + ".xml");
                Logger.Debug("Dir Path : " + strDirPath + "File Path " + strFilePath);
                if (File.Exists(strFilePath))
                {
                    Logger.Debug("Xml Found" + strFilePath);

                    XmlReaderSettings objReaderSettings = new XmlReaderSettings();
                    // DTDs are rejected and no resolver is set, so the reader processes no DTD or
                    // external resource; a file that contains a DTD makes ReadXml throw, and the
                    // outer catch logs it.
                    objReaderSettings.DtdProcessing = DtdProcessing.Prohibit;
                    objReaderSettings.XmlResolver = null;
                    using (XmlReader objReader = XmlReader.Create(strFilePath, objReaderSettings))
                    {
                        dsSAPServerData.ReadXml(objReader);
                    }

                    // Only the first table of the loaded data set is used; if the file produces no
                    // table at all, this index throws and the whole restore is reported as
                    // completed with errors.
                    DataTable dtbl = dsSAPServerData.Tables[0];

                    SiteConfiguration objsiteConfig = new SiteConfiguration();
                    // Looked up once for the target site and passed to every Add call in the loop
                    // below.
                    int siteConfigId = objsiteConfig.GetSiteConfigIDBySiteUrl(strSiteURL);

                    int inServerTypeId = -1;
                    string strSystemID = string.Empty;
                    string strClient = string.Empty;
                    string strShuttleUserName = string.Empty;
                    // Empty table that only supplies the column layout for the rows that
                    // FillVariableinRow creates; rows are never added to it.
                    DataTable dtble = CreateTableScema();
                    DataRow dr = null;
                    DataTable dtblDesc = null;
                    // Declared outside the loop so each row starts from whatever the lookup below
                    // returns; -1 is the value that marks a server to be created.
                    int intServerId = -1; // Id for application server for whom description has to be changed.
                    int intSapConfigId = -1;

                    Logger.Debug("Number of SAP Servers : " + dtbl.Rows.Count);

                    for (int i = 0; i < dtbl.Rows.Count; i++)
                    {
                        // Per-row guard: a bad row is logged with its system id and client, and
                        // the loop continues with the next row instead of abandoning the restore.
                        try
                        {
                            // Values are taken by column name and converted from their string
                            // form, so each of these columns must exist in the file, or the row
                            // fails and is reported by the inner catch.
                            inServerTypeId = Convert.ToInt32(dtbl.Rows[i]["ServerTypeId"].ToString());
                            strSystemID = dtbl.Rows[i]["SystemId"].ToString();
                            strClient = dtbl.Rows[i]["Client"].ToString();
                            string strDescription = dtbl.Rows[i]["Description"].ToString();
                            string strAppServerAddress = dtbl.Rows[i]["AppServerAddress"].ToString();
                            string strSystemNumber = dtbl.Rows[i]["SystemNumber"].ToString();
                            string strLogonType = dtbl.Rows[i]["LogonType"].ToString();
                            string strMsgServerGroup = dtbl.Rows[i]["MsgServerGroup"].ToString();
                            string strMsgServerAddress = dtbl.Rows[i]["MsgServerAddress"].ToString();
                            string strSNCPartnerName = dtbl.Rows[i]["SNCPartnerName"].ToString();
                            string strSNCQop = dtbl.Rows[i]["SNCQop"].ToString();
                            string strEPLogonUsing = dtbl.Rows[i]["EPLogonUsing"].ToString();
                            string strEpUrl = dtbl.Rows[i]["EPUrl"].ToString();

                            // Resolved again on every row, and its result is stored in the row's
                            // ShuttleUserName column.
                            strShuttleUserName = SPCommonFunctions.GetLoggedInUser(strSiteURL);


                            // Looks up an existing server on the target site by system id and
                            // client; a positive result means the pair already exists there.
                            intServerId = objSapServersConfiguration.GetSAPServerConfigID(strSiteURL, strSystemID, strClient);
                            intSapConfigId = -1;
                            if (intServerId > 0)
                            {
                                Logger.Debug("Sap server System: " + strSystemID + " Client: " + strClient + "exist on site " + strSiteURL);

                                // For an existing server, its details row supplies the details id
                                // that goes into the saved row, which keeps the existing details
                                // record associated with the server.
                                dtblDesc = objSapServersConfiguration.GetSapServerConfigurationBySapServerConfigIdIdWithDetails(intServerId);


                                // Assumes the details lookup returns at least one row; an empty
                                // result throws here and the row is reported by the inner catch.
                                intSapConfigId = Convert.ToInt32(dtblDesc.Rows[0]["SAPServerConfigurationDetailsID"]);

                                Logger.Debug("SAP Server COnfig details ID : " + intSapConfigId);

                                // With Overwrite false, an existing server is left untouched and a
                                // skip line naming the system, client and flag is logged; with
                                // true, the row continues below with the existing ids.
                                if (!blnOverwrite)
                                {
                                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(Localization.SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_SkipApplicationServer, intLocaleId), strSystemID, strClient, blnOverwrite));
                                    continue;
                                }

                            }
                            else
                            {
                                // Normalizes a lookup result of 0 or below to -1; for example, a
                                // result of 0 gives ID -1 with a details id of -1, so the row
                                // describes a new server.
                                intServerId = -1;
                            }
                            Logger.Debug("Sap server ConfigId: " + intServerId + " -1 means new server anything other means updating existing server");
                            dr = FillVariableinRow(dtble, intServerId, inServerTypeId, strSystemID, strClient, strDescription, strAppServerAddress, strSystemNumber, strLogonType, strMsgServerGroup, strMsgServerAddress, strSNCPartnerName, strSNCQop, strEPLogonUsing, intSapConfigId, strShuttleUserName, strEpUrl);
                            // Saves the row for the target site; what distinguishes an update from
                            // an insert is the ID and details id placed in the row, as the log
                            // line above describes.
                            objSapServersConfiguration.Add(siteConfigId, dr);
                            Logger.Debug("SAP server configuration added successfully.");
                        }
                        catch (Exception ex)
                        {
                            Talberen.ralneDor.Logging.Logger.Error("Error occured: ", ex);
                            objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(Localization.SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_ErrorWhileRestoringApplicationServer, intLocaleId), strSystemID, strClient, ex.Message));
                        }
                    }
                    // Written after the loop even when some rows failed or were skipped; per-row
                    // problems appear only as their own log lines.
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(
                    string.Format(Localization.SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_RestoreCompleted, intLocaleId), Operation));
                }
                else
                {
                    // Reached when no backup file exists at the computed path, for example when
                    // Backup found no rows for the source site and so wrote no file.
                    Logger.Debug("No xml file found for restore for operation: " + Operation + " at " + strFilePath);
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(
                    string.Format(Localization.SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_RestoreFileNotFound, intLocaleId), strFilePath, Operation));
                }
            }
            catch (Exception ex)
            {
                // Covers failures outside the per-row guard, such as bad settings, an unreadable
                // or DTD-bearing file, or a missing table, and logs the message and a
                // restore-completed-with-errors line.
                Talberen.ralneDor.Logging.Logger.Error("Error occured: ", ex);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(Localization.SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.IDM_ErrorOccured, intLocaleId) + ex.Message);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(
                    string.Format(Localization.SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_RestoreCompletedWithErrors, intLocaleId), Operation));
            }
            Talberen.ralneDor.Logging.Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Creates a detached row with the layout of the passed table and fills every column from
        /// the arguments; the row is returned without being added to the table. The argument order
        /// must match the call in Restore, where the details id comes just before the user name.
        /// </summary>
        private DataRow FillVariableinRow(DataTable pdtbl, int pintServerConfigId, int pintServerTypeID, string pstrSystemID, string pstrClient, string pstrDescription, string pstrAppServerAddress, string pstrSystemNumber, string pstrLogonType, string pstrMsgServerGroup, string pstrMsgServerAddress, string pstrSNCPartnerName, string pstrSNCQop, string pstrEPLogonUsing, int intSAPServerConfigDetailsID, string pstrShuttleUserName, string pstrEpUrl)
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            DataRow pdr = pdtbl.NewRow();
            pdr["ID"] = pintServerConfigId;
            pdr["ServerTypeId"] = pintServerTypeID;
            pdr["SystemId"] = pstrSystemID;
            pdr["Client"] = pstrClient;
            pdr["Description"] = pstrDescription;
            // SystemName is not read from the backup file; it is filled with the system id.
            pdr["SystemName"] = pstrSystemID;
            pdr["AppServerAddress"] = pstrAppServerAddress;
            pdr["SystemNumber"] = pstrSystemNumber;
            pdr["LogonType"] = pstrLogonType;
            pdr["MsgServerGroup"] = pstrMsgServerGroup;
            pdr["MsgServerAddress"] = pstrMsgServerAddress;
            pdr["SNCPartnerName"] = pstrSNCPartnerName;
            pdr["SNCQop"] = pstrSNCQop;
            pdr["EPLogonUsing"] = pstrEPLogonUsing;
            // Holds the existing details id for an update, or -1 when the server is new.
            pdr["SAPServerConfigurationDetailsID"] = intSAPServerConfigDetailsID;
            pdr["ShuttleUserName"] = pstrShuttleUserName;
            pdr["EPUrl"] = pstrEpUrl;
            Talberen.ralneDor.Logging.Logger.Debug("Exiting...");
            return pdr;

        }

        /// <summary>
        /// Defines the column names and types that FillVariableinRow writes; every name assigned
        /// there must appear here, because setting a value on a column that does not exist throws.
        /// </summary>
        private DataTable CreateTableScema()
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            DataTable dtble = new DataTable();

            // ID, ServerTypeId and SAPServerConfigurationDetailsID are integer columns, so the -1
            // markers and parsed ids are stored as numbers while all other fields stay strings.
            dtble.Columns.Add("ID", typeof(int));
            dtble.Columns.Add("ServerTypeId", typeof(int));
            dtble.Columns.Add("SystemId", typeof(string));
            dtble.Columns.Add("Client", typeof(string));
            dtble.Columns.Add("Description", typeof(string));
            dtble.Columns.Add("SystemName", typeof(string));
            dtble.Columns.Add("AppServerAddress", typeof(string));
            dtble.Columns.Add("SystemNumber", typeof(string));
            dtble.Columns.Add("LogonType", typeof(string));
            dtble.Columns.Add("MsgServerGroup", typeof(string));
            dtble.Columns.Add("MsgServerAddress", typeof(string));
            dtble.Columns.Add("SNCPartnerName", typeof(string));
            dtble.Columns.Add("SNCQop", typeof(string));
            dtble.Columns.Add("EPLogonUsing", typeof(string));
            dtble.Columns.Add("EPUrl", typeof(string));
            dtble.Columns.Add("SAPServerConfigurationDetailsID", typeof(int));
            dtble.Columns.Add("ShuttleUserName", typeof(string));
            Talberen.ralneDor.Logging.Logger.Debug("Exiting...");
            return dtble;
        }
    }
}
