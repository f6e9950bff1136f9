/*
 * Answers access questions for the shuttle application pages by combining per-site configuration
 * with SharePoint and directory data. Most methods turn a site URL into a site ID, then into a
 * site configuration ID, and use that ID to read site preferences, reviewer lists or policies.
 * GetFullPolicy builds one policy table for a user. It starts from the user's own rows and adds
 * rows found for the user's SharePoint groups, domain groups and local machine groups, skipping
 * rows already present. CheckServerType and the CanExecuteAction methods fill the single row of a
 * dataset from CreateCanExecuteActionDset with flags, the SAP server type and any localized error
 * text.
 */
using System;
using System.Collections;
using System.Data;
using System.DirectoryServices;
using System.Xml;
using Microsoft.SharePoint;

using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.Logging;

using User = Microsoft.SharePoint.SPUser;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public partial class ShuttleServices
    {

        #region Public Methods
        /// <summary>
        /// Get Shuttle Reviewers as Xml
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrUserName"></param>
        public static XmlDocument GetShuttleReviewers_XML(string pstrSiteUrl, string pstrUserName)
        {
            #region "Variables"

            // The site URL is resolved to a configuration ID in two steps because the
            // self-approval preference is looked up by configuration ID, while the reviewer
            // dataset is fetched by URL.
            Logging.Logger.Debug("Entering...");
            var strSiteID = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);

            var objSiteConfiguration = new SiteConfiguration();
            var objSitePrefrences = new SitePrefrences();
            var intSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteID);

            var lobjDataSetReviewersList = RoleDefinition.GetShuttleReviewers(pstrSiteUrl);

            XmlDocument reviewersList = null;

            // Shuttle reviewers use the general self-approval preference. The query reviewer
            // method reads the _QS variant instead. Apart from the reviewer source, that is the
            // only difference between the two methods.
            var selfApprovalEnabled = objSitePrefrences.GetSelfApprovalBySiteConfigID(intSiteConfigId);

            // The same XML builder serves shuttle, query and data reviewers. Only the reviewer
            // dataset and the self-approval flag passed here vary between callers.
            reviewersList = GetReviewersList_XML(pstrSiteUrl, intSiteConfigId, lobjDataSetReviewersList, pstrUserName, selfApprovalEnabled);

            objSiteConfiguration = null;

            Logging.Logger.Debug("Exiting...");
            return reviewersList;

            #endregion "Variables"
        }

        /// <summary>
        /// Get Query Reviewers as Xml
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrUserName"></param>
        public static XmlDocument GetQueryReviewers_XML(string pstrSiteUrl, string pstrUserName)
        {
            #region "Variables"

            Logging.Logger.Debug("Entering...");
            var strSiteID = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);

            var objSiteConfiguration = new SiteConfiguration();
            var objSitePrefrences = new SitePrefrences();
            var intSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteID);

            // Query reviewers come from their own role lookup, but everything after this goes
            // through the same XML builder as the shuttle and data reviewer lists.
            var lobjDataSetReviewersList = RoleDefinition.GetQueryReviewers(pstrSiteUrl);

            XmlDocument reviewersList = null;

            // The _QS lookup reads the query-side self-approval setting. Calling
            // GetSelfApprovalBySiteConfigID here would apply the shuttle setting to query
            // reviewers.
            var selfApprovalEnabled = objSitePrefrences.GetSelfApprovalBySiteConfigID_QS(intSiteConfigId);

            reviewersList = GetReviewersList_XML(pstrSiteUrl, intSiteConfigId, lobjDataSetReviewersList, pstrUserName, selfApprovalEnabled);

            objSiteConfiguration = null;

            Logging.Logger.Debug("Exiting...");
            return reviewersList;

            #endregion "Variables"
        }
        /// <summary>
        /// Method to get the Txr file approval site preference and returns the value as "true" or "false".
        /// </summary>
        /// <param name="pstrSiteUrl">Site Url</param>
        /// <returns></returns>
        public static bool GetTxrApprovalSitePrefrences(string pstrSiteUrl)
        {
            #region "Variables"

            Logging.Logger.Debug("Entering...");
            var strSiteID = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);
            // The initial true is never returned. It is always replaced by the stored preference,
            // and a failure to read that preference throws instead of falling back to this
            // default.
            bool isApprovalEnabled = true;

            var objSiteConfiguration = new SiteConfiguration();
            var objSitePrefrences = new SitePrefrences();
            var intSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteID);

            // Fetch site preferences
            var dsSitePrefrences = objSitePrefrences.GetSitePrefrencesBySiteConfigID(intSiteConfigId, EnuProductType.RunShuttle);

            // Only the first row of the RunShuttle preferences is read. An empty table throws
            // IndexOutOfRangeException. Convert.ToBoolean accepts only "True" or "False" in any
            // case, so a DBNull column, whose ToString is an empty string, throws FormatException.
            isApprovalEnabled = Convert.ToBoolean(dsSitePrefrences.Tables[0].Rows[0]["SHUTTLEFILEAPPROVAL"].ToString());

            objSiteConfiguration = null;

            Logging.Logger.Debug("Return Value: " + isApprovalEnabled.ToString());
            Logging.Logger.Debug("Exiting...");
            return isApprovalEnabled;

            #endregion "Variables"
        }

        /// <summary>
        /// Method to get the "Move to Run Complete" site preference.
        /// </summary>
        /// <param name="pstrSiteUrl">Site Url</param>
        /// <returns></returns>
        public static DataTable GetMoveToRunCompleteSitePrefrences(string pstrSiteUrl)
        {
            #region "Variables"

            Logging.Logger.Debug("Entering...");

            // Unlike the approval lookups, this method returns the whole first table, and the
            // caller reads the columns it needs.
            var strSiteID = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);
            var objSiteConfiguration = new SiteConfiguration();
            var objSitePrefrences = new SitePrefrences();
            var intSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteID);
            var dsResult = objSitePrefrences.GetMoveToRunCompleteSitePrefrences(intSiteConfigId);

            // A null result or a dataset without tables is logged and raised as an exception. A
            // first table with zero rows passes this check and is returned as it is.
            if (dsResult != null && dsResult.Tables.Count > 0)
            {
                return dsResult.Tables[0];
            }
            else
            {
                Logging.Logger.Error("Move to Run Complete Site preferences not found.");
                throw new Exception("Move to Run Complete Site preferences not found.");
            }

            #endregion "Variables"
        }

        /// <summary>
        /// Method to get the Qsq file approval site preference and returns the value as "true" or "false".
        /// </summary>
        /// <param name="pstrSiteUrl">Site Url</param>
        /// <returns></returns>
        public static bool GetQsqApprovalSitePrefrences(string pstrSiteUrl)
        {
            #region "Variables"

            Logging.Logger.Debug("Entering...");
            var strSiteID = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);
            // As in the Txr lookup, this default is always overwritten by the stored value.
            var isApprovalEnabled = true;

            var objSiteConfiguration = new SiteConfiguration();
            var objSitePrefrences = new SitePrefrences();
            var intSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteID);

            // Fetch site preferences
            var dsSitePrefrences = objSitePrefrences.GetSitePrefrencesBySiteConfigID(intSiteConfigId, EnuProductType.xShuttle);

            // Uses the xShuttle product type and the QUERYFILEAPPROVAL column. The same
            // empty-table and string-format rules as the Txr lookup apply.
            isApprovalEnabled = Convert.ToBoolean(dsSitePrefrences.Tables[0].Rows[0]["QUERYFILEAPPROVAL"].ToString());

            objSiteConfiguration = null;

            Logging.Logger.Debug("Return Value: " + isApprovalEnabled.ToString());
            Logging.Logger.Debug("Exiting...");
            return isApprovalEnabled;

            #endregion "Variables"
        }

        /// <summary>
        /// Get Data Reviewers as Dataset
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrUserName"></param>
        public static DataSet GetDataReviewers(string pstrSiteUrl, string pstrUserName)
        {
            #region "Variables"

            Logging.Logger.Debug("Entering...");
            Logging.Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + ",pstrUserName: " + pstrUserName);
            // Returns the data reviewer list as a DataSet instead of XML. It uses the same
            // reviewer source and self-approval preference as GetDataReviewers_XML.
            var strSiteID = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);

            var objSiteConfiguration = new SiteConfiguration();
            var objSitePrefrences = new SitePrefrences();
            var intSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteID);

            var lobjDataSetReviewersList = RoleDefinition.GetDataReviewers(pstrSiteUrl);

            DataSet reviewersList = null;

            var selfApprovalEnabled = objSitePrefrences.GetSelfApprovalBySiteConfigID(intSiteConfigId);

            reviewersList = GetReviewersList(pstrSiteUrl, intSiteConfigId, lobjDataSetReviewersList, pstrUserName, selfApprovalEnabled);

            // AcceptChanges marks every row Unchanged. Consumers that call GetChanges or check
            // RowState therefore see no pending edits left from building the list.
            reviewersList.AcceptChanges();

            Logging.Logger.Debug("Exiting...");
            return reviewersList;

            #endregion "Variables"
        }

        /// <summary>
        /// Get Data Reviewers as Xml
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrUserName"></param>
        public static XmlDocument GetDataReviewers_XML(string pstrSiteUrl, string pstrUserName)
        {
            #region "Variables"

            Logging.Logger.Debug("Entering...");
            Logging.Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + ",pstrUserName: " + pstrUserName);
            var strSiteID = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);

            var objSiteConfiguration = new SiteConfiguration();
            var objSitePrefrences = new SitePrefrences();
            var intSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteID);

            var lobjDataSetReviewersList = RoleDefinition.GetDataReviewers(pstrSiteUrl);

            XmlDocument reviewersList = null;

            // Data reviewers use the shuttle-side self-approval preference, not the _QS one used
            // for query reviewers.
            var selfApprovalEnabled = objSitePrefrences.GetSelfApprovalBySiteConfigID(intSiteConfigId);

            reviewersList = GetReviewersList_XML(pstrSiteUrl, intSiteConfigId, lobjDataSetReviewersList, pstrUserName, selfApprovalEnabled);

            Logging.Logger.Debug("Exiting...");
            return reviewersList;

            #endregion "Variables"
        }

        /// <summary>
        /// Get Policies as Data Set
        /// </summary>
        public DataSet GetFullPolicy(string pstrSiteURL, string pstrUserName, PolicyAccessType objPolicyAccessType, EnuProductType penuProductType)
        {
            #region "Variables"

            // Both SharePoint objects are declared outside the try so the finally block can
            // dispose whatever was opened, even when a later lookup throws.
            SPWeb objSPWeb = null;
            SPSite objSPSite = null;

            try
            {
                Logging.Logger.Debug("Entering...");
                Logging.Logger.Debug("Parameters:  pstrSiteURL: " + pstrSiteURL + ",pstrUserName: " + pstrUserName + ",objPolicyAccessType: " + objPolicyAccessType.ToString() + ",penuProductType: " + penuProductType.ToString());

                // Get Site ID
                var strSiteID = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteURL);

                // Get Site Config ID
                var objSiteConfiguration = new SiteConfiguration();
                // strSiteID must be a GUID string. Besides this configuration lookup, it is passed
                // to new Guid below, which throws FormatException for any other text.
                var intSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteID);

                // Fetch policy as dataset
                var objPolicy = new Policy();
                DataSet objDs = new DataSet();

                // The user's own policy rows form the result table, and every later source is
                // merged into it. Rows found for the user directly are therefore kept over group
                // rows that CheckPolicyAlreadyAdded matches against them.
                DataTable dtbPolicySPGroup, dtbPolicyDG, dtbPolicyLocal;

                // Get policy for user
                DataTable dtbPolicyUser = GetPolicyByUserName(objPolicy, pstrUserName, intSiteConfigId, objPolicyAccessType, penuProductType);
                // Clone copies the schema without any rows. Each of these variables is reassigned
                // by a lookup below before its rows are read.
                dtbPolicySPGroup = dtbPolicyUser.Clone();
                dtbPolicyDG = dtbPolicyUser.Clone();
                dtbPolicyLocal = dtbPolicyUser.Clone();

                var strSiteURL = SPCommonFunctions.GetSiteNameFromSiteURL(pstrSiteURL);
                // Read Site and Web

                objSPSite = new SPSite(pstrSiteURL);
                Guid siteguid = new Guid(strSiteID);
                // OpenWeb with the GUID opens the web whose ID is strSiteID inside the site
                // collection at the URL. Its Url is the address used for every EnsureUser call
                // below.
                objSPWeb = objSPSite.OpenWeb(siteguid);

                // Read user
                var objUser = SPCommonFunctions.EnsureUser(pstrUserName, objSPWeb.Url);

                // Get rules of all SPGroup
                for (int intGroupIndex = 0; intGroupIndex < objUser.Groups.Count; intGroupIndex++)
                {
                    // Pass 1 merges the policies of each SharePoint group the user belongs to.
                    // Each row is checked against the growing user table, so a policy reached
                    // through two groups is added once, from the first group in Groups order.
                    var strGroupName = objUser.Groups[intGroupIndex].Name;

                    // Get policy for SPGroup
                    dtbPolicySPGroup = GetPolicyByUserName(objPolicy, strGroupName, intSiteConfigId, objPolicyAccessType, penuProductType);

                    // Append group policies to user policies
                    foreach (DataRow drowItem in dtbPolicySPGroup.Rows)
                    {
                        if (!CheckPolicyAlreadyAdded(drowItem, objPolicyAccessType, dtbPolicyUser))
                        {
                            try
                            {
                                // ImportRow copies the row's values and state into the user table.
                                // A failure is logged and the merge moves on to the next row, so
                                // one rejected row does not stop the rest.
                                dtbPolicyUser.ImportRow(drowItem);
                            }
                            catch (Exception objException)
                            {
                                Logger.Error("Error occured: ", objException);
                            }
                        }
                    }

                    dtbPolicySPGroup = null;
                }

                string strFullUserLogin = objUser.LoginName;

                int intLastIndexOfUserName = strFullUserLogin.LastIndexOf("\\");
                string strNonDomainuserName = strFullUserLogin.Substring(intLastIndexOfUserName + 1);
                string strDomainName = strFullUserLogin.Substring(0, intLastIndexOfUserName);
                var strMachineName = Environment.MachineName.ToString();

                var objSitePrefrences = new SitePrefrences();

                // Pass 2 runs only when the site's domain group preference is set. When it is not
                // set, no policy assigned to a domain group is merged.
                var blnDomainGroupPrefer = objSitePrefrences.GetDomainGroupPreference(intSiteConfigId);

                if (blnDomainGroupPrefer)
                {
                    string strSPVersion = Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["CentralSPVersion"].ToString();
                    // When the configured SharePoint version starts with 15, the requested user
                    // name is decoded first. The domain is then split from the decoded name, so
                    // both the domain prefix and the directory lookup below use the decoded form
                    // rather than the SharePoint login.
                    if (strSPVersion.StartsWith("15"))
                    {
                        pstrUserName = SPCommonFunctions.DecodeAccountName(pstrUserName, pstrSiteURL);
                        intLastIndexOfUserName = pstrUserName.LastIndexOf("\\");
                        strNonDomainuserName = pstrUserName.Substring(intLastIndexOfUserName + 1);
                        strDomainName = pstrUserName.Substring(0, intLastIndexOfUserName);
                    }
                    // Fetch all domain groups of user
                    var lstGroupsOfADUser = GetDomainGroupsOfUser(pstrUserName);

                    string strDGName = string.Empty;

                    for (int intGroupIndex = 0; intGroupIndex < lstGroupsOfADUser.Count; intGroupIndex++)
                    {
                        // Directory group names are qualified with the user's domain before the
                        // policy lookup. For example, domain DOMAIN and group Sales give
                        // DOMAIN\Sales, and that full name is the key passed to
                        // GetPolicyByUserName.
                        strDGName = strDomainName + "\\" + lstGroupsOfADUser[intGroupIndex].ToString();

                        dtbPolicyDG = GetPolicyByUserName(objPolicy, strDGName, intSiteConfigId, objPolicyAccessType, penuProductType);

                        foreach (DataRow drowItem in dtbPolicyDG.Rows)
                        {
                            if (!CheckPolicyAlreadyAdded(drowItem, objPolicyAccessType, dtbPolicyUser))
                            {
                                try
                                {
                                    dtbPolicyUser.ImportRow(drowItem);
                                }
                                catch (Exception objException)
                                {
                                    Logger.Error("Error occured: ", objException);
                                }
                            }
                        }

                        // The domain group is also resolved as a SharePoint principal, so the
                        // SharePoint groups it belongs to add their policies too. A null result
                        // skips that nested pass for this group.
                        var objUserDGGrp = SPCommonFunctions.EnsureUser(strDGName, objSPWeb.Url);

                        if (objUserDGGrp != null)
                        {
                            // Get rules of all SPGroup
                            for (int intSPGroupIndex = 0; intSPGroupIndex < objUserDGGrp.Groups.Count; intSPGroupIndex++)
                            {
                                var strGroupName = objUserDGGrp.Groups[intSPGroupIndex].Name;

                                // Get policy for SPGroup
                                dtbPolicySPGroup = GetPolicyByUserName(objPolicy, strGroupName, intSiteConfigId, objPolicyAccessType, penuProductType);

                                // Append group policies to user policies
                                foreach (DataRow drowItem in dtbPolicySPGroup.Rows)
                                {
                                    if (!CheckPolicyAlreadyAdded(drowItem, objPolicyAccessType, dtbPolicyUser))
                                    {
                                        try
                                        {
                                            dtbPolicyUser.ImportRow(drowItem);
                                        }
                                        catch (Exception objException)
                                        {
                                            Logger.Error("Error occured: ", objException);
                                        }
                                    }
                                }

                                dtbPolicySPGroup = null;
                            }
                        }

                        dtbPolicyDG = null;
                    }
                }

                // Fetch all local comp groups of user
                var lstGroupsOfCompuUser = Win32API.GetCompGroupOfUsers(objUser);
                // Pass 3 handles local machine groups of the SharePoint user. It runs whether or
                // not the domain group preference is set. Names are qualified with the name of the
                // machine running this code, e.g. MACHINE\Administrators.
                string strLocalGroup = string.Empty;

                for (int intGroupIndex = 0; intGroupIndex < lstGroupsOfCompuUser.Count; intGroupIndex++)
                {
                    strLocalGroup = Environment.MachineName + "\\" + lstGroupsOfCompuUser[intGroupIndex].ToString();

                    dtbPolicyLocal = GetPolicyByUserName(objPolicy, strLocalGroup, intSiteConfigId, objPolicyAccessType, penuProductType);

                    foreach (DataRow drowItem in dtbPolicyLocal.Rows)
                    {
                        if (!CheckPolicyAlreadyAdded(drowItem, objPolicyAccessType, dtbPolicyUser))
                        {
                            try
                            {
                                dtbPolicyUser.ImportRow(drowItem);
                            }
                            catch (Exception objException)
                            {
                                Logger.Error("Error occured: ", objException);
                            }
                        }
                    }

                    // As with domain groups, each local group is resolved in SharePoint, and the
                    // policies of its SharePoint groups are merged, with rows already present
                    // skipped by the same check.
                    var objUserLocalGrp = SPCommonFunctions.EnsureUser(strLocalGroup, objSPWeb.Url);

                    if (objUserLocalGrp != null)
                    {
                        // Get rules of all SPGroup
                        for (int intSPGroupIndex = 0; intSPGroupIndex < objUserLocalGrp.Groups.Count; intSPGroupIndex++)
                        {
                            var strGroupName = objUserLocalGrp.Groups[intSPGroupIndex].Name;

                            // Get policy for SPGroup
                            dtbPolicySPGroup = GetPolicyByUserName(objPolicy, strGroupName, intSiteConfigId, objPolicyAccessType, penuProductType);

                            // Append group policies to user policies
                            foreach (DataRow drowItem in dtbPolicySPGroup.Rows)
                            {
                                if (!CheckPolicyAlreadyAdded(drowItem, objPolicyAccessType, dtbPolicyUser))
                                {
                                    try
                                    {
                                        dtbPolicyUser.ImportRow(drowItem);
                                    }
                                    catch (Exception objException)
                                    {
                                        Logger.Error("Error occured: ", objException);
                                    }
                                }
                            }

                            dtbPolicySPGroup = null;
                        }
                    }
                    dtbPolicyLocal = null;
                }

                // The server column is appended only when an access type is given. dtbPolicyUser
                // is passed by ref, so the helper may replace the table that the return below
                // reads.
                if (objPolicyAccessType != PolicyAccessType.None)
                {
                    AppendServerColToDataTable(strSiteID, ref dtbPolicyUser);
                }

                // Returns the DataSet that owns the merged table, not the table itself.
                // DataTable.DataSet is null for a table that belongs to no DataSet, and the caller
                // would then receive null.
                return dtbPolicyUser.DataSet;
            }
            finally
            {
                // The web is disposed before the site that opened it. Both objects were created in
                // this method, so disposing them here is its job.
                if (objSPWeb != null)
                {
                    objSPWeb.Dispose();
                }
                if (objSPSite != null)
                {
                    objSPSite.Dispose();
                }
                Logging.Logger.Debug("Exiting...");
            }

            #endregion "Variables"
        }

        /// <summary>
        /// Return UserID For UserName
        /// </summary>
        /// <param name="pstrName"></param>
        public static string GetUserIDByName(string pstrName, string pstrSiteUrl)
        {
            #region "Variables"

            Logging.Logger.Debug("Entering...");
            // "-1" is returned when EnsureUser gives null. Otherwise the result is the SharePoint
            // user's numeric ID as a string.
            var strUserID = "-1";

            var objUser = SPCommonFunctions.EnsureUser(pstrName, pstrSiteUrl);

            if (objUser != null)
            {
                strUserID = objUser.ID.ToString();
            }

            Logging.Logger.Debug("Return Value: " + strUserID);
            Logging.Logger.Debug("Exiting...");
            return strUserID;

            #endregion "Variables"
        }

        /// <summary>
        /// Check Role for User
        /// </summary>
        /// <param name="pstrUserName"></param>
        public static ArrayList CheckRoleByRoleId(string pstrSiteUrl, string pstrUserName, int pintRoleID, uint puintLCID)
        {
            #region "Variables"

            Logging.Logger.Debug("Entering...");
            Logging.Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + ",pstrUserName: " + pstrUserName + ",pintRoleID: " + pintRoleID.ToString());
            // The result is positional. Index 0 always holds whether the user has the role. On
            // false, index 1 holds the localized message. On true, a QueryShuttleDeveloper request
            // adds five more entries, and any other role returns a one-element list.
            var objList = new ArrayList();
            var IsUserInRole = false;

            // The role ID is first mapped to this site's role name, and membership is then checked
            // by that name.
            var strRoleName = SPCommonFunctions.GetRoleNamefromRoleID(pstrSiteUrl, pintRoleID);
            IsUserInRole = RoleDefinition.CheckRole(pstrSiteUrl, pstrUserName, strRoleName);
            objList.Add(IsUserInRole);
            if (!IsUserInRole)
            {
                objList.Add(SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common._BAL_IDS_UserNotAssignedRoleToDoThisAction__, puintLCID));
            }
            else
            {
                if (pintRoleID == (int)EnuUserRolesOnServer.QueryShuttleDeveloper)
                {
                    var objSiteConfiguration = new SiteConfiguration();
                    bool hasAdmininstrationRights = false;
                    bool isDataOnlyUser = false;
                    var intSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);

                    // Returns the Dev Prof Lvl for this User
                    EnuDevProfLevel enuDevProfLvl = RoleDefinition.GetQsDeveloperProficiencyLevel(pstrSiteUrl, pstrUserName, ref hasAdmininstrationRights, ref isDataOnlyUser);

                    var objQsDevProfLvl = new QsDevProfLvl();

                    // Settings for the user's proficiency level are read by column position from
                    // the first row. An empty table throws IndexOutOfRangeException, and
                    // non-boolean or non-numeric text makes Convert throw FormatException.
                    DataTable dtbDevProfLvlSettings = objQsDevProfLvl.GetDevProfLvlSettings(intSiteConfigId, enuDevProfLvl);
                    bool canCreate = Convert.ToBoolean(dtbDevProfLvlSettings.Rows[0][0].ToString());
                    bool canModify = Convert.ToBoolean(dtbDevProfLvlSettings.Rows[0][1].ToString());
                    bool canRun = Convert.ToBoolean(dtbDevProfLvlSettings.Rows[0][3].ToString());
                    int noOfQueriesLimit = Convert.ToInt32(dtbDevProfLvlSettings.Rows[0][2].ToString());
                    // The list order differs from the column order. The entries go create (col 0),
                    // modify (col 1), query limit (col 2), administration rights, then run (col
                    // 3). Callers therefore read index 3 as the limit and index 5 as the run
                    // permission.
                    objList.Add(canCreate);
                    objList.Add(canModify);
                    objList.Add(noOfQueriesLimit);
                    objList.Add(hasAdmininstrationRights);
                    objList.Add(canRun);
                }
            }

            Logging.Logger.Debug("Exiting...");
            return objList;

            #endregion "Variables"
        }

        /// <summary>
        /// Tries Production first and only then NonProduction, so a system and client registered as
        /// both are reported as Production. If neither matches, the reported type stays
        /// NonProduction and the Error column holds the localized message.
        /// </summary>
        public DataSet CheckServerType(string pstrSiteUrl, string pstrSystemID, string pstrClient, uint puintLCID)
        {
            Logging.Logger.Debug("Entering...");
            var objSapServersConfiguration = new SapServersConfiguration();
            var dstbCanExecuteAction = CreateCanExecuteActionDset();
            // All values are written into the first row of the first table, which
            // CreateCanExecuteActionDset must provide.
            var drowCanExecuteAction = dstbCanExecuteAction.Tables[0].Rows[0];

            EnuSapServerType objSapServerType = EnuSapServerType.Production;
            bool blnIsServerExist = false;

            blnIsServerExist = objSapServersConfiguration.CheckServerType(pstrSiteUrl, objSapServerType, pstrSystemID, pstrClient);

            if (!blnIsServerExist)
            {
                objSapServerType = EnuSapServerType.NonProduction;
                blnIsServerExist = objSapServersConfiguration.CheckServerType(pstrSiteUrl, objSapServerType, pstrSystemID, pstrClient);

                if (!blnIsServerExist)
                {
                    drowCanExecuteAction["Error"] = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common._BAL_IDS_ServerNotDefined__, puintLCID);
                }
            }

            // CanExecuteAction is always false here. This method only classifies the server and
            // grants no permission.
            drowCanExecuteAction["CanExecuteAction"] = false;
            drowCanExecuteAction["IsServerExist"] = blnIsServerExist;
            drowCanExecuteAction["SapServerType"] = objSapServerType.ToString();
            objSapServersConfiguration = null;
            Logging.Logger.Debug("Exiting...");
            return dstbCanExecuteAction;
        }

        /// <summary>
        /// Checks whether Server exist with given details as Prod type
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="systemID"></param>
        /// <param name="client"></param>
        public static bool CheckServerProduction(string pstrSiteUrl, string systemID, string client)
        {
            // Each call creates its own SapServersConfiguration. CanExecuteAction can therefore
            // run up to two separate lookups, one per server type.
            Logging.Logger.Debug("Entering...");
            Logging.Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + ",SystemID: " + systemID + ",Client: " + client);
            var objSapServersConfiguration = new SapServersConfiguration();
            var blnIsLoaded = objSapServersConfiguration.CheckServerType(pstrSiteUrl, EnuSapServerType.Production, systemID, client);
            objSapServersConfiguration = null;
            Logging.Logger.Debug("Exiting...");
            return blnIsLoaded;
        }

        /// <summary>
        /// Checks whether Server exist with given details as Non-prod type
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="systemID"></param>
        /// <param name="client"></param>
        public static bool CheckServerNonProduction(string pstrSiteUrl, string systemID, string client)
        {
            Logging.Logger.Debug("Entering...");
            Logging.Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + ",SystemID: " + systemID + ",Client: " + client);
            var objSapServersConfiguration = new SapServersConfiguration();
            var blnIsLoaded = objSapServersConfiguration.CheckServerType(pstrSiteUrl, EnuSapServerType.NonProduction, systemID, client);

            objSapServersConfiguration = null;
            Logging.Logger.Debug("Exiting...");
            return blnIsLoaded;
        }

        /// <summary>
        /// Classifies the SAP server, then lets CheckPolicy write its decision into the shared
        /// result row through the ref parameter.
        /// </summary>
        public DataSet CanExecuteAction(string pstrSiteUrl, string pstrUsername, string pstrSystemId, string pstrClient,
                                        string pstrSapObjectName, int pintFileStatus, int pintDataReviewProcess,
                                        int pintScriptStatus, int pintFileType, int pintUserRoleOnFile, uint puintLCID)
        {
            #region "Variables"

            var lstMessages = new ArrayList();

            DataSet dstbCanExecuteAction = null;
            DataRow dwrowCanExecuteAction = null;

            // All remains the server type when the system and client match neither Production nor
            // NonProduction. That value is what CheckPolicy receives and what SapServerType
            // reports.
            var enuSapServerType = EnuSapServerType.All;

            #endregion "Variables"

            try
            {
                #region "Try"

                Logging.Logger.Debug("Entering...");
                Logging.Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + ",pstrUsername: " + pstrUsername + ",pstrSystemId: " + pstrSystemId +
                                     ",pstrClient: " + pstrClient + ",pstrSapObjectName: " + pstrSapObjectName + ",pintFileStatus: " + pintFileStatus.ToString() +
                                     ",pintDataReviewProcess: " + pintDataReviewProcess.ToString() + ",pintScriptStatus: " + pintScriptStatus.ToString() +
                                     ",pintFileType: " + pintFileType.ToString() + ",pintUserRoleOnFile: " + pintUserRoleOnFile.ToString());
                // If CreateCanExecuteActionDset throws, the catch below swallows the exception,
                // and the caller gets this empty DataSet with no tables.
                dstbCanExecuteAction = new DataSet();

                // Initialize dataset
                dstbCanExecuteAction = CreateCanExecuteActionDset();
                dwrowCanExecuteAction = dstbCanExecuteAction.Tables[0].Rows[0];

                var enuFileStatus = (EnuFileStatus)pintFileStatus;
                var enuReviewProcessType = (EnuDataReviewProcess)pintDataReviewProcess;
                var enuScriptStatus = (EnuFileStatus)pintScriptStatus;
                var enuItemType = (EnuFileType)pintFileType;

                if (CheckServerProduction(pstrSiteUrl, pstrSystemId, pstrClient))
                {
                    enuSapServerType = EnuSapServerType.Production;
                }
                else if (CheckServerNonProduction(pstrSiteUrl, pstrSystemId, pstrClient))
                {
                    enuSapServerType = EnuSapServerType.NonProduction;
                }

                // CheckPolicy receives the row by ref and records its outcome there. SapServerType
                // is set afterwards, so the classified type ends up in the row whatever
                // CheckPolicy wrote to that column.
                CheckPolicy(pstrSiteUrl, pstrUsername, pstrSystemId, pstrClient, enuSapServerType,
                            pstrSapObjectName, DateTime.MinValue, ref dwrowCanExecuteAction, puintLCID);

                dwrowCanExecuteAction["SapServerType"] = enuSapServerType.ToString();

                #endregion "Try"
            }
            catch (Exception objException)
            {
                // Any exception is logged and not rethrown. A failing check therefore returns the
                // dataset as far as it was filled, rather than an error.
                Logging.Logger.Error("Error occured: ", objException);
            }
            finally
            {
                Logging.Logger.Debug("Exiting...");
            }

            return dstbCanExecuteAction;
        }

        /// <summary>
        /// Adds a gate before the policy check: CheckFileStatus_Role_ServerType judges the file
        /// status, review process, script status, file type, role on the file and the system-post
        /// flag. It also supplies the server type through its out parameter.
        /// </summary>
        public DataSet CanExecuteAction_ForWorkflow(string pstrSiteUrl, string pstrUsername, string pstrSystemId, string pstrClient,
                                        string pstrSapObjectName, int pintFileStatus, int pintDataReviewProcess,
                                        int pintScriptStatus, int pintFileType, int pintUserRoleOnFile, bool pblnIsSystemPost, uint puintLcid)
        {
            #region "Variables"

            var lstMessages = new ArrayList();

            DataSet dstbCanExecuteAction = null;
            DataRow dwrowCanExecuteAction = null;

            var enuSapServerType = EnuSapServerType.All;
            var blnCanExecuteAction = false;

            #endregion "Variables"

            try
            {
                #region "Try"

                Logging.Logger.Debug("Entering...");
                Logging.Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + ",pstrUsername: " + pstrUsername + ",pstrSystemId: " + pstrSystemId +
                                     ",pstrClient: " + pstrClient + ",pstrSapObjectName: " + pstrSapObjectName + ",pintFileStatus: " + pintFileStatus.ToString() +
                                     ",pintDataReviewProcess: " + pintDataReviewProcess.ToString() + ",pintScriptStatus: " + pintScriptStatus.ToString() +
                                     ",pintFileType: " + pintFileType.ToString() + ",pintUserRoleOnFile: " + pintUserRoleOnFile.ToString());

                dstbCanExecuteAction = new DataSet();

                // Initialize dataset
                dstbCanExecuteAction = CreateCanExecuteActionDset();
                dwrowCanExecuteAction = dstbCanExecuteAction.Tables[0].Rows[0];

                var enuFileStatus = (EnuFileStatus)pintFileStatus;
                var enuReviewProcessType = (EnuDataReviewProcess)pintDataReviewProcess;
                var enuScriptStatus = (EnuFileStatus)pintScriptStatus;
                var enuItemType = (EnuFileType)pintFileType;

                // Check current file Status, customizations, Role and Server type
                var lstResult = CheckFileStatus_Role_ServerType(pstrSiteUrl, pstrUsername, pstrSystemId, pstrClient,
                                    enuFileStatus, enuReviewProcessType, enuScriptStatus, enuItemType, pintUserRoleOnFile, out enuSapServerType, pblnIsSystemPost, puintLcid);

                // lstResult[0] is the approval flag. When it is false, lstResult[1] holds the
                // message copied into the Error column.
                blnCanExecuteAction = Convert.ToBoolean(lstResult[0]);

                if (!blnCanExecuteAction)
                {
                    dwrowCanExecuteAction["CanExecuteAction"] = false;
                    dwrowCanExecuteAction["Error"] = lstResult[1].ToString();

                    // The early return skips CheckPolicy and leaves SapServerType at the dataset's
                    // initial value. The finally block still logs the exit.
                    return dstbCanExecuteAction;
                }

                // Reached only when the gate approved. From here the flow matches
                // CanExecuteAction, but uses the server type from the gate's out parameter.
                CheckPolicy(pstrSiteUrl, pstrUsername, pstrSystemId, pstrClient, enuSapServerType,
                            pstrSapObjectName, DateTime.MinValue, ref dwrowCanExecuteAction, puintLcid);

                dwrowCanExecuteAction["SapServerType"] = enuSapServerType.ToString();

                #endregion "Try"
            }
            catch (Exception objException)
            {
                Logging.Logger.Error("Error occured: ", objException);
            }
            finally
            {
                Logging.Logger.Debug("Exiting...");
            }

            return dstbCanExecuteAction;
        }

        #endregion Public Methods
    }
}
