/*
 * Answers whether a user holds one of the application's SharePoint role definitions, lists who
 * holds a role, and keeps two developer metadata lists, "QUERY Developer Metadata" and
 * "TRANSACTION Developer Metadata", in step with edits made by callers. A role check first looks
 * at the user's own assignment and SharePoint groups, then, if the site's domain group preference
 * is on, at each Active Directory group read over LDAP, and last at each local machine group,
 * ensuring each group as a SharePoint principal before testing it. GetAllRolesForUser repeats that
 * search once per role and copies matching rows from a fixed role catalog, and the proficiency and
 * system post designer lookups walk the same principals. Many reads and all writes run inside
 * RunWithElevatedPrivileges with their own SPSite and SPWeb. Setup methods add role definitions, a
 * site column and the two lists only when they are missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Microsoft.SharePoint;
using System.Web;
using Talberen.ralneDor.Logging;
using Microsoft.SharePoint.Administration;
using System.Security;
using System.Security.Principal;
using System.Xml;
using Talberen.ralneDor.ApplicationPages.Common;
using System.DirectoryServices;
using System.Linq;

using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// Has only static methods and no fields, so no state is shared between calls; every method
    /// opens its own SPSite and SPWeb from the URL it is given.
    /// </summary>
    public class RoleDefinition
    {
        /// <summary>
        /// Call this method to check whether a user is having particular role defination.
        /// </summary>
        /// <param name="pstrSiteUrl"> Pass the site url for this parameter. </param>
        /// <param name="pstrUserName">  Pass the user name whom you want to check for having role </param>
        /// <param name="pstrRoleDefinition"> Pass the role that you want to check </param>
        public static bool CheckRole(string pstrSiteUrl, string pstrUserName, string pstrRoleDefinition)
        {
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + "pstrUserName: " + pstrUserName +
               "pstrRoleDefinition: " + pstrRoleDefinition);
            
            // Stays false until some principal in the widening search holds the role; each later
            // stage runs only while it is still false, so the cheapest check that succeeds ends
            // the search.
            bool blnValue = false;
            // A null result is treated as an unknown user, and both the direct check and every
            // group stage are then skipped.
            SPUser objSPUser = SPCommonFunctions.EnsureUser(pstrUserName, pstrSiteUrl);
            SitePrefrences objSitePrefrences = new SitePrefrences();
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            // The site configuration ID and the domain group preference are read before the user
            // is tested, so these lookups happen on every call, even when the direct check below
            // succeeds.
            int intSiteID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
            bool blnDomainGroupPreference = objSitePrefrences.GetDomainGroupPreference(intSiteID);

            if (objSPUser != null)
            {
                // First stage: a direct assignment on the user, or any SharePoint group the user
                // belongs to, as worked out by CheckUserForRole.
                blnValue = CheckUserForRole(pstrSiteUrl, objSPUser, pstrRoleDefinition);
            }

            // A user that cannot be ensured has no login to look up groups for, so the check
            // then returns false.
            if (!blnValue && objSPUser != null)
            {
                if (blnDomainGroupPreference)
                {
                    // The decoded login is split at its first backslash: for CORP\dev1, slashIndex
                    // is 4, strUser is "dev1" and strDomainName is "CORP". A login without a
                    // backslash gives -1 here, and Substring(0, -1) then throws.
                    string strDomainUserName = objSPUser.LoginName;
                    strDomainUserName = SPCommonFunctions.DecodeAccountName(strDomainUserName, pstrSiteUrl);

                    int slashIndex = strDomainUserName.IndexOf("\\");
                    string strUser = strDomainUserName.Substring(slashIndex + 1);
                    string strDomainName = strDomainUserName.Substring(0, slashIndex);
                    string strComputerName = System.Environment.MachineName.ToString();

                    // The name the caller passed in, not the SharePoint login, is decoded and
                    // given to the LDAP lookup, which searches only when the name starts with the
                    // configured domain and a backslash; otherwise it returns no groups.
                    pstrUserName = SPCommonFunctions.DecodeAccountName(pstrUserName, pstrSiteUrl);

                    ArrayList alDomainUserGroup = GetDomainGroupsOfUser(pstrUserName);
                    string strDomainUser = string.Empty;
                    for (int myCount = 0; myCount < alDomainUserGroup.Count; myCount++)
                    {
                        //GET DOMAIN GROUP OF THE USER
                        strDomainUser = strDomainName + "\\" + alDomainUserGroup[myCount].ToString();
                        // Each AD group name is qualified with the user's own domain, for example
                        // Readers becomes CORP\Readers, and ensured as a SharePoint principal;
                        // groups that cannot be ensured are skipped without failing the check.
                        SPUser objSPUserDomain = SPCommonFunctions.EnsureUser(strDomainUser, pstrSiteUrl);
                        if (objSPUserDomain != null)
                        {
                            blnValue = CheckUserForRole(pstrSiteUrl, objSPUserDomain, pstrRoleDefinition);
                            if (blnValue)
                            {
                                // The first group holding the role is enough, so the remaining AD
                                // groups are not ensured or queried.
                                break;
                            }
                        }
                    }
                }
                
                // The machine group stage runs whenever nothing matched so far, whether or not the
                // domain group preference is on.
                if (!blnValue)
                {
                    //GET GROUP OF THE USER
                    ArrayList alCompUserGroup = Win32API.GetCompGroupOfUsers(objSPUser);
                    string strCompUser = string.Empty;
                    for (int myCount = 0; myCount < alCompUserGroup.Count; myCount++)
                    {
                        // Machine groups are qualified with the name of the server running this
                        // code, so a group Readers on server WEB1 is ensured as WEB1\Readers.
                        strCompUser = System.Environment.MachineName + "\\" + alCompUserGroup[myCount].ToString();
                        SPUser objSPUserComp = SPCommonFunctions.EnsureUser(strCompUser, pstrSiteUrl);
                        if (objSPUserComp != null)
                        {
                            blnValue = CheckUserForRole(pstrSiteUrl, objSPUserComp, pstrRoleDefinition);
                            if (blnValue)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            Logger.Debug("Return Value: " + blnValue.ToString());
            return blnValue;
        }

        /// <summary>
        /// Call this method to get all the roles in which user is available.
        /// </summary>
        /// <param name="pstrUserName"> user name</param>
        /// <param name="pstrSiteUrl">site url</param>
        /// <param name="pobjenuProductType">product type</param>
        public static DataTable GetAllRolesForUser(string pstrUserName, string pstrSiteUrl, EnuProductType pobjenuProductType)
        {
            Logger.Debug("Parameters: pstrUserName: " + pstrUserName + "pstrSiteUrl: " + pstrSiteUrl +
                "pobjenuProductType: " + pobjenuProductType.ToString());

            // GetAllRolesTable builds the full twelve-row catalog; Clone copies only its columns,
            // so dtReturn starts empty with the same ROLEID, NAME and DISPLAYNAME schema.
            DataTable dtAllRoles = GetAllRolesTable(pstrSiteUrl);
            DataTable dtReturn = dtAllRoles.Clone();
            DataRow dr;

            // The product type decides which product-specific roles are tested; a value outside
            // these four cases tests none of them, while the four administrative and report roles
            // after the switch are tested for every product type.
            switch(pobjenuProductType)
            {
                case EnuProductType.Transaction:
                case EnuProductType.TransactionStandAlone:
                    // Each test resolves the site-specific role name, runs the full CheckRole
                    // search, and on success copies a catalog row picked by fixed position. These
                    // positions must stay in step with the insertion order in GetAllRolesTable, or
                    // the wrong role will be reported.
                    if (CheckRole(pstrSiteUrl, pstrUserName, SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteUrl, () => Resources.Talberen_Common.RoleDefinationName_Developers)))
                    {
                        dr = dtReturn.NewRow();
                        // Catalog row 0 is ROLEID 1; rows 1, 2 and 3 used below are ROLEIDs 2, 3
                        // and 4.
                        dr.ItemArray = dtAllRoles.Rows[0].ItemArray;
                        dtReturn.Rows.Add(dr);
                    }
                    if (CheckRole(pstrSiteUrl, pstrUserName, SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteUrl, () => Resources.Talberen_Common.RoleDefinationName_Reviewers)))
                    {
                        dr = dtReturn.NewRow();
                        dr.ItemArray = dtAllRoles.Rows[1].ItemArray;
                        dtReturn.Rows.Add(dr);
                    }
                    if (CheckRole(pstrSiteUrl, pstrUserName, SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteUrl, () => Resources.Talberen_Common.RoleDefinationName_Runners)))
                    {
                        dr = dtReturn.NewRow();
                        dr.ItemArray = dtAllRoles.Rows[2].ItemArray;
                        dtReturn.Rows.Add(dr);
                    }

                    if (CheckRole(pstrSiteUrl, pstrUserName, SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteUrl, () => Resources.Talberen_Common.RoleDefinationName_DataReviewers)))
                    {
                        dr = dtReturn.NewRow();
                        dr.ItemArray = dtAllRoles.Rows[3].ItemArray;
                        dtReturn.Rows.Add(dr);
                    }
                    if (CheckRole(pstrSiteUrl, pstrUserName, SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteUrl, () => Resources.Talberen_Common.RoleDefinationName_AccessDevelopers)))
                    {
                        dr = dtReturn.NewRow();
                        // Row index 11 is the last catalog row, ROLEID 13. No row has ROLEID 12,
                        // so for rows 0 to 10 the ROLEID is index plus one, but here it is index
                        // plus two.
                        dr.ItemArray = dtAllRoles.Rows[11].ItemArray;
                        dtReturn.Rows.Add(dr);
                    }
                    break;

                case EnuProductType.Query:
                case EnuProductType.QueryStandAlone:
                    // Query products test catalog rows 6, 7 and 8, which carry ROLEIDs 7, 8 and 9.
                    if (CheckRole(pstrSiteUrl, pstrUserName, SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteUrl, () => Resources.Talberen_Common.RoleDefinationName_QueryDevelopers)))
                    {
                        dr = dtReturn.NewRow();
                        dr.ItemArray = dtAllRoles.Rows[6].ItemArray;
                        dtReturn.Rows.Add(dr);
                    }
                    if (CheckRole(pstrSiteUrl, pstrUserName, SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteUrl, () => Resources.Talberen_Common.RoleDefinationName_QueryReviewers)))
                    {
                        dr = dtReturn.NewRow();
                        dr.ItemArray = dtAllRoles.Rows[7].ItemArray;
                        dtReturn.Rows.Add(dr);
                    }
                    if (CheckRole(pstrSiteUrl, pstrUserName, SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteUrl, () => Resources.Talberen_Common.RoleDefinationName_QueryRunners)))
                    {
                        dr = dtReturn.NewRow();
                        dr.ItemArray = dtAllRoles.Rows[8].ItemArray;
                        dtReturn.Rows.Add(dr);
                    }
                    break;
            }

            // The shared roles use catalog rows 4, 5, 9 and 10, with ROLEIDs 5, 6, 10 and 11. A
            // transaction user costs up to nine full CheckRole searches and a query user up to
            // seven, each repeating EnsureUser and the site configuration lookups.
            if (CheckRole(pstrSiteUrl, pstrUserName, SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteUrl, () => Resources.Talberen_Common.RoleDefinationName_RALNEDORLicenseAdministrators)))
            {
                dr = dtReturn.NewRow();
                dr.ItemArray = dtAllRoles.Rows[4].ItemArray;
                dtReturn.Rows.Add(dr);
            }
            if (CheckRole(pstrSiteUrl, pstrUserName, SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteUrl, () => Resources.Talberen_Common.RoleDefinationName_RALNEDORSiteAdministrators)))
            {
                dr = dtReturn.NewRow();
                dr.ItemArray = dtAllRoles.Rows[5].ItemArray;
                dtReturn.Rows.Add(dr);
            }
            if (CheckRole(pstrSiteUrl, pstrUserName, SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteUrl, () => Resources.Talberen_Common.RoleDefinationName_RALNEDORReportsViewers)))
            {
                dr = dtReturn.NewRow();
                dr.ItemArray = dtAllRoles.Rows[9].ItemArray;
                dtReturn.Rows.Add(dr);
            }
            if (CheckRole(pstrSiteUrl, pstrUserName, SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteUrl, () => Resources.Talberen_Common.RoleDefinationName_SystemWebServiceDeveloper)))
            {
                dr = dtReturn.NewRow();
                dr.ItemArray = dtAllRoles.Rows[10].ItemArray;
                dtReturn.Rows.Add(dr);
            }
            Logger.Debug("Exiting...");
            // Rows come out in the order the tests run, not in ROLEID order; a user with no role
            // gets an empty table that still has the catalog columns.
            return dtReturn;
        }

        /// <summary>
        /// Call this method to get a list of users in a DataTable for a particular role.
        /// </summary>
        /// <param name="pstrSiteUrl">site url </param>
        /// <param name="pstrRoleDefinition">role name</param>
        /// <returns>datatable</returns>
        public static DataTable GetUserslistForRoleDefinition(string pstrSiteUrl, string pstrRoleDefinition)
        {
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + "pstrRoleDefinition: " + pstrRoleDefinition);

            // SHUTTLEUSERNAME holds a user's login or a group's name; DISPLAYNAME holds the user's
            // display name and is left empty for groups.
            DataTable dtReturnTable = new DataTable();
            DataColumn column = new DataColumn("SHUTTLEUSERNAME");
            column.DataType = System.Type.GetType("System.String");
            dtReturnTable.Columns.Add(column);
            column = new DataColumn("DISPLAYNAME");
            column.DataType = System.Type.GetType("System.String");
            dtReturnTable.Columns.Add(column);

            //FOR GETTING USERS HAVING ROLE.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite objSite = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb objWeb = objSite.OpenWeb())
                    {
                        SPRoleDefinition objRole = objWeb.RoleDefinitions[pstrRoleDefinition];
                        // Only principals listed directly on this web are examined: users in
                        // objWeb.Users and groups in objWeb.Groups. The test needs a direct
                        // assignment of the principal, so a user who holds the role only through a
                        // group shows up through that group's row, not as a user row.
                        foreach (SPUser objUser in objWeb.Users)
                        {
                            if (objWeb.RoleAssignments.GetAssignmentByPrincipal(objUser).RoleDefinitionBindings.Contains(objRole))
                            {
                                DataRow dr = dtReturnTable.NewRow();
                                dr[0] = objUser.LoginName;
                                dr[1] = objUser.Name;
                                dtReturnTable.Rows.Add(dr);
                            }
                        }
                        // Group rows put the group name where user rows put the login, which is
                        // why the metadata lists key on that same column value.
                        foreach(SPGroup objGroup in objWeb.Groups)
                        {
                            if (objWeb.RoleAssignments.GetAssignmentByPrincipal(objGroup).RoleDefinitionBindings.Contains(objRole))
                            {
                                DataRow dr = dtReturnTable.NewRow();
                                dr[0] = objGroup.Name;
                                dr[1] = string.Empty;
                                dtReturnTable.Rows.Add(dr);
                            }
                        }
                    }
                }
            });

            Logger.Debug("Exiting...");
            return dtReturnTable;
        }

        /// <summary>
        /// Call this method to get the list of developers with metadata details.
        /// </summary>
        /// <param name="pstrSiteUrl">site url</param>
        /// <returns>data table</returns>
        public static DataTable GetQsDevelopersListWithMetaData(string pstrSiteUrl)
        {
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl);

            // Starts from every user and group holding the query developer role and adds four
            // columns, filled row by row from the QUERY Developer Metadata list.
            DataTable dtReturnTable = GetUserslistForRoleDefinition(pstrSiteUrl, SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteUrl, () => Resources.Talberen_Common.RoleDefinationName_QueryDevelopers));
            DataColumn column = new DataColumn("DevProficiencyLevel");
            column.DataType = System.Type.GetType("System.String");
            dtReturnTable.Columns.Add(column);

            column = new DataColumn("IsDDA");
            column.DataType = System.Type.GetType("System.Boolean");
            dtReturnTable.Columns.Add(column);

            column = new DataColumn("IsSystemPostDesigner");
            column.DataType = System.Type.GetType("System.Boolean");
            dtReturnTable.Columns.Add(column);

            column = new DataColumn("AddedInList");
            column.DataType = System.Type.GetType("System.Boolean");
            dtReturnTable.Columns.Add(column);

            using (SPSite objSite = new SPSite(pstrSiteUrl))
            {
                using (SPWeb objWeb = objSite.OpenWeb())
                {
                    SPQuery objQuery = null;
                    // Runs under the caller's own identity; unlike the update methods it is not
                    // wrapped in RunWithElevatedPrivileges.
                    SPList objList = objWeb.Lists["QUERY Developer Metadata"];
                    foreach (DataRow dr in dtReturnTable.Rows)
                    {
                        objQuery = new SPQuery();
                        // One CAML query per role holder, matching the internal field name
                        // User_x0020_Name (the "User Name" field with its space encoded) against
                        // the login or group name; SecurityElement.Escape keeps characters such as
                        // & and < from breaking the query XML.
                        objQuery.Query = "<Where><Eq><FieldRef Name='User_x0020_Name'/><Value Type='Text'>" + SecurityElement.Escape(dr[0].ToString()) + "</Value></Eq></Where>";
                        SPListItemCollection colLstItem = objList.GetItems(objQuery);
                        if (colLstItem.Count > 0)
                        {
                            // Only the first matching item is used if several items carry the same
                            // name.
                            dr["DevProficiencyLevel"] = colLstItem[0]["Developer Proficiency Level"].ToString();
                            // The stored flags are turned into text and back through
                            // Convert.ToBoolean, which accepts "True" and "False" regardless of
                            // case.
                            dr["IsDDA"] = Convert.ToBoolean(colLstItem[0]["Is DDA"].ToString());
                            dr["IsSystemPostDesigner"] = Convert.ToBoolean(colLstItem[0]["Is System Post Designer"].ToString());
                            dr["AddedInList"] = true;
                        }
                        else
                        {
                            //set default value.
                            dr["DevProficiencyLevel"] = EnuDevProfLevel.Basic.ToString();
                            dr["IsDDA"] = false;
                            dr["IsSystemPostDesigner"] = false;
                            dr["AddedInList"] = false;
                        }
                    }
                    // AcceptChanges marks every filled row as unchanged, so the metadata fill does
                    // not appear as pending edits in the returned table's row states.
                    dtReturnTable.AcceptChanges();
                }
            }
            Logger.Debug("Exiting...");
            return dtReturnTable;
        }

        /// <summary>
        /// Call this method to get the list of developers with metadata details.
        /// </summary>
        /// <param name="pstrSiteUrl">site url</param>
        /// <returns>data table</returns>
        public static DataTable GetTxDevelopersListWithMetaData(string pstrSiteUrl)
        {
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl);

            // Same shape as the query version, but starts from the transaction developer role and
            // adds only the system post designer column, read from the TRANSACTION Developer
            // Metadata list.
            DataTable dtReturnTable = GetUserslistForRoleDefinition(pstrSiteUrl, SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteUrl, () => Resources.Talberen_Common.RoleDefinationName_Developers));
            DataColumn column = new DataColumn("IsSystemPostDesigner");
            column.DataType = System.Type.GetType("System.Boolean");
            dtReturnTable.Columns.Add(column);

            using (SPSite objSite = new SPSite(pstrSiteUrl))
            {
                using (SPWeb objWeb = objSite.OpenWeb())
                {
                    SPQuery objQuery = null;
                    SPList objList = objWeb.Lists["TRANSACTION Developer Metadata"];
                    foreach (DataRow dr in dtReturnTable.Rows)
                    {
                        objQuery = new SPQuery();
                        objQuery.Query = "<Where><Eq><FieldRef Name='User_x0020_Name'/><Value Type='Text'>" + SecurityElement.Escape(dr[0].ToString()) + "</Value></Eq></Where>";
                        SPListItemCollection colLstItem = objList.GetItems(objQuery);
                        
                        if (colLstItem.Count > 0)
                        {
                            // As in the query version, only the first item with this name counts.
                            dr["IsSystemPostDesigner"] = Convert.ToBoolean(colLstItem[0]["Is System Post Designer"].ToString());
                        }
                        else
                        {
                            //set default value.
                            dr["IsSystemPostDesigner"] = false;
                        }
                    }
                    // Leaves every row unchanged, so the added column does not register as an
                    // edit.
                    dtReturnTable.AcceptChanges();
                }
            }

            Logger.Debug("Exiting...");
            return dtReturnTable;
        }

        /// <summary>
        /// Call this method to update the metadata for the qs devs.
        /// </summary>
        /// <param name="pstrSiteUrl">site url</param>
        /// <param name="pdtQsDeveloperMetadata">datatable of to be updated values.</param>
        /// <param name="pdtOldQsDeveloperMetadata">datatable of old values to validate values for audit logging.</param>
        /// <param name="pstrLoggedInUserName">logged in user name to update Audit log list</param>
        public static void UpdateQsDeveloperMetaDataList(string pstrSiteUrl, DataTable pdtQsDeveloperMetadata, 
            DataTable pdtOldQsDeveloperMetadata, string pstrLoggedInUserName)
        {
            // Replaces the whole QUERY Developer Metadata list with the rows of the new table,
            // then compares each new row with the old row at the same position. The two tables
            // must be in the same order and the old one must have at least as many rows. The new
            // table uses "User Name", "Developer Proficiency Level", "Is DDA" and "Is System Post
            // Designer"; the old one uses the column names produced by
            // GetQsDevelopersListWithMetaData.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite objSite = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb objWeb = objSite.OpenWeb())
                    {
                        //initial value set
                        string strNewValue = string.Empty;
                        string strOldValue = string.Empty;
                        int intSiteConfigID = 0;

                        // AllowUnsafeUpdates is turned on before any write so SharePoint accepts
                        // changes made from a page request; it is turned off again only after a
                        // successful save.
                        objWeb.AllowUnsafeUpdates = true;
                        SPList objList = objWeb.Lists["QUERY Developer Metadata"];

                        //delete all the existing items.
                        SPListItemCollection objListItemCollection = objList.Items;
                        try
                        {
                            // Every existing item is deleted, each fetched again by ID before
                            // deletion. If a later step throws, the deletions already made are not
                            // undone.
                            foreach (SPListItem objListItem in objListItemCollection)
                            {
                                objList.GetItemById(objListItem.ID).Delete();
                            }

                            //now add all the items.
                            int intCount = 0;
                            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
                            // The site configuration ID is looked up only after the deletions; if
                            // they fail, it stays 0, but the audit strings are still empty then,
                            // so the finally block writes nothing.
                            intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
                            foreach (DataRow dr in pdtQsDeveloperMetadata.Rows)
                            {
                                // Each new row becomes a fresh list item, saved one by one with
                                // Update before the change check for that row.
                                SPListItem objListItem = objList.Items.Add();
                                objListItem["User Name"] = dr["User Name"].ToString();
                                objListItem["Developer Proficiency Level"] = dr["Developer Proficiency Level"].ToString();
                                objListItem["Is DDA"] = Convert.ToBoolean(dr["Is DDA"]);
                                objListItem["Is System Post Designer"] = Convert.ToBoolean(dr["Is System Post Designer"]);
                                objListItem.Update();
                                string strValue = pdtQsDeveloperMetadata.Rows[intCount]["Developer Proficiency Level"].ToString();
                                string strOldValue1 = pdtOldQsDeveloperMetadata.Rows[intCount]["DevProficiencyLevel"].ToString();
                                // A row is audited when its DDA flag differs or its level differs
                                // ignoring case, so Basic against basic is not a change; system
                                // post designer changes are not audited here. For a row going from
                                // Basic to Advanced with DDA false in both, strNewValue gains
                                // "name- [Dev Prof Level: Advanced; ]   " and strOldValue gains
                                // "name- [Dev Prof Level: Basic; ]   ".
                                if (Convert.ToBoolean(pdtQsDeveloperMetadata.Rows[intCount]["Is DDA"]) !=
                                    Convert.ToBoolean(pdtOldQsDeveloperMetadata.Rows[intCount]["IsDDA"]) ||
                                    !(strValue.Equals(strOldValue1, StringComparison.InvariantCultureIgnoreCase)))
                                {
                                    strNewValue += pdtQsDeveloperMetadata.Rows[intCount]["User Name"] + "- ";
                                    strNewValue += "[Dev Prof Level: " + strValue + "; ";
                                    if (Convert.ToBoolean(pdtQsDeveloperMetadata.Rows[intCount]["Is DDA"]))
                                    {
                                        strNewValue += "DDA; ";
                                    }

                                    // The old text takes its name from the old table's
                                    // SHUTTLEUSERNAME column, so it relies on the same row order
                                    // as the new table.
                                    strOldValue += pdtOldQsDeveloperMetadata.Rows[intCount]["SHUTTLEUSERNAME"] + "- ";
                                    strOldValue += "[Dev Prof Level: " + strOldValue1 + "; ";
                                    if (Convert.ToBoolean(pdtOldQsDeveloperMetadata.Rows[intCount]["IsDDA"]))
                                    {
                                        strOldValue += "DDA; ";
                                    }

                                    strNewValue += "]   ";
                                    strOldValue += "]   ";
                                }
                                intCount++;
                            }
                            objList.Update();
                            objWeb.AllowUnsafeUpdates = false;
                        }
                        finally
                        {
                            // Runs even when a save throws, so rows already compared are still
                            // audited; with no differing row both strings stay empty and no audit
                            // entry is written.
                            if (!string.IsNullOrEmpty(strNewValue) || !string.IsNullOrEmpty(strOldValue))
                            {
                                AuditLogManager.UpdateQueryDeveloperAuditLog(pstrLoggedInUserName, intSiteConfigID, strOldValue, strNewValue);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Call this method to update the metadata for the tx devs.
        /// </summary>
        /// <param name="pstrSiteUrl">site url</param>
        /// <param name="pdtTxDeveloperMetadata">datatable of to be updated values.</param>
        /// <param name="pdtOldTxDeveloperMetadata">datatable of old values to validate values for audit logging.</param>
        /// <param name="pstrLoggedInUserName">logged in user name to update Audit log list</param>
        public static void UpdateTxDeveloperMetaDataList(string pstrSiteUrl, DataTable pdtTxDeveloperMetadata, 
            DataTable pdtOldTxDeveloperMetadata, string pstrLoggedInUserName)
        {
            // Same replace-all approach as the query version, but the audit covers only the system
            // post designer flag, compared row by row at the same position in the new and old
            // tables.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite objSite = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb objWeb = objSite.OpenWeb())
                    {
                        //initial value set
                        string strNewValue = string.Empty;
                        string strOldValue = string.Empty;
                        int intSiteConfigID = 0;

                        try
                        {
                            objWeb.AllowUnsafeUpdates = true;
                            SPList objList = objWeb.Lists["TRANSACTION Developer Metadata"];

                            //delete all the existing items.
                            SPListItemCollection objListItemCollection = objList.Items;
                            // All existing items are deleted before the new rows are added; a
                            // failure partway leaves the list partly rebuilt.
                            foreach (SPListItem objListItem in objListItemCollection)
                            {
                                objList.GetItemById(objListItem.ID).Delete();
                            }

                            //now add all the items.
                            int intCount = 0;
                            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
                            intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
                            foreach (DataRow dr in pdtTxDeveloperMetadata.Rows)
                            {
                                SPListItem objListItem = objList.Items.Add();
                                objListItem["User Name"] = dr["User Name"].ToString();
                                objListItem["Is System Post Designer"] = Convert.ToBoolean(dr["Is System Post Designer"]);
                                objListItem.Update();

                                // Only a changed flag is recorded, and each side lists just the
                                // names that are designers on that side. A row going from false to
                                // true adds "name ; " to the new text only; a row going from true
                                // to false adds it to the old text only.
                                if (Convert.ToBoolean(pdtTxDeveloperMetadata.Rows[intCount]["Is System Post Designer"]) !=
                                    Convert.ToBoolean(pdtOldTxDeveloperMetadata.Rows[intCount]["IsSystemPostDesigner"]))
                                {
                                    //new value
                                    if (Convert.ToBoolean(pdtTxDeveloperMetadata.Rows[intCount]["Is System Post Designer"]))
                                    {
                                        strNewValue += pdtTxDeveloperMetadata.Rows[intCount]["User Name"] + " ; ";
                                    }

                                    //old value
                                    if (Convert.ToBoolean(pdtOldTxDeveloperMetadata.Rows[intCount]["IsSystemPostDesigner"]))
                                    {
                                        strOldValue += pdtOldTxDeveloperMetadata.Rows[intCount]["SHUTTLEUSERNAME"] + " ; ";
                                    }
                                }
                                intCount++;
                            }
                            objList.Update();
                            objWeb.AllowUnsafeUpdates = false;
                        }
                        catch(Exception err)
                        {
                            throw err;
                        }
                        finally
                        {
                            // The audit entry is written only when at least one row's flag
                            // changed, also after a failure if some rows were already compared.
                            if (!string.IsNullOrEmpty(strNewValue) || !string.IsNullOrEmpty(strOldValue))
                            {
                                //Updating the logs even the user is administrator or ShuttleAdmin
                                AuditLogManager.UpdateSystemPostDesignerAuditLog(pstrLoggedInUserName, intSiteConfigID, strOldValue, strNewValue);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Call this method to update the metadata for the role.
        /// </summary>
        /// <param name="pstrSiteUrl">SITE URL</param>
        /// <param name="pstrUserName">USER NAME</param>
        /// <param name="pblnValue">VALUE</param>
        /// <param name="pstrLoggedInUserName">LOGGED IN USER NAME</param>
        public static void UpdateTxDeveloperMetaDataListByUserName(string pstrSiteUrl, string pstrUserName,
            bool pblnValue, string pstrLoggedInUserName)
        {
            // Presence of an item in TRANSACTION Developer Metadata stands for the system post
            // designer flag of one name: setting it adds an item and clearing it deletes one.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite objSite = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb objWeb = objSite.OpenWeb())
                    {
                        //initial value set
                        string strNewValue = string.Empty;
                        string strOldValue = string.Empty;
                        int intSiteConfigID = 0;
                        bool blnSequenceExecuted = false;
                        try
                        {
                            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
                            intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
                            objWeb.AllowUnsafeUpdates = true;
                            SPList objList = objWeb.Lists["TRANSACTION Developer Metadata"];
                            SPListItemCollection objListItemCollection = objList.Items;
                            IEnumerable<SPListItem> lstSPListItem = objListItemCollection.Cast<SPListItem>();
                            // Every item is loaded and compared in memory; Equals is ordinal and
                            // case-sensitive, so CORP\Dev1 and corp\dev1 count as different names.
                            var lstFilteredItem = lstSPListItem.Where(itm => itm["User Name"].ToString().Equals(pstrUserName)).ToList();

                            SPListItem objListItemToBeModified = null;
                            // True with no item adds one; false with an item deletes the first
                            // match. True with an existing item and false with no item change
                            // nothing, yet the run still counts as completed below.
                            if (lstFilteredItem.Count == 0 && pblnValue)
                            {
                                objListItemToBeModified = objList.Items.Add();
                                objListItemToBeModified["User Name"] = pstrUserName;
                                objListItemToBeModified["Is System Post Designer"] = true;
                                objListItemToBeModified.Update();
                                objList.Update();
                            }
                            else if (lstFilteredItem.Count > 0 && !pblnValue)
                            {
                                objListItemToBeModified = lstFilteredItem[0];
                                objListItemToBeModified.Delete();
                                objList.Update();
                            }

                            objWeb.AllowUnsafeUpdates = false;
                            // Set only after the whole branch finished, so the finally block
                            // audits only runs that did not throw, including runs that changed
                            // nothing.
                            blnSequenceExecuted = true;
                        }
                        catch (Exception err)
                        {
                            throw err;
                        }
                        finally
                        {
                            if (blnSequenceExecuted)
                            {
                                // The audit gets the requested value rather than a before and
                                // after text.
                                AuditLogManager.UpdateSystemPostDesignerAuditLogByUserName(pstrLoggedInUserName, intSiteConfigID, pstrUserName, pblnValue);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Call this method to check whether a record exist in List
        /// </summary>
        /// <param name="pstrSiteUrl">SITE URL</param>
        /// <param name="pstrUserName">USER NAME</param>
        /// <returns>TRUE OR FALSE</returns>
        public static bool CheckTxDeveloperMetaDataListExistByUserName(string pstrSiteUrl, string pstrUserName)
        {
            bool blnReturnValue = false;
            // The delegate runs synchronously, so the flag it sets on the captured local is
            // already visible when RunWithElevatedPrivileges returns.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite objSite = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb objWeb = objSite.OpenWeb())
                    {
                        objWeb.AllowUnsafeUpdates = true;
                        SPList objList = objWeb.Lists["TRANSACTION Developer Metadata"];
                        SPListItemCollection objListItemCollection = objList.Items;
                        IEnumerable<SPListItem> lstSPListItem = objListItemCollection.Cast<SPListItem>();
                        // Existence is decided by an exact, case-sensitive match on "User Name"
                        // over all items loaded into memory, not by a CAML query.
                        var lstFilteredItem = lstSPListItem.Where(itm => itm["User Name"].ToString().Equals(pstrUserName)).ToList();
                        if (lstFilteredItem.Count > 0)
                        {
                            blnReturnValue = true;
                        }
                    }
                }
            });
            return blnReturnValue;
        }

        /// <summary>
        /// Call this method to check whether a record exist in List
        /// </summary>
        /// <param name="pstrSiteUrl">SITE URL</param>
        /// <param name="pstrUserName">USER NAME</param>
        /// <returns>TRUE OR FALSE</returns>
        public static bool CheckQsDeveloperMetaDataListExistByUserName(string pstrSiteUrl, string pstrUserName)
        {
            bool blnReturnValue = false;
            // Same check as the transaction version, against the QUERY Developer Metadata list.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite objSite = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb objWeb = objSite.OpenWeb())
                    {
                        objWeb.AllowUnsafeUpdates = true;
                        SPList objList = objWeb.Lists["QUERY Developer Metadata"];
                        SPListItemCollection objListItemCollection = objList.Items;
                        IEnumerable<SPListItem> lstSPListItem = objListItemCollection.Cast<SPListItem>();
                        // Matching is ordinal and case-sensitive, as in the transaction check.
                        var lstFilteredItem = lstSPListItem.Where(itm => itm["User Name"].ToString().Equals(pstrUserName)).ToList();

                        if (lstFilteredItem.Count > 0)
                        {
                            blnReturnValue = true;
                        }
                    }
                }
            });
            return blnReturnValue;
        }

        /// <summary>
        /// Call this method to update the qs developer proficiency settings by user name.
        /// </summary>
        /// <param name="pstrSiteUrl">site url</param>
        /// <param name="pstrUserName">user name</param>
        /// <param name="pblnValue">value</param>
        /// <param name="pblnIsDDA">Is DDA</param>
        /// <param name="pstrDevProfLevel">Developer proficiency level</param>
        /// <param name="pstrLoggedInUserName">logged in user name</param>
        public static void UpdateQsDeveloperMetaDataListByUserName(string pstrSiteUrl, string pstrUserName,
            bool pblnValue, bool pblnIsDDA, string pstrDevProfLevel, string pstrLoggedInUserName)
        {
            // Adds or edits the single QUERY Developer Metadata item for one name, writing all
            // three settings at once and auditing the values before and after.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite objSite = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb objWeb = objSite.OpenWeb())
                    {
                        //initial value set
                        string strNewValue = string.Empty;
                        string strOldValue = string.Empty;
                        int intSiteConfigID = 0;
                        bool blnSequenceExecuted = false;

                        try
                        {
                            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
                            intSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
                            objWeb.AllowUnsafeUpdates = true;
                            SPList objList = objWeb.Lists["QUERY Developer Metadata"];
                            SPListItemCollection objListItemCollection = objList.Items;
                            IEnumerable<SPListItem> lstSPListItem = objListItemCollection.Cast<SPListItem>();
                            var lstFilteredItem = lstSPListItem.Where(itm => itm["User Name"].ToString().Equals(pstrUserName)).ToList();

                            SPListItem objListItemToBeModified = null;
                            // With no item for the name, a new one is created and the old audit
                            // text records the defaults; with an item, its current level, DDA and
                            // designer values form the old text.
                            if (lstFilteredItem.Count == 0)
                            {
                                objListItemToBeModified = objList.Items.Add();
                                strOldValue += pstrUserName + "- [_AD_IDS_DevProf__: Basic; _AD_IDS_IsDDA__: false; _AD_IDS_SystemPostDesigner__: false]";
                            }
                            else if (lstFilteredItem.Count > 0)
                            {
                                objListItemToBeModified = lstFilteredItem[0];
                                strOldValue += pstrUserName + "- " +
                                    "[_AD_IDS_DevProf__:" + objListItemToBeModified["Developer Proficiency Level"].ToString() + "; " +
                                    "_AD_IDS_IsDDA__:" + objListItemToBeModified["Is DDA"].ToString() + "; " +
                                    "_AD_IDS_SystemPostDesigner__:" + objListItemToBeModified["Is System Post Designer"].ToString() + "]";
                            }

                            //for audit log
                            strNewValue += pstrUserName + "- " +
                                    "[_AD_IDS_DevProf__:" + pstrDevProfLevel + "; " +
                                    "_AD_IDS_IsDDA__:" + pblnIsDDA.ToString() + "; " +
                                    "_AD_IDS_SystemPostDesigner__:" + pblnValue.ToString() + "]";

                            // All four fields are written every time, so an existing item is
                            // overwritten even where a value did not change.
                            objListItemToBeModified["User Name"] = pstrUserName;
                            objListItemToBeModified["Is System Post Designer"] = pblnValue;
                            objListItemToBeModified["Developer Proficiency Level"] = pstrDevProfLevel;
                            objListItemToBeModified["Is DDA"] = pblnIsDDA;
                            objListItemToBeModified.Update();
                            objList.Update();
                            objWeb.AllowUnsafeUpdates = false;
                            // Set only after the item and list were saved, so the audit below is
                            // skipped when anything throws.
                            blnSequenceExecuted = true;
                        }
                        catch (Exception err)
                        {
                            throw err;
                        }
                        finally
                        {
                            if (blnSequenceExecuted)
                            {
                                //Updating the logs even the user is administrator or ShuttleAdmin
                                AuditLogManager.UpdateQsDeveloperProfSettingsAuditLogByUserName(pstrLoggedInUserName, 
                                    intSiteConfigID, pstrUserName, strNewValue, strOldValue);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Looks up the QUERY Developer Metadata list by title under the caller's identity, without
        /// elevation.
        /// </summary>
        public static SPList GetQsDevMetadataList(string pstrSiteUrl)
        {
            Logger.Debug("Entering...");
            using (SPSite objSite = new SPSite(pstrSiteUrl))
            {
                using (SPWeb objWeb = objSite.OpenWeb())
                {
                    SPList objList = objWeb.Lists["QUERY Developer Metadata"];
                    Logger.Debug("Exiting...");
                    return objList;
                }
            }
        }

        /// <summary>
        /// Call this method to Check and get Query Developer proficiency level and the role
        /// </summary>
        /// <param name="pstrSiteUrl">SITE URL</param>
        /// <param name="pstrUserName">USER NAME</param>
        /// <param name="blnIsDDA">IS DDA</param>
        /// <returns>developer level</returns>
        public static EnuDevProfLevel GetQsDeveloperProficiencyLevel(string pstrSiteUrl, string pstrUserName, 
            ref bool blnIsDDA, ref bool blnIsSystemPostDesignerQuery)
        {
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + "pstrUserName: " + pstrUserName + "blnIsDDA: " + blnIsDDA.ToString());
            
            // Collects one level string per principal that holds the query developer role and
            // appears in the search; duplicates are kept, because only membership is tested at the
            // end.
            ArrayList alstProfLvlID = new ArrayList();
            SPUser objSPUser = SPCommonFunctions.EnsureUser(pstrUserName, pstrSiteUrl);
            if (objSPUser != null)
            {
                // The user's direct assignment and SharePoint groups come first; the DDA and
                // designer flags are OR-ed across every principal, so once one is true it stays
                // true.
                GetQsDeveloperMetaData(pstrSiteUrl, objSPUser, ref alstProfLvlID, ref blnIsDDA, ref blnIsSystemPostDesignerQuery);
            }

            // This line dereferences objSPUser even if EnsureUser returned null; callers come here
            // only after CheckRole granted the role, which needs an ensured user.
            string strDomainUserName = objSPUser.LoginName;
            strDomainUserName = SPCommonFunctions.DecodeAccountName(strDomainUserName, pstrSiteUrl);

            int slashIndex = strDomainUserName.IndexOf("\\");
            string strUser = strDomainUserName.Substring(slashIndex + 1);
            string strDomainName = strDomainUserName.Substring(0, slashIndex);
            string strComputerName = System.Environment.MachineName.ToString();

            SitePrefrences objSitePrefrences = new SitePrefrences();
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            int intSiteID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
            bool blnDomainGroupPreference = objSitePrefrences.GetDomainGroupPreference(intSiteID);
            // Unlike CheckRole, nothing here stops early: every domain group and every machine
            // group is visited so the highest level over all of them wins.
            if (blnDomainGroupPreference)
            {
                pstrUserName = SPCommonFunctions.DecodeAccountName(pstrUserName, pstrSiteUrl);
                //GET DOMAIN GROUP OF THE USER
                ArrayList alDomainUserGroup = GetDomainGroupsOfUser(pstrUserName);
                string strDomainUser = string.Empty;
                for (int myCount = 0; myCount < alDomainUserGroup.Count; myCount++)
                {
                    strDomainUser = strDomainName + "\\" + alDomainUserGroup[myCount].ToString();
                    SPUser objSPUserDomain = SPCommonFunctions.EnsureUser(strDomainUser, pstrSiteUrl);
                    if (objSPUserDomain != null)
                    {
                        GetQsDeveloperMetaData(pstrSiteUrl, objSPUserDomain, ref alstProfLvlID, ref blnIsDDA, ref blnIsSystemPostDesignerQuery);
                    }
                }
            }

            //GET GROUP OF THE USER
            ArrayList alCompUserGroup = Win32API.GetCompGroupOfUsers(objSPUser);
            // Machine groups are always searched, whatever the domain preference.
            string strCompUser = string.Empty;
            for (int myCount = 0; myCount < alCompUserGroup.Count; myCount++)
            {
                strCompUser = System.Environment.MachineName + "\\" + alCompUserGroup[myCount].ToString();
                SPUser objSPUserComp = SPCommonFunctions.EnsureUser(strCompUser, pstrSiteUrl);
                if (objSPUserComp != null)
                {
                    GetQsDeveloperMetaData(pstrSiteUrl, objSPUserComp, ref alstProfLvlID, ref blnIsDDA, ref blnIsSystemPostDesignerQuery);
                }
            }

            // Highest level wins: any Advanced entry gives Advanced, otherwise any Intermediate
            // gives Intermediate, otherwise Basic, which is also the result for an empty list.
            // Entries Basic, Intermediate, Basic give Intermediate. The match is case-sensitive
            // against the enum names, the same strings used as choices for the site column.
            EnuDevProfLevel enuDevProfLevel = EnuDevProfLevel.Basic;
            if (alstProfLvlID.Contains(EnuDevProfLevel.Advanced.ToString()))
            {
                enuDevProfLevel = EnuDevProfLevel.Advanced;
            }
            else if (alstProfLvlID.Contains(EnuDevProfLevel.Intermediate.ToString()))
            {
                enuDevProfLevel = EnuDevProfLevel.Intermediate;
            }
            Logger.Debug("Return Value: " + enuDevProfLevel.ToString());
            return enuDevProfLevel;
        }

        /// <summary>
        /// Call this method to get the list of reviewers.
        /// </summary>
        /// <param name="pstrSiteUrl">site url</param>
        /// <returns>dataset of reviewers</returns>
        public static DataSet GetShuttleReviewers(string pstrSiteUrl)
        {
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl);

            DataSet objDataSetReviewers = new DataSet();
            // The reviewer table is freshly built, so it belongs to no other DataSet and can be
            // added here.
            DataTable dtblReviewers = GetUserslistForRoleDefinition(pstrSiteUrl, SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteUrl, () => Resources.Talberen_Common.RoleDefinationName_Reviewers));
            objDataSetReviewers.Tables.Add(dtblReviewers);
            Logger.Debug("Exiting...");
            return objDataSetReviewers;
        }

        /// <summary>
        /// Call this method to get the list of data reviewers.
        /// </summary>
        /// <param name="pstrSiteUrl">site url</param>
        public static DataSet GetDataReviewers(string pstrSiteUrl)
        {
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl);

            DataSet objDataSetReviewers = new DataSet();
            // Same wrapping as GetShuttleReviewers, for the data reviewer role.
            DataTable dtblReviewers = GetUserslistForRoleDefinition(pstrSiteUrl, SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteUrl, () => Resources.Talberen_Common.RoleDefinationName_DataReviewers));
            objDataSetReviewers.Tables.Add(dtblReviewers);
            Logger.Debug("Exiting...");
            return objDataSetReviewers;
        }

        /// <summary>
        /// Call this method to Get Query Reviewers list.
        /// </summary>
        /// <param name="pstrSiteUrl">SITE URL</param>
        /// <returns>DATASET</returns>
        public static DataSet GetQueryReviewers(string pstrSiteUrl)
        {
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl);

            DataSet objDataSetReviewers = new DataSet();
            // Same wrapping, for the query reviewer role.
            DataTable dtblReviewers = GetUserslistForRoleDefinition(pstrSiteUrl, SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteUrl, () => Resources.Talberen_Common.RoleDefinationName_QueryReviewers));
            objDataSetReviewers.Tables.Add(dtblReviewers);
            Logger.Debug("Exiting...");
            return objDataSetReviewers;
        }

        /// <summary>
        /// Call this method to create role definition.
        /// </summary>
        /// <param name="pstrSiteURL">SITE URL</param>
        public static void CreateRoleDefinitions(string pstrSiteURL)
        {
            Logger.Debug("Parameters: pstrSiteURL: " + pstrSiteURL);

            // Transaction roles are added first, then query roles, then admin roles, all on one
            // elevated SPWeb followed by objWeb.Update. Each helper skips names that already
            // exist, so running this again adds only the missing definitions.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite objSite = new SPSite(pstrSiteURL))
                {
                    using (SPWeb objWeb = objSite.OpenWeb())
                    {
                        objWeb.AllowUnsafeUpdates = true;                    
                        CreateTxShuttleRoleDefinitions(objWeb);
                        CreateQueryShuttleRoleDefinitions(objWeb);
                        CreateAdminRoleDefinitions(objWeb);
                        objWeb.Update();
                        objWeb.AllowUnsafeUpdates = true;
                    }
                }
            });
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Call this method to create Query Development Meta Data List in a site if not exists else update its contents.
        /// </summary>
        /// <param name="pstrSiteUrl">Site url</param>
        public static void CreateQsDevMetaDataList(string pstrSiteUrl)
        {
            // The elevated code is kept in a delegate so one try block covers both building it and
            // running it; any exception is logged and replaced by a plain Exception whose message
            // is the localized text, a newline and the original message, without the original
            // attached as an inner exception.
            SPSecurity.CodeToRunElevated objCType = null;
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl);
            try
            {
                objCType = delegate()
                {
                    using (SPSite objSite = new SPSite(pstrSiteUrl))
                    {
                        using (SPWeb objWeb = objSite.OpenWeb())
                        {
                            objWeb.AllowUnsafeUpdates = true;
                            //check if Site Column exist else create one.
                            if (!objWeb.Fields.ContainsField("Developer Proficiency Level"))
                            {
                                string strString = objWeb.Fields.Add("Developer Proficiency Level", 
                                    SPFieldType.Choice, true);
                                SPFieldChoice fld = (SPFieldChoice)objWeb.Fields["Developer Proficiency Level"];
                                fld.Choices.Add(EnuDevProfLevel.Basic.ToString());
                                fld.Choices.Add(EnuDevProfLevel.Intermediate.ToString());
                                fld.Choices.Add(EnuDevProfLevel.Advanced.ToString());
                                fld.DefaultValue = EnuDevProfLevel.Basic.ToString();
                                fld.Group = "Talberen Columns";
                                fld.Update();
                            }

                            //create the meta data list if not exists
                            SPListCollection objSPListCollection = objWeb.Lists;
                            bool blnFlag = false;
                            try
                            {
                                //IF EXIST THEN SET TRUE
                                SPList objListTest = objSPListCollection["QUERY Developer Metadata"];
                                blnFlag = true;
                            }
                            catch (ArgumentException)
                            {
                                //IF DOES NOT EXIST THEN ARGUMENT EXCEPTION
                                //SET FALSE SINCE ALREADY WE HAVE TAKEN DEFAULT VALUE AS FALSE
                                blnFlag = false;
                            }
                            // Only a missing list is created; an existing list is left untouched,
                            // even one that lacks some of these fields.
                            if (!blnFlag)
                            {
                                //ADD THE LIST IF NOT PRESENT
                                objSPListCollection.Add("QUERY Developer Metadata", "QUERY Developer Metadata", SPListTemplateType.GenericList);
                                SPList objList = objWeb.Lists["QUERY Developer Metadata"];
                                // A field titled "User Name" gets the internal name
                                // User_x0020_Name, which the CAML queries in this class reference.
                                objList.Fields.Add("User Name", SPFieldType.Text, true);
                                // The web-level proficiency column is reused in the list rather
                                // than defining a second one, so the list offers the same three
                                // choices.
                                SPField objLookup = (SPField)objWeb.Fields["Developer Proficiency Level"];
                                objLookup.DefaultValue = EnuDevProfLevel.Basic.ToString();
                                objList.Fields.Add(objLookup);
                                // The two Boolean fields are the ones read by the metadata readers
                                // and written by the update methods.
                                objList.Fields.Add("Is DDA", SPFieldType.Boolean, true);
                                objList.Fields.Add("Is System Post Designer", SPFieldType.Boolean, true);
                                objList.Update();
                            }
                            objWeb.AllowUnsafeUpdates = false;
                        }
                    }
                };
                SPSecurity.RunWithElevatedPrivileges(objCType);
            }
            catch (Exception err)
            {
                Logger.Error("Error occured: ", err);
                throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName,
                                            () => Resources.Talberen_Common.RoleDefinition_IDM_ErrorCreatingQueryMetadataList) +
                                            Environment.NewLine + err.Message);
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Call this method to create Transaction Development Meta Data List in a site if not exists else update its contents.
        /// </summary>
        /// <param name="pstrSiteUrl">Site url</param>
        public static void CreateTxDevMetaDataList(string pstrSiteUrl)
        {
            SPSecurity.CodeToRunElevated objCType = null;
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl);
            try
            {
                objCType = delegate()
                {
                    using (SPSite objSite = new SPSite(pstrSiteUrl))
                    {
                        using (SPWeb objWeb = objSite.OpenWeb())
                        {
                            // Same existence probe and create-only-when-missing logic as the query
                            // version, with just a name field and the designer flag.
                            objWeb.AllowUnsafeUpdates = true;

                            //create the meta data list if not exists
                            SPListCollection objSPListCollection = objWeb.Lists;
                            bool blnFlag = false;
                            try
                            {
                                //IF EXIST THEN SET TRUE
                                SPList objListTest = objSPListCollection["TRANSACTION Developer Metadata"];
                                blnFlag = true;
                            }
                            catch (ArgumentException)
                            {
                                //IF DOES NOT EXIST THEN ARGUMENT EXCEPTION
                                //SET FALSE SINCE ALREADY WE HAVE TAKEN DEFAULT VALUE AS FALSE
                                blnFlag = false;
                            }
                            if (!blnFlag)
                            {
                                //ADD THE LIST IF NOT PRESENT
                                objSPListCollection.Add("TRANSACTION Developer Metadata", "TRANSACTION Developer Metadata", SPListTemplateType.GenericList);
                                SPList objList = objWeb.Lists["TRANSACTION Developer Metadata"];
                                // Only the name and the designer flag are stored; ExistsInList and
                                // QueryList read exactly these two fields.
                                objList.Fields.Add("User Name", SPFieldType.Text, true);
                                objList.Fields.Add("Is System Post Designer", SPFieldType.Boolean, true);
                                objList.Update();
                            }
                            objWeb.AllowUnsafeUpdates = false;
                        }
                    }
                };
                SPSecurity.RunWithElevatedPrivileges(objCType);
            }
            catch (Exception err)
            {
                Logger.Error("Error occured: ", err);
                // Failures here are reported with the same localized message key as the query list
                // setup.
                throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName,
                                            () => Resources.Talberen_Common.RoleDefinition_IDM_ErrorCreatingQueryMetadataList) +
                                            Environment.NewLine + err.Message);
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Method to check if a role definition exists
        /// </summary>
        /// <param name="pobjSPWeb">SPWEB</param>
        /// <param name="strRoleName">ROLE NAME</param>
        /// <returns>true or false</returns>
        public static bool SPRoleDefinitionExists(SPWeb pobjSPWeb, string strRoleName)
        {
            Logger.Debug("Parameters: pobjSPWeb: " + pobjSPWeb.Url + "strRoleName: " + strRoleName);

            bool blnReturnValue = false;
            // A null or empty name, or a null web, gives false without touching the web.
            if (String.IsNullOrEmpty(strRoleName) || pobjSPWeb == null)
            {
                blnReturnValue = false;
            }
            else
            {
                XmlDocument xmlDoc = new XmlDocument();
                // The web's role definitions are read as XML and searched for a Role element whose
                // Name attribute equals the name exactly, including case.
                xmlDoc.LoadXml(pobjSPWeb.RoleDefinitions.Xml);
                XmlNode xmlNode = xmlDoc.SelectSingleNode("//Role[@Name='" + strRoleName + "']");
                if (xmlNode == null)
                {
                    blnReturnValue = false;
                }
                else
                {
                    blnReturnValue = true;
                }
            }
            Logger.Debug("Exiting...");
            return blnReturnValue;
        }

        /// <summary>
        /// Call this method to check whether user is system post designer.
        /// </summary>
        /// <param name="pstrSiteUrl">SITE URL</param>
        /// <param name="pstrUserName">USER NAME</param>
        /// <returns>
        /// true or false
        /// </returns>
        public static bool CheckSystemPostDesignerRole(string pstrSiteUrl, string pstrUserName)
        {
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + "pstrUserName: " + pstrUserName);

            ArrayList alstSPDTransaction = new ArrayList();
            // Follows the same widening search as CheckRole but tests the TRANSACTION Developer
            // Metadata list instead of a role, returning at the first principal found there; an
            // unresolvable user returns false at once.
            SPUser objSPUser = SPCommonFunctions.EnsureUser(pstrUserName, pstrSiteUrl);
            if (objSPUser != null)
            {
                if (ExistsInList(objSPUser, pstrSiteUrl))
                {
                    return true;
                }
            }
            else
            {
                return false;
            }

            // The decoded login is split at its first backslash as in CheckRole; CORP\dev1 gives
            // domain "CORP".
            string strDomainUserName = objSPUser.LoginName;
            strDomainUserName = SPCommonFunctions.DecodeAccountName(strDomainUserName, pstrSiteUrl);

            int slashIndex = strDomainUserName.IndexOf("\\");
            string strUser = strDomainUserName.Substring(slashIndex + 1);
            string strDomainName = strDomainUserName.Substring(0, slashIndex);
            string strComputerName = System.Environment.MachineName.ToString();

            SitePrefrences objSitePrefrences = new SitePrefrences();
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            int intSiteID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
            bool blnDomainGroupPreference = objSitePrefrences.GetDomainGroupPreference(intSiteID);

            // AD groups are searched only when the site's domain group preference is on, each
            // qualified with the user's domain and ensured before the list lookup.
            if (blnDomainGroupPreference)
            {
                pstrUserName = SPCommonFunctions.DecodeAccountName(pstrUserName, pstrSiteUrl);
                //GET DOMAIN GROUP OF THE USER
                ArrayList alDomainUserGroup = GetDomainGroupsOfUser(pstrUserName);
                string strDomainUser = string.Empty;
                for (int myCount = 0; myCount < alDomainUserGroup.Count; myCount++)
                {
                    strDomainUser = strDomainName + "\\" + alDomainUserGroup[myCount].ToString();
                    SPUser objSPUserDomain = SPCommonFunctions.EnsureUser(strDomainUser, pstrSiteUrl);
                    if (objSPUserDomain != null)
                    {
                        if (ExistsInList(objSPUserDomain, pstrSiteUrl))
                        {
                            return true;
                        }
                    }
                }
            }

            //GET GROUP OF THE USER
            ArrayList alCompUserGroup = Win32API.GetCompGroupOfUsers(objSPUser);
            string strCompUser = string.Empty;
            for (int myCount = 0; myCount < alCompUserGroup.Count; myCount++)
            {
                strCompUser = System.Environment.MachineName + "\\" + alCompUserGroup[myCount].ToString();
                SPUser objSPUserComp = SPCommonFunctions.EnsureUser(strCompUser, pstrSiteUrl);
                if (objSPUserComp != null)
                {
                    if (ExistsInList(objSPUserComp, pstrSiteUrl))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Call this method to check whether list item contains the logon name.
        /// </summary>
        /// <param name="objSPUser">object of user</param>
        /// <param name="pstrSiteUrl">site url</param>
        private static bool ExistsInList(SPUser objSPUser, string pstrSiteUrl)
        {
            bool blnRetValue = false;
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite objSite = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb objWeb = objSite.OpenWeb())
                    {
                        // The user's login is looked up first; if absent, every SharePoint group
                        // the user belongs to is looked up by name. The group loop does not stop
                        // at a match, but further matches leave the result true.
                        SPList objList = objWeb.Lists["TRANSACTION Developer Metadata"];
                        string strDomainUserName = objSPUser.LoginName;
                        if (QueryList(strDomainUserName, objList, pstrSiteUrl))
                        {
                            blnRetValue = true;
                        }
                        else
                        {
                            foreach (SPGroup objGroup in objSPUser.Groups)
                            {
                                if (QueryList(objGroup.Name, objList, pstrSiteUrl))
                                {
                                    blnRetValue = true;
                                }
                            }
                        }
                    }
                }
            });
            return blnRetValue;
        }

        /// <summary>
        /// Call this method to check whether the list holds the name as system post designer.
        /// </summary>
        /// <param name="strUserName">user or group name</param>
        /// <param name="objSPList">list to query</param>
        /// <param name="pstrSiteURL">site url</param>
        /// <returns>true or false</returns>
        private static bool QueryList(string strUserName, SPList objSPList, string pstrSiteURL)
        {
            string[] strFieldNames = new string[] { "User Name", "Is System Post Designer" };
            // "1" is the CAML form of a true Boolean, so an item matches only when its name equals
            // strUserName and its designer flag is set.
            string[] strFieldValues = new string[] { strUserName, "1" };
            return GetListItemByField(pstrSiteURL, objSPList, strFieldNames, strFieldValues);
        }

        /// <summary>
        /// Call this method to check whether an item matches all the given field values.
        /// </summary>
        /// <param name="pstrSiteURL">site url</param>
        /// <param name="objSPList">list to query</param>
        /// <param name="fieldNames">field names</param>
        /// <param name="fieldValues">field values</param>
        /// <returns>true or false</returns>
        private static bool GetListItemByField(string pstrSiteURL, SPList objSPList, string[] fieldNames, string[] fieldValues)
        {
            string strWhere = string.Empty;
            // Names and values are paired by index, so unequal lengths are rejected with a
            // localized exception before any query is built.
            if (fieldNames.Length != fieldValues.Length)
            {
                throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName,
                                            () => Resources.Talberen_Common.RoleDefinition_IDM_ValueMustMatchFields));
            }

            // Clauses are folded into nested And elements, each with two children: fields A and B
            // give <And>A B</And>, and a third field C gives <And><And>A B</And>C</And>.
            for (int intCount = 0; intCount < fieldNames.Length; intCount++)
            {
                string strClause = GetCAMLClause(objSPList, fieldNames[intCount], fieldValues[intCount]);
                if (strWhere.Length > 0)
                {
                    strWhere = "<And>" + strWhere + strClause + "</And>";
                }
                else
                {
                    strWhere = strClause;
                }
            }

            SPQuery objQuery = new SPQuery();
            objQuery.Query = "<Where>" + strWhere + "</Where>";
            SPListItemCollection colLstItem = objSPList.GetItems(objQuery);
            // Only existence matters; the matching items themselves are discarded.
            if (colLstItem.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Call this method to build the CAML equality clause for a field.
        /// </summary>
        /// <param name="objSPList">list holding the field</param>
        /// <param name="fieldName">field name</param>
        /// <param name="fieldValue">field value</param>
        /// <returns>CAML clause</returns>
        private static string GetCAMLClause(SPList objSPList, string fieldName, string fieldValue)
        {
            // GetField finds the field by display or internal name; its type string, such as Text
            // or Boolean, becomes the CAML Value Type.
            string strFieldType = objSPList.Fields.GetField(fieldName).TypeAsString;
            if (strFieldType == "DateTime")
            {
                // DateTime values are parsed with the current culture and rewritten in the pattern
                // yyyy-MM-ddTHH:mm:ssZ before escaping.
                fieldValue = DateTime.Parse(fieldValue).ToString("yyyy-MM-ddTHH:mm:ssZ");
            }
            // The clause references the field's internal name, since CAML FieldRef needs it, and
            // the value is XML-escaped.
            return "<Eq><FieldRef Name=\"" + objSPList.Fields.GetField(fieldName).InternalName + "\" /><Value Type=\"" + strFieldType + "\">" +
                SecurityElement.Escape(fieldValue) + "</Value></Eq>";
        }

        /// <summary>
        /// Call this method to Get Query Developer proficiency level and the role
        /// </summary>
        /// <param name="pstrSiteUrl">site url</param>
        /// <param name="pobjSPUser">user to check</param>
        private static void GetQsDeveloperMetaData(string pstrSiteUrl, SPUser pobjSPUser, ref ArrayList alstProfLvlID,
            ref bool pblnDDA, ref bool pblnIsSystemPostDesignerQuery)
        {
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + "pobjSPUser: " + pobjSPUser.Name +
                    "alstProfLvlID: pblnDDA: " + pblnDDA.ToString());

            bool blnRoleExists = false;
            
            //get dev proficiency level
            string strRoleDefinition = SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteUrl,
                () => Resources.Talberen_Common.RoleDefinationName_QueryDevelopers);

            // C# does not let an anonymous method capture ref parameters, so their values are
            // copied to locals, the elevated delegate works on the locals, and the results are
            // copied back after it returns.
            ArrayList alstTempProfLvlID = alstProfLvlID;
            bool blnTempDDA = pblnDDA;
            bool blnTempSPDQuery = pblnIsSystemPostDesignerQuery;
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite objSite = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb objWeb = objSite.OpenWeb())
                    {
                        try
                        {
                            SPRoleDefinition objRole = objWeb.RoleDefinitions[strRoleDefinition];
                            SPRoleAssignment objRoleAssignment = objWeb.RoleAssignments.GetAssignmentByPrincipal(pobjSPUser);
                            // A direct assignment of the query developer role on the user adds one
                            // level entry; a missing assignment is logged and skipped so the group
                            // checks still run.
                            blnRoleExists = objRoleAssignment.RoleDefinitionBindings.Contains(objRole);
                            if(blnRoleExists)
                            {
                                // The user is looked up in the metadata list by login name, and
                                // groups below by group name, the same keys the list stores.
                                GetDevProfLevelAndDDARole(pstrSiteUrl, pobjSPUser.LoginName, ref alstTempProfLvlID, ref blnTempDDA, ref blnTempSPDQuery);
                            }
                        }
                        catch (ArgumentException err)
                        {
                            Logger.Debug("Error occured: " + err.Message);
                            //the rolse may not be existing or the user/group may not be existing or any other.
                        }

                        // Every SharePoint group of the user is checked, not just the first match,
                        // because each role-holding group can add its own level entry and flags.
                        foreach (SPGroup objGroup in pobjSPUser.Groups)
                        {
                            try
                            {
                                SPRoleDefinition objRole = objWeb.RoleDefinitions[strRoleDefinition];
                                SPRoleAssignment objRoleAssignment = objWeb.RoleAssignments.GetAssignmentByPrincipal(objGroup);
                                blnRoleExists = objRoleAssignment.RoleDefinitionBindings.Contains(objRole);
                                if (blnRoleExists)
                                {
                                    GetDevProfLevelAndDDARole(pstrSiteUrl, objGroup.Name, ref alstTempProfLvlID, 
                                        ref blnTempDDA, ref blnTempSPDQuery);
                                }
                            }
                            catch (ArgumentException err)
                            {
                                Logger.Debug("Error occured: " + err.Message);
                                //the rolse may not be existing or the user/group may not be existing or any other.
                            }
                        }
                    }
                }
            });
            alstProfLvlID = alstTempProfLvlID;
            pblnDDA = blnTempDDA;
            pblnIsSystemPostDesignerQuery = blnTempSPDQuery;
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Call this method to check and get dev prof level and DDA role
        /// </summary>
        /// <param name="pstrSiteUrl">site url</param>
        /// <param name="pstrUserName">user name</param>
        /// <param name="palstDevProfLevel">out array list</param>
        /// <param name="pblnIsDDA">out bool value for is DDA role</param>
        private static void GetDevProfLevelAndDDARole(string pstrSiteUrl, string pstrUserName,
            ref ArrayList palstDevProfLevel, ref bool pblnIsDDA, ref bool pblnIsSPDQuery)
        {
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + "pstrUserName: " + pstrUserName +
                "palstDevProfLevel: pblnIsDDA: " + pblnIsDDA.ToString());

            // Opens the site with the current identity; both callers run it inside their elevated
            // delegate.
            using (SPSite objSite = new SPSite(pstrSiteUrl))
            {
                using (SPWeb objWeb = objSite.OpenWeb())
                {
                    SPQuery objQuery = null;
                    SPList objList = objWeb.Lists["QUERY Developer Metadata"];

                    objQuery = new SPQuery();

                    objQuery.Query = "<Where><Eq><FieldRef Name='User_x0020_Name'/><Value Type='Text'>" + 
                        SecurityElement.Escape(pstrUserName) + "</Value></Eq></Where>";
                    
                    SPListItemCollection colLstItem = objList.GetItems(objQuery);

                    // Exactly one level entry is added per call, the stored level or Basic, so
                    // every role-holding principal counts once per visit.
                    if (colLstItem.Count > 0)
                    {
                        //dev prof level
                        palstDevProfLevel.Add(colLstItem[0]["Developer Proficiency Level"].ToString());

                        //is DDA
                        pblnIsDDA = (pblnIsDDA) ? true : Convert.ToBoolean(colLstItem[0]["Is DDA"].ToString());

                        //is Sys Post
                        pblnIsSPDQuery = (pblnIsSPDQuery) ? true : Convert.ToBoolean(colLstItem[0]["Is System Post Designer"].ToString());
                    }
                    else
                    {
                        //set default value.
                        palstDevProfLevel.Add(EnuDevProfLevel.Basic.ToString());
                        // With no metadata item, the flags keep whatever earlier principals set.
                        pblnIsDDA = (pblnIsDDA) ? true : false;
                        pblnIsSPDQuery = (pblnIsSPDQuery) ? true : false;
                    }
                }
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Call this method to check whether user has particular role
        /// </summary>
        /// <param name="pstrSiteUrl">SITE URL</param>
        /// <param name="pobjSPUser">SPUSER</param>
        /// <param name="pstrRoleDefinition">ROLE DEFINITION</param>
        /// <returns>true or false value</returns>
        private static bool CheckUserForRole(string pstrSiteUrl, SPUser pobjSPUser, string pstrRoleDefinition)
        {
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + "pobjSPUser: " + pobjSPUser.Name +
                "pstrRoleDefinition: " + pstrRoleDefinition);

            bool blnRoleExists = false;
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite objSite = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb objWeb = objSite.OpenWeb())
                    {
                        // The role is looked up outside the try blocks, so anything it raises is
                        // not caught by the ArgumentException handlers below and reaches the
                        // caller.
                        SPRoleDefinition objRole = objWeb.RoleDefinitions[pstrRoleDefinition];
                        try
                        {
                            // A direct assignment on the user is checked first; a principal
                            // without any assignment here is logged and treated as not holding the
                            // role.
                            SPRoleAssignment objRoleAssignment = objWeb.RoleAssignments.GetAssignmentByPrincipal(pobjSPUser);
                            blnRoleExists = objRoleAssignment.RoleDefinitionBindings.Contains(objRole);
                        }
                        catch (ArgumentException err)
                        {
                            Logger.Debug("Error occured: " + err.Message);
                            //the rolse may not be existing or the user/group may not be existing or any other.
                        }

                        if (!blnRoleExists)
                        {
                            // Groups are tried only when the direct check failed, and the loop
                            // stops at the first group holding the role; a group that fails is
                            // skipped.
                            foreach (SPGroup objGroup in pobjSPUser.Groups)
                            {
                                try
                                {
                                    SPRoleAssignment objRoleAssignment = objWeb.RoleAssignments.GetAssignmentByPrincipal(objGroup);
                                    if (objRoleAssignment.RoleDefinitionBindings.Contains(objRole))
                                    {
                                        blnRoleExists = true;
                                        break;
                                    }
                                }
                                catch (ArgumentException err)
                                {
                                    Logger.Debug("Error occured: " + err.Message);
                                    //the rolse may not be existing or the user/group may not be existing or any other.
                                }
                            }
                        }
                    }
                }
            });

            Logger.Debug("Return Value: " + blnRoleExists.ToString());
            return blnRoleExists;
        }

        /// <summary>
        /// Call this method to Get Domain Groups Of a User.
        /// </summary>
        /// <param name="strDomainUserName"> Domain User Name</param>
        private static ArrayList GetDomainGroupsOfUser(string strDomainUserName)
        {
            Logger.Debug("strDomainUserName: " + strDomainUserName);

            ArrayList objArrayListGroup = new ArrayList();
            try
            {
                LDAPConnections objLDAPConnection = new LDAPConnections();
                // Only the first row of the LDAP connection table is used, for server, domain,
                // target OU and the bind account; with no row the indexer throws and the catch
                // below returns an empty list.
                System.Data.DataTable dtLDAP = objLDAPConnection.GetLDAPConnection();
                string pdtServerName = dtLDAP.Rows[0]["SERVERNAME"].ToString();
                string pdtDomainName = dtLDAP.Rows[0]["DOMAINNAME"].ToString();
                string pdtTargetOU = dtLDAP.Rows[0]["TARGETOU"].ToString();
                string pdtUsername = dtLDAP.Rows[0]["USERNAME"].ToString();
                string pdtPassword = dtLDAP.Rows[0]["PASSWORD"].ToString();

                // Names not prefixed by the configured domain and a backslash, compared ignoring
                // case, return an empty list without any directory search.
                if (strDomainUserName.StartsWith(pdtDomainName + "\\", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The account is the text after the last backslash, escaped for use in an LDAP
                    // filter, giving a filter such as (sAMAccountName=dev1).
                    int iFirstIndex = strDomainUserName.LastIndexOf("\\");
                    string strUserName = EscapeLdapFilterValue(strDomainUserName.Substring(iFirstIndex + 1));
                    string filterAttribut = string.Format("(sAMAccountName=" + strUserName + ")");

                    DirectoryEntry objDirectoryEntry = new DirectoryEntry("LDAP://" + pdtServerName + "/DC=" + pdtDomainName + "," + pdtTargetOU,
                                                                            pdtUsername, pdtPassword,
                                                                            AuthenticationTypes.Secure);

                    DirectorySearcher objDirectorySearcher = new DirectorySearcher(objDirectoryEntry);
                    objDirectorySearcher.Filter = filterAttribut;
                    objDirectorySearcher.SearchScope = SearchScope.Subtree;
                    // Only the first entry found in the subtree is used; no match returns an empty
                    // list.
                    SearchResult objSearchResult = objDirectorySearcher.FindOne();

                    if (objSearchResult != null)
                    {
                        DirectoryEntry objDirectoryEntry1 = objSearchResult.GetDirectoryEntry();

                        foreach (object objChild in objDirectoryEntry1.Properties["memberof"])
                        {
                            // Each memberOf value is a distinguished name;
                            // CN=Readers,OU=Groups,DC=CORP splits at commas to "CN=Readers", which
                            // yields the group name "Readers".
                            string[] stringArrayGroup = objChild.ToString().Split(",".ToCharArray());
                            objArrayListGroup.Add(stringArrayGroup[0].Replace("CN=", string.Empty) + string.Empty);
                        }
                    }
                }
                return objArrayListGroup;
            }
            catch (Exception err)
            {
                // Any failure, including bad configuration or a directory error, is logged at
                // debug level and the groups collected so far are returned, so callers skip the
                // domain stage instead of failing.
                Logger.Debug("Error occured: " + err.Message);
                return objArrayListGroup;
            }
        }

        /// <summary>
        /// Call this method to escape the special characters of a value used in an LDAP filter.
        /// </summary>
        /// <param name="pstrValue">value</param>
        /// <returns>escaped value</returns>
        private static string EscapeLdapFilterValue(string pstrValue)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(pstrValue))
            {
                return pstrValue;
            }

            StringBuilder sbValue = new StringBuilder();
            foreach (char chrValue in pstrValue)
            {
                // Characters with meaning in an LDAP filter become a backslash plus two hex
                // digits; each input character is handled once, so an inserted backslash is never
                // escaped again. "a*b(c)" becomes "a\2ab\28c\29".
                switch (chrValue)
                {
                    case '\\': sbValue.Append("\\5c"); break;
                    case '*': sbValue.Append("\\2a"); break;
                    case '(': sbValue.Append("\\28"); break;
                    case ')': sbValue.Append("\\29"); break;
                    case '\0': sbValue.Append("\\00"); break;
                    default: sbValue.Append(chrValue); break;
                }
            }
            return sbValue.ToString();
        }

        /// <summary>
        /// Call this method to get all the roles table.
        /// </summary>
        /// <returns>data table of all roles</returns>
        private static DataTable GetAllRolesTable(string pstrSiteURL)
        {
            Logger.Debug("Entering...");

            // ROLEID is an integer key, NAME a fixed English label, and DISPLAYNAME the
            // site-specific role definition name that CheckRole needs.
            DataTable dtAllRoles = new DataTable();
            DataColumn column = new DataColumn("ROLEID");
            column.DataType = System.Type.GetType("System.Int32");
            dtAllRoles.Columns.Add(column);
            column = new DataColumn("NAME");
            column.DataType = System.Type.GetType("System.String");
            dtAllRoles.Columns.Add(column);
            column = new DataColumn("DISPLAYNAME");
            column.DataType = System.Type.GetType("System.String");
            dtAllRoles.Columns.Add(column);

            DataRow dr = dtAllRoles.NewRow();
            // Rows are added in a fixed order that GetAllRolesForUser depends on by index;
            // changing the order or inserting a row shifts which role each index reports.
            dr[0] = 1;
            dr[1] = "TRANSACTION Developer";
            dr[2] = SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteURL, () => Resources.Talberen_Common.RoleDefinationName_Developers);
            dtAllRoles.Rows.Add(dr);
            dr = dtAllRoles.NewRow();
            dr[0] = 2;
            dr[1] = "TRANSACTION Reviewer";
            dr[2] = SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteURL, () => Resources.Talberen_Common.RoleDefinationName_Reviewers);
            dtAllRoles.Rows.Add(dr);
            dr = dtAllRoles.NewRow();
            dr[0] = 3;
            dr[1] = "TRANSACTION Runner";
            dr[2] = SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteURL, () => Resources.Talberen_Common.RoleDefinationName_Runners);
            dtAllRoles.Rows.Add(dr);

            dr = dtAllRoles.NewRow();
            dr[0] = 4;
            dr[1] = "Data Reviewer";
            dr[2] = SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteURL, () => Resources.Talberen_Common.RoleDefinationName_DataReviewers);
            dtAllRoles.Rows.Add(dr);

            dr = dtAllRoles.NewRow();
            dr[0] = 5;
            dr[1] = "CENTRAL License Administrator";
            dr[2] = SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteURL, () => Resources.Talberen_Common.RoleDefinationName_RALNEDORLicenseAdministrators);
            dtAllRoles.Rows.Add(dr);
            dr = dtAllRoles.NewRow();
            dr[0] = 6;
            dr[1] = "CENTRAL Site Administrator";
            dr[2] = SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteURL, () => Resources.Talberen_Common.RoleDefinationName_RALNEDORSiteAdministrators);
            dtAllRoles.Rows.Add(dr);
            dr = dtAllRoles.NewRow();
            dr[0] = 7;
            dr[1] = "QUERY Developer";
            dr[2] = SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteURL, () => Resources.Talberen_Common.RoleDefinationName_QueryDevelopers);
            dtAllRoles.Rows.Add(dr);
            dr = dtAllRoles.NewRow();
            dr[0] = 8;
            dr[1] = "QUERY Reviewer";
            dr[2] = SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteURL, () => Resources.Talberen_Common.RoleDefinationName_QueryReviewers);
            dtAllRoles.Rows.Add(dr);
            dr = dtAllRoles.NewRow();
            dr[0] = 9;
            dr[1] = "QUERY Runner";
            dr[2] = SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteURL, () => Resources.Talberen_Common.RoleDefinationName_QueryRunners);
            dtAllRoles.Rows.Add(dr);
            dr = dtAllRoles.NewRow();
            dr[0] = 10;
            dr[1] = "CENTRAL Reports Viewer";
            dr[2] = SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteURL, () => Resources.Talberen_Common.RoleDefinationName_RALNEDORReportsViewers);
            dtAllRoles.Rows.Add(dr);
            dr = dtAllRoles.NewRow();
            dr[0] = 11;
            dr[1] = "System Web Service Developer";
            dr[2] = SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteURL, () => Resources.Talberen_Common.RoleDefinationName_SystemWebServiceDeveloper);
            dtAllRoles.Rows.Add(dr);
            dr = dtAllRoles.NewRow();
            // The last row jumps to ROLEID 13; there is no ROLEID 12, so this row sits at index
            // 11.
            dr[0] = 13;
            dr[1] = "TRANSACTION Access Developers";
            dr[2] = SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteURL, () => Resources.Talberen_Common.RoleDefinationName_AccessDevelopers);
            dtAllRoles.Rows.Add(dr);
            Logger.Debug("Exiting...");
            return dtAllRoles;
        }

        /// <summary>
        /// Call this method to create admin role definitions.
        /// </summary>
        /// <param name="pobjSPWeb"> SPWeb object in which we want to create role definitions.</param>
        private static void CreateAdminRoleDefinitions(SPWeb pobjSPWeb)
        {
            Logger.Debug("Parameters: pobjSPWeb: " + pobjSPWeb.Url);

            // Every new admin role copies the base permissions of the built-in Contributor role.
            SPRoleDefinition objSPRoleDefinitionParent = pobjSPWeb.RoleDefinitions.GetByType(SPRoleType.Contributor);
            SPRoleDefinition objSPRoleDefinitionChild = new SPRoleDefinition();

            // Admin role names and descriptions are localized against the site collection's root
            // web, while the transaction and query helpers localize against the web they are
            // given.
            string strRoleDisplayName = SPResources.GetLocalizedString(pobjSPWeb.Site.RootWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                                    () => Resources.Talberen_Common.RoleDefinationName_RALNEDORLicenseAdministrators);
            // A role is added only when no definition with this exact localized name exists, so
            // repeated runs do not duplicate it.
            if (!SPRoleDefinitionExists(pobjSPWeb, strRoleDisplayName))
            {
                objSPRoleDefinitionChild.Name = strRoleDisplayName;
                objSPRoleDefinitionChild.Description = SPResources.GetLocalizedString(pobjSPWeb.Site.RootWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                     () => Resources.Talberen_Common.RoleDefinationName_DescriptionralneDorLicenseAdministrators);
                objSPRoleDefinitionChild.BasePermissions = objSPRoleDefinitionParent.BasePermissions;
                pobjSPWeb.RoleDefinitions.Add(objSPRoleDefinitionChild);
            }

            strRoleDisplayName = SPResources.GetLocalizedString(pobjSPWeb.Site.RootWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                                    () => Resources.Talberen_Common.RoleDefinationName_RALNEDORSiteAdministrators);
            if (!SPRoleDefinitionExists(pobjSPWeb, strRoleDisplayName))
            {
                // Each further role gets a new SPRoleDefinition object instead of reusing the one
                // already added.
                objSPRoleDefinitionChild = new SPRoleDefinition();
                objSPRoleDefinitionChild.Name = strRoleDisplayName;
                objSPRoleDefinitionChild.Description = SPResources.GetLocalizedString(pobjSPWeb.Site.RootWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                    () => Resources.Talberen_Common.RoleDefinationName_DescriptionralneDorSiteAdministrators);
                objSPRoleDefinitionChild.BasePermissions = objSPRoleDefinitionParent.BasePermissions;
                pobjSPWeb.RoleDefinitions.Add(objSPRoleDefinitionChild);
            }

            strRoleDisplayName = SPResources.GetLocalizedString(pobjSPWeb.Site.RootWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                                    () => Resources.Talberen_Common.RoleDefinationName_RALNEDORReportsViewers);
            if (!SPRoleDefinitionExists(pobjSPWeb, strRoleDisplayName))
            {
                objSPRoleDefinitionChild = new SPRoleDefinition();
                objSPRoleDefinitionChild.Name = strRoleDisplayName;
                objSPRoleDefinitionChild.Description = SPResources.GetLocalizedString(pobjSPWeb.Site.RootWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                () => Resources.Talberen_Common.RoleDefinationName_DescriptionralneDorReportsViewers);
                objSPRoleDefinitionChild.BasePermissions = objSPRoleDefinitionParent.BasePermissions;
                pobjSPWeb.RoleDefinitions.Add(objSPRoleDefinitionChild);
            }

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Call this method to create Transaction Shuttle role definitions.
        /// </summary>
        /// <param name="pobjSPWeb">SPWeb object in which we want to create role definitions.</param>
        private static void CreateTxShuttleRoleDefinitions(SPWeb pobjSPWeb)
        {
            Logger.Debug("Parameters: pobjSPWeb: " + pobjSPWeb.Url);

            // Six transaction roles are created here, all with Contributor permissions; together
            // with the three query and three admin roles they match the twelve catalog rows in
            // GetAllRolesTable.
            SPRoleDefinition objSPRoleDefinitionParent = pobjSPWeb.RoleDefinitions.GetByType(SPRoleType.Contributor);
            SPRoleDefinition objSPRoleDefinitionChild = new SPRoleDefinition();

            string strRoleDisplayName = SPResources.GetLocalizedString(pobjSPWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                                            () => Resources.Talberen_Common.RoleDefinationName_Developers);
            // Each role is added only if its localized name is not already defined on the web.
            if (!SPRoleDefinitionExists(pobjSPWeb, strRoleDisplayName))
            {
                objSPRoleDefinitionChild.Name = strRoleDisplayName;
                objSPRoleDefinitionChild.Description = SPResources.GetLocalizedString(pobjSPWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                    () => Resources.Talberen_Common.RoleDefinationName_DescriptionDevelopers);
                objSPRoleDefinitionChild.BasePermissions = objSPRoleDefinitionParent.BasePermissions;
                pobjSPWeb.RoleDefinitions.Add(objSPRoleDefinitionChild);
            }

            strRoleDisplayName = SPResources.GetLocalizedString(pobjSPWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                                            () => Resources.Talberen_Common.RoleDefinationName_Reviewers);
            if (!SPRoleDefinitionExists(pobjSPWeb, strRoleDisplayName))
            {
                objSPRoleDefinitionChild = new SPRoleDefinition();
                objSPRoleDefinitionChild.Name = strRoleDisplayName;
                objSPRoleDefinitionChild.Description = SPResources.GetLocalizedString(pobjSPWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                    () => Resources.Talberen_Common.RoleDefinationName_DescriptionReviewers);
                objSPRoleDefinitionChild.BasePermissions = objSPRoleDefinitionParent.BasePermissions;
                pobjSPWeb.RoleDefinitions.Add(objSPRoleDefinitionChild);
            }

            strRoleDisplayName = SPResources.GetLocalizedString(pobjSPWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                                            () => Resources.Talberen_Common.RoleDefinationName_DataReviewers);
            if (!SPRoleDefinitionExists(pobjSPWeb, strRoleDisplayName))
            {
                objSPRoleDefinitionChild = new SPRoleDefinition();
                objSPRoleDefinitionChild.Name = strRoleDisplayName;
                objSPRoleDefinitionChild.Description = SPResources.GetLocalizedString(pobjSPWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                    () => Resources.Talberen_Common.RoleDefinationName_DescriptionDataReviewers);
                objSPRoleDefinitionChild.BasePermissions = objSPRoleDefinitionParent.BasePermissions;
                pobjSPWeb.RoleDefinitions.Add(objSPRoleDefinitionChild);
            }

            strRoleDisplayName = SPResources.GetLocalizedString(pobjSPWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                                            () => Resources.Talberen_Common.RoleDefinationName_Runners);
            if (!SPRoleDefinitionExists(pobjSPWeb, strRoleDisplayName))
            {
                objSPRoleDefinitionChild = new SPRoleDefinition();
                objSPRoleDefinitionChild.Name = strRoleDisplayName;
                objSPRoleDefinitionChild.Description = SPResources.GetLocalizedString(pobjSPWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                    () => Resources.Talberen_Common.RoleDefinationName_DescriptionRunners);
                objSPRoleDefinitionChild.BasePermissions = objSPRoleDefinitionParent.BasePermissions;
                pobjSPWeb.RoleDefinitions.Add(objSPRoleDefinitionChild);
            }

            strRoleDisplayName = SPResources.GetLocalizedString(pobjSPWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                                            () => Resources.Talberen_Common.RoleDefinationName_SystemWebServiceDeveloper);
            if (!SPRoleDefinitionExists(pobjSPWeb, strRoleDisplayName))
            {
                objSPRoleDefinitionChild = new SPRoleDefinition();
                objSPRoleDefinitionChild.Name = strRoleDisplayName;
                objSPRoleDefinitionChild.Description = SPResources.GetLocalizedString(pobjSPWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                    () => Resources.Talberen_Common.RoleDefinationName_DescriptionSystemWebServiceDeveloper);
                objSPRoleDefinitionChild.BasePermissions = objSPRoleDefinitionParent.BasePermissions;
                pobjSPWeb.RoleDefinitions.Add(objSPRoleDefinitionChild);
            }

            strRoleDisplayName = SPResources.GetLocalizedString(pobjSPWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                                            () => Resources.Talberen_Common.RoleDefinationName_AccessDevelopers);
            if (!SPRoleDefinitionExists(pobjSPWeb, strRoleDisplayName))
            {
                objSPRoleDefinitionChild = new SPRoleDefinition();
                objSPRoleDefinitionChild.Name = strRoleDisplayName;
                objSPRoleDefinitionChild.Description = SPResources.GetLocalizedString(pobjSPWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                    () => Resources.Talberen_Common.RoleDefinationName_DescriptionAccessDevelopers);
                objSPRoleDefinitionChild.BasePermissions = objSPRoleDefinitionParent.BasePermissions;
                pobjSPWeb.RoleDefinitions.Add(objSPRoleDefinitionChild);
            }

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Method to create query role definitions
        /// </summary>
        /// <param name="pobjSPWeb">SPWeb object in which we want to create role definitions.</param>
        private static void CreateQueryShuttleRoleDefinitions(SPWeb pobjSPWeb)
        {
            Logger.Debug("Parameters: pobjSPWeb: " + pobjSPWeb.Url);

            // Three query roles are created, again with Contributor base permissions and only when
            // their localized names are absent.
            SPRoleDefinition objSPRoleDefinitionParent = pobjSPWeb.RoleDefinitions.GetByType(SPRoleType.Contributor);
            SPRoleDefinition objSPRoleDefinitionChild = new SPRoleDefinition();

            string strRoleDisplayName = SPResources.GetLocalizedString(pobjSPWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                                            () => Resources.Talberen_Common.RoleDefinationName_QueryDevelopers);
            if (!SPRoleDefinitionExists(pobjSPWeb, strRoleDisplayName))
            {
                objSPRoleDefinitionChild.Name = strRoleDisplayName;
                objSPRoleDefinitionChild.Description = SPResources.GetLocalizedString(pobjSPWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                    () => Resources.Talberen_Common.RoleDefinationName_DescqueryDevelopers);
                objSPRoleDefinitionChild.BasePermissions = objSPRoleDefinitionParent.BasePermissions;
                pobjSPWeb.RoleDefinitions.Add(objSPRoleDefinitionChild);
            }

            strRoleDisplayName = SPResources.GetLocalizedString(pobjSPWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                                            () => Resources.Talberen_Common.RoleDefinationName_QueryReviewers);
            if (!SPRoleDefinitionExists(pobjSPWeb, strRoleDisplayName))
            {
                // A fresh definition object is created for each role after the first.
                objSPRoleDefinitionChild = new SPRoleDefinition();
                objSPRoleDefinitionChild.Name = strRoleDisplayName;
                objSPRoleDefinitionChild.Description = SPResources.GetLocalizedString(pobjSPWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                    () => Resources.Talberen_Common.RoleDefinationName_DescriptionqueryReviewers);
                objSPRoleDefinitionChild.BasePermissions = objSPRoleDefinitionParent.BasePermissions;
                pobjSPWeb.RoleDefinitions.Add(objSPRoleDefinitionChild);
            }

            strRoleDisplayName = SPResources.GetLocalizedString(pobjSPWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                                            () => Resources.Talberen_Common.RoleDefinationName_QueryRunners);
            if (!SPRoleDefinitionExists(pobjSPWeb, strRoleDisplayName))
            {
                objSPRoleDefinitionChild = new SPRoleDefinition();
                objSPRoleDefinitionChild.Name = strRoleDisplayName;
                objSPRoleDefinitionChild.Description = SPResources.GetLocalizedString(pobjSPWeb, Resources.Talberen_Common.ResourceManager.BaseName,
                    () => Resources.Talberen_Common.RoleDefinationName_DescriptionqueryRunners);
                objSPRoleDefinitionChild.BasePermissions = objSPRoleDefinitionParent.BasePermissions;
                pobjSPWeb.RoleDefinitions.Add(objSPRoleDefinitionChild);
            }

            Logger.Debug("Exiting...");
        }
    }
}
