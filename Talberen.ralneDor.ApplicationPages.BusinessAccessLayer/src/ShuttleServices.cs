/*
 * Acts as a static business layer between callers and the data access layer: each public method
 * creates fresh data-layer objects, delegates to them, and reshapes the result into DataSets,
 * DataTables or ArrayLists. Error resource keys returned by the data layer are replaced with text
 * localized for the caller's LCID. The front-office ShuttleUserExists chains SiteExists, the
 * data-layer user check, GetUserDefaults and GetRoles into one multi-table DataSet. Many methods
 * first turn a site URL into a site ID and then into a site-configuration ID before querying
 * preferences or users. Role lists come from reflecting over the public fields of role-name
 * classes built for a site, and the methods shown keep no state between calls.
 */
using System;
using System.DirectoryServices;
using System.Linq.Expressions;
using System.Data;
using System.Collections;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Localization;


namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    using Resources = Talberen.ralneDor.Localization.Resources.Talberen_Common;
    public partial class ShuttleServices
    {
        #region Public Methods

        #region On BackOffice Authentication Services
        /// <summary>
        /// Back-office check that returns the ShuttleUsers.ShuttleUserExists DataSet with one
        /// change: the "error" cell of the first row of the first table holds a resource key, which
        /// is replaced by its text in the language puintLCID. An empty key is left empty, so
        /// callers can test it for success. The data-layer result must contain at least one table
        /// with one row, or the indexing throws.
        /// </summary>
        public static DataSet ShuttleUserExists(string pstrUserName, int pintPID, uint puintLCID)
        {
            Logger.Debug("Entering...");
            ShuttleUsers objShuttleUser = new ShuttleUsers();
            DataSet objDataSet = objShuttleUser.ShuttleUserExists(pstrUserName, pintPID);
            // Localize
            string strErrorId = objDataSet.Tables[0].Rows[0]["error"].ToString();
            if(!string.IsNullOrEmpty(strErrorId))
            {
                strErrorId = SPResources.GetLocalizedString(Resources.ResourceManager.BaseName, strErrorId, puintLCID);
                objDataSet.Tables[0].Rows[0]["error"] = strErrorId;
            }

            objShuttleUser = null;
            Logger.Debug("Exiting...");
            return objDataSet;
        } // ShuttleUserExists
        #endregion

        #region On FrontOffice Authentication Services
        /// <summary>
        /// Front-office check that first checks the site, then authenticates the user, and for most
        /// products appends the user's defaults and roles. On success the tables are ordered as the
        /// data layer's tables, "UserDefaults", a copy of the second defaults table, "UserRoles",
        /// an optional "ProficiencyLevelSettings", and finally "SiteExists". When the site check
        /// fails, the returned DataSet holds only the "SiteExists" table.
        /// </summary>
        public static DataSet ShuttleUserExists(string pstrUserName, int pintPID, string pstrSiteUrl, uint puintLCID)
        {
            Logger.Debug("Entering...");
            DataSet objSPSiteXistsDataSet = new DataSet();
            // SiteExists returns the items [exists, error, web ID, version] in that order.
            // blnSPSiteExists keeps the raw flag from item 0 and is not changed by the override
            // below.
            ArrayList objSPSiteArrayList = SiteExists(pstrSiteUrl, puintLCID);
            bool blnSPSiteExists = Convert.ToBoolean(objSPSiteArrayList[0]);
            // The one-row site table stores the raw result twice: the plain columns may be
            // overridden below, while the v15 columns keep exactly what SiteExists reported.
            DataTable objSPSiteXistsDataTable = new DataTable("SiteExists");
            objSPSiteXistsDataTable.Columns.Add("SiteExists", typeof(bool));
            objSPSiteXistsDataTable.Columns.Add("SiteExistsv15", typeof(bool));
            objSPSiteXistsDataTable.Columns.Add("SiteExistsError", typeof(string));
            objSPSiteXistsDataTable.Columns.Add("SiteExistsErrorv15", typeof(string));
            objSPSiteXistsDataTable.Columns.Add("SPVersion", typeof(string));
            objSPSiteXistsDataTable.Columns.Add("SiteID", typeof(Guid));
            DataRow objSPSite = objSPSiteXistsDataTable.NewRow();
            objSPSite["SiteExists"] = Convert.ToBoolean(objSPSiteArrayList[0]);
            objSPSite["SiteExistsError"] = objSPSiteArrayList[1].ToString();
            objSPSite["SiteID"] = objSPSiteArrayList[2];
            objSPSite["SPVersion"] = objSPSiteArrayList[3];
            objSPSite["SiteExistsv15"] = Convert.ToBoolean(objSPSiteArrayList[0]);
            objSPSite["SiteExistsErrorv15"] = objSPSiteArrayList[1].ToString();

            string xyz = ConfigurationSettings.AppSettings["CentralSPVersion"].ToString();
            // When the CentralSPVersion setting starts with "15", the plain columns report
            // failure, with the _BAL_IDS_SP13NotSupported__ text formatted with the site URL.
            // blnSPSiteExists is left as it was, so authentication below still runs. A client
            // reading only SiteExists then sees false, while SiteExistsv15 still shows the raw
            // result.
            if (xyz.StartsWith("15"))
            {
                objSPSite["SiteExistsError"] = string.Format(SPResources.GetLocalizedString<string>(Resources.ResourceManager.BaseName, () => Resources._BAL_IDS_SP13NotSupported__, puintLCID), pstrSiteUrl);
                objSPSite["SiteExists"] = false;
            }
            objSPSiteXistsDataTable.Rows.Add(objSPSite);
            // This early exit tests the raw flag. Here the DataSet contains only the site table,
            // and no user lookup happens.
            if (blnSPSiteExists == false)
            {
                objSPSiteXistsDataSet = new DataSet();
                objSPSiteXistsDataSet.Tables.Add(objSPSiteXistsDataTable);
                return objSPSiteXistsDataSet;
            }

            ShuttleUsers objShuttleUsers = new ShuttleUsers();
            DataSet objDataSet = objShuttleUsers.ShuttleUserExists(pstrUserName, pintPID, pstrSiteUrl);
            // Localize
            string strErrorId = objDataSet.Tables[0].Rows[0]["error"].ToString();
            if(!string.IsNullOrEmpty(strErrorId))
            {
                strErrorId = SPResources.GetLocalizedString(Resources.ResourceManager.BaseName, strErrorId, puintLCID);
                objDataSet.Tables[0].Rows[0]["error"] = strErrorId;
            }

            // Defaults and roles are loaded only for an authenticated user whose product is
            // neither Scheduled_Import nor Scheduled_Export. In every other case, only the
            // data-layer tables plus the site table are returned.
            if (Convert.ToBoolean(objDataSet.Tables[0].Rows[0]["authenticated"]) == true)
            {
                if (pintPID != (int)EnuProductType.Scheduled_Import && pintPID != (int)EnuProductType.Scheduled_Export)
                {

                    DataSet objUserDefaultsDataSet = GetUserDefaults(pstrUserName, pstrSiteUrl, pintPID);


                    // Copies are added because a DataTable can belong to only one DataSet, and
                    // adding the originals would throw. The first defaults table is renamed
                    // "UserDefaults"; the second keeps the name it already has.
                    DataTable objTempDataTable2 = objUserDefaultsDataSet.Tables[0].Copy();
                    objTempDataTable2.TableName = "UserDefaults";
                    objDataSet.Tables.Add(objTempDataTable2);
                    objDataSet.Tables.Add(objUserDefaultsDataSet.Tables[1].Copy());

                    // GetRoles always returns a "UserRoles" table. "ProficiencyLevelSettings"
                    // exists only when the user holds the QUERY Developer role, which is why its
                    // presence is checked first.
                    DataSet dsRolesForUser = GetRoles(pstrSiteUrl, pstrUserName, (EnuProductType)pintPID);
                    objDataSet.Tables.Add(dsRolesForUser.Tables["UserRoles"].Copy());
                    if (dsRolesForUser.Tables.Contains("ProficiencyLevelSettings"))
                    {
                        objDataSet.Tables.Add(dsRolesForUser.Tables["ProficiencyLevelSettings"].Copy());
                    }

                }
            }
            // The site table is added last, so on this path it follows every other table.
            objDataSet.Tables.Add(objSPSiteXistsDataTable);
            objShuttleUsers = null;
            Logger.Debug("Exiting...");

            return objDataSet;
        }
        #endregion

        /// <summary>
        /// Returns the flag from LicenseAssignment.IsCheckOut for this user, product and system ID,
        /// unchanged.
        /// </summary>
        public static bool IsCheckOut(string pstrUserName, int pintPID, string pstrSystemID)
        {
            Logger.Debug("Entering...");
            LicenseAssignment objLicenseAssignment = new LicenseAssignment();
            bool blnCheck = objLicenseAssignment.IsCheckOut(pstrUserName, pintPID, pstrSystemID);
            objLicenseAssignment = null;
            Logger.Debug("Exiting...");
            return blnCheck;
        } // IsCheckOut

        /// <summary>
        /// Forwards the user, product, client version and system ID to LicenseAssignment.CheckOut
        /// and returns its flag as is.
        /// </summary>
        public static bool CheckOut(string pstrUserName, int pintPID, string pstrClientVersion, string pstrSystemID)
        {
            Logger.Debug("Entering...");
            LicenseAssignment objLicenseAssignment = new LicenseAssignment();
            bool blnCheck = objLicenseAssignment.CheckOut(pstrUserName, pintPID, pstrClientVersion, pstrSystemID);
            objLicenseAssignment = null;
            Logger.Debug("Exiting...");
            return blnCheck;
        } // CheckOut

        /// <summary>
        /// Works like CheckOut but calls CheckOutV104, and writes all four arguments to the debug
        /// log before the call.
        /// </summary>
        public static bool CheckOutV104(string pstrUserName, int pintPID, string pstrClientVersion, string pstrSystemID)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pstrUserName " + pstrUserName  +  "pintPID " +  pintPID + "pstrClientVersion "  + pstrClientVersion + "pstrSystemID" + pstrSystemID);
            LicenseAssignment objLicenseAssignment = new LicenseAssignment();
            bool blnCheck = objLicenseAssignment.CheckOutV104(pstrUserName, pintPID, pstrClientVersion, pstrSystemID);
            objLicenseAssignment = null;
            Logger.Debug("Exiting...");
            return blnCheck;
        } // CheckOutV104

        /// <summary>
        /// Forwards the user, product and system ID to LicenseAssignment.CheckIn and returns its
        /// flag as is.
        /// </summary>
        public static bool CheckIn(string pstrUserName, int pintPID, string pstrSystemID)
        {
            Logger.Debug("Entering...");
            LicenseAssignment objLicenseAssignment = new LicenseAssignment();
            bool blnCheck = objLicenseAssignment.CheckIn(pstrUserName, pintPID, pstrSystemID);
            objLicenseAssignment = null;
            Logger.Debug("Exiting...");
            return blnCheck;
        } // CheckIn

        /// <summary>
        /// Works like CheckIn but calls CheckInV104, and logs both the arguments and the returned
        /// flag at debug level.
        /// </summary>
        public static bool CheckInV104(string pstrUserName, int pintPID, string pstrSystemID)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  pstrUserName " + pstrUserName + "pintPID " + pintPID + "pstrSystemID "+ pstrSystemID);
            LicenseAssignment objLicenseAssignment = new LicenseAssignment();
            bool blnCheck = objLicenseAssignment.CheckInV104(pstrUserName, pintPID, pstrSystemID);
            Logger.Debug("blnCheck " + blnCheck);
            objLicenseAssignment = null;
            Logger.Debug("Exiting...");
            return blnCheck;
        } // CheckInV104

        /// <summary>
        /// Returns the DataSet from TX_Log.ReadLog for the given site URL, user and product,
        /// unchanged.
        /// </summary>
        public static DataSet ReadLog(string pstrSiteUrl, string pstrUserName, int pintPid)
        {
            Logger.Debug("Entering...");
            TX_Log objLog = new TX_Log();
            DataSet objDs = objLog.ReadLog(pstrSiteUrl, pstrUserName, pintPid);
            objLog = null;
            Logger.Debug("Exiting...");
            return objDs;
        } // ReadLog

        /// <summary>
        /// The site configuration ID comes only from the "SiteUrl" column of the first row, so
        /// every row is written under that one site. An empty table makes Rows[0] throw before
        /// anything is written.
        /// </summary>
        public static ArrayList WriteLog(DataTable pdtblLog)
        {
            Logger.Debug("Entering...");
            TX_Log objLog = new TX_Log();
            Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration objSiteConfiguration = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration();
            int intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(Convert.ToString(pdtblLog.Rows[0]["SiteUrl"]));
            ArrayList objAl = objLog.WriteLog(pdtblLog, intSiteConfigID);
            objLog = null;
            Logger.Debug("Exiting...");
            return objAl;
        } // WriteLog

        /// <summary>
        /// Sends transaction products (TransactionShuttle, TxDeveloper) to UploadLog_Tx with only
        /// the first table. Query products (queryShuttle, ShuttleQsDeveloper) go to UploadLog_QS
        /// with the whole DataSet. Any other product ID skips both and returns null, so callers
        /// must handle a null result.
        /// </summary>
        public static ArrayList UploadLog(DataSet pdsetLog, int pintPID, string pstrSiteUrl, string pstrUserName)
        {
            Logger.Debug("Entering...");
            ArrayList alResult = null;
            if ((pintPID == (int)EnuProductType.TransactionShuttle) || (pintPID == (int)EnuProductType.TxDeveloper))
            {
                alResult = UploadLog_Tx(pdsetLog.Tables[0], pintPID, pstrSiteUrl, pstrUserName);
            }
            else if ((pintPID == (int)EnuProductType.queryShuttle) || (pintPID == (int)EnuProductType.ShuttleQsDeveloper))
            {
                alResult = UploadLog_QS(pdsetLog, pintPID, pstrSiteUrl, pstrUserName);
            }

            Logger.Debug("Exiting...");
            return alResult;
        } // UploadLog

        /// <summary>
        /// Builds a DataSet whose first table, "UserRoles", is a copy of the user's roles for the
        /// product. When that list is not empty, it may also add a "ProficiencyLevelSettings" table
        /// and a System Post Designer row.
        /// </summary>
        public static DataSet GetRoles(string pstrSiteUrl, string pstrUserName, EnuProductType pobjenuProductType)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + ",pstrUserName: " + pstrUserName + ",pobjenuProductType: " + pobjenuProductType.ToString());
            DataSet objDataSet = new DataSet();
            DataTable objdtblRoles = RoleDefinition.GetAllRolesForUser(pstrUserName, pstrSiteUrl, pobjenuProductType);
            objDataSet.Tables.Add(objdtblRoles.Copy());
            objDataSet.Tables[0].TableName = "UserRoles";
            // AcceptChanges marks the copied rows as unchanged at this point. A row added to
            // UserRoles later is not accepted and stays in the Added state.
            objDataSet.AcceptChanges();
            if (objdtblRoles.Rows.Count > 0)
            {
                // Both filters need a NAME column in the roles table and match the exact texts
                // 'QUERY Developer' and 'TRANSACTION Developer'.
                DataRow[] dr = objdtblRoles.Select("NAME = 'QUERY Developer'");
                DataRow[] drPostShortage = objdtblRoles.Select("NAME = 'TRANSACTION Developer'");
                Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration objSiteConfiguration = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration();
                // The configuration ID is looked up whenever the role list is non-empty, even when
                // neither developer role is present.
                int intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
                if (dr.Length > 0)
                {
                    bool DDA = false;
                    bool IsPostDev = false;
                    // Returns the proficiency level and reports two flags through the ref
                    // arguments, DDA and IsPostDev, both of which start as false.
                    EnuDevProfLevel enuDevProfLevel = RoleDefinition.GetQsDeveloperProficiencyLevel(pstrSiteUrl, pstrUserName, ref DDA, ref IsPostDev);

                    QsDevProfLvl objQsDevProfLvl = new QsDevProfLvl();
                    // The settings table must have at least one row, because both flags are
                    // written into Rows[0] only, as ISDDA and ISSYSTEMPOSTDESIGNERQUERY.
                    DataTable dtblDevProfLvl = objQsDevProfLvl.GetDevProfLvlSettings(intSiteConfigID, enuDevProfLevel);
                    dtblDevProfLvl.Columns.Add("ISDDA", typeof(bool));
                    dtblDevProfLvl.Rows[0]["ISDDA"] = DDA;

                    dtblDevProfLvl.Columns.Add("ISSYSTEMPOSTDESIGNERQUERY", typeof(bool));
                    dtblDevProfLvl.Rows[0]["ISSYSTEMPOSTDESIGNERQUERY"] = IsPostDev;

                    objDataSet.Tables.Add((dtblDevProfLvl.Copy()));
                    // Index 1 is the settings copy just added, because UserRoles is the only other
                    // table at this point.
                    objDataSet.Tables[1].TableName = "ProficiencyLevelSettings";
                }
                if (drPostShortage.Length > 0)
                {
                    // The extra row goes into the UserRoles copy, not into objdtblRoles, with the
                    // values 12, "System Post Designer" and the role definition name resolved for
                    // the site. That table needs at least three columns that accept these values
                    // in this order.
                    if (RoleDefinition.CheckSystemPostDesignerRole(pstrSiteUrl, pstrUserName))
                        objDataSet.Tables["UserRoles"].Rows.Add(12, "System Post Designer",
                            SPCommonFunctions.GetRoleDefinationNameFromSiteURl<string>(pstrSiteUrl, () =>
                                Resources.RoleDefinationName_SystemPostDesigner));
                }
            }

            Logger.Debug("Exiting...");
            return objDataSet;
        } // GetRoles

        /// <summary>
        /// Returns four items: [0] whether the web exists, [1] the error text (empty on success),
        /// [2] the web ID (Guid.Empty unless the web was found), and [3] the CentralSPVersion
        /// setting (empty unless the web exists). If opening the site or web throws, the catch
        /// returns the exception message as item 1, for example [false, message, Guid.Empty, ""]
        /// when the site cannot be opened.
        /// </summary>
        public static ArrayList SiteExists(string pstrSiteUrl, uint puintLCID)
        {
            bool blnSiteExists = false;
            ArrayList objArrayList = new System.Collections.ArrayList();
            string pstrError = string.Empty;
            string strRelativeSiteUrl = string.Empty;
            Guid pobjSPWebID = Guid.Empty;
            string strSpVersion = string.Empty;
            try
            {
                #region Checking Site Exists Or Not Start
                using (SPSite objSPSIte = new SPSite(pstrSiteUrl))
                {
                    // The web's path relative to the site collection is the text after the
                    // collection URL and its slash. For example, "<collection>/team/docs" gives
                    // "team/docs".
                    strRelativeSiteUrl = pstrSiteUrl.Substring(objSPSIte.Url.Length + 1);
                    if (strRelativeSiteUrl.Length >= 0)
                    {
                        using (SPWeb objSPWeb = objSPSIte.OpenWeb(strRelativeSiteUrl))
                        {
                            // When Exists is false, the error becomes the
                            // _BAL_IDS_SiteDoesNotExist__ text formatted with the URL.
                            blnSiteExists = objSPWeb.Exists;
                            if (blnSiteExists)
                            {
                                pobjSPWebID = objSPWeb.ID;
                                #region 13 to 15
                                strSpVersion = ConfigurationSettings.AppSettings["CentralSPVersion"].ToString();
                                SiteCreation objSiteCreation = new SiteCreation();
                                // An empty version from GetSiteVersion turns an existing web into
                                // a failure with the _BAL_IDS_SiteNotCentral__ text. The web ID
                                // and the version setting already read are still returned.
                                string strComputedSiteVersion = objSiteCreation.GetSiteVersion(pstrSiteUrl);
                                if (strComputedSiteVersion == string.Empty)
                                {
                                    blnSiteExists = false;
                                    pstrError = string.Format(SPResources.GetLocalizedString<string>(Resources.ResourceManager.BaseName, () => Resources._BAL_IDS_SiteNotCentral__, puintLCID), pstrSiteUrl);
                                }
                                #endregion
                            }
                            else
                            {
                                if (!blnSiteExists)
                                {
                                    pstrError = string.Format(SPResources.GetLocalizedString<string>(Resources.ResourceManager.BaseName, () => Resources._BAL_IDS_SiteDoesNotExist__, puintLCID), pstrSiteUrl);
                                }
                            }
                        }
                    }
                    else
                    {
                        pstrError = string.Format(SPResources.GetLocalizedString<string>(Resources.ResourceManager.BaseName, () => Resources._BAL_IDS_SiteNotCentral__, puintLCID), pstrSiteUrl);
                    }

                    // This path and the catch path each append four items in the same order, and
                    // the front-office ShuttleUserExists reads them by index.
                    objArrayList.Add(blnSiteExists);
                    objArrayList.Add(pstrError);
                    objArrayList.Add(pobjSPWebID);
                    objArrayList.Add(strSpVersion);
                }
                #endregion
            }
            catch (Exception ex)
            {
                #region Site Doesn't Exists / Not Also Site is not central
                // The flag, ID and version added here are whatever had been set before the
                // exception, and the exception text takes the place of the error.
                objArrayList.Add(blnSiteExists);
                objArrayList.Add(ex.Message);
                objArrayList.Add(pobjSPWebID);
                objArrayList.Add(strSpVersion);
                #endregion
            }

            return objArrayList;

        } // SiteExists

        /// <summary>
        /// Looks the user up in the directory described by the first LDAP connection row, and
        /// returns the common names of the groups in the user's memberOf attribute. A name that
        /// does not start with "&lt;DOMAINNAME&gt;\" (compared case-insensitively) gets an empty
        /// list. Any exception returns the groups collected so far.
        /// </summary>
        public static ArrayList GetDomainGroupsOfUser(string strDomainUserName)
        {
            Logger.Debug("Parameters:  strDomainUserName: " + strDomainUserName);
            ArrayList objgroups = new ArrayList();
            try
            {
                LDAPConnections objLDAPConnections = new LDAPConnections();
                DataTable objdtblLDAPConnection = objLDAPConnections.GetLDAPConnection();

                string ldapServerNameIP = objdtblLDAPConnection.Rows[0]["SERVERNAME"].ToString();
                string ldapDomainName = objdtblLDAPConnection.Rows[0]["DOMAINNAME"].ToString();
                string ldapTargetOU = objdtblLDAPConnection.Rows[0]["TARGETOU"].ToString();
                string ldapConnectionUserName = objdtblLDAPConnection.Rows[0]["USERNAME"].ToString();
                string ldapConnectionPassword = objdtblLDAPConnection.Rows[0]["PASSWORD"].ToString();

                if (strDomainUserName.StartsWith(ldapDomainName + "\\", StringComparison.InvariantCultureIgnoreCase))
                {
                    int intUserDelimeter = strDomainUserName.LastIndexOf("\\");
                    string strUser = strDomainUserName.Substring(intUserDelimeter + 1);

                    string ldapQuery = string.Format("(sAMAccountName={0})", EscapeLdapFilterValue(strUser));

                    DirectoryEntry rootEntry = new DirectoryEntry("LDAP://" + ldapServerNameIP + "/DC=" + ldapDomainName + "," + ldapTargetOU, ldapConnectionUserName, ldapConnectionPassword, AuthenticationTypes.Secure);
                    DirectorySearcher objDirSearcher = new DirectorySearcher(rootEntry);
                    objDirSearcher.Filter = ldapQuery;
                    objDirSearcher.SearchScope = SearchScope.Subtree;

                    SearchResult objDirSearcherResult = objDirSearcher.FindOne();
                    if (objDirSearcherResult != null)
                    {

                        DirectoryEntry entry = objDirSearcherResult.GetDirectoryEntry();
                        // Each memberOf value is a distinguished name. Only its first
                        // comma-separated part is kept, with "CN=" removed, so
                        // "CN=Sales,OU=Groups,DC=example" gives "Sales".
                        foreach (object groupCollection in entry.Properties["memberof"])
                        {
                            string[] subgroups = groupCollection.ToString().Split(",".ToCharArray());
                            objgroups.Add(subgroups[0].Replace("CN=", string.Empty) + string.Empty);
                        }
                    }

                }

                return objgroups;
            }
            catch
            {
                return objgroups;
            }
        }

        /// <summary>
        /// Escapes the characters that are special in LDAP search filters as a backslash plus two
        /// hex digits, so they match literally. The backslash is replaced first; otherwise the
        /// backslashes inserted for the other characters would be escaped again. For example,
        /// "a*(b)" becomes "a\2a\28b\29". A null or empty value is returned as given.
        /// </summary>
        private static string EscapeLdapFilterValue(string pstrValue)
        {
            if (string.IsNullOrEmpty(pstrValue))
            {
                return pstrValue;
            }
            return pstrValue.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }

        /// <summary>
        /// Turns the URL into a site ID, then the site ID into a site configuration ID, and returns
        /// every preference for that configuration. The three methods that follow use the same two
        /// lookups and differ only in which SitePrefrences method they call.
        /// </summary>
        public static DataSet GetSiteConfiguration(string pstrSiteUrl)
        {
            Logger.Debug("Entering...");
            string strSiteID = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);

            Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration objSiteConfiguration = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration();
            SitePrefrences objSitePrefrences = new SitePrefrences();

            int intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteID);
            //get prefrences
            DataSet objDataSet = objSitePrefrences.GetSitePreferencesBySiteConfigID(intSiteConfigID);


            objSiteConfiguration = null;
            Logger.Debug("Exiting...");
            return objDataSet;

        }

        /// <summary>
        /// Uses the same lookup chain, but calls GetSitePrefrencesBySiteConfigID with the product
        /// type. This is a different method from the one GetSiteConfiguration calls.
        /// </summary>
        public static DataSet GetSitePrefrences(string pstrSiteUrl, EnuProductType penuProductType)
        {
            Logger.Debug("Entering...");
            string strSiteID = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);

            Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration objSiteConfiguration = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration();
            SitePrefrences objSitePrefrences = new SitePrefrences();

            int intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteID);
            //get prefrences
            DataSet objDataSet = objSitePrefrences.GetSitePrefrencesBySiteConfigID(intSiteConfigID, penuProductType);


            objSiteConfiguration = null;
            Logger.Debug("Exiting...");
            return objDataSet;
        }

        /// <summary>
        /// Returns the review process list of the site's configuration, found through the same
        /// URL-to-configuration lookup.
        /// </summary>
        public static DataSet GetReviewProcessList(string pstrSiteUrl)
        {
            Logger.Debug("Entering...");
            string strSiteID = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);

            Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration objSiteConfiguration = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration();
            SitePrefrences objSitePrefrences = new SitePrefrences();

            int intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteID);
            //get prefrences
            DataSet objDataSet = objSitePrefrences.GetReviewProcessList(intSiteConfigID);


            objSiteConfiguration = null;
            Logger.Debug("Exiting...");
            return objDataSet;
        }

        /// <summary>
        /// Returns the system usage levels of the site's configuration, found through the same
        /// URL-to-configuration lookup.
        /// </summary>
        public static DataSet GetSystemUsageLevelsList(string pstrSiteUrl)
        {
            Logger.Debug("Entering...");
            string strSiteID = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);

            Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration objSiteConfiguration = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration();
            SitePrefrences objSitePrefrences = new SitePrefrences();

            int intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteID);
            //get prefrences
            DataSet objDataSet = objSitePrefrences.GetSystemUsageLevelsList(intSiteConfigID);


            objSiteConfiguration = null;
            Logger.Debug("Exiting...");
            return objDataSet;
        }


        /// <summary>
        /// Returns a one-column "Role" table of role definition names, read by reflection from the
        /// public fields of TransactionRoleDefinitionName or QueryRoleDefinitionName built for the
        /// site. A blank row (with a DBNull Role) is added before the switch, so it always comes
        /// first. Any product other than TransactionShuttle or ShuttleQsDeveloper yields just that
        /// blank row.
        /// </summary>
        public static DataTable GetRolesByProductType(int penuProductType, string pstrSiteURL)
        {
            DataTable dtblRoles = new DataTable();
            dtblRoles.Columns.Add("Role", typeof(string));

            DataRow drow = null;
            drow = dtblRoles.NewRow();
            dtblRoles.Rows.Add(drow);
            string strRolename = string.Empty;

            switch (penuProductType)
            {
                case (int)EnuProductType.TransactionShuttle:

                    TransactionRoleDefinitionName trd = new TransactionRoleDefinitionName(pstrSiteURL);
                    Type type7 = trd.GetType();
                    System.Reflection.FieldInfo[] fieldNames = type7.GetFields();

                    // Each public field becomes one row, holding the field's value as text. The
                    // row order follows Type.GetFields, which does not promise any particular
                    // field order.
                    foreach (System.Reflection.FieldInfo fieldInfo in fieldNames)
                    {
                        drow = dtblRoles.NewRow();

                        drow["Role"] = fieldInfo.GetValue(trd).ToString();

                        dtblRoles.Rows.Add(drow);

                    }
                    break;

                case (int)EnuProductType.ShuttleQsDeveloper:
                    QueryRoleDefinitionName qrsroleNames = new QueryRoleDefinitionName(pstrSiteURL);

                    Type type9 = qrsroleNames.GetType();
                    System.Reflection.FieldInfo[] fieldNames3 = type9.GetFields();
                    foreach (System.Reflection.FieldInfo fieldInfo3 in fieldNames3)
                    {
                        drow = dtblRoles.NewRow();

                        drow["Role"] = fieldInfo3.GetValue(qrsroleNames).ToString();

                        dtblRoles.Rows.Add(drow);

                    }
                    break;

            }

            return dtblRoles;
        }



        /// <summary>
        /// For each role name exposed as a public field of the product's role-name class, fetches
        /// that role's users, tags each row with a RoleDefinition column holding the role name, and
        /// merges all the rows into one table. GetUsersList then builds the final list from that
        /// table and the site's configuration ID. pstrProductType is compared with the enum's
        /// integer value written as text. Any other product, or a class with no public fields,
        /// returns null.
        /// </summary>
        public static DataTable GetUserByRoles(string pstrSiteUrl, string pstrProductType)
        {
            Logger.Debug("Entering...");
            string strSiteID = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);

            Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration objSiteConfiguration = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration();
            SitePrefrences objSitePrefrences = new SitePrefrences();

            int intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteID);

            #region Getting all groups from Files
            TransactionRoleDefinitionName trd;
            Type type7;
            System.Reflection.FieldInfo[] fieldNames;
            DataTable dtCurrentGroup = null;
            DataColumn newCol;
            string strRoleDef;

            #region After Final Check In
            DataTable dtAllGroup = null;
            #endregion

            if (pstrProductType == ((int)EnuProductType.TransactionShuttle).ToString())
            {
                trd = new TransactionRoleDefinitionName(pstrSiteUrl);

                type7 = trd.GetType();
                fieldNames = type7.GetFields();

                foreach (System.Reflection.FieldInfo fieldInfo in fieldNames)
                {
                    dtCurrentGroup = RoleDefinition.GetUserslistForRoleDefinition(pstrSiteUrl, fieldInfo.GetValue(trd).ToString());

                    #region Role definition is NEW
                    newCol = new DataColumn("RoleDefinition");
                    newCol.DataType = System.Type.GetType("System.String");
                    dtCurrentGroup.Columns.Add(newCol);

                    strRoleDef = fieldInfo.GetValue(trd).ToString();
                    foreach (DataRow dr in dtCurrentGroup.Rows)
                    {
                        dr["RoleDefinition"] = strRoleDef;
                    }
                    #endregion


                    // The first role's table itself becomes the accumulator, so later merges
                    // modify it. Merge appends the rows of each later table, and under its default
                    // schema action it adds any columns the accumulator lacks.
                    if (dtAllGroup == null)
                    {
                        dtAllGroup = dtCurrentGroup;
                    }
                    else
                    {
                        dtAllGroup.Merge(dtCurrentGroup);
                    }
                }
            }
            else if (pstrProductType == ((int)EnuProductType.ShuttleQsDeveloper).ToString())
            {
                QueryRoleDefinitionName qrs = new QueryRoleDefinitionName(pstrSiteUrl);
                type7 = qrs.GetType();
                fieldNames = type7.GetFields();
                foreach (System.Reflection.FieldInfo fieldInfo in fieldNames)
                {
                    dtCurrentGroup = RoleDefinition.GetUserslistForRoleDefinition(pstrSiteUrl, fieldInfo.GetValue(qrs).ToString());

                    #region Role definition is NEW
                    newCol = new DataColumn("RoleDefinition");
                    newCol.DataType = System.Type.GetType("System.String");
                    dtCurrentGroup.Columns.Add(newCol);

                    strRoleDef = fieldInfo.GetValue(qrs).ToString();
                    foreach (DataRow dr in dtCurrentGroup.Rows)
                    {
                        dr["RoleDefinition"] = strRoleDef;
                    }
                    #endregion


                    if (dtAllGroup == null)
                    {
                        dtAllGroup = dtCurrentGroup;
                    }
                    else
                    {
                        dtAllGroup.Merge(dtCurrentGroup);
                    }

                }
            }
            dtCurrentGroup = null;
            #endregion


            DataTable objdtblUsersList = null;

            // Null here means no role table was collected, so GetUsersList is skipped.
            if (dtAllGroup == null)
            { return objdtblUsersList; }

            objdtblUsersList = GetUsersList(pstrSiteUrl, intSiteConfigID, dtAllGroup);

            objSiteConfiguration = null;
            Logger.Debug("Exiting...");

            return objdtblUsersList;
        }

        /// <summary>
        /// Handles a single role name: each user row of pstrGroup is tagged with that name in
        /// RoleDefinition, and the table is passed to GetUsersList with the site's configuration
        /// ID. pstrGroup is used directly as the role definition name, and pstrProductType is not
        /// read.
        /// </summary>
        public static DataTable GetUserByRoles(string pstrSiteUrl, string pstrProductType, string pstrGroup)
        {
            Logger.Debug("Entering...");
            string strSiteID = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);

            Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration objSiteConfiguration = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration();

            int intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteID);

            DataTable dtCurrentGroup = RoleDefinition.GetUserslistForRoleDefinition(pstrSiteUrl, pstrGroup);
            DataColumn newCol = new DataColumn("RoleDefinition");
            newCol.DataType = System.Type.GetType("System.String");
            dtCurrentGroup.Columns.Add(newCol);

            foreach (DataRow dr in dtCurrentGroup.Rows)
            {
                dr["RoleDefinition"] = pstrGroup;
            }

            DataTable objdtblUsersList = null;

            if (dtCurrentGroup == null)
            { return objdtblUsersList; }

            objdtblUsersList = GetUsersList(pstrSiteUrl, intSiteConfigID, dtCurrentGroup);

            Logger.Debug("Exiting...");

            return objdtblUsersList;
        }

        /// <summary>
        /// Gets the reviewer DataSet for the site and reads whether self-approval is enabled for
        /// the site's configuration. It then passes both, with the requesting user, to
        /// GetReviewersList, which builds the DataSet that is returned.
        /// </summary>
        public static DataSet GetShuttleReviewers(string pstrSiteUrl, string pstrUserName)
        {
            Logger.Debug("Entering...");
            string strSiteID = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);
            Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration objSiteConfiguration = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration();
            SitePrefrences objSitePrefrences = new SitePrefrences();

            int intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteID);

            DataSet objDataSet = RoleDefinition.GetShuttleReviewers(pstrSiteUrl);

            //Get the self Approval post from database
            DataSet objDsUsers = null;
            bool blnSelfApproval = objSitePrefrences.GetSelfApprovalBySiteConfigID(intSiteConfigID);
            objDsUsers = GetReviewersList(pstrSiteUrl, intSiteConfigID, objDataSet, pstrUserName, blnSelfApproval);
            

            // Marks every row of the returned DataSet as unchanged, so callers see no pending row
            // states.
            objDsUsers.AcceptChanges();
            objSiteConfiguration = null;
            Logger.Debug("Exiting...");
            return objDsUsers;
        }
        #endregion

    }
}
