/*
 * Decides whether the user behind the current request holds a given server role on a SharePoint
 * web. CheckRole resolves a login name, turns the enum value into a role definition name through
 * SPCommonFunctions, and asks RoleDefinition whether that user has that role; the other three
 * methods each call CheckRole with one fixed role.
 */
using System;
using System.Web;
using Microsoft.SharePoint;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public class Roles
    {
        public bool CheckRole(EnuUserRolesOnServer enuRole, SPWeb site)
        {
            string input = "Parameters: enuRole: " + enuRole.ToString() + ",site: " + site.Url;
            Logger.Debug(input);
            string strUserName = string.Empty;
            // When the web reports the system account as the current user, that login says nothing
            // about the real caller, so the name is taken from the HTTP request identity instead.
            if (!site.CurrentUser.LoginName.Equals("SHAREPOINT\\system"))
            {
                strUserName = site.CurrentUser.LoginName;
            }
            else
            {
                // The configured version string picks the resolution path; the AppSettings key
                // must be present, because ToString is called on its value directly.
                string csSPVersion = Configuration.ConfigurationSettings.AppSettings["CentralSPVersion"].ToString();
                if (csSPVersion.StartsWith("15"))
                {
                    // On a version starting with "15", the request identity is first ensured as a
                    // site user so the SharePoint login name is used. If EnsureUser or its
                    // LoginName gives null, the raw identity name is used instead.
                    strUserName = SPCommonFunctions.EnsureUser(HttpContext.Current.User.Identity.Name, site.Url)?.LoginName ?? HttpContext.Current.User.Identity.Name;
                }
                else
                {
                strUserName = HttpContext.Current.User.Identity.Name;
            }
            }

            

            // The enum's integer value serves as the role ID when the role definition name is
            // looked up for this site.
            string strRoleDefinationName = SPCommonFunctions.GetRoleNamefromRoleID(site.Url, (int)enuRole);
            bool brlRetVal = RoleDefinition.CheckRole(site.Url,strUserName, strRoleDefinationName);
            Logger.Debug("Return Value: " + brlRetVal.ToString());
            return brlRetVal;
        }

        public bool CheckralneDorSiteAdmin(SPWeb site)
        {
            return CheckRole(EnuUserRolesOnServer.ralneDorSiteAdministrator, site);
        }

        public bool CheckralneDorLicenseAdmin(SPWeb site)
        {
            bool blnRetVal = CheckRole(EnuUserRolesOnServer.LicenseAdministrator, site);
            return blnRetVal;
        }
        public bool CheckeReportsViewerRole(SPWeb site)
        {
            return CheckRole(EnuUserRolesOnServer.ReportsViewer, site);
        }
    }
}
