/*
 * Saves the policies of one site to an XML file and restores them from it, as the Policies
 * operation of the backup and restore framework. Both directions take the site URL, backup folder
 * and locale from the shared configuration and append localized progress lines to its log builder.
 * Backup writes the XML returned by the data layer to BackupLocation\Policies\Policies.xml, and
 * Restore reads that same path. Restore walks each policy element and uses CheckIfToAddPolicy to
 * decide whether to skip it. Otherwise AddOrUpdatePolicy creates or updates the policy, and its
 * allowed-access and user children are added. A failure inside one policy is logged and the walk
 * moves on to the next.
 */
using System;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using System.IO;
using System.Xml;
using Microsoft.SharePoint;
using System.Xml.XPath;


namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    /// <summary>
    /// Class deals with backup and restore of policies and resords there allowed access and policy users
    /// </summary>
    public class PoliciesBackupRestore : IBackupRestore
    {
        #region Declarations

        /// <summary>
        /// Supplies the ConfigurationCollection values and the StringBuilderLog that Backup and
        /// Restore read and write; the parameterless constructor leaves it null, so it has to be
        /// assigned before either runs.
        /// </summary>
        protected IBackupRestoreConfiguration objBackupRestoreConfiguration = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Public contructor for policies backup and restore
        /// </summary>
        /// <param name="pobjIBackupRestoreConfiguration">IBackupRestoreConfiguration</param>
        public PoliciesBackupRestore(IBackupRestoreConfiguration pobjIBackupRestoreConfiguration)
        {
            // The instance keeps this reference, so log lines appended here show up in the
            // caller's configuration object.
            objBackupRestoreConfiguration = pobjIBackupRestoreConfiguration;
        }

        /// <summary>
        /// Public parameterless contructor
        /// </summary>
        public PoliciesBackupRestore()
        {
           
        }

        #endregion

        #region IBackupRestore Members

        /// <summary>
        /// Property that Returns the operation that is been performed.
        /// </summary>
        public string Operation
        {
            // This name is the log label, the backup subfolder and the file name, so Backup and
            // Restore meet at Policies\Policies.xml only while it stays the same.
            get { return "Policies"; }
        }

        /// <summary>
        /// Performs the backup operation for the policies and there records if the user selection has it.
        /// </summary>
        public void Backup()
        {
            // Progress goes two ways: Logger gets plain debug text, while StringBuilderLog gets
            // localized lines built from resource strings.
            Logger.Debug("Entering...");
            Logger.Debug("Started Backup of " + this.Operation);
          
            // Declared outside the try so the catch can localize its messages; if reading LocaleID
            // fails, those messages use 0.
            UInt32 uintLCID = 0;
            try
            {
                uintLCID = (UInt32)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_Stars, uintLCID), Environment.NewLine, this.Operation, Environment.NewLine));
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_BackupStarted, uintLCID), this.Operation));
                Policy objPolicy = new Policy();
                string strSiteUrl =  objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string strBackupDir = objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
                Logger.Debug("Site url " + strSiteUrl + "Backup dir " + strBackupDir);
                SiteConfiguration objSiteConfiguration = new SiteConfiguration();
                // The backup is scoped to the site configuration found for this URL, so only that
                // site's policies are written.
                int intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(strSiteUrl);
                Logger.Debug("Site config id " + intSiteConfigID);
                // The data layer returns this site's policy records as XML; a null reader means
                // there is nothing to back up, and only a no-data line is logged.
                XmlReader objXmlReader = objPolicy.GetPolicyBackupData(intSiteConfigID);
                if (objXmlReader != null)
                {
                    string FilePath = System.IO.Path.Combine(strBackupDir, this.Operation);

                    Logger.Debug("File path " + FilePath);
                    // CreateDirectory is reached only when the Policies subfolder is missing.
                    if (!Directory.Exists(FilePath))
                    {
                        Logger.Debug("Directory path " + FilePath + "does not exist.");
                        Directory.CreateDirectory(FilePath);
                        Logger.Debug("Directory path " + FilePath + "created successfully.");
                    }
                    XmlDocument objXmlDocument = new XmlDocument();

                    objXmlDocument.Load(objXmlReader);
                    // Loading into an XmlDocument before saving writes the reader's content as one
                    // file, replacing any earlier Policies.xml in the folder.
                    objXmlDocument.Save(System.IO.Path.Combine(FilePath, this.Operation + ".xml"));
                    Logger.Debug("Xml document saved successfully.");
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_BackupCompleted, uintLCID), this.Operation));
                }
                else
                {
                    Logger.Debug("No data found for backup for operation: " + this.Operation);
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_BackupNoDataFound, uintLCID), this.Operation));
                }
            }
            catch (Exception objEx)
            {
                // Any exception in the steps above ends the backup with an error line and a
                // completed-with-errors line instead of propagating to the caller.
                Logger.Error("Error occured: ", objEx);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.IDM_ErrorOccured, uintLCID) + objEx.Message);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_BackupCompletedWithErrors, uintLCID), this.Operation));
            }
            Logger.Debug("Exiting...");
        }
        /// <summary>
        /// Performs the restore operation for the policies and there records if the user selection has it.
        /// </summary>
        public void Restore()
        {
            Logger.Debug("Entering...");
            Logger.Debug("Restore Backup of " + this.Operation);
            UInt32 uintLCID = 0;
            try
            {
                // Restore reads the same LocaleID, SiteURL and BackupLocation keys as Backup, plus
                // Overwrite.
                uintLCID = (UInt32)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_Stars, uintLCID), Environment.NewLine, this.Operation, Environment.NewLine));
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_RestoreStarted, uintLCID), this.Operation));

                string strSiteUrl = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string strBackupDir = objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
                // Overwrite is passed to CheckIfToAddPolicy, where it decides whether a policy
                // that already exists for the site is replaced or skipped.
                bool blnOverwrite = Convert.ToBoolean(objBackupRestoreConfiguration.ConfigurationCollection["Overwrite"]);

                Logger.Debug("Site url " + strSiteUrl + "Backup Location " + strBackupDir + "Overwrite " + blnOverwrite);

                // Shared across loop iterations: CheckIfToAddPolicy resets both for each policy
                // element, and the A and U children that follow use the policy id it leaves
                // behind.
                int intPolicyId = -1;
                int intSapServerConfigId = -1;

                string strCurrentUser = string.Empty;
              
                XmlDocument objXmlDocument = new XmlDocument();
                // With no resolver, Load fetches no external DTDs or entities referenced by the
                // backup file.
                objXmlDocument.XmlResolver = null;
                string strXPath = string.Empty;
                string strFilePath = System.IO.Path.Combine(strBackupDir, this.Operation);
    
                strFilePath = System.IO.Path.Combine(strFilePath, this.Operation + ".xml");

                Logger.Debug("File path " + strFilePath);

                // A missing file is not treated as an error; only a file-not-found line naming the
                // path is logged.
                if (System.IO.File.Exists(strFilePath))
                {
                    Logger.Debug("File path " + strFilePath + "exists on site.");
                    Policy objPolicy = new Policy();
                    // This user is passed as the actor to each policy and policy-server add or
                    // update in this restore.
                    strCurrentUser = SPCommonFunctions.GetLoggedInUser(strSiteUrl);
                    SiteConfiguration objSiteConfiguration = new SiteConfiguration();
                    int intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(strSiteUrl);
                    Logger.Debug("Site config id " + intSiteConfigID);
                    objXmlDocument.Load(strFilePath);
                    Logger.Debug("Xml document loaded successfully.");
                    XPathNavigator objXPathNavigator = objXmlDocument.CreateNavigator();
                    Logger.Debug("Path navigator created successfully.");
                    objXPathNavigator.MoveToRoot();
                    // The first two moves go from the document root to the top element and then to
                    // its first child, so the loop below visits the top element's children as
                    // siblings.
                    objXPathNavigator.MoveToFirstChild();
                    objXPathNavigator.MoveToFirstChild();
                    string strPolicyname;
                    do
                    {
                        strPolicyname = string.Empty;
                        // Keeps the position of the current element so the catch can move back to
                        // it. The outer MoveToNext then continues with the next sibling even when
                        // the failure happened inside the children.
                        XPathNavigator objPolicyNavigator = objXPathNavigator.Clone();
                        try
                        {
                            // Non-element nodes are passed over. Only elements named P, matched
                            // case-insensitively, go through the skip check and the add or update;
                            // other elements go straight to the child walk.
                            if (objXPathNavigator.NodeType == XPathNodeType.Element)
                            {
                                if (objXPathNavigator.LocalName.Equals("P", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    Logger.Debug("Path navigator starts with p tag that is policy tag.");
                                    strPolicyname = objXPathNavigator.GetAttribute("NAME", string.Empty);
                                    Logger.Debug("Policy name " + strPolicyname);
                                    if (CheckIfToAddPolicy(objXPathNavigator, strSiteUrl, blnOverwrite, ref intPolicyId, intSiteConfigID, ref intSapServerConfigId,uintLCID))
                                    {
                                        AddOrUpdatePolicy(objXPathNavigator, strSiteUrl, ref intPolicyId, intSiteConfigID, intSapServerConfigId, strCurrentUser);
                                        Logger.Debug("Policy updated successfully.");
                                    }
                                    else
                                    {
                                        // In a do-while, continue jumps to the MoveToNext
                                        // condition, so a skipped policy's A and U children are
                                        // never read and the walk moves to the next sibling.
                                        continue;
                                    }
                                }

                                // Children are dispatched by name: A rows become allowed-access
                                // entries and U rows become policy users, both tied to
                                // intPolicyId; other child names are ignored.
                                if (objXPathNavigator.MoveToFirstChild())
                                {
                                    do
                                    {
                                        if (objXPathNavigator.LocalName.Equals("A", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            Logger.Debug("Path navigator starts with A  tag that is Allowed Access tag.");
                                            AddtoAllowedAccess(objXPathNavigator, intPolicyId);
                                        }
                                        else if (objXPathNavigator.LocalName.Equals("U", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            Logger.Debug("Path navigator starts with U  tag that is User tag.");
                                            AddtoPolicyUser(objXPathNavigator, intPolicyId, strSiteUrl, strPolicyname,uintLCID);
                                        }

                                    } while (objXPathNavigator.MoveToNext());
                                    // Returns from the last child to the policy element, so the
                                    // outer MoveToNext steps to the next policy rather than
                                    // stopping after the children.
                                    objXPathNavigator.MoveToParent();
                                }
                            }
                        }
                        catch (Exception objEx)
                        {
                            // The log line names the failing policy and the restore goes on with
                            // the rest; children after the one that failed are not processed.
                            Logger.Error("Error occured: ", objEx);
                            objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_ErrorWhileRestoringPolicy, uintLCID), strPolicyname, string.Empty, objEx.Message));
                            objXPathNavigator.MoveTo(objPolicyNavigator);
                        }
                    } while (objXPathNavigator.MoveToNext());
                    // Written once the walk ends, including when some policies were skipped or
                    // failed; those cases already have their own lines.
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_RestoreCompleted, uintLCID), this.Operation));
                }
                else
                {
                    Logger.Debug("No xml file found for restore for operation: " + this.Operation + " at " + strFilePath);
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_RestoreFileNotFound, uintLCID), strFilePath, this.Operation));
                }
            }
            catch (Exception objEx)
            {
                // Reached for failures outside the per-policy loop, such as a backup file that
                // cannot be parsed as XML.
                Logger.Error("Error occured: ", objEx);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.IDM_ErrorOccured, uintLCID) + objEx.Message);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_RestoreCompletedWithErrors, uintLCID), this.Operation));
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Private method that deals with checking if the policy should be updated.
        /// </summary>
        /// <param name="pobjXPathNavigator">XPathNavigator</param>
        /// <param name="pstrSiteURL">string</param>
        /// <param name="pblnOverWrite">bool</param>
        /// <param name="pintPolicyId">int</param>
        /// <param name="pintSapServerConfigId">int</param>
        /// <returns>bool</returns>
        private bool CheckIfToAddPolicy(XPathNavigator pobjXPathNavigator, string pstrSiteURL, bool pblnOverWrite, ref int pintPolicyId, int pintSiteConfigID, ref int pintSapServerConfigId, UInt32 puintLcid)
        {
            Logger.Debug("Entering...");
            SapServersConfiguration objSapServerConfiguration = new SapServersConfiguration();
            Policy objPolicy = new Policy();
            string strConfigMessage = string.Empty;
            string strPolicyName = pobjXPathNavigator.GetAttribute("NAME", string.Empty);
            int intProductID = Convert.ToInt32(pobjXPathNavigator.GetAttribute("ProductTypeID", string.Empty));
            // SERVERTYPE is read as a number and then as a bool, so "0" gives false and any other
            // integer gives true; a non-numeric value throws to Restore's per-policy catch.
            bool blnServerType = Convert.ToBoolean(Convert.ToInt32(pobjXPathNavigator.GetAttribute("SERVERTYPE", string.Empty)));
            string strSystemID = pobjXPathNavigator.GetAttribute("SystemId", string.Empty);
            string strClient = pobjXPathNavigator.GetAttribute("Client", string.Empty);
            // The id from the file is kept only when SERVERTYPE is true; otherwise it is replaced
            // below by the id of a server configured for this site with the same SystemId and
            // Client.
            pintSapServerConfigId = Convert.ToInt32(pobjXPathNavigator.GetAttribute("SAPSERVERCONFIGID", string.Empty));
            Logger.Debug("Name " + strPolicyName + "Product id " + intProductID + "Server type " + blnServerType + "System id" + strSystemID + "Client " + strClient);

            if (!blnServerType)
            {
                Logger.Debug("Server type false");
                pintSapServerConfigId = objSapServerConfiguration.GetSAPServerConfigID(pstrSiteURL, strSystemID, strClient);
                Logger.Debug("Sap server config id " + pintSapServerConfigId);
                // Zero or a negative id means no matching server on this site, so the policy is
                // logged as skipped and false is returned before the policy lookup.
                if (!(pintSapServerConfigId > 0))
                {
                   
                    strConfigMessage = String.Format( SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_SkipPolicy, puintLcid), strPolicyName, string.Empty);
                    strConfigMessage += String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_SapServerNotFound, puintLcid), strSystemID, strClient);
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(strConfigMessage);
                    return false;
                }
            }
            // The lookup result goes back through pintPolicyId; AddOrUpdatePolicy treats 0 or -1
            // as a policy that does not yet exist.
            pintPolicyId = objPolicy.GetPolicyIDByPolicyNameforProductForSite(strPolicyName, intProductID, pintSiteConfigID);
            Logger.Debug("Policy id " + pintPolicyId);
            if (pintPolicyId > 0)
            {
                // An existing policy is skipped when Overwrite is false; with Overwrite true, the
                // method returns true and the policy is updated in place.
                if (!pblnOverWrite)
                {
                    strConfigMessage = String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_SkipPolicy, puintLcid), strPolicyName, string.Empty);
                    strConfigMessage += String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_PolicyAlreadyExist, puintLcid), strSystemID, strClient);
                   
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(strConfigMessage);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Private method that deals with adding or updating the policy config and server config.
        /// </summary>
        /// <param name="pobjXPathNavigator">XPathNavigator</param>
        /// <param name="pstrSiteURL">string</param>
        /// <param name="pintPolicyId">int</param>
        /// <param name="pintSiteConfigId">int</param>
        /// <param name="pintSapServerConfigId">int</param>
        /// <param name="pstrCurrentUser">string</param>
        private void AddOrUpdatePolicy(XPathNavigator pobjXPathNavigator, string pstrSiteURL, ref int pintPolicyId, int pintSiteConfigId, int pintSapServerConfigId, string pstrCurrentUser)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: site url " + pstrSiteURL + "Site confog id " + pintSiteConfigId + "Sap server config id " + pintSapServerConfigId + "Current user " + pstrCurrentUser);
            Policy objPolicy = new Policy();
            PolicyServer objPolicyServer = new PolicyServer();
            bool blnServerType = Convert.ToBoolean(Convert.ToInt32(pobjXPathNavigator.GetAttribute("SERVERTYPE", string.Empty)));
            int intProductTypeId = Convert.ToInt32(pobjXPathNavigator.GetAttribute("ProductTypeID", string.Empty));
            Logger.Debug("Server type " + blnServerType + "Product type id " + intProductTypeId);
            // For a new policy the product type picks which attributes are stored. Type 1001 uses
            // TRANSACTIONPERJOB with ALLOWTRANSACTION and DISALLOWTRANSACTION. Type 1003 uses
            // RECORDSPERRUN with ALLOWTABLE, DISALLOWTABLE and ALLOWEDSystemUsageLEVELS. Any other
            // type id adds nothing.
            if (pintPolicyId == -1 || pintPolicyId == 0)
            {
                if (intProductTypeId == 1001)
                {
                    objPolicy.Add(pobjXPathNavigator.GetAttribute("NAME", string.Empty), Convert.ToInt32(pobjXPathNavigator.GetAttribute("TRANSACTIONPERJOB", string.Empty)), pintSiteConfigId, pobjXPathNavigator.GetAttribute("DESCRIPTION", string.Empty), pobjXPathNavigator.GetAttribute("ALLOWTRANSACTION", string.Empty), pobjXPathNavigator.GetAttribute("DISALLOWTRANSACTION", string.Empty), pobjXPathNavigator.GetAttribute("TIMEZONEID", string.Empty), pstrCurrentUser);

                    Logger.Debug("Policy added successfully.");
                    // Add does not hand back the new id, so it is read back by name, product and
                    // site. The caller's intPolicyId then points at the new row for the server
                    // link and for the A and U children.
                    pintPolicyId = objPolicy.GetPolicyIDByPolicyNameforProductForSite(pobjXPathNavigator.GetAttribute("NAME", string.Empty), intProductTypeId, pintSiteConfigId);
                    objPolicyServer.Add(pintPolicyId, pintSapServerConfigId, blnServerType, pstrCurrentUser);
                    Logger.Debug("Policy Server added successfully.");
                }
                else if (intProductTypeId == 1003)
                {
                    objPolicy.Add(pobjXPathNavigator.GetAttribute("NAME", string.Empty), Convert.ToInt32(pobjXPathNavigator.GetAttribute("RECORDSPERRUN", string.Empty)), pintSiteConfigId, pobjXPathNavigator.GetAttribute("DESCRIPTION", string.Empty), pobjXPathNavigator.GetAttribute("ALLOWTABLE", string.Empty), pobjXPathNavigator.GetAttribute("DISALLOWTABLE", string.Empty), pobjXPathNavigator.GetAttribute("TIMEZONEID", string.Empty), Convert.ToInt32(pobjXPathNavigator.GetAttribute("ALLOWEDSystemUsageLEVELS", string.Empty)), pstrCurrentUser);

                    Logger.Debug("Policy added successfully.");
                    pintPolicyId = objPolicy.GetPolicyIDByPolicyNameforProductForSite(pobjXPathNavigator.GetAttribute("NAME", string.Empty), intProductTypeId, pintSiteConfigId);
                    objPolicyServer.Add(pintPolicyId, pintSapServerConfigId, blnServerType, pstrCurrentUser);
                    Logger.Debug("Policy Server added successfully.");
                }
            }
            else
            {
                // For an existing policy the same per-type attributes overwrite the stored values,
                // and the policy's server link is updated to the resolved server configuration id.
                if (intProductTypeId == 1001)
                {
                    objPolicy.Update(pintPolicyId, Convert.ToInt32(pobjXPathNavigator.GetAttribute("TRANSACTIONPERJOB", string.Empty)), pobjXPathNavigator.GetAttribute("DESCRIPTION", string.Empty), pobjXPathNavigator.GetAttribute("ALLOWTRANSACTION", string.Empty), pobjXPathNavigator.GetAttribute("DISALLOWTRANSACTION", string.Empty), pobjXPathNavigator.GetAttribute("TIMEZONEID", string.Empty), pstrCurrentUser);

                    Logger.Debug("Policy Updated successfully.");
                    objPolicyServer.Update(pintPolicyId, pintSapServerConfigId, blnServerType, pstrCurrentUser);
                    Logger.Debug("Policy Server Updated successfully.");
                }
                else if (intProductTypeId == 1003)
                {
                    objPolicy.Update(pintPolicyId, Convert.ToInt32(pobjXPathNavigator.GetAttribute("RECORDSPERRUN", string.Empty)), pobjXPathNavigator.GetAttribute("DESCRIPTION", string.Empty), pobjXPathNavigator.GetAttribute("ALLOWTABLE", string.Empty), pobjXPathNavigator.GetAttribute("DISALLOWTABLE", string.Empty), pobjXPathNavigator.GetAttribute("TIMEZONEID", string.Empty), Convert.ToInt32(pobjXPathNavigator.GetAttribute("ALLOWEDSystemUsageLEVELS", string.Empty)), pstrCurrentUser);

                    Logger.Debug("Policy Updated successfully.");
                    objPolicyServer.Update(pintPolicyId, pintSapServerConfigId, blnServerType, pstrCurrentUser);
                    Logger.Debug("Policy Server Updated successfully.");
                }
                // Allowed-access rows are cleared for any updated policy, so the A children that
                // Restore adds next replace the old set instead of adding to it; policy users are
                // not cleared here.
                AllowedAccess objAllowedAccess = new AllowedAccess();
                objAllowedAccess.Delete(pintPolicyId);
                Logger.Debug("Allowed Access deleted successfully.");
            }
        }

        /// <summary>
        /// Private method that deals with adding the backed up allowed access
        /// </summary>
        /// <param name="pobjXPathNavigator">XPathNavigator</param>
        /// <param name="pintPolicyId">int</param>
        private void AddtoAllowedAccess(XPathNavigator pobjXPathNavigator, int pintPolicyId)
        {
            Logger.Debug("Entering...");
            AllowedAccess objAllowedAccess = new AllowedAccess();
            // ACCESSTYPE is parsed by EnuSAPAccessType member name or number, MONTH as Int32 and
            // DAY as Int64. TIMEFROM and TIMETO go through Convert.ToDateTime under the current
            // culture. Any value that fails to convert throws to Restore's per-policy catch.
            objAllowedAccess.Add(pintPolicyId,
                (EnuSAPAccessType)Enum.Parse(typeof(EnuSAPAccessType), pobjXPathNavigator.GetAttribute("ACCESSTYPE", string.Empty)),
                Convert.ToInt32(pobjXPathNavigator.GetAttribute("MONTH", string.Empty)),
                Convert.ToInt64(pobjXPathNavigator.GetAttribute("DAY", string.Empty)),
                Convert.ToDateTime(pobjXPathNavigator.GetAttribute("TIMEFROM", string.Empty)),
                Convert.ToDateTime(pobjXPathNavigator.GetAttribute("TIMETO", string.Empty)));
            objAllowedAccess = null;
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Private method that deals with adding the backed up policy users.
        /// </summary>
        /// <param name="pobjXPathNavigator">XPathNavigator</param>
        /// <param name="pintPolicyId">int</param>
        /// <param name="pstrSiteURL">string</param>
        private void AddtoPolicyUser(XPathNavigator pobjXPathNavigator, int pintPolicyId, string pstrSiteURL, string pstrPolicyName, UInt32 puintLcid)
        {
            Logger.Debug("Entering...");
            string strShuttleUserName = pobjXPathNavigator.GetAttribute("SHUTTLEUSERNAME", string.Empty);
            Logger.Debug("Shuttle user name " + strShuttleUserName);
            PolicyUser objPolicyUser = new PolicyUser();
            string strConfigMessage = string.Empty;
            // An empty or absent SHUTTLEUSERNAME is passed over without a log line, since
            // GetAttribute returns an empty string for a missing attribute.
            if (!string.IsNullOrEmpty(strShuttleUserName))
            {
                // The user or group has to exist on the SharePoint site; otherwise a skip line
                // naming the user and the policy is logged and nothing is added.
                if (SPCommonFunctions.CheckUserOrGroupExistsOnSite(pstrSiteURL, strShuttleUserName))
                {
                    Logger.Debug("Shuttle user name " + strShuttleUserName + "exists on site.");
                    // Checking for an existing link first keeps a restore over an existing policy
                    // from adding the same user twice, because AddOrUpdatePolicy clears allowed
                    // access but not users.
                    if (!objPolicyUser.UserExistsByPid(strShuttleUserName, pintPolicyId))
                    {
                        Logger.Debug("Shuttle user name " + strShuttleUserName + "exists ini database.");
                        objPolicyUser.Add(pintPolicyId, strShuttleUserName);
                        Logger.Debug("Shuttle user name " + strShuttleUserName + "added successfully.");
                    }
                }
                else
                {
                    strConfigMessage = String.Format( SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_SkipUserinPolicy, puintLcid), strShuttleUserName, pstrPolicyName);
                    strConfigMessage += SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.BackupRestoreLog_IDM_UserNotExistOnSharepoint, puintLcid);
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(strConfigMessage);
                }
            }
        }
        #endregion

    }
}
