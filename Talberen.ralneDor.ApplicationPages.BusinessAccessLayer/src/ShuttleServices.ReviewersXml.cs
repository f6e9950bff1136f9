/*
 * Builds the reviewer-picker XML for a site from a dataset of configured names, turning SharePoint
 * groups, site users and Windows groups into nested group and user elements. GetReviewersList_XML
 * opens the site and walks the first table of the dataset. Each name either expands a SharePoint
 * group's members or adds one site user. Windows groups are expanded through Win32API when their
 * prefix matches this machine; otherwise, if the site's domain group preference is on, they go to
 * AddDomainUsers or AddDomainUsersv15, picked by the CentralSPVersion app setting. Unless
 * self-approval is allowed, every branch drops a login equal to the excluded name, compared
 * case-insensitively; the DataTable methods below apply the same rule while filling reviewer rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Security.Principal;
using System.Xml;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.Logging;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Talberen.UtilityFunctions;
using System.Web;
using Resources_Talberen_Common = Talberen.ralneDor.Localization.Resources.Talberen_Common;

using System.Xml.XPath;
using System.Text.RegularExpressions;
using System.Security.Policy;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public partial class ShuttleServices
    {
        /// <summary>
        /// Returns a document whose root is a ShuttleReviewers element. Under it sit group elements
        /// holding user elements, and user elements for names added directly. A Windows group
        /// becomes a group element holding user elements, nested under its SharePoint group or
        /// placed under the root. Element names and Type attributes both come from the localized
        /// group and user resource strings, so readers must match on those strings. Each row has
        /// its own try/catch, so one bad name is logged and skipped while the remaining rows are
        /// still processed.
        /// </summary>
        private static XmlDocument GetReviewersList_XML(string pstrSiteUrl, int pintSiteConfigID, DataSet dsetAllReviewers, string pstrExcludeUserName, bool pblnAllowSelfApproval)
        {
            // Stays null until the document is created inside the site scope, so a failure while
            // reading preferences or opening the site returns null, not an empty document.
            XmlDocument xmlReviewers = null;

            // Any exception not caught per row ends up here; the caller then gets whatever was
            // built so far, which may be a root element only.
            try
            {

                Logger.Debug("Entering...");
                Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + ",pintSiteConfigID: " + pintSiteConfigID + ",dsetAllReviewers: dsetAllReviewers,pstrExcludeUserName: " + pstrExcludeUserName + ",pblnAllowSelfApproval: " + pblnAllowSelfApproval.ToString());

                // One flag shared by every branch below; each branch sets it to true first and
                // then clears it for the excluded login, so no earlier decision carries over.
                bool blnAddUser = false;

                var clsSitePrefrences = new SitePrefrences();
                var objsiteconfig = new SiteConfiguration();
                // The domain group preference is read for the configuration ID looked up from the
                // site URL.
                int intSiteConfigID = objsiteconfig.GetSiteConfigIDBySiteUrl(pstrSiteUrl);

                // When false, Windows groups that do not belong to this machine are skipped
                // entirely, both inside SharePoint groups and as direct entries.
                var blnDomainGroupPref = clsSitePrefrences.GetDomainGroupPreference(intSiteConfigID);
                clsSitePrefrences = null;
                objsiteconfig = null;
                // The site and web are disposed when these blocks end, so every SharePoint object
                // used below must be read before the method returns.
                using (var spSite = new SPSite(pstrSiteUrl))
                {

                    using (var spWeb = spSite.OpenWeb())
                    {

                        xmlReviewers = new XmlDocument();
                        XmlAttribute objXMLAttr = null, objXMLAttr2 = null;
                        XmlElement rootNode = null, childNode = null, userNode = null;

                        // Root element: Name and Type both carry the same localized text.
                        rootNode = xmlReviewers.CreateElement("ShuttleReviewers");
                        objXMLAttr = xmlReviewers.CreateAttribute("Name");
                        objXMLAttr2 = xmlReviewers.CreateAttribute("Type");
                        objXMLAttr.Value = SPResources.GetLocalizedString(
                              Resources_Talberen_Common.ResourceManager.BaseName, () => Resources_Talberen_Common.IDC_SelectReviewXml);
                        objXMLAttr2.Value = SPResources.GetLocalizedString(
                              Resources_Talberen_Common.ResourceManager.BaseName, () => Resources_Talberen_Common.IDC_SelectReviewXml);

                        rootNode.Attributes.Append(objXMLAttr);
                        rootNode.Attributes.Append(objXMLAttr2);
                        xmlReviewers.AppendChild(rootNode);



                        // Requires at least one table; a null dataset or one with no tables throws
                        // here, and the outer catch returns the document holding only the root.
                        for (int intCounter = 0; intCounter < dsetAllReviewers.Tables[0].Rows.Count; intCounter++)
                        {
                            // Column 0 of each row holds a name that is tried first as a
                            // SharePoint group and otherwise as a site user.
                            String strlGroupName = dsetAllReviewers.Tables[0].Rows[intCounter][0].ToString();
                            // CheckGroupName against the web decides which branch handles the
                            // name; names it rejects go to the site user lookup in the else
                            // branch.
                            if (SPCommonFunctions.CheckGroupName(strlGroupName, spWeb))
                            {
                                try
                                {
                                    // The SiteGroups indexer throws for an unknown name; the catch
                                    // below logs it and the loop moves to the next row.
                                    SPGroup objGroup = spWeb.SiteGroups[strlGroupName];
                                    blnAddUser = true;

                                    // The flag was just set to true, so the group element is
                                    // always added. From here on, rootNode holds this group
                                    // element, not the document root, so later AppendChild calls
                                    // on rootNode nest under the group; DocumentElement is used to
                                    // reach the real root.
                                    if (blnAddUser)
                                    {
                                        //adding the group node
                                        rootNode = xmlReviewers.CreateElement(SPResources.GetLocalizedString(
                                              Resources_Talberen_Common.ResourceManager.BaseName, () => Resources_Talberen_Common._BAL_IDS_Group__));
                                        objXMLAttr = xmlReviewers.CreateAttribute("Name");
                                        objXMLAttr.Value = objGroup.Name;
                                        objXMLAttr2 = xmlReviewers.CreateAttribute("Type");
                                        objXMLAttr2.Value = SPResources.GetLocalizedString(
                                              Resources_Talberen_Common.ResourceManager.BaseName, () => Resources_Talberen_Common._BAL_IDS_Group__);
                                        rootNode.Attributes.Append(objXMLAttr);
                                        rootNode.Attributes.Append(objXMLAttr2);
                                        xmlReviewers.DocumentElement.AppendChild(rootNode);

                                    }

                                    // When only members may view membership, the group element is
                                    // added with no children.
                                    if (!objGroup.OnlyAllowMembersViewMembership)
                                    {
                                        foreach (SPUser objSPGroupUser in objGroup.Users)
                                        {
                                            // Ordinary users become user elements under the group;
                                            // domain group entries are handled in the else branch.
                                            if (!objSPGroupUser.IsDomainGroup)
                                            {
                                                blnAddUser = true;
                                                if (!pblnAllowSelfApproval)
                                                {
                                                    // Skips just this member when self-approval is off
                                                    // and its login matches the excluded name, e.g.
                                                    // excluded "DOMAIN\login" also drops "domain\LOGIN".
                                                    if (objSPGroupUser.LoginName.Equals(pstrExcludeUserName, StringComparison.InvariantCultureIgnoreCase))
                                                    {
                                                        blnAddUser = false;
                                                        continue;
                                                    }
                                                }

                                                if (blnAddUser)
                                                {
                                                    //adding user node within group
                                                    childNode = xmlReviewers.CreateElement(SPResources.GetLocalizedString(
                                                          Resources_Talberen_Common.ResourceManager.BaseName, () => Resources_Talberen_Common._BAL_IDS_User__));
                                                    objXMLAttr = xmlReviewers.CreateAttribute("Name");
                                                    // Name shows display name and login together; see
                                                    // FormatUserForXML.
                                                    objXMLAttr.Value = FormatUserForXML(objSPGroupUser);
                                                    objXMLAttr2 = xmlReviewers.CreateAttribute("Type");
                                                    objXMLAttr2.Value = SPResources.GetLocalizedString(
                                                          Resources_Talberen_Common.ResourceManager.BaseName, () => Resources_Talberen_Common._BAL_IDS_User__);
                                                    childNode.Attributes.Append(objXMLAttr);
                                                    childNode.Attributes.Append(objXMLAttr2);
                                                    rootNode.AppendChild(childNode);
                                                }
                                            }
                                            else
                                            {
                                                // Read for each domain group member. A missing key
                                                // makes AppSettings return null and ToString throw,
                                                // which the row catch logs, abandoning the rest of
                                                // this group's members.
                                                string version = ConfigurationSettings.AppSettings["CentralSPVersion"].ToString();
                                                
                                                var strLoginName = objSPGroupUser.LoginName;
                                                // Splits the login at the first backslash. For
                                                // "HOST01\Reviewers", intIndx is 6, strUserName gets
                                                // "HOST01" and strDomain gets "Reviewers". With no
                                                // backslash both stay empty.
                                                var intIndx = strLoginName.IndexOf("\\");
                                                string strDomain = string.Empty;
                                                string strUserName = string.Empty;
                                                if (!(intIndx < 0))
                                                {
                                                    strDomain = strLoginName.Substring(intIndx + 1);
                                                    strUserName = strLoginName.Substring(0, intIndx);
                                                }
                                                var MachineName = Environment.MachineName.ToString();
                                                // A prefix equal to this server's machine name marks
                                                // a group local to the machine. An empty prefix
                                                // never matches a machine name, so such entries fall
                                                // to the domain preference branch.
                                                if (MachineName.Equals(strUserName, StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    blnAddUser = true;
                                                    if (!pblnAllowSelfApproval)
                                                    {
                                                        if (objSPGroupUser.LoginName.Equals(pstrExcludeUserName, StringComparison.InvariantCultureIgnoreCase))
                                                        {
                                                            blnAddUser = false;
                                                        }
                                                    }

                                                    if (blnAddUser)
                                                    {
                                                        // The local group is added as a group element under
                                                        // the current SharePoint group element, with the
                                                        // full login as Name via FormatUserForXML.
                                                        childNode = xmlReviewers.CreateElement(SPResources.GetLocalizedString(
                                                              Resources_Talberen_Common.ResourceManager.BaseName,
                                                              () => Resources_Talberen_Common._BAL_IDS_Group__));
                                                        objXMLAttr = xmlReviewers.CreateAttribute("Name");
                                                        objXMLAttr.Value = FormatUserForXML(objSPGroupUser);
                                                        objXMLAttr2 = xmlReviewers.CreateAttribute("Type");
                                                        objXMLAttr2.Value = SPResources.GetLocalizedString(
                                                              Resources_Talberen_Common.ResourceManager.BaseName,
                                                              () => Resources_Talberen_Common._BAL_IDS_Group__);
                                                        childNode.Attributes.Append(objXMLAttr);
                                                        childNode.Attributes.Append(objXMLAttr2);
                                                        rootNode.AppendChild(childNode);
                                                    }
                                                    // Receives the self-approval flag and excluded name;
                                                    // the Name of each user element is taken from the
                                                    // SHUTTLEUSERNAME column of the returned rows.
                                                    DataTable dtblFinalreviewers = Win32API.GetReviewersFromCompGroup(objSPGroupUser, pblnAllowSelfApproval, pstrExcludeUserName);

                                                    foreach (System.Data.DataRow dr in dtblFinalreviewers.Rows)
                                                    {
                                                        string lstrUser = dr["SHUTTLEUSERNAME"].ToString();
                                                        userNode = xmlReviewers.CreateElement(SPResources.GetLocalizedString(
                                                              Resources_Talberen_Common.ResourceManager.BaseName, () => Resources_Talberen_Common._BAL_IDS_User__));
                                                        objXMLAttr = xmlReviewers.CreateAttribute("Name");
                                                        // Used as-is, without the "Name (login)" formatting
                                                        // applied to SharePoint users.
                                                        objXMLAttr.Value = lstrUser;
                                                        objXMLAttr2 = xmlReviewers.CreateAttribute("Type");
                                                        objXMLAttr2.Value = SPResources.GetLocalizedString(
                                                              Resources_Talberen_Common.ResourceManager.BaseName, () => Resources_Talberen_Common._BAL_IDS_User__);
                                                        userNode.Attributes.Append(objXMLAttr);
                                                        userNode.Attributes.Append(objXMLAttr2);
                                                        // Users go under childNode, the element built for
                                                        // this local group just above.
                                                        childNode.AppendChild(userNode);

                                                    }
                                                }
                                                else
                                                {
                                                    // Groups outside this machine are listed only when
                                                    // the site's domain group preference is on.
                                                    if (blnDomainGroupPref)
                                                    {
                                                        blnAddUser = true;
                                                        if (!pblnAllowSelfApproval)
                                                        {
                                                            if (objSPGroupUser.LoginName.Equals(pstrExcludeUserName, StringComparison.InvariantCultureIgnoreCase))
                                                            {
                                                                blnAddUser = false;
                                                            }
                                                        }

                                                        if (blnAddUser)
                                                        {
                                                            childNode = xmlReviewers.CreateElement(SPResources.GetLocalizedString(
                                                                  Resources_Talberen_Common.ResourceManager.BaseName,
                                                                  () => Resources_Talberen_Common._BAL_IDS_Group__));
                                                            objXMLAttr = xmlReviewers.CreateAttribute("Name");
                                                            // When CentralSPVersion starts with "15", Name holds
                                                            // the display name; otherwise it holds the login.
                                                            if (version.StartsWith("15"))
                                                                objXMLAttr.Value = objSPGroupUser.Name;
                                                            else
                                                                objXMLAttr.Value = objSPGroupUser.LoginName;
                                                            objXMLAttr2 = xmlReviewers.CreateAttribute("Type");
                                                            objXMLAttr2.Value = SPResources.GetLocalizedString(
                                                                  Resources_Talberen_Common.ResourceManager.BaseName,
                                                                  () => Resources_Talberen_Common._BAL_IDS_Group__);
                                                            childNode.Attributes.Append(objXMLAttr);
                                                            childNode.Attributes.Append(objXMLAttr2);
                                                            rootNode.AppendChild(childNode);
                                                        }

                                                        // The full login, domain prefix included, is handed
                                                        // on; childNode and the document are passed by
                                                        // reference along with it.
                                                        var strGroupLoginName = objSPGroupUser.LoginName;
                                                        // The same "15" prefix test picks AddDomainUsersv15,
                                                        // which also gets the site URL, over AddDomainUsers.
                                                        if (version.StartsWith("15"))
                                                            AddDomainUsersv15(blnAddUser, pblnAllowSelfApproval,
                                                            pstrExcludeUserName, strGroupLoginName, ref xmlReviewers, ref childNode, pstrSiteUrl);
                                                        else
                                                            AddDomainUsers(blnAddUser, pblnAllowSelfApproval,
                                                            pstrExcludeUserName, strGroupLoginName, ref xmlReviewers, ref childNode);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Logs and drops this row; any group element already appended
                                    // for it stays in the document.
                                    Logger.Error("Error occured: ", ex);
                                }
                            }

                            else
                            {
                                try
                                {
                                    // Direct entries are looked up among site users; an unknown
                                    // name throws and is caught below.
                                    SPUser objSPUser = spWeb.SiteUsers[strlGroupName];
                                    if (!objSPUser.IsDomainGroup)
                                    {
                                        blnAddUser = true;
                                        if (!pblnAllowSelfApproval)
                                        {
                                            // Here the row's own name is compared, not the user's
                                            // LoginName, so the entry is only dropped if the
                                            // stored name equals the excluded one.
                                            if (strlGroupName.Equals(pstrExcludeUserName, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                blnAddUser = false;
                                                continue;
                                            }
                                        }

                                        if (blnAddUser)
                                        {
                                            // A direct user becomes a user element straight under
                                            // the document root.
                                            rootNode = xmlReviewers.CreateElement(SPResources.GetLocalizedString(
                                                Resources_Talberen_Common.ResourceManager.BaseName, () => Resources_Talberen_Common._BAL_IDS_User__));
                                            objXMLAttr = xmlReviewers.CreateAttribute("Name");
                                            objXMLAttr.Value = FormatUserForXML(objSPUser);
                                            objXMLAttr2 = xmlReviewers.CreateAttribute("Type");
                                            objXMLAttr2.Value = SPResources.GetLocalizedString(
                                                Resources_Talberen_Common.ResourceManager.BaseName, () => Resources_Talberen_Common._BAL_IDS_User__);
                                            rootNode.Attributes.Append(objXMLAttr);
                                            rootNode.Attributes.Append(objXMLAttr2);
                                            xmlReviewers.DocumentElement.AppendChild(rootNode);
                                        }

                                    }
                                    else
                                    {
                                        // Same machine-name test as in the group branch: the text
                                        // before the first backslash must equal this server's
                                        // name.
                                        var strLoginName = objSPUser.LoginName;
                                        string version = ConfigurationSettings.AppSettings["CentralSPVersion"].ToString();
                                        var intIndx = strLoginName.IndexOf("\\");
                                        string strDomain = string.Empty;
                                        string strUserName = string.Empty;
                                        if (!(intIndx < 0))
                                        {
                                            strDomain = strLoginName.Substring(intIndx + 1);
                                            strUserName = strLoginName.Substring(0, intIndx);
                                        }
                                        var MachineName = Environment.MachineName.ToString();
                                        if (MachineName.Equals(strUserName, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            blnAddUser = true;
                                            if (!pblnAllowSelfApproval)
                                            {
                                                if (objSPUser.LoginName.Equals(pstrExcludeUserName, StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    blnAddUser = false;
                                                }
                                            }

                                            if (blnAddUser)
                                            {
                                                childNode = xmlReviewers.CreateElement(SPResources.GetLocalizedString(
                                                    Resources_Talberen_Common.ResourceManager.BaseName, () => Resources_Talberen_Common._BAL_IDS_Group__));
                                                objXMLAttr = xmlReviewers.CreateAttribute("Name");
                                                // Unlike the group branch, Name here is the bare
                                                // login without the display name.
                                                objXMLAttr.Value = objSPUser.LoginName;
                                                objXMLAttr2 = xmlReviewers.CreateAttribute("Type");
                                                objXMLAttr2.Value = SPResources.GetLocalizedString(
                                                    Resources_Talberen_Common.ResourceManager.BaseName, () => Resources_Talberen_Common._BAL_IDS_Group__);
                                                childNode.Attributes.Append(objXMLAttr);
                                                childNode.Attributes.Append(objXMLAttr2);
                                                // A direct local group sits at the top level of the
                                                // document, beside the SharePoint group elements.
                                                xmlReviewers.DocumentElement.AppendChild(childNode);
                                            }
                                            // Users returned for the local group become user
                                            // elements under the element just added.
                                            DataTable dtblFinalreviewers = Win32API.GetReviewersFromCompGroup(objSPUser, pblnAllowSelfApproval, pstrExcludeUserName);


                                            foreach (System.Data.DataRow dr in dtblFinalreviewers.Rows)
                                            {
                                                string lstrUser = dr["SHUTTLEUSERNAME"].ToString();
                                                userNode = xmlReviewers.CreateElement(SPResources.GetLocalizedString(
                                                    Resources_Talberen_Common.ResourceManager.BaseName, () => Resources_Talberen_Common._BAL_IDS_User__));
                                                objXMLAttr = xmlReviewers.CreateAttribute("Name");
                                                objXMLAttr.Value = lstrUser;
                                                objXMLAttr2 = xmlReviewers.CreateAttribute("Type");
                                                objXMLAttr2.Value = SPResources.GetLocalizedString(
                                                    Resources_Talberen_Common.ResourceManager.BaseName, () => Resources_Talberen_Common._BAL_IDS_User__);
                                                userNode.Attributes.Append(objXMLAttr);
                                                userNode.Attributes.Append(objXMLAttr2);
                                                childNode.AppendChild(userNode);
                                            }

                                        }
                                        else
                                        {
                                            // Direct domain groups also need the site's domain
                                            // group preference; otherwise the row adds nothing.
                                            if (blnDomainGroupPref)
                                            {
                                                blnAddUser = true;
                                                if (!pblnAllowSelfApproval)
                                                {
                                                    if (objSPUser.LoginName.Equals(pstrExcludeUserName, StringComparison.InvariantCultureIgnoreCase))
                                                    {
                                                        blnAddUser = false;
                                                    }
                                                }

                                                if (blnAddUser)
                                                {
                                                    childNode = xmlReviewers.CreateElement(SPResources.GetLocalizedString(
                                                        Resources_Talberen_Common.ResourceManager.BaseName, () => Resources_Talberen_Common._BAL_IDS_Group__));
                                                    objXMLAttr = xmlReviewers.CreateAttribute("Name");
                                                    // Same version switch as above: display name for a
                                                    // "15" prefix, login otherwise.
                                                    if (version.StartsWith("15"))
                                                        objXMLAttr.Value = objSPUser.Name;
                                                    else
                                                        objXMLAttr.Value = objSPUser.LoginName;
                                                    objXMLAttr2 = xmlReviewers.CreateAttribute("Type");
                                                    objXMLAttr2.Value = SPResources.GetLocalizedString(
                                                        Resources_Talberen_Common.ResourceManager.BaseName, () => Resources_Talberen_Common._BAL_IDS_Group__);
                                                    childNode.Attributes.Append(objXMLAttr);
                                                    childNode.Attributes.Append(objXMLAttr2);
                                                    // Added under the document root, not under a
                                                    // SharePoint group element.
                                                    xmlReviewers.DocumentElement.AppendChild(childNode);
                                                }

                                                var strGroupLoginName = objSPUser.LoginName;
                                                // The expansion helper is chosen by the same version
                                                // prefix and receives the group element by
                                                // reference.
                                                if (version.StartsWith("15"))
                                                    AddDomainUsersv15(blnAddUser, pblnAllowSelfApproval,
                                                       pstrExcludeUserName, strGroupLoginName, ref xmlReviewers, ref childNode, pstrSiteUrl);
                                                else
                                                    AddDomainUsers(blnAddUser, pblnAllowSelfApproval,
                                                          pstrExcludeUserName, strGroupLoginName, ref xmlReviewers, ref childNode);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failed direct entry is logged and the loop continues with
                                    // the next row.
                                    Logger.Error("Error occured: ", ex);

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-row handlers, such as failing to open the site, are
                // logged and the partial or null result is returned.
                Logger.Error("Error occured: ", ex);
            }

            Logger.Debug("Exiting...");
            return xmlReviewers;
        }

        /// <summary>
        /// Gives "Display Name (DOMAIN\login)" for a user whose display name is "Display Name" and
        /// whose login is "DOMAIN\login".
        /// </summary>
        private static string FormatUserForXML(SPUser pobjSPUser)
        {
            string strReviewerformat = string.Empty;
            strReviewerformat = pobjSPUser.Name + " (" + pobjSPUser.LoginName + ")";
            return strReviewerformat;
        }
        /// <summary>
        /// Looks up an Active Directory group and appends one row per direct member to
        /// dtblFinalreviewers. Column 0 holds the account name and "Type" holds the group marker.
        /// Nothing here catches exceptions, so failures from the LDAP lookup or SID translation
        /// reach the caller, and rows already added stay in the table. The incoming blnAddUser
        /// value only appears in the debug log; it is reset for each member.
        /// </summary>
        private static void AddDomainUsers(ref DataTable dtblFinalreviewers, bool blnAddUser, bool blnAllowSelfApproval, string pstrExcludeUserName, string strGroupName)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: dtblFinalreviewers: dtblFinalreviewers,blnAddUser: " + blnAddUser.ToString() + ",blnAllowSelfApproval: " + blnAllowSelfApproval.ToString() + ",pstrExcludeUserName: " + pstrExcludeUserName + ",strGroupName: " + strGroupName);

            string strUserName = string.Empty;
            // Only the first row of the LDAP connection table is used; an empty table makes
            // Rows[0] throw.
            var objLDAPcon = new LDAPConnections();
            //getting LDAP connection details
            var dtblLdapConnections = objLDAPcon.GetLDAPConnection();
            string strServerName = dtblLdapConnections.Rows[0]["SERVERNAME"].ToString();
            string strDomainName = dtblLdapConnections.Rows[0]["DOMAINNAME"].ToString();
            string strTargetOU = dtblLdapConnections.Rows[0]["TARGETOU"].ToString();
            string strUser = dtblLdapConnections.Rows[0]["USERNAME"].ToString();
            string strPass = dtblLdapConnections.Rows[0]["PASSWORD"].ToString();

            //getting Group name
            int intIndx = strGroupName.IndexOf("\\");
            // Drops the domain prefix: "CORP\Reviewers" gives "Reviewers"; with no backslash
            // IndexOf returns -1 and Substring(0) keeps the whole name.
            string groupname = strGroupName.Substring(intIndx + 1);

            // For "Reviewers" the filter reads "(&(objectCategory=group)(cn= Reviewers))", with
            // the value passed through EscapeLdapFilterValue first.
            var LdapSearchQuery = string.Format("(&(objectCategory=group)(cn= " + EscapeLdapFilterValue(groupname) + "))");
            var dEntry = new DirectoryEntry("LDAP://" + strServerName + "/DC=" + strDomainName + "," + strTargetOU, strUser, strPass, AuthenticationTypes.Secure);
            // Subtree scope searches the bound container and everything below it; FindOne returns
            // only the first match.
            var dSearcher = new DirectorySearcher(dEntry) { Filter = LdapSearchQuery, SearchScope = SearchScope.Subtree };
            // FindOne returns null when no group matches; that group adds no reviewers.
            SearchResult sResults = dSearcher.FindOne();
            if (sResults == null)
            {
                Logger.Debug("Group not found: " + strGroupName);
                Logger.Debug("Exiting...");
                return;
            }
            DirectoryEntry entry = sResults.GetDirectoryEntry();

            var userName = string.Empty;
            object members = null;
            // Invokes the ADSI Members method on the group; the result is enumerated as a
            // collection of native member objects.
            members = entry.Invoke("Members", null);
            IEnumerable collection = (IEnumerable)members;
            foreach (object member in collection)
            {

                // Each native member is wrapped so its properties can be read; every member must
                // carry objectsid for the cast below to give a SID.
                DirectoryEntry m = new DirectoryEntry(member);

                var sid = (byte[])m.Properties["objectsid"].Value;
                var mySID = new SecurityIdentifier(sid, 0);
                // Turns the SID into a "DOMAIN\name" account; Translate throws
                // IdentityNotMappedException for a SID it cannot map, which ends the loop.
                var account = (NTAccount)mySID.Translate(typeof(NTAccount));
                // Members are not filtered by type, so a nested group's account name is added like
                // any user.
                userName = account.ToString();

                // NewRow only creates a detached row; a row for an excluded member is never added
                // and is discarded.
                DataRow dr = dtblFinalreviewers.NewRow();
                dr[0] = userName;
                // Marks the row's origin, e.g. "CORP\Reviewers@DomainGroupUser"; the table must
                // already have a "Type" column.
                dr["Type"] = strGroupName + "@DomainGroupUser";


                blnAddUser = true;
                if (!blnAllowSelfApproval)
                {
                    // The translated account name is compared case-insensitively with the excluded
                    // login.
                    if (userName.Equals(pstrExcludeUserName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        blnAddUser = false;
                    }
                }

                if (blnAddUser)
                {
                    // Rows are appended with no duplicate check, so a user reached through two
                    // groups appears twice.
                    dtblFinalreviewers.Rows.Add(dr);
                }

            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Resolves the group through SharePoint instead of LDAP and appends one row per returned
        /// member, using the same column 0 and "Type" layout as AddDomainUsers. Exceptions are not
        /// caught here and pass to the caller.
        /// </summary>
        private static void AddDomainUsersv15(ref DataTable dtblFinalreviewers, bool blnAddUser, bool blnAllowSelfApproval, string pstrExcludeUserName, string strGroupName, string pstrSiteUrl)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: dtblFinalreviewers: dtblFinalreviewers,blnAddUser: " + blnAddUser.ToString() + ",blnAllowSelfApproval: " + blnAllowSelfApproval.ToString() + ",pstrExcludeUserName: " + pstrExcludeUserName + ",strGroupName: " + strGroupName);

            string strUserName = string.Empty;

            // The group login is passed to EnsureUser with the site URL, and its result is handed
            // to ResolveGroup.
            var user = SPCommonFunctions.EnsureUser(strGroupName, pstrSiteUrl);

            List<SPUser> members = new List<SPUser>();

            // The list returned by ResolveGroup replaces the empty one passed in; its entries
            // drive the loop.
            members = SPCommonFunctions.ResolveGroup(pstrSiteUrl, user, members);

            foreach (SPUser member in members)
            {
                // The member's ToString text is both stored in column 0 and used for the
                // self-approval comparison.
                strUserName = member.ToString();
                DataRow dr = dtblFinalreviewers.NewRow();
                dr[0] = strUserName;
                // Same marker as AddDomainUsers, e.g. "CORP\Reviewers@DomainGroupUser", so rows
                // from both paths look alike.
                dr["Type"] = strGroupName + "@DomainGroupUser";
                blnAddUser = true;
                if (!blnAllowSelfApproval)
                {
                    // Exact match, ignoring case; a ToString value that differs in format from the
                    // excluded login will not be dropped.
                    if (strUserName.Equals(pstrExcludeUserName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        blnAddUser = false;
                    }
                }
                if (blnAddUser)
                {
                    // Appended without a duplicate check, in the order ResolveGroup returned the
                    // members.
                    dtblFinalreviewers.Rows.Add(dr);
                }
            }
            Logger.Debug("Exiting...");
        }
    }
}
