/*
 * Keeps a SharePoint group for each role definition listed in CstrGroups. CreateSPGroups adds any
 * missing group with a localized name and description, then binds the role definition of the same
 * name to that group on the web. AddGroupsToQuickLaunch stores the IDs of those groups as the
 * web's associated groups. Both methods get names through GetGroupName and open their own site and
 * web under elevated privileges. AddGroupsToQuickLaunch lists only groups that pass
 * CheckGroupName, so calling it before CreateSPGroups can leave groups out.
 */
using System.Linq;
using Microsoft.SharePoint;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// One SharePoint group per CENTRAL role definition, named like the role and granted it, so
    /// users get a role by joining its group.
    /// </summary>
    public static class RALNEDORSPGroups
    {
        /// <summary>Resource names of each role definition and of its group's description.</summary>
        private static readonly string[,] CstrGroups =
        {
            { "RoleDefinationName_Developers", "RalnedorSpGroups_IDC_TxDevDescription" },
            { "RoleDefinationName_Reviewers", "RalnedorSpGroups_IDC_TxReviewerDescription" },
            { "RoleDefinationName_DataReviewers", "RalnedorSpGroups_IDC_TxDataReviewerDescription" },
            { "RoleDefinationName_Runners", "RalnedorSpGroups_IDC_TxRunnerDescription" },
            { "RoleDefinationName_SystemWebServiceDeveloper", "RalnedorSpGroups_IDC_SystemWebServiceDescription" },
            { "RoleDefinationName_AccessDevelopers", "RalnedorSpGroups_IDC_TxAccessDevDescription" },
            { "RoleDefinationName_QueryDevelopers", "RalnedorSpGroups_IDC_QsDevDescription" },
            { "RoleDefinationName_QueryReviewers", "RalnedorSpGroups_IDC_QsReviewerDescription" },
            { "RoleDefinationName_QueryRunners", "RalnedorSpGroups_IDC_QsRunnerDescription" },
            { "RoleDefinationName_RALNEDORSiteAdministrators", "RalnedorSpGroups_IDC_CentralSiteAdministrator" },
            { "RoleDefinationName_RALNEDORLicenseAdministrators", "RalnedorSpGroups_IDC_CentralLicenseAdministrator" },
            { "RoleDefinationName_RALNEDORReportsViewers", "RalnedorSpGroups_IDC_CentralReportViewers" }
        };

        /// <summary>
        /// Column 0 of row pintIndex holds the role definition's resource key. The localized text
        /// read through the web serves as the group's name and also as the key into
        /// objWeb.RoleDefinitions, so both must resolve to the same string.
        /// </summary>
        private static string GetGroupName(SPWeb pobjWeb, int pintIndex)
        {
            return SPResources.GetLocalizedString(pobjWeb, Resources.Talberen_Common.ResourceManager.BaseName, CstrGroups[pintIndex, 0]);
        }

        /// <summary>Creates the missing groups on the web and grants each its role definition.</summary>
        public static void CreateSPGroups(string pstrWebUrl)
        {
            Logger.Debug("Parameters: pstrWebUrl: " + pstrWebUrl);
            // The SPSite is built inside the delegate so that it opens with the elevated account;
            // objects opened outside the delegate would keep the caller's rights.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite objSite = new SPSite(pstrWebUrl))
                {
                    using (SPWeb objWeb = objSite.OpenWeb())
                    {
                        // Lets the web be changed from a request that has no form digest, such as
                        // a GET; it is reset after Update.
                        objWeb.AllowUnsafeUpdates = true;
                        // GetLength(0) is the number of rows, 12, so there is one pass per role.
                        for (int intIndex = 0; intIndex < CstrGroups.GetLength(0); intIndex++)
                        {
                            string strGroupName = GetGroupName(objWeb, intIndex);
                            // A group is added only when it fails CheckGroupName, with the current
                            // user as owner, no default user and the description from column 1. A
                            // group that already exists is kept as it is.
                            if (!SPCommonFunctions.CheckGroupName(strGroupName, objWeb))
                            {
                                objWeb.SiteGroups.Add(strGroupName, objWeb.CurrentUser, null,
                                    SPResources.GetLocalizedString(objWeb, Resources.Talberen_Common.ResourceManager.BaseName, CstrGroups[intIndex, 1]));
                            }
                            // This runs for existing and new groups alike, so an assignment is
                            // added on every call. The role definition is looked up by the group's
                            // name, so a role definition with exactly that name must exist on the
                            // web.
                            SPRoleAssignment objAssignment = new SPRoleAssignment(objWeb.SiteGroups[strGroupName]);
                            objAssignment.RoleDefinitionBindings.Add(objWeb.RoleDefinitions[strGroupName]);
                            objWeb.RoleAssignments.Add(objAssignment);
                        }
                        objWeb.Update();
                        objWeb.AllowUnsafeUpdates = false;
                    }
                }
            });
        }

        /// <summary>Lists the groups under the web's quick launch (its associated groups).</summary>
        public static void AddGroupsToQuickLaunch(string pstrWebUrl)
        {
            Logger.Debug("Parameters: pstrWebUrl: " + pstrWebUrl);
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite objSite = new SPSite(pstrWebUrl))
                {
                    using (SPWeb objWeb = objSite.OpenWeb())
                    {
                        // Builds the semicolon-separated ID list, in CstrGroups order, from the
                        // groups that pass CheckGroupName. For example, if only the first and
                        // third groups pass, with IDs 5 and 9, the value is "5;9".
                        string strGroupIds = string.Join(";", Enumerable.Range(0, CstrGroups.GetLength(0))
                            .Select(i => GetGroupName(objWeb, i)).Where(n => SPCommonFunctions.CheckGroupName(n, objWeb))
                            .Select(n => objWeb.SiteGroups[n].ID.ToString()));
                        objWeb.AllowUnsafeUpdates = true;
                        // The whole property is replaced, so any associated groups set earlier
                        // give way to this list; Properties.Update then stores the bag.
                        objWeb.Properties["vti_associategroups"] = strGroupIds;
                        objWeb.Properties.Update();
                        objWeb.AllowUnsafeUpdates = false;
                    }
                }
            });
        }
    }
}
