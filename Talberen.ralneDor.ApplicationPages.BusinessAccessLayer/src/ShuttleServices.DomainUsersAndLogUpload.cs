/*
 * Expands domain groups into individual users for reviewer lists, and pads uploaded log tables
 * before writing them. Group expansion runs through one of two lookups: Active Directory over
 * LDAP, using the connection settings in the first stored connection row, or SharePoint (the v15
 * methods) through SPCommonFunctions.EnsureUser and ResolveGroup. Each lookup either appends user
 * elements to an XML element the caller supplies or adds rows to the caller's reviewer DataTable.
 * The Check methods test for duplicates with DataTable.Select filters. The upload methods first
 * add any schema columns the incoming table lacks, with default values, and then hand rows to
 * TX_Log or QS_Log with the site configuration ID resolved from the site URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Collections;
using System.DirectoryServices;
using System.Security.Principal;
using Microsoft.SharePoint;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using System.Xml;
using System.Data.SqlClient;
using Talberen.ralneDor.Mail;
using ICSharpCode.SharpZipLib.Zip;
using Talberen.ralneDor.Localization;
using Talberen.UtilityFunctions;
using Talberen.ralneDor.Configuration;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public partial class ShuttleServices
    {

        #region Methods

        /// <summary>
        /// Finds the named group in Active Directory and appends one user element per member to
        /// objXmlChildElement. If the group is not found, it logs and returns without touching the
        /// XML. Each member's inclusion is decided afresh inside the loop, so only the
        /// self-approval rule can drop a member.
        /// </summary>
        private static void AddDomainUsers(bool blnAddUser, bool blnAllowSelfApproval, string pstrExcludeUserName, string strGroupName, ref System.Xml.XmlDocument objXmlDocument, ref System.Xml.XmlElement objXmlChildElement)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: dtblFinalreviewers: dtblFinalreviewers,blnAddUser: " + blnAddUser + ",blnAllowSelfApproval: " + blnAllowSelfApproval + ",pstrExcludeUserName: " + pstrExcludeUserName + ",strGroupName: " + strGroupName);
            string sid = string.Empty;
            LDAPConnections objLDAPConnections = new LDAPConnections();
            DataTable dtblLDAPConn = objLDAPConnections.GetLDAPConnection();
            // Only the first connection row is read; an empty connection table makes Rows[0] throw
            // IndexOutOfRangeException before any search starts.
            string LDAPServer = dtblLDAPConn.Rows[0]["SERVERNAME"].ToString();
            string LDAPdomain = dtblLDAPConn.Rows[0]["DOMAINNAME"].ToString();
            string LDAPTargetOU = dtblLDAPConn.Rows[0]["TARGETOU"].ToString();
            string LDAPUserName = dtblLDAPConn.Rows[0]["USERNAME"].ToString();
            string LDAPpwd = dtblLDAPConn.Rows[0]["PASSWORD"].ToString();
            // Strips a leading domain prefix, e.g. "DOMAIN\Group" gives "Group". With no
            // backslash, IndexOf returns -1 and Substring(0) keeps the whole name.
            int iIndex = strGroupName.IndexOf("\\");
            string filteradGroupname = strGroupName.Substring(iIndex + 1);
            string searchFilter = string.Format("(&(objectCategory=group)(cn= " + EscapeLdapFilterValue(filteradGroupname) + "))");
            DirectoryEntry objRoot = new DirectoryEntry("LDAP://" + LDAPServer + "/DC=" + LDAPdomain + "," + LDAPTargetOU, LDAPUserName, LDAPpwd, AuthenticationTypes.Secure);
            DirectorySearcher objSearchME = new DirectorySearcher(objRoot);

            objSearchME.Filter = searchFilter;
            // Subtree scope searches the root and every level below it; FindOne returns the first
            // matching group or null.
            objSearchME.SearchScope = SearchScope.Subtree;

            SearchResult objRESME = objSearchME.FindOne();
            if (objRESME == null)
            {
                Logger.Debug("Group not found: " + strGroupName);
                Logger.Debug("Exiting...");
                return;
            }
            DirectoryEntry objEntryME = objRESME.GetDirectoryEntry();
            // Members is invoked through ADSI and yields COM member objects, each of which is
            // wrapped in a DirectoryEntry below.
            object members = objEntryME.Invoke("Members");
            IEnumerable collection = (IEnumerable)members;
            foreach (object member in collection)
            {
                DirectoryEntry entry = new DirectoryEntry(member);
                // The binary objectSid is read from offset 0 and translated to an NTAccount, so
                // sid ends up holding the "DOMAIN\name" account form rather than the SID string. A
                // SID that cannot be mapped makes Translate throw, which ends the whole method.
                byte[] sidByte = (byte[])entry.Properties["objectsid"].Value;
                SecurityIdentifier securityIdentifireObj = new SecurityIdentifier(sidByte, 0);
                NTAccount acct = (NTAccount)securityIdentifireObj.Translate(typeof(NTAccount));
                sid = acct.ToString();

                blnAddUser = true;

                // With self-approval off, the member whose account equals pstrExcludeUserName is
                // skipped. The comparison ignores case but not format, so the caller must pass the
                // name in the same "DOMAIN\name" form to get a match.
                if (blnAllowSelfApproval == false)
                {
                    if (sid.Equals(pstrExcludeUserName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        blnAddUser = false;
                    }
                }

                if (blnAddUser)
                {
                    // The element name comes from a localized resource, and the same string is
                    // reused as the Type attribute. If a translation is not a valid XML name,
                    // CreateElement throws XmlException.
                    XmlElement objXmlACtionElement = objXmlDocument.CreateElement(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_User__));
                    XmlAttribute attrNAme = objXmlDocument.CreateAttribute("Name");
                    attrNAme.Value = sid;
                    XmlAttribute attrType = objXmlDocument.CreateAttribute("Type");
                    attrType.Value = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_User__);
                    objXmlACtionElement.Attributes.Append(attrNAme);
                    objXmlACtionElement.Attributes.Append(attrType);
                    objXmlChildElement.AppendChild(objXmlACtionElement);
                }
            }
            Logger.Debug("Exiting...");
        }
        /// <summary>
        /// SharePoint counterpart of the XML overload. It resolves the group on the given site and
        /// expands it into SPUser objects, then applies the same self-approval exclusion against
        /// each user's LoginName. The excluded name must therefore use the site's login-name
        /// format.
        /// </summary>
        private static void AddDomainUsersv15(bool blnAddUser, bool blnAllowSelfApproval, string pstrExcludeUserName, string strGroupName, ref System.Xml.XmlDocument objXmlDocument, ref System.Xml.XmlElement objXmlChildElement, string pstrSiteUrl)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: dtblFinalreviewers: dtblFinalreviewers,blnAddUser: " + blnAddUser + ",blnAllowSelfApproval: " + blnAllowSelfApproval + ",pstrExcludeUserName: " + pstrExcludeUserName + ",strGroupName: " + strGroupName);
            SPUser spGroup = SPCommonFunctions.EnsureUser(strGroupName, pstrSiteUrl);

            string _user = string.Empty;
            List<SPUser> _groupUserList = new List<SPUser>();
            // ResolveGroup receives the empty list, and its return value replaces it, so the
            // members come from the returned list.
            _groupUserList = SPCommonFunctions.ResolveGroup(pstrSiteUrl, spGroup, _groupUserList);
            foreach (SPUser spUser in _groupUserList)
            {
                _user = spUser.LoginName;


                blnAddUser = true;

                if (blnAllowSelfApproval == false)
                {
                    if (_user.Equals(pstrExcludeUserName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        blnAddUser = false;
                    }
                }

                if (blnAddUser)
                {
                    XmlElement objXmlActionElement = objXmlDocument.CreateElement(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_User__));
                    XmlAttribute attrName = objXmlDocument.CreateAttribute("Name");
                    attrName.Value = _user;
                    XmlAttribute attrType = objXmlDocument.CreateAttribute("Type");
                    attrType.Value = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_User__);
                    objXmlActionElement.Attributes.Append(attrName);
                    objXmlActionElement.Attributes.Append(attrType);
                    objXmlChildElement.AppendChild(objXmlActionElement);
                }
            }
            Logger.Debug("Exiting...");
        }
        /// <summary>
        /// SharePoint table overload: adds one row per resolved user, with both UserId and UserName
        /// set to the login name. No self-approval exclusion is applied here. The table must
        /// already have the UserId, UserName, Role, Group and GroupType columns, or the DataRow
        /// indexer throws ArgumentException.
        /// </summary>
        private static void AddDomainUsersv15(ref DataTable dtblFinalreviewers, bool blnAddUser, string strGroupName, string strRole, string pstrSiteUrl)
        {
            Logger.Debug("Entering...");
            string _user = string.Empty;
            SPUser spGroup = SPCommonFunctions.EnsureUser(strGroupName, pstrSiteUrl);
            List<SPUser> _groupUserList = new List<SPUser>();
            _groupUserList = SPCommonFunctions.ResolveGroup(pstrSiteUrl, spGroup, _groupUserList);
            foreach (SPUser spUser in _groupUserList)
            {
                _user = spUser.LoginName;

                DataRow dtrrow = dtblFinalreviewers.NewRow();
                dtrrow["UserId"] = _user;
                dtrrow["UserName"] = _user;
                dtrrow["Role"] = strRole;
                dtrrow["Group"] = strGroupName;
                // The fixed GroupType text marks these rows as group-expanded users, and the LDAP
                // table overload writes the same value.
                dtrrow["GroupType"] = "DomainGroup User";
                dtblFinalreviewers.Rows.Add(dtrrow);
            }
            Logger.Debug("Exiting...");
        }
        /// <summary>
        /// LDAP table overload: same group lookup as the XML overload, but every member becomes a
        /// reviewer row, and the NTAccount name fills both UserId and UserName.
        /// </summary>
        private static void AddDomainUsers(ref DataTable dtblFinalreviewers, bool blnAddUser, string strGroupName, string strRole)
        {
            Logger.Debug("Entering...");
            string strUserName = string.Empty;
            LDAPConnections objLDAPConnections = new LDAPConnections();
            DataTable dtblLDAPConn = objLDAPConnections.GetLDAPConnection();
            string LDAPServer = dtblLDAPConn.Rows[0]["SERVERNAME"].ToString();
            string LDAPdomain = dtblLDAPConn.Rows[0]["DOMAINNAME"].ToString();
            string LDAPTargetOU = dtblLDAPConn.Rows[0]["TARGETOU"].ToString();
            string LDAPUserName = dtblLDAPConn.Rows[0]["USERNAME"].ToString();
            string LDAPpwd = dtblLDAPConn.Rows[0]["PASSWORD"].ToString();
            int iIndex = strGroupName.IndexOf("\\");
            string filteradGroupname = strGroupName.Substring(iIndex + 1);
            string searchFilter = string.Format("(&(objectCategory=group)(cn= " + EscapeLdapFilterValue(filteradGroupname) + "))");
            DirectoryEntry objRoot = new DirectoryEntry("LDAP://" + LDAPServer + "/DC=" + LDAPdomain + "," + LDAPTargetOU, LDAPUserName, LDAPpwd, AuthenticationTypes.Secure);
            DirectorySearcher objSearchME = new DirectorySearcher(objRoot);

            objSearchME.Filter = searchFilter;
            objSearchME.SearchScope = SearchScope.Subtree;

            SearchResult objRESME = objSearchME.FindOne();
            // A group that is not found leaves dtblFinalreviewers unchanged rather than raising an
            // error.
            if (objRESME == null)
            {
                Logger.Debug("Group not found: " + strGroupName);
                Logger.Debug("Exiting...");
                return;
            }
            DirectoryEntry objEntryME = objRESME.GetDirectoryEntry();
            object members = objEntryME.Invoke("Members");
            IEnumerable collection = (IEnumerable)members;
            foreach (object member in collection)
            {
                DirectoryEntry entry = new DirectoryEntry(member);
                byte[] sidByte = (byte[])entry.Properties["objectsid"].Value;
                SecurityIdentifier securityIdentifireObj = new SecurityIdentifier(sidByte, 0);
                NTAccount acct = (NTAccount)securityIdentifireObj.Translate(typeof(NTAccount));
                strUserName = acct.ToString();
                DataRow dtrrow = dtblFinalreviewers.NewRow();
                dtrrow["UserId"] = strUserName;
                dtrrow["UserName"] = strUserName;
                dtrrow["Role"] = strRole;
                dtrrow["Group"] = strGroupName;
                dtrrow["GroupType"] = "DomainGroup User";
                dtblFinalreviewers.Rows.Add(dtrrow);                
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Reports whether any row's SHUTTLEUSERNAME equals pstrName. A null name is searched as
        /// the empty string. Whether matching ignores case follows the table's CaseSensitive
        /// setting, which is false by default.
        /// </summary>
        private static bool CheckReviewerAlreadyAdded(string pstrName, DataTable dtblShuttleReviewers)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pstrNam: " + pstrName + ",dtblShuttleReviewers: dtblShuttleReviewers");
            DataRow[] drowSelect;
            // Single quotes are doubled so the name stays one filter literal, e.g. O'Neil becomes
            // 'O''Neil'.
            string searchExp = "SHUTTLEUSERNAME = '" + (pstrName ?? string.Empty).Replace("'", "''") + "'";
            drowSelect = dtblShuttleReviewers.Select(searchExp);
            if (drowSelect.Length > 0)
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
        /// Builds a Select filter whose keys depend on the access type and reports whether a
        /// matching policy row exists. POLICYID must parse as an integer, or Convert throws
        /// FormatException.
        /// </summary>
        private static bool CheckPolicyAlreadyAdded(DataRow pdrow, ApplicationPages.Common.PolicyAccessType objPolicyAccessType, System.Data.DataTable pdtblPolicy)
        {
            Logger.Debug("Entering...");
            string searchExp = string.Empty;
            Int32 intPolicyID = Convert.ToInt32(pdrow["POLICYID"].ToString());
            Int32 intDay;
            string strDay, strMonth;

            switch (objPolicyAccessType)
            {

                case ApplicationPages.Common.PolicyAccessType.DailyTime:

                    // DailyTime parses DAY to an integer, so "07" is searched as 7. TimeBased
                    // below passes DAY and MONTH through as raw text.
                    intDay = Convert.ToInt32(pdrow["DAY"].ToString());

                    searchExp = "POLICYID = '" + intPolicyID + "' AND DAY = '" + intDay + "'";

                    break;
                case ApplicationPages.Common.PolicyAccessType.TimeBased:

                    strDay = pdrow["DAY"].ToString();
                    strMonth = pdrow["MONTH"].ToString();

                    searchExp = "POLICYID = '" + intPolicyID + "' AND DAY = '" + strDay + "' AND MONTH = '" + strMonth + "'";

                    break;
                case ApplicationPages.Common.PolicyAccessType.AlwaysValidate:

                    // AlwaysValidate matches on policy ID alone, e.g. "POLICYID = '12'".
                    searchExp = "POLICYID = '" + intPolicyID + "'";

                    break;

            }

            // An access type with no case leaves searchExp empty, and Select("") returns every
            // row, so the result is then true whenever pdtblPolicy has rows.
            DataRow[] drowSelect = pdtblPolicy.Select(searchExp);
            if (drowSelect.Length > 0)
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
        /// Same duplicate test as the reviewer check, applied to the NAME column of the role table,
        /// with quotes doubled and null treated as empty.
        /// </summary>
        private static bool CheckRoleAlreadyAdded(string pstrRole, DataTable dtblRole)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pstrRole: " + pstrRole + ",dtblRole: dtblRole");
            DataRow[] drowSelect;
            string searchExp = "NAME = '" + (pstrRole ?? string.Empty).Replace("'", "''") + "'";
            drowSelect = dtblRole.Select(searchExp);
            if (drowSelect.Length > 0)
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
        /// Adds any column the TX_Log schema has but pdtblLog lacks, then writes the whole table in
        /// one WriteLog call. It mutates the caller's table.
        /// </summary>
        private static ArrayList UploadLog_Tx(System.Data.DataTable pdtblLog, Int32 pintPID, string pstrSiteUrl, string pstrUserName)
        {
            Logger.Debug("Entering...");
            TX_Log objTX_Log = new TX_Log();
            System.Data.DataTable dtblSchema = objTX_Log.GetColumns();
            SiteConfiguration objSiteconfig = new SiteConfiguration();
            Int32 _iSiteConfigID = objSiteconfig.GetSiteConfigIDBySiteUrl(pstrSiteUrl);

            foreach (DataColumn _src in dtblSchema.Columns)
            {
                if (!pdtblLog.Columns.Contains(_src.ColumnName))
                {
                    // The column is created without a type, so it is a string column whatever the
                    // schema type. When it is added, rows already in the table take its
                    // DefaultValue.
                    DataColumn _newCol = new DataColumn(_src.ColumnName);
                    switch (_newCol.ColumnName)
                    {
                        case "PID":
                            // PID and ShuttleUserName are filled from the arguments, e.g. every
                            // row gets pintPID when the uploaded log has no PID column. Other
                            // missing Int32 columns default to -1 and all remaining ones to empty.
                            _newCol.DefaultValue = pintPID;
                            break;
                        case "ShuttleUserName":
                            _newCol.DefaultValue = pstrUserName;
                            break;
                        default:

                            if (_src.DataType.Equals(typeof(Int32)))
                            {
                                _newCol.DefaultValue = -1;
                            }
                            else
                            {
                                _newCol.DefaultValue = string.Empty;
                            }

                            break;
                    }

                    pdtblLog.Columns.Add(_newCol);
                }
            }

            // WriteLog's ArrayList is returned unchanged, so its contents are whatever TX_Log
            // reports.
            ArrayList _Result = objTX_Log.WriteLog(pdtblLog, _iSiteConfigID);
            objTX_Log = null;
            

            Logger.Debug("Exiting...");
            return _Result;
        }

        /// <summary>
        /// Uploads the first table row by row. When the DataSet holds exactly two tables, the
        /// second supplies error details matched on ID. The result is always [true, total rows,
        /// rows written], e.g. 5 rows with one empty QueryFileName and one failed write give [true,
        /// 5, 3].
        /// </summary>
        private static ArrayList UploadLog_QS(System.Data.DataSet pdsetLog, Int32 pintPID, string pstrSiteUrl, string pstrUserName)
        {
            Logger.Debug("Entering...");
            QS_Log objQS_Log = new QS_Log();
            System.Data.DataTable dtblSchema = objQS_Log.GetColumns();
            SiteConfiguration objSiteconfig = new SiteConfiguration();
            Int32 _iSiteConfigID = objSiteconfig.GetSiteConfigIDBySiteUrl(pstrSiteUrl);

            System.Data.DataTable dtblFinalLog = pdsetLog.Tables[0];
            System.Data.DataTable dtblError = null;

            System.Data.DataTable dtblLog_Error = null;

            if (pdsetLog.Tables.Count == 2)
            {
                dtblLog_Error = pdsetLog.Tables[1];
            }
            // dtblError only supplies the schema for the per-row error record handed to WriteLog;
            // rows created from it are never added to it.
            dtblError = new System.Data.DataTable();
            dtblError.Columns.Add("UnAttendedLogID", typeof(System.Int32));
            dtblError.Columns.Add("ErrorMessage", typeof(System.String));
            dtblError.Columns.Add("TimeOfOccurence", typeof(System.String));
            
            // Renames and pads the log columns in place before the loop, because each row is
            // written with the schema's column names.
            CheckColumns_QS(pstrUserName, dtblSchema, dtblFinalLog);

            DataRow[] _select;
            DataRow drError;
            System.Collections.ArrayList _Result = null;
            int iTotalRecordsUploaded = 0;
            int iQueryId = -1;
            string strSearchExp = string.Empty;

            bool ret = false;

            foreach (DataRow _dr in dtblFinalLog.Rows)
            {
                // A per-row try means a bad row, such as a DBNull ID that Convert rejects, is
                // logged and skipped while later rows still upload.
                try
                {
                    // Rows with an empty QueryFileName are neither written nor counted as
                    // uploaded, though they still count in the total.
                    if (!string.IsNullOrEmpty(_dr["QueryFileName"].ToString()))
                    {
                        ret = false;

                        iQueryId = Convert.ToInt32(_dr["ID"]);
                        strSearchExp = "ID = '" + iQueryId + "'";
                        drError = dtblError.NewRow();
                        // -1 means no attached error. It stays -1 when the ID is -1, when there is
                        // no error table, or when no error row matches.
                        drError["UnAttendedLogID"] = -1;
                        if (!(iQueryId == -1))
                        {
                            if (dtblLog_Error != null)
                            {
                                _select = dtblLog_Error.Select(strSearchExp);
                                if (_select.Length > 0)
                                {
                                    // Only the first matching error row is used if several share
                                    // the ID.
                                    drError["UnAttendedLogID"] = _select[0]["ID"];
                                    drError["ErrorMessage"] = _select[0]["Message"];
                                    drError["TimeOfOccurence"] = _select[0]["TimeOfOccurence"].ToString(); ;
                                }
                            }
                        }

                        // The error row is passed detached. Only a true result from WriteLog
                        // increments the uploaded count.
                        ret = objQS_Log.WriteLog(_dr, drError, _iSiteConfigID);
                        if (ret)
                        {
                            iTotalRecordsUploaded = iTotalRecordsUploaded + 1;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex.Message);
                }
            }
            objQS_Log = null;

            _Result = new ArrayList();

            // The leading true does not depend on how many rows were written, so callers must
            // compare the two counts to detect failures.
            _Result.Add(true);
            _Result.Add(dtblFinalLog.Rows.Count);
            _Result.Add(iTotalRecordsUploaded);

            Logger.Debug("Exiting...");
            return _Result;
        }

        /// <summary>
        /// Renames UserName to SAPUser and Client to SAPClient first, so the schema comparison sees
        /// the new names. If either source column is absent, the indexer returns null and the
        /// rename throws NullReferenceException. Missing schema columns are then added as string
        /// columns: ShuttleUserName gets the uploading user, SystemUsageLevel gets "Not Defined",
        /// and others get -1 for Int32 schema types or empty otherwise.
        /// </summary>
        private static void CheckColumns_QS(string pstrUserName, System.Data.DataTable dtblSchema, System.Data.DataTable dtblLog)
        {

            dtblLog.Columns["UserName"].ColumnName = "SAPUser";
            dtblLog.Columns["Client"].ColumnName = "SAPClient";
            foreach (DataColumn _src in dtblSchema.Columns)
            {
                if (!dtblLog.Columns.Contains(_src.ColumnName))
                {
                    DataColumn _newCol = new DataColumn(_src.ColumnName);
                    switch (_newCol.ColumnName)
                    {
                        case "ShuttleUserName":
                            _newCol.DefaultValue = pstrUserName;
                            break;
                        case "SystemUsageLevel":
                            _newCol.DefaultValue = "Not Defined";
                            break;
                        default:

                            if (_src.DataType.Equals(typeof(Int32)))
                            {
                                _newCol.DefaultValue = -1;
                            }
                            else
                            {
                                _newCol.DefaultValue = string.Empty;
                            }

                            break;
                    }

                    dtblLog.Columns.Add(_newCol);
                }
            }
        }

        #endregion

    }
}
