/*
 * Exposes service-layer operations over a SharePoint site: reading server-runner and server
 * configuration tables, reading and updating developer role metadata, listing files and document
 * libraries, resolving the URLs of result libraries, building a reviewer list and checking a query
 * usage policy. Most public methods are thin wrappers. They log entry and exit and delegate to
 * configuration, role or SharePoint helper classes, often after turning the site URL into a site
 * configuration ID through SiteConfiguration.GetSiteConfigIDBySiteUrl. GetReviewersList is the
 * largest path. It expands each named reviewer into group, user, local computer group and domain
 * group rows, applies an optional self-approval exclusion, and writes the result back into the
 * caller's DataSet. The private helpers at the end check role membership, pick default save
 * libraries, test a bitmask usage policy and build an empty validation result set.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Resources;
using System.IO;

using Microsoft.SharePoint;
using Microsoft.Win32;

using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Mail;
using Talberen.ralneDor.Configuration;
using Talberen.UtilityFunctions;

//Libs for new query sharepoint actions
using System.Data.SqlClient;
using System.Xml;
using System.DirectoryServices;
using ICSharpCode.SharpZipLib.Zip;
using System.ServiceModel;
using Talberen.ralneDor.ALFManagement;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public partial class ShuttleServices
    {
        #region Update ServerRunner

        /// <summary>
        /// Same two-step path as GetServerRunnerConfiguration below: the site URL is resolved to a
        /// site configuration ID, and that ID selects the rows. The difference is that rows come
        /// from Qs_ServerRunnerConfiguration, the query-side store, instead of
        /// ServerRunnerConfiguration.
        /// </summary>
        public DataTable GetServerRunnerForQueryConfiguration(string pstrSiteUrl)
        {
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl);
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            Qs_ServerRunnerConfiguration objServerRunnerConfiguration = new Qs_ServerRunnerConfiguration();
            // The ID is looked up from the URL on every call; nothing is cached between calls, so
            // each call costs one configuration lookup before the table read.
            Int32 intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
            DataTable dtbl = objServerRunnerConfiguration.GetConfiguration(intSiteConfigID);
            Logger.Debug("Exiting...");
            return dtbl;
        }
        /// <summary>
        /// Returns the server-runner configuration table for the site, found by first mapping the
        /// site URL to its configuration ID and then reading the rows stored under that ID.
        /// </summary>
        public DataTable GetServerRunnerConfiguration(string pstrSiteUrl)
        {
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl);
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            ServerRunnerConfiguration objServerRunnerConfiguration = new ServerRunnerConfiguration();
            Int32 intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
            DataTable dtbl = objServerRunnerConfiguration.GetConfiguration(intSiteConfigID);
            Logger.Debug("Exiting...");
            return dtbl;
        }
        #endregion

        #region RoleManagement 

        /// <summary>
        /// Static pass-through to RoleDefinition; the table it returns is handed to the caller
        /// unchanged, with only debug logging around the call.
        /// </summary>
        public static DataTable GetTxDevelopersListWithMetaData(string pstrSiteUrl)
        {
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl);
            DataTable dtbl = RoleDefinition.GetTxDevelopersListWithMetaData(pstrSiteUrl);
            Logger.Debug("Exiting...");
            return dtbl;
        }


        /// <summary>
        /// Answers whether the user already has a row in the developer metadata list that matches
        /// the product type. Only two product types are handled, and the list checked depends on
        /// which one is passed.
        /// </summary>
        public static bool CheckDevelopersListWithMetaDataForUser(string pstrSiteUrl, string pstrUserName, EnuProductType pobjEnuProductType)
        {
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl);
            bool blnValue = false;
            // Any other EnuProductType value matches neither branch, so blnValue keeps its initial
            // false and the method reports that no metadata exists.
            if (pobjEnuProductType == EnuProductType.TxDeveloper)
            {
                blnValue = RoleDefinition.CheckTxDeveloperMetaDataListExistByUserName(pstrSiteUrl, pstrUserName);
            }
            else if (pobjEnuProductType == EnuProductType.ShuttleQsDeveloper)
            {
                blnValue = RoleDefinition.CheckQsDeveloperMetaDataListExistByUserName(pstrSiteUrl, pstrUserName);
            }
            Logger.Debug("Exiting...");
            return blnValue;
        }

        /// <summary>
        /// Function be used to update the TxDeveloper Metadata List
        /// </summary>
        public static void UpdateTxDeveloperMetaDataList(string pstrSiteUrl, DataTable pdtTxDeveloperMetadata, DataTable pdtOldTxDeveloperMetadata, string pstrLoggedInUserName)
        {
            // Both the edited table and the previous table are passed on to RoleDefinition
            // unchanged, together with the name of the user making the change; this layer does no
            // comparison or validation of its own.
            Logger.Debug("Entering...");
            RoleDefinition.UpdateTxDeveloperMetaDataList(pstrSiteUrl, pdtTxDeveloperMetadata, pdtOldTxDeveloperMetadata, pstrLoggedInUserName);
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Function be used to update the TxDeveloper Metadata List by Username
        /// </summary>
        /// <param name="pstrUserName">For whom update</param>
        /// <param name="pblnValue">True/False</param>
        /// <param name="pstrLoggedInUserName">whose updating</param>
        public static void UpdateTxDeveloperMetaDataListByUserName(string pstrSiteUrl, string pstrUserName, bool pblnValue, string pstrLoggedInUserName)
        {
            // Delegates the single-user flag update to RoleDefinition without checking that the
            // user exists in the list first.
            Logger.Debug("Entering...");
            RoleDefinition.UpdateTxDeveloperMetaDataListByUserName(pstrSiteUrl, pstrUserName, pblnValue, pstrLoggedInUserName);
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Function be used to update the QsDeveloper Metadata List by Username
        /// </summary>
        /// <param name="pstrUserName">For whom update</param>
        public static void UpdateQsDeveloperMetaDataListByUserName(string pstrSiteUrl, string pstrUserName, bool pblnValue, bool pblnIsDDA, string pstrDevProfLevel, string pstrLoggedInUserName)
        {
            // Alongside the flag, the DDA flag and the profile level string are forwarded as
            // given, so any validation of the level value happens in RoleDefinition.
            Logger.Debug("Entering...");
            RoleDefinition.UpdateQsDeveloperMetaDataListByUserName(pstrSiteUrl, pstrUserName, pblnValue, pblnIsDDA, pstrDevProfLevel, pstrLoggedInUserName);
            Logger.Debug("Exiting...");
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Returns the metadata table that SPCommonFunctions builds for the list item at
        /// pstrFileUrl within the given site; this method adds only logging around the call.
        /// </summary>
        public DataTable GetFileMataInfo(string pstrSiteUrl, string pstrFileUrl)
        {
            Logger.Debug("Entering...");
            DataTable dttblItemInfo = SPCommonFunctions.GetListItemMetaInfo(pstrSiteUrl, pstrFileUrl);
            Logger.Debug("Exiting...");
            return dttblItemInfo;
        }

        /// <summary>
        /// Function returns the file list along with information.
        /// </summary>
        /// <param name="pstrlistName">list name</param>
        /// <param name="pstrFolderUrl">folder url</param>
        /// <param name="pstrSiteUrl">site url</param>
        /// <returns>file list in the xml format.</returns>
        public XmlNode GetFileList(String pstrlistName, String pstrFolderUrl, String pstrSiteUrl)
        {
            Logger.Debug("Entering...");
            // The XML node comes straight from SPCommonFunctions; its shape is whatever that
            // helper produces for the folder in the named list.
            XmlNode xmlFileList = SPCommonFunctions.GetFileList(pstrlistName, pstrFolderUrl, pstrSiteUrl);
            Logger.Debug("Exiting...");
            return xmlFileList;
        }

        public DataTable GetDocLibList(string pstrSiteUrl)
        {
            Logger.Debug("Entering...");
            // Delegates the document library listing, with per-library information, to
            // SPCommonFunctions for the given site.
            DataTable dtblDocLibList = SPCommonFunctions.GetDoclibListWithInfo(pstrSiteUrl);
            Logger.Debug("Exiting...");
            return dtblDocLibList;
        }

        /// <summary>
        /// Gets SAP Server Configuration ID
        /// </summary>
        /// <param name="pstrSystemId">Server Name</param>
        /// <param name="pstrClient">Client</param>
        /// <returns>SAP Server Configuration ID</returns>
        public Int32 GetSAPServerConfigID(string pstrSiteUrl, string pstrSystemId, string pstrClient)
        {
            Logger.Debug("Entering...");
            // A new configuration object is created on each call; the ID is looked up by the
            // system ID and client pair within the site.
            SapServersConfiguration objSAP = new SapServersConfiguration();
            Int32 intSAPServerConfigID = objSAP.GetSAPServerConfigID(pstrSiteUrl, pstrSystemId, pstrClient);
            Logger.Debug("Exiting...");
            return intSAPServerConfigID;
        }

        /// <summary>
        /// Deletes a SAP server from the Sharepoint list
        /// </summary>
        /// <param name="pintSAPServerConfigId">Line number</param>
        /// <param name="pstrShuttleUserName">Shuttle User Name</param>
        /// <param name="puintLCID">LCID</param>
        /// <returns>True/False</returns>
        public static Boolean DeleteSAPServer(Int32 pintSAPServerConfigId, string pstrShuttleUserName, uint puintLCID)
        {
            Logger.Debug("Entering...");           
            // Starts false, so the caller gets whatever Delete reports. If Delete throws, the
            // catch below rethrows and no value is returned at all.
            Boolean blnRetValue = false;
            try
            {
                SapServersConfiguration objSapServerConfig = new SapServersConfiguration();
                blnRetValue = objSapServerConfig.Delete(pintSAPServerConfigId, pstrShuttleUserName);
            }
            catch (Exception ex)
            { 
                // The exception text may contain resource IDs. ReplaceIdsWithLocalizedString swaps
                // them for strings from the common resource set in the caller's LCID, so the
                // caller receives a message in the user's language.
                String strErrMessage = ex.Message;
                strErrMessage = SPResources.ReplaceIdsWithLocalizedString(strErrMessage, Resources.Talberen_Common.ResourceManager.BaseName, puintLCID);
                // The new exception carries ex.InnerException, not ex itself, as its inner
                // exception, so only the localized message and the original's inner chain reach
                // the caller.
                throw new Exception(strErrMessage, ex.InnerException);
            }
            return blnRetValue;
        }

        /// <summary>
        /// Creates a SAP server on the server
        /// </summary>
        /// <param name="pdtblServerDetails">SAP Server datatable</param>       
        /// <param name="puintLCID">Integer LCID</param>
        /// <returns>True/False</returns>
        public Boolean AddSAPServerWithDetails(string pstrSiteUrl, DataTable pdtblServerDetails, uint puintLCID)
        {
            Logger.Debug("Entering...");
            DataRow drSapServer = null;
            try
            {
                // With an empty table drSapServer stays null, and that null row is what Add
                // receives below.
                if (pdtblServerDetails.Rows.Count > 0)
                {
                    drSapServer = pdtblServerDetails.Rows[0];
                }
                SiteConfiguration objSiteConfiguration = new SiteConfiguration();
                // The new server entry is stored under the site's configuration ID, so the URL
                // must resolve to a configured site before Add is called.
                Int32 intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
                SapServersConfiguration objSapServerConfig = new SapServersConfiguration();
                objSapServerConfig.Add(intSiteConfigID, drSapServer);
                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                String strErrMessage = ex.Message;
                // Same localize-and-rethrow handling as DeleteSAPServer, using the LCID passed by
                // the caller.
                strErrMessage = SPResources.ReplaceIdsWithLocalizedString(strErrMessage, Resources.Talberen_Common.ResourceManager.BaseName, puintLCID);
                throw new Exception(strErrMessage, ex.InnerException);
            }                       
            // Reached only when Add did not throw; failures surface as exceptions, never as a
            // false return.
            return true;
        }
        #endregion

        #region Transaction Run

        /// <summary>
        /// Method generates run success URL based TxRunCompletedDocLib property in the Site level configuration
        /// </summary>
        public static string GenerateCompletedURL(string pstrSiteURL, ref string pstrDocLibID)
        {
            string strCompletedURL = string.Empty;
            // Reads the site-level property that names the library for completed run files.
            // pstrDocLibID is a ref parameter, so the caller also learns which library ID was
            // used.
            SiteLevelConfiguration level = new SiteLevelConfiguration(pstrSiteURL, "TxRunCompletedDocLib");

            SPList list = null;
            if (level.Exists)
            {
                // The property value is written back to the caller before the library is checked.
                // If no library with that ID exists, the ID is still returned but the URL stays
                // empty.
                pstrDocLibID = level.Value;
                list = SPCommonFunctions.GetDocumentLibraryIfExist(pstrSiteURL, pstrDocLibID);
            }
            else // If property not there, use the RunCompletedDataFiles library
            {
                string documentLibURL = CommonFunctions.CombineUrl(pstrSiteURL, "RunCompletedDataFiles");

                list = SPCommonFunctions.GetListByURL(pstrSiteURL, documentLibURL);
                // The ID is written back only when the default library was found, so a missing
                // default library leads to an empty URL.
                if (list != null)
                    pstrDocLibID = list.ID.ToString();
            }
            // Builds the URL from the site URL and the library's root folder, for example a root
            // folder of RunCompletedDataFiles under the site URL. When no library was found, the
            // empty string from the start is returned.
            if (list != null)
                strCompletedURL = CommonFunctions.CombineUrl(pstrSiteURL, list.RootFolder.Url);

            return strCompletedURL;
        }


        /// <summary>
        /// Method generates query data URL based QsDataDocLib property in the Site level configuration
        /// </summary>
        public static string GenerateQueryCompletedURL(string pstrSiteURL)
        {
            string strCompletedURL = string.Empty;
            // Works like GenerateCompletedURL but for query data files, and it reports no library
            // ID back to the caller.
            SiteLevelConfiguration level = new SiteLevelConfiguration(pstrSiteURL, "QsDataDocLib");

            SPList list = null;
            string strDocLibID = string.Empty;
            if (level.Exists)
            {
                strDocLibID = level.Value;
                list = SPCommonFunctions.GetDocumentLibraryIfExist(pstrSiteURL, strDocLibID);
            }
            else // If property is not there
            {
                // Without the property, the fallback is a library found by its title rather than
                // by URL, so renaming that library makes this lookup return null and the URL
                // empty.
                list = SPCommonFunctions.GetDocumentLibraryIfExistByTitle(pstrSiteURL, "QUERY Data Files");
            }
            // Only a found library produces a URL; otherwise the caller receives an empty string
            // and has to handle it.
            if (list != null)
                strCompletedURL = CommonFunctions.CombineUrl(pstrSiteURL, list.RootFolder.Url);

            return strCompletedURL;
        }


        /// <summary>
        /// Loads all group members from the SharePoint user group specified. 
        /// </summary>
        /// <param name="pstrSiteUrl">Path of current SharePoint Site Collection.</param>
        /// <param name="pintSiteConfigID">ID of current SharePoint Site Collection.</param>
        /// <param name="dsetAllReviewers">Dataset from which users are to be returned.</param>
        /// <param name="pstrExcludeUserName">User Name whose login is to be allowed or not.</param>
        /// <param name="pblnAllowSelfApproval">Whether user name is allowed to login or not.</param>
        /// <returns>User Group Members if succesful.</returns>
        internal static DataSet GetReviewersList(string pstrSiteUrl, Int32 pintSiteConfigID, DataSet dsetAllReviewers, string pstrExcludeUserName, Boolean pblnAllowSelfApproval)
        {
            // The whole body sits in one try block. On any error that escapes the per-reviewer
            // handlers, the DataSet is returned as it stands at that moment: untouched if the
            // failure came before the final table swap.
            try
            {
                Logger.Debug("Entering...");
                Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + ",pintSiteConfigID: " + pintSiteConfigID + ",dsetAllReviewers: dsetAllReviewers,pstrExcludeUserName: "
                      + pstrExcludeUserName + ",pblnAllowSelfApproval: " + pblnAllowSelfApproval.ToString());

                // Collects the expanded reviewer rows. The Type column added below records how
                // each row was found: group, user, local computer user or domain user, with
                // group-derived rows prefixed by the group name and an @ sign.
                DataTable dtbl = new DataTable();
                Boolean blnAdd = false;

                // The site configuration ID is resolved again from the URL here and used to read
                // the domain group preference. This flag decides whether domain groups found in
                // SharePoint are added and expanded.
                SitePrefrences objPref = new SitePrefrences();
                SiteConfiguration objSiteConfiguration = new SiteConfiguration();
                Int32 intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
                Boolean blnDomainGrpReq = objPref.GetDomainGroupPreference(intSiteConfigID);
                objPref = null;
                objSiteConfiguration = null;
                // The site and web are opened in using blocks so they are disposed once the table
                // is built, even when an exception leaves the block.
                using (SPSite site = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        // Clone copies only the schema of the first input table, not its rows, so
                        // the output starts empty with the same columns. Every row is addressed by
                        // index 0 for the reviewer name.
                        dtbl = dsetAllReviewers.Tables[0].Clone();
                        dtbl.Columns.Add("Type");
                        // Each input row holds one reviewer name in its first column; that name
                        // may be a SharePoint group, a user, or a domain or computer group
                        // account.
                        for (int i = 0; i < dsetAllReviewers.Tables[0].Rows.Count; i++)
                        {
                            string strReviewer = dsetAllReviewers.Tables[0].Rows[i][0].ToString();

                            // The group test runs first; a name that is not a SharePoint group is
                            // looked up as a site user in the else branch.
                            if (SPCommonFunctions.CheckGroupName(strReviewer, web))
                            {
                                try
                                {
                                    // Indexing SiteGroups throws for an unknown name. The catch
                                    // below logs the error and moves on to the next reviewer, so
                                    // one bad name does not stop the list.
                                    SPGroup objGroup = web.SiteGroups[strReviewer];

                                    DataRow dr = dtbl.NewRow();
                                    dr[0] = objGroup.Name;
                                    dr["Type"] = Constants.strGroup;
                                    // The group row itself is added without the self-approval
                                    // check, since only user logins are compared against the
                                    // excluded name.
                                    blnAdd = true;

                                    if (blnAdd)
                                    {
                                        dtbl.Rows.Add(dr);
                                    }

                                    // When the group lets only members view membership, just the
                                    // group row is listed and its users are not expanded.
                                    if (!objGroup.OnlyAllowMembersViewMembership)
                                    {
                                        foreach (SPUser user in objGroup.Users)
                                        {
                                            // Ordinary users become rows typed groupname@User.
                                            // Accounts that are domain or computer groups go to
                                            // the else branch to be expanded.
                                            if (!user.IsDomainGroup)
                                            {
                                                dr = dtbl.NewRow();
                                                dr[0] = user.LoginName;
                                                dr["Type"] = objGroup.Name + "@User";
                                                blnAdd = true;

                                                // With self-approval disabled, a login equal to
                                                // pstrExcludeUserName, ignoring case, is skipped so
                                                // a requester cannot review their own item.
                                                if (!pblnAllowSelfApproval)
                                                {
                                                    if (user.LoginName.Equals(pstrExcludeUserName, StringComparison.InvariantCultureIgnoreCase))
                                                    {
                                                        blnAdd = false;
                                                        continue;
                                                    }
                                                }

                                                if (blnAdd)
                                                {
                                                    dtbl.Rows.Add(dr);
                                                }
                                            }
                                            else
                                            {
                                                // Splits a login such as DOM\Reviewers at the first
                                                // backslash into domain DOM and group Reviewers.
                                                // With no backslash both stay empty, and the login
                                                // can then match only an empty machine name.
                                                string strLoginName = user.LoginName;
                                                int slash = strLoginName.IndexOf("\\");

                                                string strGroupName = string.Empty;
                                                string strdomain = string.Empty;
                                                if (slash >= 0)
                                                {
                                                    strGroupName = strLoginName.Substring(slash + 1);
                                                    strdomain = strLoginName.Substring(0, slash);
                                                }

                                                // A domain part equal to the machine name, ignoring
                                                // case, marks a group local to this server, for
                                                // example APP01\Approvers on machine APP01. Those
                                                // are expanded through Win32API rather than through
                                                // the directory.
                                                string strComputerName = (System.Environment.MachineName).ToString();
                                                //Users who are of the same domain as the computer running the application server should be distinguished from  the other domain users 
                                                //so as to implement the windows authentication mechanism.
                                                if (strComputerName.Equals(strdomain, StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    dr = dtbl.NewRow();
                                                    dr[0] = user.LoginName;
                                                    dr["Type"] = objGroup.Name + "@" + Constants.strLocalComputerUser;
                                                    blnAdd = true;
                                                    if (!pblnAllowSelfApproval)
                                                    {
                                                        if (user.LoginName.Equals(pstrExcludeUserName, StringComparison.InvariantCultureIgnoreCase))
                                                        {
                                                            blnAdd = false;
                                                        }
                                                    }
                                                    if (blnAdd)
                                                    {
                                                        dtbl.Rows.Add(dr);
                                                    }

                                                    // Win32API returns the members of the local group
                                                    // with the same self-approval rule applied. Merge
                                                    // appends them to the output, matching columns by
                                                    // name.
                                                    DataTable dtblComputerUsers = Win32API.GetReviewersFromCompGroup(user, pblnAllowSelfApproval, pstrExcludeUserName);
                                                    dtbl.Merge(dtblComputerUsers);
                                                }
                                                else
                                                {
                                                    // Groups from other domains are listed and expanded
                                                    // only when the site preference read above allows
                                                    // domain groups; otherwise they are left out
                                                    // entirely.
                                                    if (blnDomainGrpReq)
                                                    {
                                                        dr = dtbl.NewRow();
                                                        dr[0] = user.LoginName;
                                                        dr["Type"] = objGroup.Name + "@" + Constants.strLocalDomainUser;
                                                        blnAdd = true;
                                                        if (!pblnAllowSelfApproval)
                                                        {
                                                            if (user.LoginName.Equals(pstrExcludeUserName, StringComparison.InvariantCultureIgnoreCase))
                                                            {
                                                                blnAdd = false;
                                                            }
                                                        }
                                                        if (blnAdd)
                                                        {
                                                            dtbl.Rows.Add(dr);
                                                        }
                                                        string lstrdomain = user.LoginName; ;
                                                        // The CentralSPVersion app setting picks the
                                                        // expansion routine: a value starting with 15 uses
                                                        // AddDomainUsersv15, which also receives the site
                                                        // URL, and any other value uses AddDomainUsers. A
                                                        // missing setting throws here, and the catch below
                                                        // skips this reviewer.
                                                        string strSPVersion = ConfigurationSettings.AppSettings["CentralSPVersion"].ToString();
                                                        if (strSPVersion.StartsWith("15"))
                                                        {
                                                            AddDomainUsersv15(ref dtbl, blnAdd, pblnAllowSelfApproval, pstrExcludeUserName, lstrdomain, pstrSiteUrl);
                                                        }
                                                        else
                                                        {
                                                            AddDomainUsers(ref dtbl, blnAdd, pblnAllowSelfApproval, pstrExcludeUserName, lstrdomain);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                                catch (Exception excep)
                                {
                                    Logger.Error("Error occured: ", excep);
                                    /* SharePoint group does not exists. so exception is thrown. Hence ignore it.*/
                                }
                            }
                            else
                            {
                                // Names that are not SharePoint groups are looked up as site
                                // users. SiteUsers throws for an unknown login, which is logged
                                // and skipped in the catch below.
                                try
                                {
                                    /* This also implies that the user is not in a group. So add the user also. */
                                    SPUser user = web.SiteUsers[strReviewer];

                                    // A plain user is stored under the reviewer name as given in
                                    // the input rather than the SharePoint login, typed User, with
                                    // the same self-approval exclusion.
                                    if (!user.IsDomainGroup)
                                    {
                                        DataRow dr = dtbl.NewRow();
                                        dr[0] = strReviewer;
                                        dr["Type"] = "User";

                                        blnAdd = true;
                                        if (!pblnAllowSelfApproval)
                                        {
                                            if (strReviewer.Equals(pstrExcludeUserName, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                blnAdd = false;
                                            }
                                        }

                                        if (blnAdd)
                                        {
                                            dtbl.Rows.Add(dr);
                                        }
                                    }
                                    else
                                    {
                                        // For a directory group account the login is split like
                                        // the group case above. Here Substring runs before the
                                        // slash check, which with no backslash yields the whole
                                        // login because IndexOf returns -1.
                                        string strLoginName = user.LoginName;
                                        int slash = strLoginName.IndexOf("\\");

                                        string strGroupName = strLoginName.Substring(slash + 1);
                                        string strdomain = string.Empty;
                                        if (slash >= 0)
                                        {
                                            strdomain = strLoginName.Substring(0, slash);
                                        }

                                        string strComputerName = (System.Environment.MachineName).ToString();
                                        // Same local-machine test as in the group branch, but rows
                                        // carry the bare local computer or local domain type
                                        // without a group prefix, because the account was named
                                        // directly rather than through a SharePoint group.
                                        if (strComputerName.Equals(strdomain, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            DataRow dr = dtbl.NewRow();
                                            dr[0] = user.LoginName;
                                            dr["Type"] = Constants.strLocalComputerUser;

                                            blnAdd = true;
                                            if (!pblnAllowSelfApproval)
                                            {
                                                if (user.LoginName.Equals(pstrExcludeUserName, StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    blnAdd = false;
                                                }
                                            }

                                            if (blnAdd)
                                            {
                                                dtbl.Rows.Add(dr);
                                            }

                                            DataTable dtblComputerUsers = Win32API.GetReviewersFromCompGroup(user, pblnAllowSelfApproval, pstrExcludeUserName);
                                            dtbl.Merge(dtblComputerUsers);

                                        }
                                        else
                                        {
                                            // Direct domain group accounts also depend on the
                                            // domain group preference, and are expanded by the
                                            // version-selected routine below.
                                            if (blnDomainGrpReq)
                                            {
                                                DataRow dr = dtbl.NewRow();
                                                dr[0] = user.LoginName;
                                                dr["Type"] = Constants.strLocalDomainUser;

                                                blnAdd = true;
                                                if (!pblnAllowSelfApproval)
                                                {
                                                    if (user.LoginName.Equals(pstrExcludeUserName, StringComparison.InvariantCultureIgnoreCase))
                                                    {
                                                        blnAdd = false;
                                                    }
                                                }

                                                if (blnAdd)
                                                {
                                                    dtbl.Rows.Add(dr);
                                                }

                                                string lNameLoginName = user.LoginName;

                                                string strSPVersion = ConfigurationSettings.AppSettings["CentralSPVersion"].ToString();
                                                if (strSPVersion.StartsWith("15"))
                                                {
                                                    AddDomainUsersv15(ref dtbl, blnAdd, pblnAllowSelfApproval, pstrExcludeUserName, lNameLoginName, pstrSiteUrl);
                                                }
                                                else
                                                {
                                                    AddDomainUsers(ref dtbl, blnAdd, pblnAllowSelfApproval, pstrExcludeUserName, lNameLoginName);
                                                }
                                                
                                            }
                                        }
                                    }
                                }
                                catch (Exception excep)
                                {
                                    Logger.Error("Error occured: ", excep);
                                    /* SharePoint user does not exists. so exception is thrown. Hence ignore it.*/
                                }
                            }
                        }
                    }
                }

                // The caller's DataSet is emptied and given the single expanded table, so the
                // returned object is the same instance passed in, now with the new contents, and
                // other references to it see the change.
                dsetAllReviewers.Tables.Clear();
                dsetAllReviewers.AcceptChanges();
                dsetAllReviewers.Tables.Add(dtbl);
                dsetAllReviewers.AcceptChanges();
            }
            catch (Exception ex)
            {
                // Errors here are logged and not rethrown, so callers cannot tell a failed
                // expansion from a successful one by exceptions alone.
                Logger.Error("Error occured: ", ex);
            }
            Logger.Debug("Exiting...");
            return dsetAllReviewers;
        }
        
        #endregion

        #region QuerySHUTTLE

        /// <summary>
        /// Checks whether the current executing user has the QuerySHUTTLE Developer Role or not.
        /// </summary>
        /// <param name="dtblRole">Datatable object returned by the GetUserRoles method.</param>
        /// <returns>Returns True if the user has the QuerySHUTTLE Developer role else returns False.</returns>
        private static Boolean IsUserQueryDeveloper(DataTable dtblRole)
        {
            Logger.Debug("Entering...");
            //Checking if the QuerySHUTTLE Developer role exists for the user.
            DataRow[] drs = null;
            // Looks for a role row by the NAME column through DataTable.Select; any matching row
            // counts, so duplicate role rows still give true.
            String strFilter = "NAME = 'querySHUTTLE Developer'";
            drs = dtblRole.Select(strFilter);
            if (drs.Length > 0)
            {
                Logger.Debug("Return Value: true");
                Logger.Debug("Exiting...");
                return true;
            }
            else
            {
                Logger.Debug("Return Value: false");
                Logger.Debug("Exiting...");
                return false;
            }
        }
        /// <summary>
        /// Function returns a Datatable consisting of details about the file and the appropriate parent Library
        /// in which that corresponding file can be saved. 
        /// This would be provided only if the parent Doc Library exists.
        /// If the parent Doc Library for that file does not exist then the Parent Doc Library URL would be null;
        /// </summary>
        /// <param name="pstrSiteUrl">Sharepoint Site Collection URL.</param>
        /// <param name="dtbl">Datatable Object of User default profile from Lightitems.</param>
        /// <param name="pblnUpdateChanges">Boolean which is to be set to True if the User default profile is changed.</param>
        /// <param name="pstrUserName">Name of the current executing user.</param>
        /// <returns>Returns a Datatable object.</returns>
        private static DataTable CheckPermissions(string pstrSiteUrl, DataTable dtbl, ref Boolean pblnUpdateChanges, string pstrUserName)
        {

            // One output row is built for each column of the input profile table; each column name
            // is a file type and the first row's cell holds the saved URL for that type.
            DataTable dttbl = new DataTable("UserDefaultsInfo");
            dttbl.Columns.Add("Type", typeof(String));
            dttbl.Columns.Add("Url", typeof(String));
            dttbl.Columns.Add("ParentLibId", typeof(System.Guid));
            dttbl.Columns.Add("ParentLibTitle", typeof(String));
            String strUrl = string.Empty;
            DataRow drFile = null;
            SPList objLibrary = null;
            string strContentType = string.Empty;
            DataTable dtblDoclib = null;

            // Only the first row of dtbl is read and updated, so the table must have at least one
            // row or Rows[0] throws.
            foreach (DataColumn dc in dtbl.Columns)
            {
                dtblDoclib = null;

                drFile = dttbl.NewRow();
                drFile["Type"] = dc.ColumnName;
                drFile["Url"] = dtbl.Rows[0][dc].ToString();
                strUrl = dtbl.Rows[0][dc].ToString();

                // First tries the library that actually contains the saved URL, checked for this
                // user. When found, its title and ID are recorded and the URL is kept as saved.
                objLibrary = SPCommonFunctions.GetParentLibIdInformation(pstrSiteUrl, strUrl, pstrUserName);
                if (objLibrary != null)
                {
                    drFile["ParentLibTitle"] = objLibrary.Title.ToString();
                    drFile["ParentLibId"] = objLibrary.ID.ToString();

                }
                else
                {
                    // Without a usable parent library, the column name is mapped to a content
                    // type, and the first library that accepts that content type becomes the
                    // default save location.
                    strContentType = CommonFunctions.GetContentTypeForFileType(dc.ColumnName);

                    //Getting the available Document library depending on the content type.
                    dtblDoclib = SPCommonFunctions.GetDoclibOfSpecificCotentType(strContentType, pstrSiteUrl);

                    if (dtblDoclib.Rows.Count > 0)
                    {
                        drFile["ParentLibTitle"] = dtblDoclib.Rows[0]["Title"].ToString();
                        drFile["ParentLibId"] = dtblDoclib.Rows[0]["ID"].ToString();
                        drFile["Url"] = dtblDoclib.Rows[0]["Url"].ToString();
                        // The replacement URL is also written back into the caller's profile row,
                        // and pblnUpdateChanges tells the caller to save it. The flag is only ever
                        // set to true here, never reset, so its initial value is up to the caller.
                        dtbl.Rows[0][dc] = dtblDoclib.Rows[0]["Url"].ToString();
                        pblnUpdateChanges = true;
                    }
                    else
                    {
                        // No suitable library exists: the title is left empty and the ID set to
                        // Guid.Empty, while Url keeps the saved value, so callers can recognize
                        // the missing library by the empty GUID.
                        drFile["ParentLibTitle"] = string.Empty;
                        drFile["ParentLibId"] = System.Guid.Empty;

                    }
                }

                dttbl.Rows.Add(drFile);
            }
            return dttbl;
        }
        /// <summary>
        /// This method checks if the querySHUTTLE system usage level is allowed.
        /// </summary>
        /// <param name="pdtblPolicy">The datatable containing the allowed query system usage for all the days of the week.</param>
        /// <param name="pobjDaysAllowed">The indexes of the days to check in the policy.</param>
        /// <param name="penuSystemUsageLevel">The type of system usage that corresponds to the action being performed.</param>
        private bool CheckQuerySystemUsageLevel(System.Data.DataTable pdtblPolicy, System.Collections.ArrayList pobjDaysAllowed,
                                      EnuQuerySystemUsageLevel penuSystemUsageLevel)
        {

            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pdtblPolicy: pdtblPolicy,pobjDaysAllowed: pobjDaysAllowed,penuSystemUsageLevel: " + penuSystemUsageLevel.ToString());

            // Each entry in pobjDaysAllowed is a row index into the policy table, and every listed
            // day must allow the action. An empty list skips the loop and returns true.
            int intTotalNoOfDays = pobjDaysAllowed.Count;
            int intAllowedUsage = 0;
            string strUsageLevel = string.Empty;
            // The days are walked from the last index back to the first, and the first day that
            // fails stops the check.
            for (int intIndex = (intTotalNoOfDays - 1); intIndex >= 0; intIndex--)
            {
                // The entry is converted to an int row index, so a value outside the policy
                // table's row range throws instead of being skipped.
                System.Data.DataRow dr = pdtblPolicy.Rows[Convert.ToInt32(pobjDaysAllowed[intIndex])];
                //On looping through the datatable of allowed querySHUTTLE usage, get allowed system usage
                intAllowedUsage = Convert.ToInt32(dr["AllowedSystemUsageLevels"]);

                // AllowedSystemUsageLevels is a bit field: 1 for execution, 2 for view, 4 for
                // master update. For example a stored 5 (1+4) allows execution and master update
                // but not view, since 5 & 2 = 0.
                int intResult = 0;
                int intMask = 0;

                //Set the mask value corresponding to the system usage value passed.
                switch (penuSystemUsageLevel)
                {
                    // Any enum value without a case leaves intMask at 0, so the AND gives 0 and
                    // the check fails on the first day examined.
                    case EnuQuerySystemUsageLevel.Execution:
                        intMask = 1;
                        break;
                    case EnuQuerySystemUsageLevel.View:
                        intMask = 2;
                        break;
                    case EnuQuerySystemUsageLevel.UpdateMaster:
                        intMask = 4;
                        break;
                }
                //And the mask value with the allowed system usage value to determine whether the action is allowed.
                intResult = intAllowedUsage & intMask;
                //If the allowed system usage does not match with the action performed then return false.
                if (intResult <= 0)
                {
                    // A single day that lacks the bit is enough to deny the action; with 5 stored
                    // and View requested, 5 & 2 = 0 leads here.
                    Logger.Debug("Return Value: false");
                    Logger.Debug("Exiting...");
                    return false;
                }
            }

            //Returning true if the system usage match.
            Logger.Debug("Return Value: true");
            Logger.Debug("Exiting...");
            // Reached when every listed day had the requested bit set, or when no days were
            // listed.
            return true;
        }

        private DataSet CreateCanExecuteActionDset_Qs()
        {
            Logger.Debug("Entering...");
            // Builds the result shape for a query action check: one table with typed columns for
            // the permission result, server existence, server type, whether the required function
            // module is present, the row limit and an error text.
            DataTable dtblValidation = new DataTable();

            dtblValidation.Columns.Add("CanExecuteAction", typeof(bool));
            dtblValidation.Columns.Add("IsServerExist", typeof(bool));
            dtblValidation.Columns.Add("SapServerType", typeof(string));
            dtblValidation.Columns.Add("IsFMPresent", typeof(bool));
            dtblValidation.Columns.Add("MaxResultRows", typeof(int));
            dtblValidation.Columns.Add("Error", typeof(string));
            // A single blank row is added up front so callers can set fields on Rows[0] directly;
            // until they do, every column holds DBNull.
            dtblValidation.Rows.Add(dtblValidation.NewRow());

            DataSet dset = new DataSet();
            // Wrapped in a DataSet so the result has the same container type as the other
            // DataSet-returning methods in this class.
            dset.Tables.Add(dtblValidation);
            Logger.Debug("Exiting...");
            return dset;
        }
        #endregion

    }
}
