/*
 * Static helpers for application pages, built on the SharePoint server object model, each doing
 * one job against a site given by URL or by an object the caller passes in. Most methods follow
 * the same path: open an SPSite from the URL, open its web, often inside
 * SPSecurity.RunWithElevatedPrivileges, and set a local result that is returned after the delegate
 * ends. A few helpers are reused by many others: EnsureUser for permission, mail and time-zone
 * work, GetViewWithFields for item queries, GetFullyQualifiedUserName for name checks, and the
 * file-existence and GetSPListItem helpers for uploads and mail lookups. Failure handling differs
 * by method: some return null, false or an empty string, some log and rethrow, and some throw a
 * new exception carrying a localized message.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using System.IO;
using System.DirectoryServices;
using System.Security.Principal;
using System.Xml;
using System.Globalization;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Security.Permissions;
using Microsoft.SharePoint.WebPartPages;
using System.Net.Mail;
using System.Net;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Claims;
using Microsoft.SharePoint.Utilities;
using System.Linq;

#region Namespace
namespace Talberen.ralneDor.ApplicationPages.Common
{
    /// <summary>
    /// The class has no fields, so calls share no state and can be made in any order. Values
    /// produced inside elevated delegates reach the caller through captured local variables. That
    /// is why most methods declare their result before calling RunWithElevatedPrivileges and return
    /// it once the call ends.
    /// </summary>
    public static class SPCommonFunctions
    {
        /// <summary>
        /// To get Site name from site url
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentSiteName()
        {
            try
            {
                // The web comes from the current HTTP request, so this only works while a request
                // is being served. With no request, the lookup fails inside the try and the catch
                // logs the error and rethrows it.
                SPWeb webSite = Microsoft.SharePoint.WebControls.SPControl.GetContextWeb(HttpContext.Current);

                // Name is the web's own URL segment, not its display title.
                return webSite.Name;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                // The error is logged here and then passed on, so callers still see the failure.
                throw ex;
            }
        }
        /// <summary>
        /// To add .NET part on page
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="pstrDocLibName"></param>
        /// <param name="pstrViewName"></param>
        /// <param name="pstrTitle"></param>
        public static void AddWebPart(string pstrSiteURL, string pstrDocLibName, String pstrViewName, String pstrTitle)
        {
            // Adds a list view web part for the given library and view to default.aspx of the web
            // at the URL. Nothing is added if a list view part with exactly the same title is
            // already on the page.
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  pstrSiteURL : " + pstrSiteURL + "pstrDocLibName : " + pstrDocLibName + " pstrViewName : " + pstrViewName + "pstrTitle : " + pstrTitle);
            Logger.Debug("Web part not found. Adding Web Part started.");
            using (SPSite site = new SPSite(pstrSiteURL))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    // AllowUnsafeUpdates lets the web accept changes while the request context
                    // would otherwise refuse them. It is set back to false both on the early
                    // return when a matching part exists and after the new part has been added.
                    web.AllowUnsafeUpdates = true;
                    // The shared personalization scope makes the part part of the page for every
                    // user, not of one user's personal view.
                    using (SPLimitedWebPartManager manager = web.GetLimitedWebPartManager("default.aspx", System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared))
                    {
                        try
                        {
                            SPLimitedWebPartCollection existingWebParts = manager.WebParts;
                            // Walks every part by index, looking for a title equal to pstrTitle.
                            // String.Equals here is ordinal and case-sensitive, so "Reports" and
                            // "reports" count as different parts.
                            for (int i = 0; i < existingWebParts.Count; i++)
                            {
                                try
                                {
                                    // The cast throws for any part that is not a list view part.
                                    // The catch below logs that and moves on, so only list view
                                    // parts are compared by title and all other parts on the page
                                    // are ignored.
                                    ListViewWebPart webPart = (ListViewWebPart)existingWebParts[i];
                                    Logger.Debug("wp.Title : " + webPart.Title);
                                    if (pstrTitle.Equals(webPart.Title))
                                    {
                                        //Web part already present, no need to add.
                                        web.AllowUnsafeUpdates = false;
                                        return;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error("Error in removing webpart " + ex.Message);
                                }
                            }

                            ListViewWebPart cwp = new ListViewWebPart();

                            // The Lists indexer looks the library up by title and throws when no
                            // list has that title. Nothing in this method catches that, so the
                            // exception leaves the method after the finally block has run.
                            SPList docLib = web.Lists[pstrDocLibName];

                            // set the default view                                                                          

                            cwp.ListName = docLib.ID.ToString("B").ToUpper();

                            // The view is picked by name from the library's views, and an unknown
                            // view name throws. ListName, set just above, holds the library ID in
                            // braced upper-case form from the "B" format, while ViewGuid holds the
                            // view ID in the default hyphenated form.
                            cwp.ViewGuid = docLib.Views[pstrViewName].ID.ToString();

                            // web part title

                            cwp.Title = pstrTitle;

                            cwp.ChromeState = System.Web.UI.WebControls.WebParts.PartChromeState.Normal;

                            cwp.ChromeType = System.Web.UI.WebControls.WebParts.PartChromeType.Default;

                            // The part goes into the zone with ID "Left" at position 0, so it
                            // becomes the first part in that zone. default.aspx must define a zone
                            // with that ID.
                            manager.AddWebPart(cwp, "Left", 0);
                            // web.Update saves the web after the page change, and unsafe updates
                            // are then switched off again.
                            web.Update();
                            web.AllowUnsafeUpdates = false;
                        }
                        finally
                        {
                            // This finally block runs on every way out of the try, including the
                            // early return when a part with the same title was found.
                            manager.Web.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// To  update item level permissions
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="pstrUserName"></param>
        /// <param name="pstrFileURL"></param>
        /// <param name="pblnCanCheckOut"></param>
        public static void UpdateItemLevelPermissions(string pstrSiteURL, string pstrUserName, string pstrFileURL, bool pblnCanCheckOut)
        {
            // Runs elevated, so the item's permissions can be changed whatever rights the calling
            // user has.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(pstrSiteURL))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        // GetListItem turns the file URL into its list item and throws when the
                        // URL does not point to an item. That exception leaves the elevated
                        // delegate and reaches the caller.
                        SPListItem listitem = web.GetListItem(pstrFileURL);
                        SPUser spUser = null;
                        // EnsureUser, defined below, returns null when the login cannot be
                        // resolved. In that case no role assignment is added, but the item is
                        // still saved, so its inheritance may already have been broken.
                        spUser = SPCommonFunctions.EnsureUser(pstrUserName, pstrSiteURL);
                        if (!listitem.HasUniqueRoleAssignments)
                        {
                            // Breaking inheritance with false copies none of the parent's role
                            // assignments. After the first call, the item carries only the
                            // assignments added by this and later calls.
                            listitem.BreakRoleInheritance(false);
                        }
                        if (spUser != null)
                        {
                            SPRoleAssignment roleAssignment = new SPRoleAssignment(spUser);
                            SPRoleDefinition roleDefinition = null;
                            // When check-out is allowed, the user gets a Contributor binding.
                            // Otherwise any assignment the user already holds on the item is
                            // removed first, so the Reader binding added below takes the place of
                            // the old rights instead of adding to them.
                            if (pblnCanCheckOut)
                            {
                                roleDefinition = web.RoleDefinitions.GetByType(SPRoleType.Contributor);
                            }
                            else
                            {
                                listitem.RoleAssignments.Remove(spUser);
                                roleDefinition = web.RoleDefinitions.GetByType(SPRoleType.Reader);
                            }
                            roleAssignment.RoleDefinitionBindings.Add(roleDefinition);
                            listitem.RoleAssignments.Add(roleAssignment);
                        }
                        // SystemUpdate(false) saves the permission change without creating a new
                        // version and without touching the Modified or Editor values.
                        listitem.SystemUpdate(false);
                    }
                }
            });
        }
        /// <summary>
        /// To check file is checked out by user
        /// </summary>
        /// <param name="pstrFileURL"></param>
        /// <param name="pstrUserName"></param>
        /// <returns></returns>
        public static Boolean IsFileCheckedOutByUser(string pstrSiteURL, string pstrFileURL, string pstrUserName)
        {
            // Set inside the elevated delegate and returned after it; it stays false when the file
            // is not checked out or is held by someone else.
            Boolean blnReturnValue = false;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                string checkedUser = string.Empty;
                using (SPSite site = new SPSite(pstrSiteURL))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPListItem listitem = web.GetListItem(pstrFileURL);
                        // CheckedOutByUser is null when nobody has the file checked out, and the
                        // method then returns false.
                        if (listitem.File.CheckedOutByUser != null)
                        {
                            checkedUser = listitem.File.CheckedOutByUser.LoginName.ToString();

                            // The stored login name is compared with pstrUserName ignoring case.
                            // The caller must pass the same login format SharePoint stores, for
                            // example the encoded claims form on a claims web application.
                            if (checkedUser.Equals(pstrUserName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                blnReturnValue = true;
                            }
                        }
                    }
                }
            });

            return blnReturnValue;
        }

        /// <summary>
        /// To remove .NET part from page
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="pstrTitle"></param>
        public static void RemoveWebPart(string pstrSiteURL, String pstrTitle)
        {
            // Deletes from default.aspx the first web part whose title equals pstrTitle. Unlike
            // AddWebPart, this looks at parts of every type, not only list view parts.
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  pstrSiteURL : " + pstrSiteURL + "pstrTitle : " + pstrTitle);
            Logger.Debug("Web part not found. Adding Web Part started.");
            using (SPSite site = new SPSite(pstrSiteURL))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    web.AllowUnsafeUpdates = true;
                    // Uses the shared scope, so the part is removed from the page for all users.
                    using (SPLimitedWebPartManager manager = web.GetLimitedWebPartManager("default.aspx", System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared))
                    {

                        try
                        {
                            SPLimitedWebPartCollection existingWebParts = manager.WebParts;
                            // The comparison is ordinal and case-sensitive. The first match is
                            // deleted and the method returns at once, so any later part with the
                            // same title stays on the page. When nothing matches, the page is left
                            // unchanged.
                            for (int i = 0; i < existingWebParts.Count; i++)
                            {
                                System.Web.UI.WebControls.WebParts.WebPart webPart = existingWebParts[i];
                                Logger.Debug("wp.Title : " + webPart.Title);
                                if (pstrTitle.Equals(webPart.Title))
                                {
                                    manager.DeleteWebPart(webPart);
                                    web.AllowUnsafeUpdates = false;
                                    return;
                                }
                            }


                        }
                        finally
                        {
                            manager.Web.Dispose();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// To Get Document Library if  Exist
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="pstrDocLibId"></param>
        /// <returns></returns>
        public static SPList GetDocumentLibraryIfExist(string pstrSiteURL, string pstrDocLibId)
        {
            Logger.Debug("Parameters: pstrSiteURL: " + pstrSiteURL + " pstrDocLibId: " + pstrDocLibId);
            // Null is the "not found" answer. An invalid GUID string, which makes the Guid
            // constructor throw FormatException, and a list ID that does not exist in the web,
            // which makes the indexer throw, both end in the catch below.
            SPList objSPList = null;
            try
            {
                using (SPSite site = new SPSite(pstrSiteURL))
                {
                    using (SPWeb web = site.OpenWeb())

                        objSPList = web.Lists[new Guid(pstrDocLibId)];
                }
            }
            catch (Exception ex)
            {
                // Logged only at debug level, since a missing library is an expected outcome for
                // this lookup.
                Logger.Debug("List not found:", ex);
                objSPList = null;
            }
            return objSPList;
        }
        /// <summary>
        /// To Get Document Library Title By Id
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="pstrDocLibId"></param>
        /// <returns></returns>
        public static string GetDocumentLibraryTitle(string pstrSiteURL, string pstrDocLibId)
        {
            Logger.Debug("Parameters: pstrSiteURL: " + pstrSiteURL + " pstrDocLibId: " + pstrDocLibId);
            // The empty string is returned when the library cannot be found, whether because the
            // ID is not a valid GUID or because no list in the web has it.
            string sTitle = string.Empty;
            SPList objSPList = null;
            try
            {
                using (SPSite site = new SPSite(pstrSiteURL))
                {
                    using (SPWeb web = site.OpenWeb())

                        objSPList = web.Lists[new Guid(pstrDocLibId)];
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("List not found:", ex);
                objSPList = null;
            }
            if (objSPList != null)
            {
                // Title is only read when the lookup above succeeded.
                sTitle = objSPList.Title;
            }
            return sTitle;
        }
        /// <summary>
        /// To Get Document Library if  Exist
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="pstrDocUrl"></param>
        /// <returns></returns>
        public static SPList GetDocumentLibraryIfExistByUrl(string pstrSiteURL, string pstrDocUrl)
        {
            Logger.Debug("Parameters: pstrSiteURL: " + pstrSiteURL + " pstrDocLibId: " + pstrDocUrl);
            // GetListFromUrl takes the URL of a page or item inside the list, such as a library's
            // Forms/AllItems.aspx; UploadQueryDataFileAfterCallBack builds a URL of that kind. Any
            // failure gives null, but unlike the lookup by ID it is logged at error level.
            SPList objSPList = null;
            try
            {
                using (SPSite site = new SPSite(pstrSiteURL))
                {
                    using (SPWeb web = site.OpenWeb())
                        objSPList = web.GetListFromUrl(pstrDocUrl);
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                objSPList = null;
            }
            return objSPList;
        }
        /// <summary>
        /// To Get Document Library if  Exist
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="pstrDocLibTitle"></param>
        /// <returns></returns>
        public static SPList GetDocumentLibraryIfExistByTitle(string pstrSiteURL, string pstrDocLibTitle)
        {
            Logger.Debug("Parameters: pstrSiteURL: " + pstrSiteURL + " pstrDocLibId: " + pstrDocLibTitle);
            // Looks the library up by title through the Lists indexer. An unknown title throws,
            // and the catch turns that into null.
            SPList objSPList = null;
            try
            {
                using (SPSite site = new SPSite(pstrSiteURL))
                {
                    using (SPWeb web = site.OpenWeb())
                        objSPList = web.Lists[pstrDocLibTitle];
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                objSPList = null;
            }
            return objSPList;
        }
        /// <summary>
        /// To find doc library exist of specific content type  
        /// </summary>
        /// <param name="list"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static Boolean ListContains(SPList list, SPContentTypeId id)
        {
            Logger.Debug("Parameters: Title: " + list.Title + " pstrDocLibId: " + id.ToString());
            try
            {
                // BestMatch returns the ID of the content type in the list that best matches the
                // requested ID. IsChildOf then confirms that this match is the requested type
                // itself or derives from it, so a list holding only unrelated content types
                // returns false. Errors are logged and rethrown, and a null list already fails in
                // the log call above.
                SPContentTypeId ctBestMatch = list.ContentTypes.BestMatch(id);
                return ctBestMatch.IsChildOf(id);
            }

            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                throw ex;
            }

        }

        /// <summary>
        /// To get parent libraty id information
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="pstrFolderPath"></param>
        /// <returns></returns>
        public static SPList GetParentLibIdInformation(String pstrSiteURL, string pstrFolderPath, string pstrUserName)
        {
            Logger.Debug("Parameters: pstrSiteURL: " + pstrSiteURL + " pstrFolderPath: " + pstrFolderPath);
            // The delegate is built once and handed to RunWithElevatedPrivileges; the folder, the
            // list and the user check all run inside it with elevated rights.
            SPSecurity.CodeToRunElevated del = null;
            SPList objSPList = null;
            SPFolder objSPFolder = null;

            try
            {
                if (del == null)
                    del = delegate ()
                    {
                        using (SPSite site = new SPSite(pstrSiteURL))
                        {
                            using (SPWeb web = site.OpenWeb())
                            {
                                // GetFolder returns an object even for a path that does not exist.
                                // Exists tells whether the folder is real, and for a missing
                                // folder the result stays null.
                                objSPFolder = web.GetFolder(pstrFolderPath);
                                if (objSPFolder.Exists)
                                {
                                    // The folder's parent list is opened by its ID in this
                                    // web.
                                    objSPList = web.Lists[objSPFolder.ParentListId];


                                    // check user permission
                                    if (objSPList != null)
                                    {
                                        // EnsureUser may add the login to the web's user list,
                                        // which is a write, so unsafe updates are allowed only
                                        // around that call.
                                        web.AllowUnsafeUpdates = true;
                                        SPUser user = web.EnsureUser(pstrUserName);
                                        web.AllowUnsafeUpdates = false;

                                        // The list is returned only if the user may add items to
                                        // it; otherwise the result is null. Callers therefore read
                                        // null as "no folder, no library or no permission to add
                                        // items".
                                        if (!objSPList.DoesUserHavePermissions(user, SPBasePermissions.AddListItems))
                                        {
                                            objSPList = null;
                                        }
                                    }
                                }
                            }
                        }


                    };

                SPSecurity.RunWithElevatedPrivileges(del);
            }
            catch (Exception ex)
            {
                // Any failure, such as a login that EnsureUser cannot resolve, is logged at debug
                // level and gives null.
                Logger.Debug("Error occured: ", ex);
                objSPList = null;
            }
            return objSPList;
        }
        /// <summary>
        /// To Get UserName From Full User Name
        /// </summary>
        /// <param name="pstrUserName">User Name</param>
        /// <returns>String</returns>
        public static String GetValidUserGroupName(String pstrUserName)
        {
            Logger.Debug("Parameters: pstrUserName: " + pstrUserName);
            try
            {
                pstrUserName = GetFullyQualifiedUserName(pstrUserName);
                // The context web is taken from the current HTTP request under the caller's
                // identity. The loops below read its users and groups from inside the elevated
                // delegate.
                SPWeb objWeb = Microsoft.SharePoint.WebControls.SPControl.GetContextWeb(HttpContext.Current);
                String strUserGroupNameFound = string.Empty;
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    foreach (SPUser user in objWeb.AllUsers)
                    {
                        string strLoginName = GetFullyQualifiedUserName(user.LoginName);

                        if (strLoginName == pstrUserName)
                        {
                            //break as user is found
                            strUserGroupNameFound = user.LoginName;
                            break;
                        }
                    }

                    // Site groups are checked after users. A group whose name equals the reduced
                    // input replaces any user match, so when a user and a group share that name
                    // the group name is returned. The == comparison is case-sensitive.
                    for (int i = 0; i < objWeb.SiteGroups.Count; i++)
                    {
                        if (objWeb.SiteGroups[i].Name == pstrUserName)
                        {
                            //break as group is found
                            strUserGroupNameFound = objWeb.SiteGroups[i].Name;
                            break;
                        }

                    }
                });
                // Empty string when neither a user nor a group matched.
                return strUserGroupNameFound;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                throw ex;
            }
        }
        /// <summary>
        /// To Check  Group Name
        /// </summary>
        /// <param name="pstrName">Group Name</param>
        /// <returns>Bool</returns>
        public static Boolean CheckGroupName(String pstrName)
        {
            Logger.Debug("Parameters: pstrName: " + pstrName);
            try
            {
                // The name is reduced first, so corp\admins is looked up as admins. It must then
                // equal a site group name exactly, including case.
                pstrName = GetFullyQualifiedUserName(pstrName);
                // Needs a current HTTP request, because the web comes from HttpContext.Current.
                SPWeb objWeb = Microsoft.SharePoint.WebControls.SPControl.GetContextWeb(HttpContext.Current);
                bool blnGroupNameFound = false;
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    for (int i = 0; i < objWeb.SiteGroups.Count; i++)
                    {
                        if (objWeb.SiteGroups[i].Name == pstrName)
                        {
                            //break as group is found
                            blnGroupNameFound = true;
                            break;
                        }

                    }
                });
                return blnGroupNameFound;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// To Check  Group Name
        /// </summary>
        /// <param name="pstrName">Group Name</param>
        /// <returns>Bool</returns>
        public static Boolean CheckGroupName(String pstrName, SPWeb site)
        {
            // Same check as the overload above, but against the web passed in, so it also works
            // outside an HTTP request. CheckUserOrGroupExistsOnSite relies on this overload.
            Logger.Debug("Parameters: pstrName: " + pstrName + ",site: " + site.Url);
            try
            {
                pstrName = GetFullyQualifiedUserName(pstrName);
                bool blnGroupNameFound = false;
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    for (int i = 0; i < site.SiteGroups.Count; i++)
                    {
                        if (site.SiteGroups[i].Name == pstrName)
                        {
                            //break as group is found
                            blnGroupNameFound = true;
                            break;
                        }

                    }
                });
                return blnGroupNameFound;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                throw ex;
            }
        }
        /// <summary>
        /// To Send Error Email
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="pstrUsersToSend"></param>
        /// <param name="pstrSubject"></param>
        /// <param name="pstrMessage"></param>
        /// <param name="pblnSpecifiedUser"></param>
        public static void SendErrorEmail(string pstrSiteURL, String pstrUsersToSend, String pstrSubject, String pstrMessage, Boolean pblnSpecifiedUser)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pstrSiteURL: = " + pstrSiteURL + "pstrUsersToSend: = " + pstrUsersToSend);
            try
            {
                String strTo = pstrUsersToSend;
                // When pblnSpecifiedUser is true, pstrUsersToSend is a semicolon-separated list of
                // login names that GetEmailIdsFromUserName turns into addresses. Otherwise the
                // string is used directly as the address list.
                if (pblnSpecifiedUser)
                {
                    strTo = GetEmailIdsFromUserName(pstrUsersToSend, pstrSiteURL);
                }
                // An empty address list sends nothing. This also happens when none of the given
                // logins resolved to a user.
                if (!string.IsNullOrEmpty(strTo))
                {
                    using (SPSite site = new SPSite(pstrSiteURL))
                    {
                        // SPUtility.SendEmail sends through the outgoing mail settings of the web
                        // opened here.
                        using (SPWeb web = site.OpenWeb())

                            SPUtility.SendEmail(web, true, false, strTo, pstrSubject, pstrMessage, false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so callers get no sign that the mail was not sent.
                Logger.Error(ex.Message, ex);
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Convert RoleId to RoleName
        /// </summary>
        /// <param name="pintRoleID"></param>
        /// <returns></returns>
        public static string GetRoleNamefromRoleID(string pstrSiteURL, int pintRoleID)
        {
            // IDs with no case below, such as 10, 0 or anything above 13, return the empty string.
            string strRoleName = string.Empty;
            using (SPSite objSPSite = new SPSite(pstrSiteURL))
            {
                // Each case maps the numeric role ID to one resource entry and resolves its
                // localized text through SPResources against the site collection's root web.
                switch (pintRoleID)
                {
                    case 1:
                        strRoleName = SPResources.GetLocalizedString<string>(objSPSite.RootWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.RoleDefinationName_Developers);
                        break;
                    case 2:
                        strRoleName = SPResources.GetLocalizedString<string>(objSPSite.RootWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.RoleDefinationName_Reviewers);
                        break;
                    case 3:
                        strRoleName = SPResources.GetLocalizedString<string>(objSPSite.RootWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.RoleDefinationName_Runners);
                        break;
                    case 4:
                        strRoleName = SPResources.GetLocalizedString<string>(objSPSite.RootWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.RoleDefinationName_DataReviewers);
                        break;
                    case 5:
                        strRoleName = SPResources.GetLocalizedString<string>(objSPSite.RootWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.RoleDefinationName_RALNEDORLicenseAdministrators);
                        break;
                    case 6:
                        strRoleName = SPResources.GetLocalizedString<string>(objSPSite.RootWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.RoleDefinationName_RALNEDORSiteAdministrators);
                        break;
                    case 7:
                        strRoleName = SPResources.GetLocalizedString<string>(objSPSite.RootWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.RoleDefinationName_QueryDevelopers);
                        break;
                    case 8:
                        strRoleName = SPResources.GetLocalizedString<string>(objSPSite.RootWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.RoleDefinationName_QueryReviewers);
                        break;
                    case 9:
                        strRoleName = SPResources.GetLocalizedString<string>(objSPSite.RootWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.RoleDefinationName_QueryRunners);
                        break;
                    case 11: //WSHUT-113
                        strRoleName = SPResources.GetLocalizedString<string>(objSPSite.RootWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.RoleDefinationName_RALNEDORReportsViewers);
                        break;
                    case 12:
                        strRoleName = SPResources.GetLocalizedString<string>(objSPSite.RootWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.RoleDefinationName_SystemWebServiceDeveloper);
                        break;
                    case 13:
                        strRoleName = SPResources.GetLocalizedString<string>(objSPSite.RootWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.RoleDefinationName_AccessDevelopers);
                        break;

                }
            }
            return strRoleName;
        }
        /// <summary>
        /// to get site id by site url
        /// </summary>
        /// <param name="pstrSiteUrl">sitUrl</param>
        /// <returns></returns>
        public static string GetSiteIDBySiteUrl(string pstrSiteUrl)
        {
            using (SPSite site = new SPSite(pstrSiteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    // This is the ID of the web that OpenWeb opens for the URL, not the ID of the
                    // site collection.
                    return web.ID.ToString();
                }
            }
        }

        /// <summary>
        /// Despite its name, returns the list item itself, found in the list with ID pguidListID by
        /// its unique ID under elevated rights. GetItemByUniqueId throws when no item has that ID.
        /// </summary>
        public static SPListItem GetItemURLFromUniqueID(string pstrSiteUrl, Guid pguidUniqueID, Guid pguidListID)
        {
            SPListItem objSPListItem = null;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        objSPListItem = web.Lists[pguidListID].GetItemByUniqueId(pguidUniqueID);
                    }
                }
            });

            return objSPListItem;
        }


        /// <summary>
        /// Returns the part of the URL that follows its site collection URL. Say the collection URL
        /// is 20 characters long and the input is that URL followed by /team/sub: the method
        /// returns team/sub. The collection URL itself returns the empty string.
        /// </summary>
        public static string GetSiteNameFromSiteURL(string pstrSiteUrl)
        {
            SPSite objSPSite = new SPSite(pstrSiteUrl);
            string strRootSite = objSPSite.Url;
            // The two URLs are compared ignoring case, so a difference only in letter case still
            // counts as the collection root.
            if (strRootSite.Equals(pstrSiteUrl, StringComparison.InvariantCultureIgnoreCase))
            {
                // The URL is the URL of the parent site itself
                return string.Empty;
            }
            else
            {
                // the URL is a URL of a subsite of the parent site
                int intLength = objSPSite.Url.Length;

                pstrSiteUrl = pstrSiteUrl.Trim();

                // The +1 skips the slash between the collection URL and the subsite path. The
                // input is trimmed first, so surrounding spaces do not end up in the result, but a
                // trailing slash on the input would.
                string strSubSiteURL = pstrSiteUrl.Substring(intLength + 1);

                objSPSite.Dispose();

                return strSubSiteURL;
            }
        }

        /// <summary>
        /// Resolves a login to an SPUser of the web at the URL under elevated rights, adding the
        /// user to the web when needed. Any failure gives null, which the permission, mail and
        /// time-zone helpers check before going on.
        /// </summary>
        public static SPUser EnsureUser(string pstrUserName, string pstrSiteUrl)
        {
            SPSecurity.CodeToRunElevated del = null;
            SPUser objSPUser = null;
            try
            {
                if (del == null)
                    del = delegate ()
                    {
                        using (SPSite site = new SPSite(pstrSiteUrl))
                        {
                            using (SPWeb web = site.OpenWeb())
                            {
                                try
                                {
                                    // web.EnsureUser writes to the web's user list, so unsafe
                                    // updates are allowed only around it.
                                    web.AllowUnsafeUpdates = true;
                                    string userName = pstrUserName;
                                    objSPUser = web.EnsureUser(userName);
                                    web.AllowUnsafeUpdates = false;
                                }
                                catch (Exception ex)
                                {
                                    // A login that cannot be resolved is logged only at debug
                                    // level, and the method returns null.
                                    Logger.Debug("Error occurred while ensuring user: " + ex.Message);
                                }
                            }
                        }
                    };

                SPSecurity.RunWithElevatedPrivileges(del);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message);
            }
            return objSPUser;
        }

        /// <summary>
        ///To Get ListItem URL
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pguidListId"></param>
        /// <param name="pintItemId"></param>
        /// <returns></returns>
        public static string GetListItemUrl(string pstrSiteUrl, Guid pguidListId, int pintItemId)
        {
            SPSecurity.CodeToRunElevated del = null;
            string strItemUrl = string.Empty;
            try
            {
                if (del == null)
                    del = delegate ()
                    {
                        using (SPSite site = new SPSite(pstrSiteUrl))
                        {
                            using (SPWeb web = site.OpenWeb())
                            {
                                try
                                {
                                    SPList objSPList = web.Lists[pguidListId];
                                    SPListItem objItem = objSPList.GetItemById(pintItemId);
                                    // item.Url is relative to the web, so CombineUrl joins it with
                                    // the site URL to give a full URL. Errors are logged both here
                                    // and in the outer catch, then rethrown.
                                    strItemUrl = objItem.Url;
                                    strItemUrl = CommonFunctions.CombineUrl(pstrSiteUrl, strItemUrl);
                                    objSPList = null;
                                    objItem = null;
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error("Error occured: ", ex);
                                    throw ex;
                                }
                            }

                        }
                    };

                SPSecurity.RunWithElevatedPrivileges(del);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                throw ex;
            }
            return strItemUrl;
        }

        /// <summary>
        /// To Get List Item MetaInfo
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrItemUrl"></param>
        /// <param name="palstFields"></param>
        /// <returns></returns>
        public static Hashtable GetListItemMetaInfo(string pstrSiteUrl, string pstrItemUrl, ArrayList palstFields)
        {
            SPSecurity.CodeToRunElevated del = null;
            Hashtable objHstMetaInfo = null;
            try
            {
                if (del == null)
                    del = delegate ()
                    {
                        using (SPSite site = new SPSite(pstrSiteUrl))
                        {
                            using (SPWeb web = site.OpenWeb())
                            {
                                try
                                {
                                    // The table maps each requested field name to the string form
                                    // of its value.
                                    objHstMetaInfo = new Hashtable();
                                    SPListItem objItem = web.GetListItem(pstrItemUrl);

                                    int intFieldCount = palstFields.Count;

                                    for (int i = 0; i < intFieldCount; i++)
                                    {
                                        // Fields the item does not have, or that hold null, are
                                        // left out instead of being stored as empty strings, so
                                        // callers must check Contains before reading a key. The
                                        // same name listed twice makes Hashtable.Add throw, which
                                        // is logged and rethrown.
                                        if (objItem.Fields.ContainsField(palstFields[i].ToString()))
                                        {
                                            if (objItem[palstFields[i].ToString()] != null)
                                            {
                                                objHstMetaInfo.Add(palstFields[i].ToString(), objItem[palstFields[i].ToString()].ToString());
                                            }
                                        }
                                    }

                                    // The content type name is always included. For example,
                                    // asking only for Title on a document gives two entries: Title
                                    // and ContentType.
                                    if (!objHstMetaInfo.Contains("ContentType"))
                                    {
                                        objHstMetaInfo.Add("ContentType", objItem.ContentType.Name);
                                    }

                                    objItem = null;
                                }
                                catch (Exception ex)
                                {

                                    Logger.Error("Error occured: ", ex);
                                    throw ex;
                                }
                            }

                        }
                    };

                SPSecurity.RunWithElevatedPrivileges(del);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                throw ex;
            }
            return objHstMetaInfo;
        }

        /// <summary>
        /// To Get List Item MetaInfo
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrItemUrl"></param>
        /// <param name="palstFields"></param>
        /// <returns></returns>
        public static Hashtable GetListItemMetaInfo(string pstrSiteUrl, string pstrItemUrl, ArrayList palstFields, string pstrVersion)
        {
            SPSecurity.CodeToRunElevated del = null;
            Hashtable objHstMetaInfo = null;
            try
            {
                if (del == null)
                    del = delegate ()
                    {
                        using (SPSite site = new SPSite(pstrSiteUrl))
                        {
                            using (SPWeb web = site.OpenWeb())
                            {
                                try
                                {
                                    objHstMetaInfo = new Hashtable();
                                    SPFileVersion spVersion = null;
                                    SPListItem objItem = web.GetListItem(pstrItemUrl);

                                    // Version-specific values are only read when a label is given
                                    // and the file has stored versions. In every other case the
                                    // current-version overload above supplies the data.
                                    if (!string.IsNullOrEmpty(pstrVersion) && objItem.File.Versions.Count > 0)
                                    {
                                        // A leading V or v is removed, so "V2.0" and "2.0" pick
                                        // the same version.
                                        if (pstrVersion.StartsWith("V", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            pstrVersion = pstrVersion.Substring(1);
                                        }

                                        // GetVersionFromLabel returns null when no stored version
                                        // has this label. The else branch below then falls back to
                                        // the item's current values.
                                        spVersion = objItem.File.Versions.GetVersionFromLabel(pstrVersion);
                                        if (spVersion != null)
                                        {
                                            string strNameWithoutSpaces = string.Empty;

                                            int intFieldCount = palstFields.Count;

                                            for (int i = 0; i < intFieldCount; i++)
                                            {
                                                // The version's property bag is searched with the
                                                // field name after CommonFunctions.RemoveSpaces,
                                                // while the result is still stored under the name as
                                                // requested. Fields missing from the version, or
                                                // null there, are left out.
                                                strNameWithoutSpaces = CommonFunctions.RemoveSpaces(palstFields[i].ToString());
                                                if (spVersion.Properties.ContainsKey(strNameWithoutSpaces))
                                                {
                                                    if (spVersion.Properties[strNameWithoutSpaces] != null)
                                                    {
                                                        objHstMetaInfo.Add(palstFields[i].ToString(), spVersion.Properties[strNameWithoutSpaces].ToString());
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The fallback call runs its own elevation and opens
                                            // its own site and web.
                                            objHstMetaInfo = GetListItemMetaInfo(pstrSiteUrl, pstrItemUrl, palstFields);
                                        }
                                    }
                                    else
                                    {
                                        //no minor versions on given item, read data from current version
                                        objHstMetaInfo = GetListItemMetaInfo(pstrSiteUrl, pstrItemUrl, palstFields);
                                    }

                                    objItem = null;
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error("Error occured: ", ex);
                                    throw ex;
                                }
                            }
                        }
                    };

                SPSecurity.RunWithElevatedPrivileges(del);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                throw ex;
            }
            return objHstMetaInfo;
        }

        /// <summary>
        /// To Get List Item MetaInfo
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrItemUrl"></param>
        /// <returns></returns>
        public static DataTable GetListItemMetaInfo(string pstrSiteUrl, string pstrItemUrl)
        {
            SPSecurity.CodeToRunElevated del = null;
            DataTable dtblMetaInfo = null;
            try
            {
                if (del == null)
                    del = delegate ()
                    {
                        using (SPSite site = new SPSite(pstrSiteUrl))
                        {
                            using (SPWeb web = site.OpenWeb())
                            {
                                DataRow drow = null;
                                try
                                {
                                    // The table has two string columns, Key and Value, with one
                                    // row per entry of the item's property bag, followed by the
                                    // extra rows added below.
                                    dtblMetaInfo = new DataTable("MetaInfo");
                                    dtblMetaInfo.Columns.Add("Key", typeof(string));
                                    dtblMetaInfo.Columns.Add("Value", typeof(string));

                                    SPListItem objItem = null;

                                    objItem = web.GetListItem(pstrItemUrl);

                                    // Properties is the item's property bag. Its keys and values
                                    // are copied as strings, in the order the enumerator gives
                                    // them.
                                    Hashtable hstMetaInfo = objItem.Properties;

                                    IDictionaryEnumerator Enumerator = hstMetaInfo.GetEnumerator();
                                    while (Enumerator.MoveNext())
                                    {
                                        drow = dtblMetaInfo.NewRow();
                                        drow["Key"] = Enumerator.Key.ToString();
                                        drow["Value"] = Enumerator.Value.ToString();
                                        dtblMetaInfo.Rows.Add(drow);
                                    }

                                    // When the item has versions, the label of Versions[0], the
                                    // newest version, for example 3.0, is added under the key
                                    // vti_sourcecontrolversion.
                                    if (objItem.Versions.Count > 0)
                                    {
                                        drow = dtblMetaInfo.NewRow();
                                        drow["Key"] = "vti_sourcecontrolversion";
                                        drow["Value"] = objItem.Versions[0].VersionLabel;
                                        dtblMetaInfo.Rows.Add(drow);
                                    }
                                    // When the property bag has no ContentType entry, a row with
                                    // the item's content type name is added.
                                    if (!hstMetaInfo.Contains("ContentType"))
                                    {
                                        drow = dtblMetaInfo.NewRow();
                                        drow["Key"] = "ContentType";
                                        drow["Value"] = objItem.ContentType.Name;
                                        dtblMetaInfo.Rows.Add(drow);
                                    }
                                    else
                                    {
                                        // When the property bag does have ContentType but it is
                                        // empty, the first row selected by Key = 'ContentType'
                                        // gets the item's content type name instead of the empty
                                        // value.
                                        if (string.IsNullOrEmpty(hstMetaInfo["ContentType"].ToString()))
                                        {
                                            if (objItem.ContentType != null)
                                            {
                                                DataRow[] drowArry;
                                                string strFilterCTType = "Key= 'ContentType'";
                                                drowArry = dtblMetaInfo.Select(strFilterCTType);
                                                if (drowArry.Length > 0)
                                                {
                                                    drowArry[0]["Value"] = objItem.ContentType.Name;
                                                }
                                            }
                                        }
                                    }


                                    // UniqueId and the parent list ID are always added last, so
                                    // callers can find the item again without its URL.
                                    drow = dtblMetaInfo.NewRow();
                                    drow["Key"] = "UniqueId";
                                    drow["Value"] = objItem.UniqueId;
                                    dtblMetaInfo.Rows.Add(drow);

                                    drow = dtblMetaInfo.NewRow();
                                    drow["Key"] = "ListID";
                                    drow["Value"] = objItem.ParentList.ID;
                                    dtblMetaInfo.Rows.Add(drow);

                                    objItem = null;
                                }

                                catch (Exception ex)
                                {
                                    // A missing file, reported by GetListItem as
                                    // FileNotFoundException or ArgumentException, is not treated
                                    // as an error here. The table gets a Title row with an empty
                                    // value, after any rows already added, and is returned
                                    // normally. Any other exception is logged and rethrown.
                                    if (ex is FileNotFoundException || ex is ArgumentException)
                                    {
                                        Logger.Debug("File Not Found " + ex.Message);
                                        drow = dtblMetaInfo.NewRow();
                                        drow["Key"] = "Title";
                                        drow["Value"] = string.Empty;
                                        dtblMetaInfo.Rows.Add(drow);
                                        Logger.Debug("Added empty title row.");
                                    }
                                    else
                                    {
                                        Logger.Error("Error occured: ", ex);
                                        throw ex;
                                    }
                                }

                            }
                        }
                    };

                SPSecurity.RunWithElevatedPrivileges(del);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                throw ex;
            }
            return dtblMetaInfo;
        }

        /// <summary>
        /// To Get Version Specific List Item MetInfo
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrItemUrl"></param>
        /// <param name="palstFields"></param>
        /// <param name="pstrVersion"></param>
        /// <returns></returns>
        public static Hashtable GetVersionSpecificListItemMetaInfo(string pstrSiteUrl, string pstrItemUrl, ArrayList palstFields, string pstrVersion)
        {
            SPSecurity.CodeToRunElevated del = null;
            Hashtable objHstMetaInfo = null;
            try
            {
                if (del == null)
                    del = delegate ()
                    {
                        using (SPSite site = new SPSite(pstrSiteUrl))
                        {
                            using (SPWeb web = site.OpenWeb())
                            {
                                try
                                {
                                    objHstMetaInfo = new Hashtable();
                                    SPListItem objItem = web.GetListItem(pstrItemUrl);

                                    // A leading V or v is removed, so "V1.0" looks for the label
                                    // "1.0".
                                    if (!string.IsNullOrEmpty(pstrVersion))
                                    {
                                        if (pstrVersion.StartsWith("V", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            pstrVersion = pstrVersion.Substring(1);
                                        }
                                    }

                                    // Each version label is compared with the requested one
                                    // ignoring case, and the loop stops at the first match. If
                                    // nothing matches, or the version is null or empty, the result
                                    // is an empty table; unlike the overload above, there is no
                                    // fallback to current values.
                                    foreach (SPListItemVersion version in objItem.Versions)
                                    {
                                        if (version.VersionLabel.ToString().Equals(pstrVersion, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            int intFieldCount = palstFields.Count;

                                            for (int i = 0; i < intFieldCount; i++)
                                            {
                                                // Only fields the version carries and whose value in
                                                // that version is not null are copied, each under
                                                // its requested name.
                                                if (version.Fields.ContainsField(palstFields[i].ToString()))
                                                {
                                                    // The null test and the value both come from the
                                                    // matching version.
                                                    if (version[palstFields[i].ToString()] != null)
                                                    {
                                                        objHstMetaInfo.Add(palstFields[i].ToString(), version[palstFields[i].ToString()].ToString());
                                                    }
                                                }
                                            }
                                            break;
                                        }
                                    }

                                    objItem = null;
                                }
                                catch (Exception ex)
                                {

                                    Logger.Error("Error occured: ", ex);
                                    throw ex;
                                }
                            }
                        }
                    };

                SPSecurity.RunWithElevatedPrivileges(del);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                throw ex;
            }
            return objHstMetaInfo;
        }

        /// <summary>
        /// To Update Item
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrItemUrl"></param>
        /// <param name="pobjHstMetaInfo"></param>
        public static void UpdateItem(string pstrSiteUrl, string pstrItemUrl, Hashtable pobjHstMetaInfo, Boolean pblnSystemUpdate)
        {
            SPSecurity.CodeToRunElevated del = null;
            try
            {
                if (del == null)
                    del = delegate ()
                    {
                        using (SPSite site = new SPSite(pstrSiteUrl))
                        {
                            using (SPWeb web = site.OpenWeb())
                            {
                                try
                                {
                                    web.AllowUnsafeUpdates = true;
                                    SPListItem objItem = web.GetListItem(pstrItemUrl);
                                    object objValue = null;
                                    // Each key is a field name. DateTime and SPUser values are
                                    // assigned as they are, so the field keeps a typed value;
                                    // every other value is stored as its string form, so the
                                    // integer 5 is written as "5". A null value fails on ToString,
                                    // and that error is caught below.
                                    foreach (string strItemKey in pobjHstMetaInfo.Keys)
                                    {
                                        objValue = pobjHstMetaInfo[strItemKey];

                                        if (objValue is DateTime)
                                        {
                                            objItem[strItemKey] = pobjHstMetaInfo[strItemKey];
                                        }
                                        else if (objValue is SPUser)
                                        {
                                            objItem[strItemKey] = objValue;
                                        }
                                        else
                                        {
                                            objItem[strItemKey] = pobjHstMetaInfo[strItemKey].ToString();
                                        }
                                    }
                                    // SystemUpdate(false) saves without creating a version and
                                    // without changing Modified or Editor.
                                    if (pblnSystemUpdate)
                                    {
                                        objItem.SystemUpdate(false);
                                    }
                                    else
                                    {
                                        // Otherwise the file is checked out, saved with Update,
                                        // which records a normal edit, and checked in as a major
                                        // version if it is still checked out afterwards.
                                        objItem.File.CheckOut();
                                        objItem.Update();
                                        if (SPCommonFunctions.IsFileCheckedOut(objItem.File))
                                        {
                                            objItem.File.CheckIn(string.Empty, SPCheckinType.MajorCheckIn);
                                        }
                                    }

                                    web.AllowUnsafeUpdates = false;
                                }
                                catch (Exception ex)
                                {
                                    // Errors are only logged, both here and in the outer catch, so
                                    // callers cannot tell whether the update was saved.
                                    Logger.Error("Error occured: ", ex);
                                }
                            }

                        }
                    };

                SPSecurity.RunWithElevatedPrivileges(del);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
            }
        }

        /// <summary>
        /// To Update Task Association 
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrItemUrl"></param>
        /// <param name="pobjHstTaskHash"></param>
        /// <returns></returns>
        public static bool UpdateWorkflowTask(string pstrSiteUrl, string pstrItemUrl, Hashtable pobjHstTaskHash)
        {
            bool blnIsSuccess = false;
            using (SPSite site = new SPSite(pstrSiteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    web.AllowUnsafeUpdates = true;
                    SPListItem task = web.GetListItem(pstrItemUrl);
                    // AlterTask with false does not wait for the workflow to process the change
                    // and returns whether the task was altered. This runs without elevation, so
                    // the caller's own rights apply.
                    blnIsSuccess = SPWorkflowTask.AlterTask(task, pobjHstTaskHash, false);
                    web.AllowUnsafeUpdates = false;
                }
            }
            return blnIsSuccess;
        }

        /// <summary>
        /// To Write to Workflow History
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrItemUrl"></param>
        /// <param name="pstrOutCome"></param>
        /// <param name="pstrDescription"></param>
        /// <param name="pstrOtherData"></param>
        public static void WriteToWorkflowHistory(string pstrSiteUrl, string pstrItemUrl, string pstrOutCome, string pstrDescription, string pstrOtherData)
        {
            Logger.Debug("Entering...");
            SPWeb objSPWeb = null;
            SPWorkflowManager objSPWorkflowManager = null;
            // The elevated block only picks up the web and the site's workflow manager; the
            // history event below is written through the captured objects.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        objSPWeb = web;
                        objSPWorkflowManager = site.WorkflowManager;
                    }
                }
            });
            using (SPWorkflowManager spWorkflowManager = objSPWorkflowManager)
            {
                SPListItem objSPListItem = objSPWeb.GetListItem(pstrItemUrl);
                SPWorkflowCollection objSPWorkflowActiveCollection = objSPWorkflowManager.GetItemActiveWorkflows(objSPListItem);
                SPWorkflow objSPWorkflow = null;
                Logger.Debug("Workflow collection count : " + objSPWorkflowActiveCollection.Count);
                // Takes the first active workflow on the item. If none is active, it takes the
                // last entry of the item's Workflows collection. With neither, nothing is written.
                if (objSPWorkflowActiveCollection.Count > 0)
                {
                    objSPWorkflow = objSPWorkflowActiveCollection[0];
                }
                else
                {
                    int intCountOfWorkflow = objSPListItem.Workflows.Count;
                    if (intCountOfWorkflow > 0)
                    {
                        intCountOfWorkflow = intCountOfWorkflow - 1;

                        objSPWorkflow = objSPListItem.Workflows[intCountOfWorkflow];
                    }
                }

                if (objSPWorkflow != null)
                {
                    objSPWeb.AllowUnsafeUpdates = true;
                    // The history event is logged under the workflow's author, with a duration of
                    // new TimeSpan(1), which is one tick, and the outcome, description and extra
                    // data from the parameters. The event type number is passed as it stands.
                    SPWorkflow.CreateHistoryEvent(objSPWeb, objSPWorkflow.InstanceId, 11, (SPMember)objSPWorkflow.AuthorUser, new TimeSpan(1), pstrOutCome, pstrDescription, pstrOtherData);
                    objSPWeb.AllowUnsafeUpdates = false;
                    objSPWorkflow = null;

                }
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// To log Workflow History list
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrItemUrl"></param>
        /// <returns></returns>
        public static string LogWorkflowHistoryList(string pstrSiteUrl, string pstrItemUrl)
        {
            string strHistoryList = string.Empty;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        using (SPWorkflowManager wfManager = site.WorkflowManager)
                        {

                            // ShuttleFile Doc file 

                            SPListItem item1 = web.GetListItem(pstrItemUrl);
                            SPWorkflowCollection collection = wfManager.GetItemActiveWorkflows(item1);
                            SPWorkflow wf = null;
                            // Picks the workflow by the same rule as WriteToWorkflowHistory: the
                            // first active one, or else the last one recorded on the item.
                            if (collection.Count > 0)
                            {
                                wf = collection[0];
                            }
                            else
                            {
                                int totalWorkFlowCount = item1.Workflows.Count;
                                if (totalWorkFlowCount > 0)
                                {
                                    totalWorkFlowCount--;

                                    wf = item1.Workflows[totalWorkFlowCount];
                                }
                            }
                            if (wf != null)
                            {
                                SPList list = wf.HistoryList;
                                int itemId = wf.ItemId;
                                SPQuery query = new SPQuery();
                                // The CAML query returns the history entries whose Item field
                                // equals the workflow's item ID. The filter uses only that ID.
                                query.Query = "<Where><Eq><FieldRef Name='Item'/><Value Type='Integer'>" + itemId + "</Value></Eq></Where>";
                                SPListItemCollection coll = list.GetItems(query);
                                for (int i = 0; i < coll.Count; i++)
                                {
                                    // Each non-null Outcome is followed by Environment.NewLine, so
                                    // two entries "A" and "B" give "A" newline "B" newline. The
                                    // result is the empty string when no workflow is found.
                                    if (coll[i]["Outcome"] != null)
                                    {
                                        strHistoryList += coll[i]["Outcome"].ToString() + Environment.NewLine;
                                    }
                                }
                            }
                        }
                    }
                }
            });
            return strHistoryList;
        }
        /// <summary>
        /// To get File from Sharepoint Library
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrFileUrl"></param>
        /// <returns></returns>
        public static Stream GetFile(string pstrSiteUrl, string pstrFileUrl)
        {
            Logger.Debug("Entering...");
            Stream stmFileData = null;
            using (SPSite site = new SPSite(pstrSiteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    SPFile file = web.GetFile(pstrFileUrl);
                    // OpenBinary reads the whole file into memory. The MemoryStream built on it
                    // starts at position 0 and stays usable after the web is disposed; large files
                    // are held in memory in full.
                    byte[] binary = file.OpenBinary();
                    stmFileData = new MemoryStream(binary);
                }
            }
            Logger.Debug("Exiting...");
            return stmFileData;
        }

        /// <summary>
        /// To Get Farm ID
        /// </summary>
        /// <returns></returns>
        public static string GetSPFarmID()
        {
            string strFarmID = string.Empty;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                // The local farm's ID is returned in the default hyphenated GUID form.
                strFarmID = SPFarm.Local.Id.ToString();
            });
            return strFarmID;
        }

        /// <summary>
        /// To Check User Exists On SiteColl
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrUserName"></param>
        /// <returns></returns>
        public static bool CheckUserExistsOnSiteColl(string pstrSiteUrl, string pstrUserName)
        {
            Logger.Debug("Parameters:  pstrUserName: " + pstrUserName + ",pstrSiteUrl" + pstrSiteUrl);
            bool blnUserExistsOnSiteColl = false;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPUser user = null;
                        try
                        {
                            // The SiteUsers indexer throws for a login the site collection does
                            // not know, and the catch turns that into false. Only users already
                            // recorded in the site collection count; nobody is added.
                            user = web.SiteUsers[pstrUserName];
                            blnUserExistsOnSiteColl = true;
                        }
                        catch
                        {
                            Logger.Debug("User: " + pstrUserName + " does not exists on site: " + pstrSiteUrl);

                        }
                        finally
                        {
                            user = null;
                        }
                    }
                }
            });
            return blnUserExistsOnSiteColl;
        }

        public static List<SPUser> ResolveGroup(string siteUrl, SPUser user, List<SPUser> users)
        {
            using (SPSite site = new SPSite(siteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    // The list passed in is filled by the overload below and then returned to the
                    // caller.
                    ResolveGroup(web, user, users);
                }
            }
            return users;
        }

        public static List<SPUser> ResolveGroup(SPWeb web, SPUser user, List<SPUser> users)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                web.AllowUnsafeUpdates = true;
                // A user that is not a domain group is added as it is. Domain groups are expanded
                // into their members instead.
                if (!user.IsDomainGroup)
                {
                    users.Add(user);
                }
                else
                {
                    bool isEnd;
                    // GetPrincipalsInGroup looks up the group's members by login name, returning
                    // at most 9999 principals.
                    SPPrincipalInfo[] infos = SPUtility.GetPrincipalsInGroup(web, user.LoginName, 9999, out isEnd);

                    if (infos == null)
                    {
                        users = null;
                    }
                    else
                    {

                        foreach (SPPrincipalInfo info in infos)
                        {
                            // Only plain users are added, each made known to the web through
                            // EnsureUser. Nested security groups and distribution lists are
                            // skipped without being expanded, and a member that cannot be ensured
                            // is logged and left out.
                            switch (info.PrincipalType)
                            {
                                case SPPrincipalType.SecurityGroup:
                                    break;
                                case SPPrincipalType.DistributionList:
                                    break;
                                case SPPrincipalType.User:
                                    try
                                    {
                                        users.Add(web.EnsureUser(info.LoginName));
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Error("Error occured: ", ex);
                                    }
                                    break;
                            }
                        }
                    }
                }
                web.AllowUnsafeUpdates = false;
            });
            return users;
        }
        /// <summary>
        /// To Check User Exist OnSite
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrUserName"></param>
        /// <returns></returns>
        public static bool CheckUserExistsOnSite(string pstrSiteUrl, string pstrUserName)
        {
            Logger.Debug("Parameters:  pstrUserName: " + pstrUserName + ",pstrSiteUrl" + pstrSiteUrl);
            bool blnUserExistsOnSite = false;
            using (SPSite site = new SPSite(pstrSiteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    // ResolvePrincipal looks for a user with this name in every source, using the
                    // web's AllUsers as the collection to search. The final false keeps it from
                    // adding the user to the web. The result is true when the user resolves;
                    // groups do not count here.
                    blnUserExistsOnSite = SPUtility.ResolvePrincipal(web, pstrUserName, SPPrincipalType.User, SPPrincipalSource.All, web.AllUsers, false) == null ? false : true;
                }
            }
            return blnUserExistsOnSite;
        }

        public static string DecodeAccountName(string pstrUserName, string pstrSiteURL)
        {
            SPSecurity.CodeToRunElevated del = null;
            string userName = pstrUserName;
            try
            {
                if (del == null)
                    del = delegate ()
                    {
                        using (SPSite site = new SPSite(pstrSiteURL))
                        {
                            using (SPWeb web = site.OpenWeb())
                            {
                                // Only claims-based web applications change the name. On a classic
                                // web application the input is returned unchanged.
                                if (site.WebApplication.UseClaimsAuthentication)
                                {
                                    SPClaimProviderManager spClaimMgr = Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager.Local;
                                    if (spClaimMgr != null)
                                    {
                                        SPClaim claim = spClaimMgr.ConvertIdentifierToClaim(pstrUserName, SPIdentifierTypes.WindowsSamAccountName);
                                        SPClaim nt = new SPClaim(SPClaimTypes.UserLogonName, pstrUserName, "http://www.w3.org/2001/XMLSchema#string", claim.OriginalIssuer);
                                        userName = spClaimMgr.DecodeClaim(pstrUserName).Value;
                                    }
                                }
                            }
                        }
                    };
                SPSecurity.RunWithElevatedPrivileges(del);
            }
            catch (Exception ex)
            {
                Logger.Debug("Error occured: ", ex);
            }
            return userName;
        }

        public static string GetGroupAccountName(string pstrUserName, string pstrSiteURL)
        {
            SPSecurity.CodeToRunElevated del = null;
            string userName = pstrUserName;

            try
            {
                if (del == null)
                    del = delegate ()
                    {
                        using (SPSite site = new SPSite(pstrSiteURL))
                        {
                            using (SPWeb web = site.OpenWeb())
                            {
                                if (site.WebApplication.UseClaimsAuthentication)
                                {
                                    SPClaimProviderManager spClaimMgr = Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager.Local;
                                    if (spClaimMgr != null)
                                    {
                                        // The Windows account name is first turned into a claim to
                                        // get its original issuer. A new user-logon-name claim
                                        // with a string value and that issuer is then encoded,
                                        // which gives the encoded login form that claims web
                                        // applications store.
                                        SPClaim claim = spClaimMgr.ConvertIdentifierToClaim(pstrUserName, SPIdentifierTypes.WindowsSamAccountName);
                                        SPClaim nt = new SPClaim(SPClaimTypes.UserLogonName, pstrUserName, "http://www.w3.org/2001/XMLSchema#string", claim.OriginalIssuer);
                                        userName = spClaimMgr.EncodeClaim(nt);
                                    }
                                }
                            }
                        }
                    };
                SPSecurity.RunWithElevatedPrivileges(del);
            }
            catch (Exception ex)
            {
                // On any failure the caller gets the input back unchanged.
                Logger.Error("Error occured: ", ex);
            }
            return userName;
        }

        public static string GetUserAccountName(string pstrUserName, string pstrSiteURL)
        {
            SPSecurity.CodeToRunElevated del = null;
            string userName = pstrUserName;

            try
            {
                if (del == null)
                    del = delegate ()
                    {
                        using (SPSite site = new SPSite(pstrSiteURL))
                        {
                            using (SPWeb web = site.OpenWeb())
                            {
                                if (site.WebApplication.UseClaimsAuthentication)
                                {
                                    SPClaimProviderManager spClaimMgr = Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager.Local;
                                    if (spClaimMgr != null)
                                    {                                       
                                        // Same conversion as GetGroupAccountName: the Windows
                                        // account name becomes an encoded user-logon-name claim
                                        // with the issuer of its Windows claim.
                                        SPClaim claim = spClaimMgr.ConvertIdentifierToClaim(pstrUserName, SPIdentifierTypes.WindowsSamAccountName);
                                        SPClaim nt = new SPClaim(SPClaimTypes.UserLogonName, pstrUserName, "http://www.w3.org/2001/XMLSchema#string", claim.OriginalIssuer);
                                        userName = spClaimMgr.EncodeClaim(nt);
                                    }
                                }
                            }
                        }
                    };
                SPSecurity.RunWithElevatedPrivileges(del);
            }
            catch (Exception ex)
            {
                // On any failure the input is returned unchanged.
                Logger.Error("Error occured: ", ex);
            }
            return userName;
        }

        /// <summary>
        /// To Check User Or Group Existson Site
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrUserName"></param>
        /// <returns></returns>
        public static bool CheckUserOrGroupExistsOnSite(string pstrSiteUrl, string pstrUserName)
        {
            Logger.Debug("Parameters:  pstrUserName: " + pstrUserName + ",pstrSiteUrl" + pstrSiteUrl);
            bool blnUserGroupExistsOnSite = false;

            using (SPSite site = new SPSite(pstrSiteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    // Users are tried first, by the same resolution as CheckUserExistsOnSite.
                    blnUserGroupExistsOnSite = SPUtility.ResolvePrincipal(web, pstrUserName, SPPrincipalType.User, SPPrincipalSource.All, web.AllUsers, false) == null ? false : true;

                    if (!blnUserGroupExistsOnSite)
                    {
                        // If no user matched, the name is checked as a site group through
                        // CheckGroupName, which strips any domain or prefix and compares
                        // case-sensitively.
                        blnUserGroupExistsOnSite = CheckGroupName(pstrUserName, web);
                    }
                }
            }
            return blnUserGroupExistsOnSite;
        }
        /// <summary>
        /// To Delete List From Site
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrListName"></param>
        public static void DeleteListFromSite(string pstrSiteUrl, string pstrListName)
        {
            using (SPSite site = new SPSite(pstrSiteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    try
                    {
                        // The Lists indexer throws for an unknown title, and the catch only logs
                        // that. Deleting a list that does not exist is therefore not an error.
                        // This runs without elevation, so the caller needs rights to delete lists.
                        SPList objSPList = web.Lists[pstrListName];
                        objSPList.Delete();
                    }
                    catch
                    {
                        Logger.Debug("List: " + pstrListName + " does not exists on site: " + pstrSiteUrl);
                    }
                }
            }
        }

        /// <summary>
        /// To Check List Exists OnSite
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrListName"></param>
        /// <returns></returns>
        public static bool CheckListExistsOnSite(string pstrSiteUrl, string pstrListName)
        {
            bool blnRetValue = false;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        try
                        {
                            // The Lists indexer throws when no list has this title, and the catch
                            // turns that into false.
                            SPList objSPList = web.Lists[pstrListName];
                            blnRetValue = true;
                            Logger.Debug("List: " + pstrListName + " exists on site: " + pstrSiteUrl);
                        }
                        catch
                        {
                            blnRetValue = false;
                            Logger.Debug("List: " + pstrListName + " does not exist on site: " + pstrSiteUrl);
                        }
                    }
                }
            });
            return blnRetValue;
        }

        /// <summary>
        /// To Check File Exists OnSite
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrFileURL"></param>
        /// <returns></returns>
        public static bool CheckFileExistsOnSite(string pstrSiteUrl, string pstrFileURL)
        {
            bool blnRetValue = false;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        try
                        {
                            // GetListItem throws when the URL does not point to an item. The catch
                            // turns that into an exception whose text is the localized
                            // file-not-found message with the URL filled in, so this method
                            // returns true or throws and never returns false.
                            SPListItem objSPListItem = web.GetListItem(pstrFileURL);
                            blnRetValue = true;
                            Logger.Debug("File: " + pstrFileURL + " exists on site: " + pstrSiteUrl);
                        }
                        catch
                        {
                            blnRetValue = false;
                            Logger.Error("File: " + pstrFileURL + " does not exist on site: " + pstrSiteUrl);
                            object[] objArgs = new object[] { pstrFileURL };
                            throw new Exception(string.Format(SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.SPCommonFunction_IDM_FileNotFound), objArgs));
                        }
                    }
                }
            });
            return blnRetValue;
        }


        /// <summary>
        /// To Check File Exists On Site Without Exception
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrFileURL"></param>
        /// <returns></returns>
        public static bool CheckFileExistsOnSiteWithoutException(string pstrSiteUrl, string pstrFileURL)
        {
            bool blnRetValue = false;
            // A null or empty file URL returns false straight away, without opening the site.
            if (string.IsNullOrEmpty(pstrFileURL)) { return blnRetValue; }
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pstrSiteUrl : " + pstrSiteUrl + "pstrFileURL : " + pstrFileURL);
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        try
                        {
                            SPListItem objSPListItem = web.GetListItem(pstrFileURL);
                            blnRetValue = true;
                            Logger.Debug("File: " + pstrFileURL + " exists on site: " + pstrSiteUrl);
                        }
                        catch
                        {
                            // A missing file is logged at error level and reported as false
                            // instead of an exception.
                            blnRetValue = false;
                            Logger.Error("File: " + pstrFileURL + " does not exist on site: " + pstrSiteUrl);
                        }

                    }
                }
            });
            return blnRetValue;
        }

        /// <summary>
        /// To get SPListItem
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrFileURL"></param>
        /// <returns></returns>
        public static SPListItem GetSPListItem(string pstrSiteUrl, string pstrFileURL)
        {
            SPListItem objSPListItem = null;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        try
                        {
                            // A missing item is logged along with the original exception and
                            // reported to the caller as an exception with the localized
                            // file-not-found text.
                            objSPListItem = web.GetListItem(pstrFileURL);
                            Logger.Debug("File: " + pstrFileURL + " exists on site: " + pstrSiteUrl);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("File: " + pstrFileURL + " does not exist on site: " + pstrSiteUrl + "EXception : " + ex.ToString());
                            object[] objArgs = new object[] { pstrFileURL };
                            throw new Exception(string.Format(SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.SPCommonFunction_IDM_FileNotFound), objArgs));
                        }
                    }
                }
            });
            return objSPListItem;
        }

        /// <summary>
        /// To Make SPListItem ReadOnly
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrFileURL"></param>
        public static void MakeSPListItemReadOnly(string pstrSiteUrl, string pstrFileURL)
        {
            SPListItem objSPListItem = null;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        try
                        {
                            objSPListItem = web.GetListItem(pstrFileURL);

                            SPRoleAssignment objSPRoleAssignment = null;
                            // These are the role assignments of the item's parent list, read
                            // before inheritance is broken. They describe who had access through
                            // the library.
                            SPRoleAssignmentCollection objSPRoleAssignmentCol = objSPListItem.ParentList.RoleAssignments;
                            // Breaking inheritance with false copies no assignments, and the first
                            // SystemUpdate saves the item with none until the loop adds them back.
                            objSPListItem.BreakRoleInheritance(false);
                            objSPListItem.SystemUpdate(false);

                            SPRoleDefinition spRoleDefinationReader = web.RoleDefinitions.GetByType(SPRoleType.Reader);
                            int intCount = objSPRoleAssignmentCol.Count;
                            // Every member with a role on the library gets a Reader assignment on
                            // the item. For example, a member who can contribute to the library
                            // can afterwards only read this item.
                            for (int propCount = 0; propCount < intCount; propCount++)
                            {
                                objSPRoleAssignment = new SPRoleAssignment(objSPRoleAssignmentCol[propCount].Member);
                                objSPRoleAssignment.RoleDefinitionBindings.Add(spRoleDefinationReader);
                                objSPListItem.RoleAssignments.Add(objSPRoleAssignment);
                            }

                            objSPListItem.SystemUpdate(false);
                            Logger.Debug("File: " + pstrFileURL + " exists on site: " + pstrSiteUrl);
                        }
                        catch (Exception ex)
                        {
                            // Every failure, whatever its cause, is rethrown with the localized
                            // file-not-found text, after the original exception has been logged.
                            Logger.Error("File: " + pstrFileURL + " does not exist on site: " + pstrSiteUrl + "EXception : " + ex.ToString());
                            object[] objArgs = new object[] { pstrFileURL };
                            throw new Exception(string.Format(SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.SPCommonFunction_IDM_FileNotFound), objArgs));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// To Get LoggedIn User
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public static string GetLoggedInUser(string pstrSiteUrl)
        {
            string strLoggedInUser = string.Empty;
            SPUserToken objUserToken = null;
            using (SPSite objUserSite = new SPSite(pstrSiteUrl))
            {
                // The token belongs to the calling user. It is taken before elevation, because
                // inside the elevated block the process identity would be used instead.
                objUserToken = objUserSite.UserToken;
            }
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                // Opening the site with the caller's token inside the elevated block makes
                // CurrentUser the caller, not the elevated account.
                using (SPSite site = new SPSite(pstrSiteUrl, objUserToken))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        strLoggedInUser = web.CurrentUser.LoginName;
                    }
                }
            });
            return strLoggedInUser;
        }

        /// <summary>
        /// To Get LoggedIn User without elevate privileges
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public static string GetLoggedInUserWithoutElevated(string pstrSiteUrl)
        {
            string strLoggedInUser = string.Empty;
            using (SPSite site = new SPSite(pstrSiteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    // Without elevation, CurrentUser is the identity making this call.
                    strLoggedInUser = web.CurrentUser.LoginName;
                }
            }
            return strLoggedInUser;
        }

        /// <summary>
        /// To get Web application identifier ,based on sitecollection URL
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public static Guid GetWebApplicationId(string pstrSiteUrl)
        {
            // Stays Guid.Empty unless the elevated block gets as far as assigning the web
            // application ID.
            Guid guidWebApplicationId = new Guid();
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        guidWebApplicationId = web.Site.WebApplication.Id;
                    }
                }
            });

            return guidWebApplicationId;
        }
        /// <summary>
        /// To Check If Feature Activated OnSite Collection
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="pstrFeatureGUID"></param>
        /// <returns></returns>
        public static bool CheckIfFeatureActivatedOnSiteCollection(string pstrSiteURL, string pstrFeatureGUID)
        {
            SPSecurity.CodeToRunElevated del = null;
            Logger.Debug("Parameters: pstrSiteURL: " + pstrSiteURL + "pstrFeatureGUID: " + pstrFeatureGUID);
            bool blnRetValue = false;
            try
            {
                if (del == null)
                    del = delegate ()
                    {
                        using (SPSite objSPSite = new SPSite(pstrSiteURL))
                        {
                            // SPSite.Features holds the site-collection features that are
                            // activated, so finding the ID means the feature is active.
                            SPFeatureCollection objSPFeatures = objSPSite.Features;
                            // An invalid GUID string throws FormatException inside the delegate.
                            // The catch logs it, and the method returns false.
                            Guid guidFeature = new Guid(pstrFeatureGUID);
                            foreach (SPFeature feature in objSPFeatures)
                            {
                                if (feature.DefinitionId.Equals(guidFeature))
                                {
                                    blnRetValue = true;
                                    break;
                                }
                            }
                        }
                    };

                SPSecurity.RunWithElevatedPrivileges(del);
            }
            catch (Exception ex)
            {
                Logger.Error("Error while checking if feature is activated on site collection.", ex);
            }
            return blnRetValue;
        }

        /// <summary>
        /// To check if feature is activated on hidden team site .
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="pstrFeatureGUID"></param>
        /// <returns></returns>
        public static bool CheckIfFeatureActivatedOnSite(string pstrSiteURL, string pstrFeatureGUID)
        {
            SPSecurity.CodeToRunElevated del = null;
            Logger.Debug("Parameters: pstrSiteURL: " + pstrSiteURL + "pstrFeatureGUID: " + pstrFeatureGUID);
            bool blnRetValue = false;
            try
            {
                if (del == null)
                    del = delegate ()
                    {
                        using (SPSite objSPSite = new SPSite(pstrSiteURL))
                        {
                            using (SPWeb objSPWeb = objSPSite.OpenWeb())
                            {
                                // Checks the web's own features, not the site collection's; an
                                // invalid GUID again leads to false.
                                SPFeatureCollection objSPFeatures = objSPWeb.Features;
                                Guid guidFeature = new Guid(pstrFeatureGUID);
                                foreach (SPFeature feature in objSPFeatures)
                                {
                                    if (feature.DefinitionId.Equals(guidFeature))
                                    {
                                        blnRetValue = true;
                                        break;
                                    }
                                }
                            }
                        }
                    };

                SPSecurity.RunWithElevatedPrivileges(del);
            }
            catch (Exception ex)
            {
                Logger.Error("Error while checking if feature is activated on site collection.", ex);
            }
            return blnRetValue;
        }

        /// <summary>
        /// To Remove Workflows From Central ContentTypes
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        public static void RemoveWorkflowsFromCentralContentTypes(string pstrSiteURL)
        {
            SPSecurity.CodeToRunElevated del = null;
            Logger.Debug("Parameters: pstrSiteURL: " + pstrSiteURL);
            try
            {
                if (del == null)
                    del = delegate ()
                    {
                        using (SPSite objSPSite = new SPSite(pstrSiteURL))
                        {
                            using (SPWeb objSPWeb = objSPSite.OpenWeb())
                            {
                                objSPWeb.AllowUnsafeUpdates = true;
                                SPListCollection objSPLists = objSPWeb.Lists;
                                SPContentType objContType = null;
                                SPWorkflowAssociation objSPWorkflowAssociation = null;

                                // TryGetList returns null when the library is missing. Nothing is
                                // removed then, but the web is still updated.
                                SPList objTempSPList = TryGetList(objSPWeb, "Data Files");
                                if (objTempSPList != null)
                                {
                                    try
                                    {
                                        // The ContentTypes indexer returns null for an unknown
                                        // name. Each content type is handled in its own try, so a
                                        // failure on one does not stop the other.
                                        if (objTempSPList.ContentTypes["DataFileDoc_stp"] != null)
                                        {
                                            objContType = objTempSPList.ContentTypes["DataFileDoc_stp"];

                                            // The association is looked up by its fixed name in
                                            // the current thread's culture, and removed from that
                                            // content type if found.
                                            objSPWorkflowAssociation = objContType.WorkflowAssociations.GetAssociationByName("Data File Review Workflow", CultureInfo.CurrentCulture);
                                            if (objSPWorkflowAssociation != null)
                                            {
                                                objContType.RemoveWorkflowAssociation(objSPWorkflowAssociation);
                                                objSPWorkflowAssociation = null;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Debug(ex.Message);
                                    }

                                    try
                                    {
                                        if (objTempSPList.ContentTypes["DataFileDoc"] != null)
                                        {
                                            objContType = objTempSPList.ContentTypes["DataFileDoc"];

                                            objSPWorkflowAssociation = objContType.WorkflowAssociations.GetAssociationByName("Data File Review Workflow", CultureInfo.CurrentCulture);
                                            if (objSPWorkflowAssociation != null)
                                            {
                                                objContType.RemoveWorkflowAssociation(objSPWorkflowAssociation);
                                                objSPWorkflowAssociation = null;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Debug(ex.Message);
                                    }
                                }
                                objSPWeb.Update();

                                objSPWeb.AllowUnsafeUpdates = true;

                            }
                        }

                    };

                SPSecurity.RunWithElevatedPrivileges(del);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while removing workflow associations from content types.", ex);
                throw ex;
            }
        }


        /// <summary>
        /// To Try to Get List
        /// </summary>
        /// <param name="objSPWeb">Web</param>
        /// <param name="pstrListName">List Name</param>
        /// <returns>Return SPList</returns>
        public static SPList TryGetList(SPWeb objSPWeb, String pstrListName)
        {
            SPList spList = null;

            try
            {
                // TryGetList returns null for an unknown title; the catch also turns any other
                // failure into null.
                spList = objSPWeb.Lists.TryGetList(pstrListName);
            }
            catch
            { }

            return spList;
        }

        /// <summary>
        /// To Associate Workflow With DataFileContentType
        /// </summary>
        /// <param name="site"></param>
        public static void AssociateWorkflowWithDataFileContentType(SPWeb site)
        {
            {
                {

                    try
                    {
                        // Allows unsafe updates on the web that the caller passes in; every change
                        // below is made through it.
                        site.AllowUnsafeUpdates = true;
                        site.Update();

                        string strTasksListName = "Tasks";

                        // The task list is taken by its fixed title. If it is missing, the indexer
                        // throws and the outer catch wraps the error.
                        SPList objSPList = site.Lists[strTasksListName];
                        
                        // CENTRAL: Workflow History
                        SPListCollection collLists = site.Lists;
                        Boolean blnEventHandlerExists = false;

                        try
                        {
                            // A workflow history list with the fixed title is created from the
                            // WorkflowHistory template only if no list has exactly that title.
                            // Errors in this step are swallowed; if the list still does not exist,
                            // the indexer just below throws.
                            foreach (SPList objTempSPList in collLists)
                            {
                                if (objTempSPList.Title.Equals("CENTRAL Workflow History"))
                                {
                                    blnEventHandlerExists = true;
                                    break;
                                }
                            }
                            if (!blnEventHandlerExists)
                            {
                                site.Lists.Add("CENTRAL Workflow History", string.Empty, SPListTemplateType.WorkflowHistory);
                            }
                        }
                        catch { }
                        SPList objSPListWSFTHistory = site.Lists["CENTRAL Workflow History"];

                        // Data File Doc work flow 

                        Logger.Debug("Associating Data Review workflow with DataFileDoc...");
                        SPList objTempSPList1 = TryGetList(site, "Data Files");
                        if (objTempSPList1 != null)
                        {
                            // The workflow template is taken by name in the current culture, and
                            // the association below is built from it.
                            SPWorkflowTemplate spDataReviewWFTemplate = site.WorkflowTemplates.GetTemplateByName("CENTRAL DataReviewWorkflow", CultureInfo.CurrentCulture);
                            spDataReviewWFTemplate.AutoStartCreate = true;

                            // The association is a site content type association that uses the
                            // task list and history list above by title. It can be started by hand
                            // and starts on its own when an item is created or changed.
                            SPWorkflowAssociation objSPWorkflowAssociation = SPWorkflowAssociation.CreateSiteContentTypeAssociation(spDataReviewWFTemplate, "Data File Review Workflow", objSPList.Title, objSPListWSFTHistory.Title);
                            objSPWorkflowAssociation.AllowManual = true;
                            objSPWorkflowAssociation.AutoStartChange = true;
                            objSPWorkflowAssociation.AutoStartCreate = true;
                            SPContentType objContType = null;
                            try
                            {
                                objContType = objTempSPList1.ContentTypes["DataFileDoc_stp"];
                                // CheckAssociation looks for an existing association with the
                                // fixed name. When there is none, the new association is added to
                                // the content type.
                                if (!CheckAssociation(objContType, objSPWorkflowAssociation))
                                {
                                    Logger.Debug("DataFileDoc WorkflowAssociations.Count=0. Adding workflow association.");
                                    objContType.AddWorkflowAssociation(objSPWorkflowAssociation);
                                }
                                else
                                {
                                    // When an association exists, the content type's first
                                    // association, index 0, is taken and, if disabled, enabled and
                                    // saved through the library.
                                    SPWorkflowAssociation spWFAssDataFileDoc = objContType.WorkflowAssociations[0];

                                    if (!spWFAssDataFileDoc.Enabled)
                                    {
                                        Logger.Debug("DataFileDoc WorkflowAssociations.Count != 0. Just enabling workflow association.");
                                        spWFAssDataFileDoc.Enabled = true;
                                        collLists["Data Files"].UpdateWorkflowAssociation(spWFAssDataFileDoc);
                                        collLists["Data Files"].Update();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Debug(ex.Message);
                            }

                            try
                            {
                                // The same add-or-enable steps are repeated for the second content
                                // type, in its own try, so a failure on the first does not skip
                                // it.
                                objContType = objTempSPList1.ContentTypes["DataFileDoc"];

                                if (!CheckAssociation(objContType, objSPWorkflowAssociation))
                                {
                                    Logger.Debug("DataFileDoc WorkflowAssociations.Count=0. Adding workflow association.");
                                    objContType.AddWorkflowAssociation(objSPWorkflowAssociation);
                                }
                                else
                                {
                                    SPWorkflowAssociation spWFAssDataFileDoc = objContType.WorkflowAssociations[0];
                                    if (!spWFAssDataFileDoc.Enabled)
                                    {
                                        Logger.Debug("DataFileDoc WorkflowAssociations.Count != 0. Just enabling workflow association.");
                                        spWFAssDataFileDoc.Enabled = true;
                                        collLists["Data Files"].UpdateWorkflowAssociation(spWFAssDataFileDoc);
                                        collLists["Data Files"].Update();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Debug(ex.Message);
                            }
                        }

                        Logger.Debug("Data Review workflow associated with DataFileDoc.");

                        site.AllowUnsafeUpdates = false;
                        // On success the web passed in is disposed here, so callers must not use
                        // it after this call. On failure it is not disposed.
                        site.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error occured: ", ex);

                        // The new exception's text is the localized prefix followed by the
                        // original message. The original exception is logged above but not
                        // attached to the new one.
                        string strMessage = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_FeaturesNotActivated) + ex.Message;
                        throw new Exception(strMessage);
                    }
                }
            }
        }

        /// <summary>
        /// To Check if runtime association of Data review  workflow to Content type for DataFileContentType can be done or not.
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <returns></returns>
        public static bool CheckWorkflowAssociationWithContentTypes(string pstrSiteURL)
        {
            Logger.Debug("Parameters: pstrSiteURL: " + pstrSiteURL);
            bool blnRetvalue = false;
            bool blnRetvaluestp = false;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite objSPSite = new SPSite(pstrSiteURL))
                {
                    using (SPWeb objSPWeb = objSPSite.OpenWeb())
                    {
                        SPContentType contDataFileDoc = null;

                        SPWorkflowAssociation objSPWorkflowAssociation = null;

                        SPList objTempSPList = null;
                        SPListCollection objSPLists;
                        try
                        {
                            objSPWeb.AllowUnsafeUpdates = true;
                            objSPLists = objSPWeb.Lists;
                            objTempSPList = TryGetList(objSPWeb, "Data Files");
                            if (objTempSPList != null)
                            {
                                try
                                {
                                    // Each of the two content types is checked in its own try. The
                                    // matching flag is set only when the named association exists
                                    // on it and is enabled.
                                    if (objTempSPList.ContentTypes["DataFileDoc_stp"] != null)
                                    {
                                        contDataFileDoc = objTempSPList.ContentTypes["DataFileDoc_stp"];

                                        objSPWorkflowAssociation = contDataFileDoc.WorkflowAssociations.GetAssociationByName("Data File Review Workflow", CultureInfo.CurrentCulture);
                                        if (objSPWorkflowAssociation != null)
                                        {
                                            if (objSPWorkflowAssociation.Enabled)
                                            {
                                                blnRetvaluestp = true;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Debug(ex.Message);
                                }

                                try
                                {
                                    if (objTempSPList.ContentTypes["DataFileDoc"] != null)
                                    {
                                        contDataFileDoc = objTempSPList.ContentTypes["DataFileDoc"];

                                        objSPWorkflowAssociation = contDataFileDoc.WorkflowAssociations.GetAssociationByName("Data File Review Workflow", CultureInfo.CurrentCulture);
                                        if (objSPWorkflowAssociation != null)
                                        {
                                            if (objSPWorkflowAssociation.Enabled)
                                            {
                                                blnRetvalue = true;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Debug(ex.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            objSPWorkflowAssociation = null;
                            contDataFileDoc = null;
                            Logger.Error("Error occurred while checking workflow associations with content types.", ex);
                            blnRetvalue = false;
                        }
                    }
                }
            });

            // True when either content type has the enabled association, false when neither does
            // or the library is missing.
            return blnRetvalue || blnRetvaluestp;

        }

        /// <summary>
        /// To Remove EventHandlers Except Deleting
        /// </summary>
        /// <param name="pstrDocumentLibrary">DataFile</param>
        public static void RemoveEventHandlersExceptDeleting(string pstrDocumentLibrary)
        {
            try
            {
                // Fixed set of event receiver class names used by the filter below.
                ArrayList aryTypesToKeep = new ArrayList();
                aryTypesToKeep.Add("Talberen.ralneDor.ApplicationPages.ShuttleFileDocEventHandler");
                aryTypesToKeep.Add("Talberen.ralneDor.ApplicationPages.MetaInfoShuttleFileDocEventHandler");
                aryTypesToKeep.Add("Talberen.ralneDor.ApplicationPages.MetaInfoQueryFileDocEventHandler");
                aryTypesToKeep.Add("Talberen.ralneDor.ApplicationPages.DataTemplateDocEventHandler");
                aryTypesToKeep.Add("Talberen.ralneDor.ApplicationPages.DataFileDocEventHandler");
                aryTypesToKeep.Add("Talberen.ralneDor.ApplicationPages.QueryFileDocEventHandler");
                aryTypesToKeep.Add("Talberen.ralneDor.ApplicationPages.QueryInputDocEventHandler");
                aryTypesToKeep.Add("Talberen.ralneDor.ApplicationPages.QueryTemplateDocEventHandler");
                aryTypesToKeep.Add("Talberen.ralneDor.ApplicationPages.DataDictionaryDocEventHandler");
                aryTypesToKeep.Add("Talberen.ralneDor.ApplicationPages.CompletedDataFileDocEventHandler");
                aryTypesToKeep.Add("Talberen.ralneDor.ApplicationPages.QueryDataFilesDocEventHandler");
                Logger.Debug("Entering...");

                // The site URL comes from SPContext.Current, so this only works inside a
                // SharePoint request.
                using (SPSite objSPSite = new SPSite(Microsoft.SharePoint.SPContext.Current.Web.Url))
                {
                    using (SPWeb objSPWeb = objSPSite.OpenWeb())
                    {
                        SPList objSPList = objSPWeb.Lists[pstrDocumentLibrary];

                        //List to store eventhandler which need to be deleted
                        List<SPEventReceiverDefinition> eventLsit = new List<SPEventReceiverDefinition>();

                        SPEventReceiverDefinitionCollection eventReceivers = objSPList.EventReceivers;

                        // Collects receivers to delete: every receiver that is not ItemDeleting
                        // and whose class is in the list above, plus ItemDeleting receivers of
                        // only the last two classes in that list. ItemDeleting receivers of the
                        // other listed classes stay. ArrayList.Contains compares case-sensitively,
                        // while the ItemDeleting test ignores case.
                        foreach (SPEventReceiverDefinition eventHandler in eventReceivers)
                        {
                            if (eventHandler.Type != SPEventReceiverType.ItemDeleting)
                            {
                                if (aryTypesToKeep.Contains(eventHandler.Class))
                                {
                                    try
                                    {
                                        eventLsit.Add(eventHandler);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Debug("Error in deleting eventHandler" + ex);
                                    }
                                }
                            }
                            else
                            {
                                if (eventHandler.Class.Equals("Talberen.ralneDor.ApplicationPages.CompletedDataFileDocEventHandler", StringComparison.InvariantCultureIgnoreCase) || eventHandler.Class.Equals("Talberen.ralneDor.ApplicationPages.QueryDataFilesDocEventHandler", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    try
                                    {
                                        eventLsit.Add(eventHandler);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Debug("Error in deleting eventHandler" + ex);
                                    }
                                }
                            }
                        }

                        //Delete eventhandler found in EventLsit
                        foreach (SPEventReceiverDefinition item in eventLsit)
                        {

                            // Deleting happens in a second loop because deleting while the
                            // receiver collection is being enumerated would change that collection
                            // mid-loop.
                            item.Delete();
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                // Errors are only logged, so callers cannot tell whether the receivers were
                // removed.
                Logger.Error("Error on deleting event handlers from document library", ex);

            }

        }

        /// <summary>
        /// To Get User
        /// </summary>
        /// <param name="item"></param>
        /// <param name="userField"></param>
        /// <returns></returns>
        public static SPUser GetUser(SPListItem item, SPField userField)
        {
            Logger.Debug("Entering...");
            // A null field value gives null without parsing.
            if (item[userField.InternalName] == null)
            {
                Logger.Debug("Internal name null");
                return null;
            }

            string userValue = item[userField.InternalName].ToString();
            Logger.Debug("Current value " + userValue);

            SPFieldUser fieldUser = (SPFieldUser)userField;
            // The stored value, in the form ID;#name such as 12;#User One, is parsed by the user
            // field into an SPFieldUserValue whose User is the matching SPUser. userField must be
            // a user field, or the cast throws.
            SPFieldUserValue fieldUserValue = (SPFieldUserValue)fieldUser.GetFieldValue(userValue);
            return fieldUserValue.User;
        }

        /// <summary>
        /// To Get User Email Id ByUserName
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrUserName"></param>
        /// <returns></returns>
        public static string GetUserEmailIdByUserName(string pstrSiteUrl, string pstrUserName)
        {
            string strEmailId = string.Empty;

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        // EnsureUser opens its own site and elevation. A login it cannot resolve
                        // gives the empty string, as does a user with no email address.
                        SPUser user = SPCommonFunctions.EnsureUser(pstrUserName, pstrSiteUrl);

                        if (user != null)
                        {
                            strEmailId = user.Email;
                        }
                    }
                }
            });
            return strEmailId;
        }

        /// <summary>
        /// To Get Locale ID From SiteUrl
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public static int GetLocaleIDFromSiteUrl(string pstrSiteUrl)
        {
            int intLocaleID = 1033;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        // The initial value is always replaced by the web's locale ID once the
                        // elevated block finishes; if the lookup throws, the exception reaches the
                        // caller.
                        intLocaleID = web.Locale.LCID;
                    }
                }
            });
            return intLocaleID;
        }
        /// <summary>
        /// To Check If Site Definition Instalation
        /// </summary>
        /// <returns></returns>
        public static bool CheckIfSiteDefinitionInstallation()
        {
            // Defaults to true, so a missing farm property reads as a site-definition
            // installation.
            bool blnRetValue = true;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                try
                {
                    if (SPFarm.Local.Properties.Contains("CentralSiteDefination"))
                    {
                        // Convert.ToBoolean accepts "True" or "False" in any letter case. Any
                        // other text throws FormatException, which is logged, and the default true
                        // is kept.
                        blnRetValue = Convert.ToBoolean(SPFarm.Local.Properties["CentralSiteDefination"].ToString());
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error occurred while checking Farm property for Site definition installation. ", ex);
                }
            });
            return blnRetValue;
        }

        /// <summary>
        /// To Check If Central Role DefinitionFeature Activated
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public static bool CheckIfCentralRoleDefinitionFeatureActivated(string pstrSiteUrl)
        {
            // A web-scoped check for a fixed feature ID, the same ID that
            // ActivateCentralRoleDefinitionFeature activates.
            return CheckIfFeatureActivatedOnSite(pstrSiteUrl, "DBAC6EC2-4942-4407-B705-6927D37042B3");
        }

        /// <summary>
        /// To Check If Central Non SiteDefinitionFeature Activated
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public static bool CheckIfCentralNonSiteDefinitionFeatureActivated(string pstrSiteUrl)
        {
            // A web-scoped check for a second fixed feature ID.
            return CheckIfFeatureActivatedOnSite(pstrSiteUrl, "3F9F71F7-C0BD-4387-A27A-535F5068CB47");
        }
        /// <summary>
        /// To Activate Central Role DefinitionFeature
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        public static void ActivateCentralRoleDefinitionFeature(string pstrSiteUrl)
        {
            using (SPSite site = new SPSite(pstrSiteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    web.AllowUnsafeUpdates = true;
                    // Passing force true activates the web feature even if it is already active.
                    web.Features.Add(new Guid("DBAC6EC2-4942-4407-B705-6927D37042B3"), true);
                    web.Update();
                    web.AllowUnsafeUpdates = false;
                }
            }
        }

        /// <summary>
        /// To Activate Dactivate CentralFeature
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        public static void ActivateDeActivateCentralFeature(string pstrSiteUrl)
        {
            using (SPSite site = new SPSite(pstrSiteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    web.AllowUnsafeUpdates = true;
                    // Removing and then re-adding the site-collection feature, both with force,
                    // makes it run its deactivation and then its activation again.
                    web.Site.Features.Remove(new Guid("1B197049-B703-47AE-9C55-6CD96601D149"), true);
                    web.Site.Features.Add(new Guid("1B197049-B703-47AE-9C55-6CD96601D149"), true);
                    web.Update();
                    web.AllowUnsafeUpdates = false;
                }
            }
        }
        /// <summary>
        /// To Get All Document Library Items From Folder
        /// </summary>
        /// <param name="pstrlistName"></param>
        /// <param name="pstrFolderUrl"></param>
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public static Microsoft.SharePoint.SPListItemCollection GetAllListItemsFromFolder(string pstrlistName, string pstrFolderUrl, string pstrSiteUrl)
        {
            Microsoft.SharePoint.SPListItemCollection objSPListItemCollection = null;

            try
            {
                using (SPSite site = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPList objSPList = web.Lists[pstrlistName];

                        SPView objSPViewDefault = null;
                        String strViewName = string.Empty;
                        // The list called "Tasks" uses the localized Tasks_MyTasks view name, and
                        // every other list the localized All_Documents name, both from the Core
                        // resources. A view name the list lacks makes the Views indexer throw.
                        if (pstrlistName.Equals("Tasks"))
                        {
                            strViewName = SPResources.GetLocalizedString(objSPList.ParentWeb, "Core", "Tasks_MyTasks");
                        }
                        else
                        {
                            strViewName = SPResources.GetLocalizedString(objSPList.ParentWeb, "Core", "All_Documents");
                        }
                        objSPViewDefault = objSPList.Views[strViewName];

                        // GetViewWithFields adds the well-known fields the list has to the view's
                        // field list, so the returned items carry them.
                        objSPViewDefault = GetViewWithFields(pstrlistName, objSPList, objSPViewDefault);

                        SPQuery objSPQuery = new SPQuery(objSPViewDefault);
                        objSPQuery.RowLimit = 0;
                        objSPQuery.DatesInUtc = true;

                        // An empty folder URL queries the list from its root; otherwise the query
                        // is limited to that folder.
                        if (!string.IsNullOrEmpty(pstrFolderUrl))
                        {
                            SPFolder objSPFolder = web.GetFolder(pstrFolderUrl);
                            objSPQuery.Folder = objSPFolder;
                        }

                        objSPListItemCollection = objSPList.GetItems(objSPQuery);
                        // Count loads the items while the web is still open.
                        int intItemCount = objSPListItemCollection.Count;
                    }

                }



            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while checking retriving file list.", ex);
                throw ex;
            }
            return objSPListItemCollection;
        }

        /// <summary>
        /// To Get File List
        /// </summary>
        /// <param name="pstrlistName"></param>
        /// <param name="pstrFolderUrl"></param>        
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public static System.Xml.XmlNode GetFileList(string pstrlistName, string pstrFolderUrl, string pstrSiteUrl)
        {
            System.Xml.XmlNode xmlnodeRecords = null;

            try
            {
                using (SPSite site = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPList objSPList = web.Lists[pstrlistName];

                        // Uses the list's default view as the base for the query.
                        SPView objSPViewDefault = objSPList.DefaultView;

                        objSPViewDefault = GetViewWithFields(pstrlistName, objSPList, objSPViewDefault);

                        SPQuery objSPQuery = new SPQuery(objSPViewDefault);
                        objSPQuery.RowLimit = 0;
                        objSPQuery.DatesInUtc = true;

                        if (!string.IsNullOrEmpty(pstrFolderUrl))
                        {
                            SPFolder objSPFolder = web.GetFolder(pstrFolderUrl);
                            objSPQuery.Folder = objSPFolder;
                        }

                        SPListItemCollection lisItems = objSPList.GetItems(objSPQuery);

                        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                        // lisItems.Xml is rowset XML: a root element whose first child is the
                        // schema and whose second child holds the rows.
                        doc.InnerXml = lisItems.Xml;

                        // Returns that second child, the data node with one child per item.
                        xmlnodeRecords = doc.ChildNodes[0].ChildNodes[1];
                    }

                }



            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while checking retriving file list.", ex);
                throw ex;
            }
            return xmlnodeRecords;
        }

        /// <summary>
        /// To Get All Doc Lib
        /// </summary>
        /// <returns>Dataset</returns>
        public static DataTable GetDoclibListWithInfo(string pstrSiteUrl)
        {
            Logger.Debug("Entering...");
            DataTable dtblReturn = null;
            try
            {

                using (SPSite site = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPListCollection listColl = web.Lists;

                        SPSiteDataQuery objSPSiteDataQuery = new SPSiteDataQuery();
                        // GetListsOfType returns every document library in the web, hidden ones
                        // included.
                        SPListCollection colLsts = (SPListCollection)web.GetListsOfType(SPBaseType.DocumentLibrary);

                        dtblReturn = new DataTable("DOCLIBINFO");
                        dtblReturn.Columns.Add("TITLE");
                        dtblReturn.Columns.Add("CONTENTTYPES");
                        dtblReturn.Columns.Add("GUID");
                        dtblReturn.Columns.Add("URL");

                        foreach (SPList list in colLsts)
                        {
                            DataRow tempRow = dtblReturn.NewRow();
                            tempRow["TITLE"] = list.Title;
                            tempRow["URL"] = list.RootFolder.Url;

                            foreach (SPContentType contType in list.ContentTypes)
                            {
                                // Content type names are joined with semicolons in list order, for
                                // example Document;Folder.
                                if (string.IsNullOrEmpty(tempRow["CONTENTTYPES"].ToString()))
                                {
                                    tempRow["CONTENTTYPES"] += contType.Name;
                                }
                                else
                                {
                                    tempRow["CONTENTTYPES"] += ";";
                                    tempRow["CONTENTTYPES"] += contType.Name;
                                }
                            }
                            // The library ID is stored in the GUID column next to its title and
                            // root folder URL.
                            tempRow["GUID"] = list.ID;
                            dtblReturn.Rows.Add(tempRow);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while  retriving Doc lib info.", ex);
                throw ex;
            }
            Logger.Debug("Exiting...");
            return dtblReturn;
        }

        /// <summary>
        /// This function gets all the document libraries which are having a specific content type.
        /// </summary>
        /// <param name="pstrContentType">String. The parent content type name.</param>
        /// <param name="pstrSiteUrl">String. The site url to scan.</param>
        /// <returns>DataTable. All the document libraries which are having that content type specified.</returns>
        public static DataTable GetDoclibOfSpecificCotentType(string pstrContentType, string pstrSiteUrl)
        {
            Logger.Debug("Entering...");
            DataTable dtblReturn = null;
            try
            {

                using (SPSite site = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPListCollection colLsts = (SPListCollection)web.GetListsOfType(SPBaseType.DocumentLibrary);

                        dtblReturn = new DataTable();
                        dtblReturn.Columns.Add("Title");
                        dtblReturn.Columns.Add("ID");
                        dtblReturn.Columns.Add("Url");

                        foreach (SPList spList in colLsts)
                        {
                            // Adds one row for each content type in a library whose name equals
                            // pstrContentType ignoring case. The row's Url joins the site URL and
                            // the library's root folder URL.
                            foreach (SPContentType contType in spList.ContentTypes)
                            {
                                if (contType.Name.Equals(pstrContentType, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    DataRow tempRow = dtblReturn.NewRow();
                                    tempRow["Title"] = spList.Title;
                                    tempRow["ID"] = spList.ID.ToString();
                                    tempRow["Url"] = CommonFunctions.CombineUrl(pstrSiteUrl, spList.RootFolder.Url);
                                    dtblReturn.Rows.Add(tempRow);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while  retriving Doc lib info.", ex);
                throw ex;
            }
            Logger.Debug("Exiting...");
            return dtblReturn;
        }

        /// <summary>
        /// To Move To RunComplete
        /// </summary>
        /// <param name="pobjSPListItem"></param>
        /// <param name="pstrCompletedDocumentLibraryURL"></param>
        public static string MoveToRunComplete(SPListItem pobjSPListItem, string pstrCompletedDocumentLibraryURL)
        {
            Logger.Debug("Entering...");

            string strItemUrl = CommonFunctions.CombineUrl(pobjSPListItem.Web.Url, pobjSPListItem.Url);

            Logger.Debug(" File Url : " + strItemUrl);
            // The workflow history is read while the item is still at its original URL and stored
            // on the moved item below.
            string strHistoryList = LogWorkflowHistoryList(pobjSPListItem.Web.Url, strItemUrl);

            // The new name is the current DateTime.Now.Ticks value, an underscore and the old
            // name; for example, a.xml becomes something like 638000000000000000_a.xml, so
            // repeated moves of the same name do not collide.
            string strCTime = DateTime.Now.Ticks.ToString() + "_" + pobjSPListItem.Name;

            string strListURl = CommonFunctions.CombineUrl(pstrCompletedDocumentLibraryURL, strCTime);

            // migrate the Query Data File to processed library
            pobjSPListItem.Web.AllowUnsafeUpdates = true;
            // MoveTo moves the file to the completed library under the new name.
            pobjSPListItem.File.MoveTo(strListURl);

            SPListItem objSPListItemInCompleted = pobjSPListItem.Web.GetListItem(strListURl);

            // The moved item gets a link to the supporting documents page and the collected
            // history text, saved with SystemUpdate.
            UpdateSupportingDocLink(objSPListItemInCompleted, strListURl, strHistoryList);
            
            // Returns the new URL of the moved file.
            return strListURl;
        }

        /// <summary>
        /// To Check If Workflow In Progress
        /// </summary>
        /// <param name="pstrFileURL"></param>
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public static bool CheckIfWorkflowInProgress(string pstrFileURL, string pstrSiteUrl)
        {
            SPSecurity.CodeToRunElevated del = null;
            Logger.Debug("Entering...");

            Logger.Debug("Parameters:  pstrFileURL : " + pstrFileURL + " pstrSiteUrl : " + pstrSiteUrl);
            bool blnWorkflowInProgress = false;
            try
            {
                if (del == null)
                    del = delegate ()
                    {
                        using (SPSite site = new SPSite(pstrSiteUrl))
                        {
                            using (SPWeb web = site.OpenWeb())
                            {
                                SPListItem objSPListItemFile = web.GetListItem(pstrFileURL);

                                Logger.Debug("List item created.");

                                SPWorkflowManager objSPWorkFLowManager = site.WorkflowManager;
                                Logger.Debug("Workflow manager object created.");

                                SPWorkflowCollection objSPWorkflowCollectionActive = objSPWorkFLowManager.GetItemActiveWorkflows(objSPListItemFile);
                                Logger.Debug("Active workflows on list item is : " + objSPWorkflowCollectionActive.Count);

                                // True as soon as the item has at least one active workflow.
                                if (objSPWorkflowCollectionActive.Count > 0)
                                {
                                    Logger.Debug("Workflow is in progress for file : " + pstrFileURL);
                                    blnWorkflowInProgress = true;
                                }
                            }
                        }
                    };

                SPSecurity.RunWithElevatedPrivileges(del);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                throw ex;
            }
            Logger.Debug("Exiting...");
            return blnWorkflowInProgress;
        }

        /// <summary>
        /// To Get RunTaskID
        /// </summary>
        /// <param name="pstrFileURL"></param>
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public static int GetRunTaskID(string pstrFileURL, string pstrSiteUrl)
        {
            SPSecurity.CodeToRunElevated del = null;
            Logger.Debug("Entering...");

            Logger.Debug("Parameters:  pstrFileURL : " + pstrFileURL + " pstrSiteUrl : " + pstrSiteUrl);
            int intRunTaskID = 0;
            try
            {
                if (del == null)
                    del = delegate ()
                    {
                        using (SPSite site = new SPSite(pstrSiteUrl))
                        {
                            using (SPWeb web = site.OpenWeb())
                            {
                                
                                SPListItem objSPListItemFile = web.GetListItem(pstrFileURL);
                                SPWorkflowManager objSPWorkFLowManager = site.WorkflowManager;
                                SPWorkflowCollection objSPWorkflowCollectionActive = objSPWorkFLowManager.GetItemActiveWorkflows(objSPListItemFile);
                                // Tasks holds the workflow tasks linked to this item.
                                SPWorkflowTaskCollection objTaskCollection = objSPListItemFile.Tasks;
                                bool blnIsCompleted = false;

                                int intTaskCount = objTaskCollection.Count;

                                SPWorkflowTask objTask = null;

                                string strUserName = web.CurrentUser.Name;
                                string strUserLogginName = web.CurrentUser.LoginName;

                                string strTaskContentType = string.Empty;

                                for (int i = 0; i < intTaskCount; i++)
                                {
                                    objTask = objTaskCollection[i];

                                    // Each task is recognised by the ID of its content type's
                                    // parent.
                                    strTaskContentType = objTask.ContentType.Parent.Id.ToString();

                                    if (objTask["ows_Completed"] != null)
                                    {
                                        blnIsCompleted = System.Convert.ToBoolean(objTask["ows_Completed"]);
                                    }

                                    if (!blnIsCompleted)
                                    {
                                        // The parent ID is compared with a fixed content type ID
                                        // ignoring case. A later match replaces an earlier one, so
                                        // the ID of the last matching task in collection order is
                                        // returned, or 0 when none match.
                                        if (strTaskContentType.Equals("0x01080100BA8100FB5D84425dAC276B01BA1442B2", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            intRunTaskID = objTask.ID;
                                        }
                                    }
                                }
                            }
                        }
                    };

                SPSecurity.RunWithElevatedPrivileges(del);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                throw ex;
            }
            return intRunTaskID;
        }

        /// <summary>
        /// To Get IS08601 Formatted String
        /// </summary>
        /// <param name="pdtToConvert"></param>
        /// <returns></returns>
        public static string GetISO8601FormattedString(DateTime pdtToConvert)
        {
            // SPUtility turns the date into the ISO 8601 text form that SharePoint uses, for
            // example in CAML date values.
            return SPUtility.CreateISO8601DateTimeFromSystemDateTime(pdtToConvert);
        }

        /// <summary>
        /// SendMailFromWorkflow with attachment
        /// </summary>
        /// <param name="strSiteUrl">the site url</param>
        /// <param name="strFileUrl">the file icon which is to be attachment file</param>
        /// <param name="strto">to which the mail is to be sent</param>
        /// <param name="strSubject">mail subject</param>
        /// <param name="strBody">mail body</param>
        /// <returns></returns>
        public static bool SendMailWithAttachment(string strSiteUrl, string strFileUrl, string strto, string strSubject, string strBody)
        {
            bool blnSendMail = true;
            try
            {
                // The SMTP server and sender address come from the outgoing mail settings of the
                // central administration web application. If they are not set, this throws and the
                // method returns false.
                String strOutboundMailServiceInstance
                   = SPAdministrationWebApplication.Local.OutboundMailServiceInstance.Server.Address;
                String strOutboundMailSenderAddress
                    = SPAdministrationWebApplication.Local.OutboundMailSenderAddress;


                System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();
                msg.From = new MailAddress(strOutboundMailSenderAddress);
                // A semicolon list is split and empty entries are skipped, so two addresses
                // followed by a trailing semicolon give two recipients.
                if (strto.Contains(";"))
                {
                    //This check if list of email ids are seperated by ;
                    string[] toList = strto.Split(';');
                    foreach (string toTemp in toList)
                    {
                        if (!string.IsNullOrEmpty(toTemp))
                        {
                            msg.To.Add(toTemp);
                        }
                    }
                }
                else
                {
                    msg.To.Add(strto);
                }
                msg.IsBodyHtml = true;
                msg.Subject = strSubject;
                msg.Body = strBody;

                WebClient client = new WebClient();
                // The file is downloaded from its URL using the process's default network
                // credentials.
                client.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                string filepath = strFileUrl;

                byte[] bytes = client.DownloadData(filepath);

                MemoryStream ms = new MemoryStream(bytes);
                // The attachment is named after the last segment of the file URL.
                msg.Attachments.Add(new Attachment(ms, System.IO.Path.GetFileName(filepath)));

                SmtpClient smtpClient = new SmtpClient(strOutboundMailServiceInstance);
                // Any failure up to and including sending is logged and reported as false.
                smtpClient.Send(msg);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                blnSendMail = false;
            }
            return blnSendMail;
        }

        /// <summary>
        /// To Get FormattedSP User
        /// </summary>
        /// <param name="pstrAssignedTo"></param>
        /// <param name="objSPWeb"></param>
        /// <returns></returns>
        public static string GetFormattedSPUser(String pstrAssignedTo, SPWeb objSPWeb)
        {
            string iUserId = GetUserIdFromName(objSPWeb, pstrAssignedTo).ToString();
            return iUserId + ";#" + pstrAssignedTo;
        }
        /// <summary>
        /// To Get Role Defination MameFromSiteURI
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pstrSiteURL"></param>
        /// <param name="expression"></param>
        /// <returns></returns>
        public static string GetRoleDefinationNameFromSiteURl<T>(string pstrSiteURL, Expression<Func<T>> expression)
        {
            uint intLocaleId = 0;
            using (SPSite objSPSite = new SPSite(pstrSiteURL))
            {
                using (SPWeb objSPWeb = objSPSite.OpenWeb())
                {
                    // A web with its own role definitions uses its own language. Otherwise the
                    // root web's language is used, since the web's role definitions come from
                    // there.
                    if (objSPWeb.HasUniqueRoleDefinitions)
                    {
                        intLocaleId = (uint)objSPWeb.Locale.LCID;
                    }
                    else
                    {
                        intLocaleId = (uint)objSPWeb.Site.RootWeb.Locale.LCID;
                    }
                    // The resource entry given by the expression is then resolved in that
                    // language.
                    return SPResources.GetLocalizedString<T>(Talberen_Common.ResourceManager.BaseName, expression, intLocaleId);
                }
            }
        }

        /// <summary>
        /// To get Role definition name from resource ID
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="pstrResourceId"></param>
        /// <returns>String</returns>
        public static string GetRoleDefinationNameFromRoleResourceId(string pstrSiteURL, string pstrResourceId)
        {
            uint intLocaleId = 0;
            using (SPSite objSPSite = new SPSite(pstrSiteURL))
            {
                using (SPWeb objSPWeb = objSPSite.OpenWeb())
                {
                    if (objSPWeb.HasUniqueRoleDefinitions)
                    {
                        intLocaleId = (uint)objSPWeb.Locale.LCID;
                    }
                    else
                    {
                        intLocaleId = (uint)objSPWeb.Site.RootWeb.Locale.LCID;
                    }

                    // Same language choice as the method above, but the resource entry is named by
                    // a string ID.
                    return SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, pstrResourceId, intLocaleId);
                }
            }
        }

        /// <summary>
        /// Current time in the time zone of the context user, or of the context web when the user
        /// has no regional settings. Needs a SharePoint request.
        /// </summary>
        public static DateTime GetCurrentDateTimeForUser()
        {
            SPTimeZone spTimeZone = GetUserTimeZone();
            return spTimeZone.UTCToLocalTime(DateTime.Now.ToUniversalTime());
        }

        /// <summary>
        /// Current time for a user given by login, using that user's regional settings, or the
        /// web's when the user has none or cannot be resolved.
        /// </summary>
        public static DateTime GetCurrentDateTimeForUser(string pstrSiteUrl, string pstrUserName)
        {
            SPTimeZone spTimeZone = GetUserTimeZone(pstrSiteUrl, pstrUserName);
            return spTimeZone.UTCToLocalTime(DateTime.Now.ToUniversalTime());
        }

        /// <summary>
        /// Treats pdtUserTime as local time of the context user and converts it to UTC.
        /// </summary>
        public static DateTime GetUTCDateTimeForUser(DateTime pdtUserTime)
        {
            SPTimeZone spTimeZone = GetUserTimeZone();
            return spTimeZone.LocalTimeToUTC(pdtUserTime);
        }

        public static string GetCreatorAndReviewerMailIDS(string pstrSiteUrl, string pstrFileURl)
        {
            Logger.Debug("Entering...");

            Logger.Debug("Parameters:  pstrSiteUrl : " + pstrSiteUrl + " pstrFileURl : " + pstrFileURl);

            string creatorAndReviewerEmailids = string.Empty;

            // Returns the empty string when the file does not exist.
            bool isListItemExists = CheckFileExistsOnSiteWithoutException(pstrSiteUrl, pstrFileURl);

            if (isListItemExists)
            {
                SPListItem itemFile = SPCommonFunctions.GetSPListItem(pstrSiteUrl, pstrFileURl);

                if (itemFile.Fields.GetFieldByInternalName("ContentType") != null)
                {
                    // For a MultipleQueryDoc item, the item is replaced by the linked item. Its
                    // path is read from a field whose name comes from a localized resource entry.
                    if (itemFile["ContentType"].ToString() == "MultipleQueryDoc")
                    {
                        string metaInfoFilePathName = SPResources.GetLocalizedString<string>(itemFile.Web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.MetaInfoFilePath);
                        string outerLinkFilePath = itemFile[metaInfoFilePathName].ToString();
                        Logger.Debug("outerLinkFilePath is " + outerLinkFilePath);
                        itemFile = SPCommonFunctions.GetSPListItem(pstrSiteUrl, outerLinkFilePath);
                    }
                }

                var reviewer = (SPUser)null;
                var author = (SPUser)null;
                // The reviewer is read only when the item has a Reviewer field.
                if (itemFile.Fields.GetFieldByInternalName("Reviewer") != null)
                {
                    reviewer = GetUser(itemFile, itemFile.Fields.GetFieldByInternalName("Reviewer")); 
                }
                if (itemFile.Fields.ContainsField("Author"))
                {
                    author = GetUser(itemFile, itemFile.Fields.GetFieldByInternalName("Author")); 
                }
                // The result is the author's address, then a semicolon and the reviewer's address.
                // With both, that gives "author;reviewer"; with only a reviewer, it gives
                // ";reviewer".
                if (author != null)
                {
                    creatorAndReviewerEmailids = author.Email;
                }
                if (reviewer != null)
                {
                    creatorAndReviewerEmailids = creatorAndReviewerEmailids + ";" + reviewer.Email;
                }
            }

            Logger.Debug("Exiting...");

            return creatorAndReviewerEmailids;
        }

        public static DateTime GetUTCDateTimeForUser(DateTime pdtUserTime, string pstrSiteUrl, string pstrUserName)
        {
            SPTimeZone spTimeZone = GetUserTimeZone(pstrSiteUrl, pstrUserName);
            return spTimeZone.LocalTimeToUTC(pdtUserTime);
        }

        public static DateTime GetUserDateTimeFromUTC(DateTime pdtUTCTime)
        {
            SPTimeZone spTimeZone = GetUserTimeZone();

            return spTimeZone.UTCToLocalTime(pdtUTCTime);
        }

        /// <summary>
        /// Adds a binding of the given role type for the user to the item. Inheritance is broken
        /// without copying on first use, and the item is saved with SystemUpdate(false). A login
        /// that cannot be resolved adds nothing, and errors are only logged.
        /// </summary>
        public static void SetItemLevelPermissions(string pstrSilteUrl, string pstrFileUrl, string pstrUserName, SPRoleType pobjSPRoleType)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(pstrSilteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        try
                        {
                            SPListItem objSPListItemFile = web.GetListItem(pstrFileUrl);
                            SPUser spUser = null;
                            spUser = SPCommonFunctions.EnsureUser(pstrUserName, pstrSilteUrl);
                            if (!objSPListItemFile.HasUniqueRoleAssignments)
                            {
                                objSPListItemFile.BreakRoleInheritance(false);
                            }
                            if (spUser != null)
                            {
                                SPRoleAssignment roleAssignment = new SPRoleAssignment(spUser);
                                SPRoleDefinition roleDefinition = web.RoleDefinitions.GetByType(pobjSPRoleType);
                                roleAssignment.RoleDefinitionBindings.Add(roleDefinition);
                                objSPListItemFile.RoleAssignments.Add(roleAssignment);
                            }
                            objSPListItemFile.SystemUpdate(false);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error occured: ", ex);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// To Get Task List Name
        /// </summary>
        /// <param name="pstrFileURL"></param>
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public static string GetTaskListName(string pstrFileURL, string pstrSiteUrl)
        {
            SPSecurity.CodeToRunElevated del = null;
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  pstrFileURL : " + pstrFileURL + " pstrSiteUrl : " + pstrSiteUrl);
            string strtaskTistname = string.Empty;
            try
            {
                if (del == null)
                    del = delegate ()
                    {
                        using (SPSite site = new SPSite(pstrSiteUrl))
                        {
                            using (SPWeb web = site.OpenWeb())
                            {
                                SPListItem objSPListItemFile = web.GetListItem(pstrFileURL);
                                Logger.Debug("ListItem Created successfully.");
                                SPWorkflowManager objSPWorkFLowManager = site.WorkflowManager;
                                Logger.Debug("WorkflowManager Created successfully.");
                                SPWorkflowCollection objSPWorkflowCollectionActive = objSPWorkFLowManager.GetItemActiveWorkflows(objSPListItemFile);
                                Logger.Debug("SPWorkflowCollectionActive Created successfully.");
                                SPWorkflowTaskCollection objTaskCollection = objSPListItemFile.Tasks;
                                Logger.Debug("SPWorkflowTaskCollection Created successfully.");
                                int intTaskCount = objTaskCollection.Count;
                                Logger.Debug("tasks count = " + intTaskCount);
                                // The title of the first task's parent list, or the empty string
                                // when the item has no tasks.
                                if (intTaskCount > 0)
                                {
                                    Logger.Debug("Task count greater than zero");
                                    strtaskTistname = objTaskCollection[0].ParentList.Title;
                                    Logger.Debug("strtaskTistname" + strtaskTistname);

                                }
                            }
                        }
                    };

                SPSecurity.RunWithElevatedPrivileges(del);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                throw ex;
            }
            return strtaskTistname;
        }

        /// <summary>
        /// Converts a UTC time into the local time of the given user, using GetUserTimeZone with
        /// that user's login.
        /// </summary>
        public static DateTime GetUserDateTimeFromUTC(DateTime pdtUTCTime, string pstrSiteUrl, string pstrUserName)
        {
            SPTimeZone spTimeZone = GetUserTimeZone(pstrSiteUrl, pstrUserName);
            return spTimeZone.UTCToLocalTime(pdtUTCTime);
        }

        public static SPUser GetSPUserFromName(string siteUrl, string puserName)
        {
            SPPrincipalInfo principalInfo = null;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(siteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        // The name is resolved against every principal type and source under
                        // elevated rights. No result, or a principal ID of -1, gives null.
                        principalInfo = SPUtility.ResolvePrincipal(web, puserName, SPPrincipalType.All, SPPrincipalSource.All, null, false);
                    }
                }
            });
            if (principalInfo == null || principalInfo.PrincipalId == -1)
            {
                return null;
            }
            else
            {
                // Otherwise EnsureUser returns the SPUser, adding the user to the web if needed.
                return EnsureUser(puserName, siteUrl);
            }
        }

        /// <summary>
        /// Same rule as the overload above, but resolved without elevation against the given web;
        /// EnsureUser still opens its own site from that web's URL.
        /// </summary>
        public static SPUser GetSPUserFromName(SPWeb site, string puserName)
        {
            SPPrincipalInfo principalInfo = SPUtility.ResolvePrincipal(site, puserName, SPPrincipalType.All, SPPrincipalSource.All, null, false);
            if (principalInfo == null || principalInfo.PrincipalId == -1)
            {
                return null;
            }
            else
            {
                return EnsureUser(puserName, site.Url);
            }
        }

        /// <summary>
        /// To Check Timer Job Exists
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <returns></returns>
        public static bool CheckTimerJobExists(string pstrSiteURL)
        {
            Logger.Debug("Entering...");
            bool blnTimerJobActivated = false;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                SPSecurity.CodeToRunElevated del = null;
                using (SPSite objSPSite = new SPSite(pstrSiteURL))
                {
                    try
                    {
                        if (del == null)
                            del = delegate ()
                            {
                                using (SPSite objSPSiteTemp = new SPSite(pstrSiteURL))
                                {
                                    // Scans every job definition of the web application for one
                                    // whose name matches the fixed job name exactly. It does not
                                    // stop at the first match, but any match makes the result
                                    // true.
                                    foreach (SPJobDefinition job in objSPSiteTemp.WebApplication.JobDefinitions)
                                    {
                                        if (job.Name == "Talberen CENTRAL Jobs")
                                        {
                                            Logger.Debug("Timer Job Found");
                                            blnTimerJobActivated = true;
                                        }
                                    }
                                }
                            };

                        SPSecurity.RunWithElevatedPrivileges(del);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error", ex);
                        throw ex;
                    }
                }
            });
            return blnTimerJobActivated;
        }

        /// <summary>
        /// To Check Timer Job Feature Activated
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <returns></returns>
        public static bool CheckTimerJobFeatureActivated(string pstrSiteURL)
        {
            bool blnFeatureActivated = false;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite objSPSite = new SPSite(pstrSiteURL))
                {
                    try
                    {
                        Logger.Debug("Entering...");
                        SPWebApplication webApp = objSPSite.WebApplication;
                        // Reads the web-application-scoped features, where activation of the timer
                        // job feature is recorded.
                        SPFeatureCollection features = webApp.Features;

                        Guid guidFeature = new Guid("226FC810-9086-4fae-B5EC-884C4C2BDAE0");
                        foreach (SPFeature feature in features)
                        {
                            if (feature.DefinitionId.Equals(guidFeature))
                            {
                                blnFeatureActivated = true;
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error", ex);
                        throw ex;
                    }
                }
            });
            Logger.Debug("blnFeatureActivated : " + blnFeatureActivated);
            return blnFeatureActivated;
        }

        /// <summary>
        /// To Activate Timer Job Feature
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        public static void ActivateTimerJobFeature(string pstrSiteURL)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite objSPSite = new SPSite(pstrSiteURL))
                {
                    try
                    {
                        Logger.Debug("Activating timer job feature.");
                        SPWebApplication webApp = objSPSite.WebApplication;
                        SPFeatureCollection features = webApp.Features;
                        Guid guidFeature = new Guid("226FC810-9086-4fae-B5EC-884C4C2BDAE0");
                        // Activates the feature on the web application and saves the application
                        // with Update. Errors are logged and rethrown.
                        webApp.Features.Add(guidFeature);
                        webApp.Update();
                        Logger.Debug("Timer job activated successfully.");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error", ex);
                        throw ex;
                    }
                }
            });
        }

        public static void ActivateSiteCollFeature(string pstrSiteURL, string strFeatureGuid)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite objSPSiteTemp = new SPSite(pstrSiteURL))
                {
                    try
                    {
                        Logger.Debug("Activating timer job feature.");
                        // Activates the given site-collection feature with force true, even if it
                        // is already active.
                        objSPSiteTemp.Features.Add(new Guid(strFeatureGuid), true);
                        Logger.Debug("Timer job activated successfully.");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error", ex);
                        throw ex;
                    }
                }
            });
        }
        /// <summary>
        /// To Ensure Folder
        /// </summary>
        /// <param name="pstrParentFolderPath"></param>
        /// <param name="pintDepth"></param>
        /// <param name="objSPWeb"></param>
        public static void EnsureFolder(string pstrParentFolderPath, int pintDepth, SPWeb objSPWeb)
        {
            // Creates the missing folders of pstrParentFolderPath, going up at most pintDepth
            // levels. Example: with Lib/a/b/c missing and depth 6, it first ensures Lib/a/b with
            // depth 5, then adds c under it.
            SPFolder objParentFolder = objSPWeb.GetFolder(pstrParentFolderPath);
            // A depth below 1 stops the recursion, so folders more than pintDepth levels above the
            // target are never created.
            if (pintDepth < 1)
            {
                return;
            }
            // An existing folder ends that branch of the recursion.
            if (objParentFolder.Exists)
            {
                return;
            }

            string strFolderName = System.IO.Path.GetFileName(pstrParentFolderPath);

            // A path that has to be created must contain a slash, because the parent path is
            // everything before the last one.
            string strParentPath = pstrParentFolderPath.Remove(pstrParentFolderPath.LastIndexOf("/"));

            pintDepth--;
            // The parent is ensured before the child is added, so the folders are created from the
            // top down.
            EnsureFolder(strParentPath, pintDepth, objSPWeb);
            SPFolder objParentOfParent = objSPWeb.GetFolder(strParentPath);
            objParentOfParent.SubFolders.Add(strFolderName);
        }

        public static SPListItem UploadQueryDataFileAfterCallBack(byte[] pDataSource, string pstrSiteUrl, string pstrResultFileName, int pintFileUpdateSleep)
        {
            Logger.Debug("Entering...");
            Logger.Debug("DLQ file uplaod Started");
            Hashtable objHstMetaInfo = new Hashtable();

            SPListItem objSPListItem = null;

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite objSPSite = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb objSPWeb = objSPSite.OpenWeb())
                    {
                        #region GetFileData

                        byte[] Data = pDataSource;

                        #endregion

                        objSPWeb.AllowUnsafeUpdates = true;

                        // Whether the file exists is checked before any folder is created; that
                        // decides between overwrite and add below.
                        bool fileexits = SPCommonFunctions.CheckFileExistsOnSiteWithoutException(pstrSiteUrl, pstrResultFileName);

                        // Make sure the folder exists, if not create the folder.

                        SPFolder objSPFolder = null;
                        string strSPFolderName = string.Empty;

                        // pstrResultFileName must have the form library/folder/file. For
                        // Lib/Folder/file.xml, the folder is Lib/Folder.
                        string strResultFolder = pstrResultFileName.Remove(pstrResultFileName.LastIndexOf("/"));
                        strSPFolderName = System.IO.Path.GetFileName(strResultFolder);

                        // Cutting off two path segments leaves the library part, Lib, which is
                        // joined with Forms/AllItems.aspx to give the URL used to find the
                        // library.
                        string strListUrl = pstrResultFileName.Substring(0, pstrResultFileName.LastIndexOf("/"));
                        strListUrl = strListUrl.Substring(0, strListUrl.LastIndexOf("/"));
                        strListUrl = CommonFunctions.CombineUrl(strListUrl, "Forms/AllItems.aspx");

                        // If the library cannot be found, the upload stops with a localized
                        // exception before any folder is created.
                        SPList objDocumentLibrary = SPCommonFunctions.GetDocumentLibraryIfExistByUrl(pstrSiteUrl, strListUrl);
                        if (objDocumentLibrary == null)
                        {
                            throw new Exception(SPResources.GetLocalizedString<string>(objSPWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.IDM_QueryDocLibNotFound));
                        }

                        objSPFolder = objSPWeb.GetFolder(strResultFolder);
                        if (!objSPFolder.Exists)
                        {
                            // Creates the missing result folder, going up at most six levels.
                            SPCommonFunctions.EnsureFolder(strResultFolder, 6, objSPWeb);
                            objSPFolder = objSPWeb.GetFolder(strResultFolder);
                        }

                        if (fileexits)
                        {
                            // An existing file is checked out, overwritten with the new bytes, and
                            // checked in as a major version if still checked out.
                            SPListItem objSPListItem1 = objSPWeb.GetListItem(pstrResultFileName);
                            objSPListItem1.Web.AllowUnsafeUpdates = true;
                            objSPListItem1.File.CheckOut();

                            objSPListItem1.File.SaveBinary(Data);
                            objSPListItem1.File.Update();

                            if (SPCommonFunctions.IsFileCheckedOut(objSPListItem1.File))
                            {
                                objSPListItem1.File.CheckIn("QUERY Run", SPCheckinType.MajorCheckIn);
                            }

                            objSPListItem1.Web.AllowUnsafeUpdates = false;

                        }
                        else
                        {
                            // The new file with new name
                            SPFile objNew = objSPWeb.Files.Add(pstrResultFileName, Data);
                            if (SPCommonFunctions.IsFileCheckedOut(objNew))
                            {
                                objNew.CheckIn("QUERY Run", SPCheckinType.MajorCheckIn);
                            }
                        }

                        objSPWeb.AllowUnsafeUpdates = false;

                        Logger.Debug("File uploaded successfully with name : " + pstrResultFileName);

                        // The item is read again through GetSPListItem, which runs its own
                        // elevation and throws if the file is not there.
                        objSPListItem = SPCommonFunctions.GetSPListItem(pstrSiteUrl, pstrResultFileName);
                    }
                }
            });

            Logger.Debug("Upload file after run Completed");
            return objSPListItem;
        }

        /// <summary>
        /// To Get FormattedSP User
        /// </summary>
        /// <param name="pstrAssignedTo"></param>
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public static string GetFormattedSPUser(String pstrAssignedTo, string pstrSiteUrl)
        {
            string iFormattedUser = string.Empty;
            using (SPSite objSPSite = new SPSite(pstrSiteUrl))
            {
                using (SPWeb objSPWeb = objSPSite.OpenWeb())
                {
                    string iUserId = GetUserIdFromName(objSPWeb, pstrAssignedTo).ToString();
                    iFormattedUser = iUserId + ";#" + pstrAssignedTo;
                }
            }
            return iFormattedUser;
        }




        public static bool IsFileCheckedOut(SPFile pobjSPFile)
        {
            bool blnRetVal = false;
            // Any check-out type other than None counts as checked out.
            blnRetVal = pobjSPFile.CheckOutType != SPFile.SPCheckOutType.None;
            return blnRetVal;
        }

        public static void GetItemWorkflowAndTask(string pstrSiteURL, string pstrFileURL, string pstrUserName, DataSet dsetReturn)
        {

            SPSecurity.CodeToRunElevated del = null;

            DataRow drow = null;

            try
            {
                if (del == null)
                    del = delegate ()
                    {
                        // One row is added to the WorkFlow table before the site is opened; its
                        // columns are filled later through the same row object. The dataset must
                        // provide a WorkFlow table with WorkFlowStart and WorkFlowHistory columns
                        // and a Tasks table with Title and EditURL columns.
                        drow = dsetReturn.Tables["WorkFlow"].NewRow();
                        drow["WorkFlowStart"] = string.Empty;
                        drow["WorkFlowHistory"] = string.Empty;

                        dsetReturn.Tables["WorkFlow"].Rows.Add(drow);

                        using (SPSite site = new SPSite(pstrSiteURL))
                        {
                            using (SPWeb web = site.OpenWeb())
                            {
                                SPListItem objSPListItemFile = web.GetListItem(pstrFileURL);
                                
                                SPWorkflowManager objSPWorkFLowManager = site.WorkflowManager;
                                SPWorkflowCollection objSPWorkflowCollectionActive = objSPWorkFLowManager.GetItemActiveWorkflows(objSPListItemFile);                                
                                SPList spWorkflowListforTask = objSPListItemFile.ParentList;

                                String strWorkflowStartURl = string.Empty;
                                // With no active workflow, the row gets a start link of the form
                                // Workflow.aspx?ID=itemId&List={listId}. Its history link points
                                // to the last workflow ever run on the item, if there is one.
                                if (objSPWorkflowCollectionActive.Count == 0)
                                {
                                    strWorkflowStartURl = CommonFunctions.CombineUrl(web.Url, "_layouts/Workflow.aspx?") + "ID=" + objSPListItemFile.ID + "&List={" + spWorkflowListforTask.ID.ToString() + "}";
                                    drow["WorkFlowStart"] = strWorkflowStartURl;

                                    objSPWorkflowCollectionActive = objSPWorkFLowManager.GetItemWorkflows(objSPListItemFile);
                                    if (objSPWorkflowCollectionActive.Count > 0)
                                    {
                                        drow["WorkFlowHistory"] = GetWorkflowHistoryUrl(objSPWorkflowCollectionActive[(objSPWorkflowCollectionActive.Count) - 1], spWorkflowListforTask.ID.ToString(), pstrSiteURL);
                                    }
                                    Logger.Debug("No active workflow found on item. Start workflow url is: " + strWorkflowStartURl);
                                }
                                else
                                {
                                    // With an active workflow, the history link points to the
                                    // first active one.
                                    drow["WorkFlowHistory"] = GetWorkflowHistoryUrl(objSPWorkflowCollectionActive[0], spWorkflowListforTask.ID.ToString(), pstrSiteURL);
                                }

                                Logger.Debug("Workflow datatable poputale complete");

                                SPWorkflowTaskCollection objTaskCollection_1 = objSPListItemFile.Tasks;

                                drow = null;
                                bool blnIsCompleted = false;
                                string strLogginTaskURL = string.Empty;
                                string strTemp = string.Empty;
                                string strId;

                                // The user is resolved once. When that fails, objUser is null and
                                // no task rows are added.
                                SPUser objUser = GetSPUserFromName(web, pstrUserName);

                                int intIndex = 0;
                                int intTaskCount = objTaskCollection_1.Count;

                                string TaskURL = string.Empty;
                                string strFilterString = string.Empty;
                                Logger.Debug("No of Task found on item: " + intTaskCount);

                                SPWorkflowTask objTask = null;

                                for (int i = 0; i < intTaskCount; i++)
                                {
                                    objTask = objTaskCollection_1[i];

                                    if (objTask["ows_Completed"] != null)
                                    {
                                        blnIsCompleted = System.Convert.ToBoolean(objTask["ows_Completed"]);
                                    }

                                    string strAssignedToFieldValue = string.Empty;
                                    if (objTask["AssignedTo"] != null)
                                    {
                                        // AssignedTo holds a value like 12;#User One. Removing
                                        // everything up to and including the first # leaves User
                                        // One; a value with no # stays whole.
                                        intIndex = objTask["AssignedTo"].ToString().IndexOf('#');
                                        strAssignedToFieldValue = objTask["AssignedTo"].ToString().Remove(0, intIndex + 1);
                                    }

                                    if (!blnIsCompleted)
                                    {
                                        // A task matches when the assigned name equals the user's
                                        // display name or login name, ignoring case.
                                        if (objUser != null && (strAssignedToFieldValue.Equals(objUser.Name, StringComparison.InvariantCultureIgnoreCase) || strAssignedToFieldValue.Equals(objUser.LoginName, StringComparison.InvariantCultureIgnoreCase)))
                                        {
                                            Logger.Debug("Found active task for current user Parameter user name: " + pstrUserName + " User dsiplay name: " + objUser.Name + "User Login name:" + objUser.LoginName);

                                            DataTable dtblTasks = dsetReturn.Tables["Tasks"];
                                            drow = dtblTasks.NewRow();

                                            if (objTask.Fields.ContainsField("ows_Title"))
                                            {
                                                if (objTask["ows_Title"] != null)
                                                {
                                                    drow["Title"] = objTask["ows_Title"].ToString();
                                                }

                                            }
                                           
                                            TaskURL = objTask.Xml;
                                            // 17 is the length of ows_EditFormURL= (16) plus the
                                            // opening quote, so the text starts at the URL. It
                                            // then runs up to the next apostrophe, which turns
                                            // ows_EditFormURL='/Lists/Tasks/EditForm.aspx' into
                                            // /Lists/Tasks/EditForm.aspx.
                                            TaskURL = TaskURL.Substring(TaskURL.IndexOf("ows_EditFormURL=") + 17);
                                            TaskURL = TaskURL.Substring(0, TaskURL.IndexOf("'"));

                                            strId = objTask.ParentList.ID.ToString();

                                            // The edit link gets the task ID and braced list ID as
                                            // query values and is joined with the web URL.
                                            strLogginTaskURL = TaskURL + "?ID=" + objTask.ID + "&List={" + strId + "}";
                                            drow["EditURL"] = CommonFunctions.CombineUrl(web.Url, strLogginTaskURL);

                                            dtblTasks.Rows.Add(drow);
                                        }
                                    }
                                }
                            }
                        }
                    };

                SPSecurity.RunWithElevatedPrivileges(del);
                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Adds to pdtblTasks one row for each task of the file that is not completed and is
        /// assigned to the given display or login name. The table must have Title, ID, UniqueID and
        /// EditURL columns.
        /// </summary>
        public static void GetFileTasks(string pstrSiteURL, string pstrFileURL, string pstrCurrentUserName, string pstrCurrentUserLogginName, string pstrCultureInfo, DataTable pdtblTasks)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(pstrSiteURL))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPListItem objSPListItemFile = web.GetListItem(pstrFileURL);
                        SPWorkflowManager objSPWorkFLowManager = site.WorkflowManager;
                        SPWorkflowCollection objSPWorkflowCollectionActive = objSPWorkFLowManager.GetItemActiveWorkflows(objSPListItemFile);
                        SPList objSPListTaskList = objSPListItemFile.ParentList;

                        SPWorkflowTaskCollection objTaskCollection_1 = objSPListItemFile.Tasks;

                        DataRow drow = null;
                        bool blnIsCompleted = false;
                        string strLogginTaskURL = string.Empty;
                        string strId = string.Empty;

                        int intTaskCount = objTaskCollection_1.Count;

                        SPWorkflowTask objTask = null;

                        for (int i = 0; i < intTaskCount; i++)
                        {
                            objTask = objTaskCollection_1[i];
                            
                            if (objTask["ows_Completed"] != null)
                            {
                                blnIsCompleted = System.Convert.ToBoolean(objTask["ows_Completed"]);
                            }
                            if (!blnIsCompleted)
                            {
                                string strAssignedToFieldValue = string.Empty;
                                if (objTask["AssignedTo"] != null)
                                {
                                    int intIndex = objTask["AssignedTo"].ToString().IndexOf('#');
                                    strAssignedToFieldValue = objTask["AssignedTo"].ToString().Remove(0, intIndex + 1);
                                }

                                if (strAssignedToFieldValue.Equals(pstrCurrentUserName, StringComparison.InvariantCultureIgnoreCase) || strAssignedToFieldValue.Equals(pstrCurrentUserLogginName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    drow = pdtblTasks.NewRow();

                                    // Tasks with no title keep the placeholder "(no title)".
                                    drow["Title"] = "(no title)";
                                    if (objTask.Fields.ContainsField("ows_Title"))
                                    {
                                        if (objTask["ows_Title"] != null)
                                        {
                                            drow["Title"] = objTask["ows_Title"].ToString();
                                        }

                                    }

                                    drow["ID"] = objTask.ID;
                                    drow["UniqueID"] = objTask.UniqueId;
                                    string TaskURL = objTask.Xml;
                                    TaskURL = TaskURL.Substring(TaskURL.IndexOf("ows_EditFormURL=") + 17);
                                    TaskURL = TaskURL.Substring(0, TaskURL.IndexOf("'"));

                                    strId = objTask.ParentList.ID.ToString();

                                    // The edit URL is built like the one in
                                    // GetItemWorkflowAndTask, plus CallApp=1 and the caller's
                                    // culture as query values.
                                    strLogginTaskURL = TaskURL + "?ID=" + objTask.ID + "&List={" + strId + "}&CallApp=1&CultureInfo=" + pstrCultureInfo;

                                    drow["EditURL"] = CommonFunctions.CombineUrl(web.Url, strLogginTaskURL);

                                    pdtblTasks.Rows.Add(drow);
                                }
                            }

                        }
                    }
                }
            });
        }

        /// <summary>
        /// To Get Scurrent User Tasks
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="pstrUserName"></param>
        /// <param name="pdtbl"></param>
        public static void GetCurrentUserTasks(string pstrSiteURL, string pstrUserName, DataTable pdtbl)
        {
            
            DataRow drow = null;
            try{ 
            using (SPSite site = new SPSite(pstrSiteURL))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    // The localized name of the built-in Task content type, used to pick the lists
                    // that hold tasks.
                    string taskCT = SPResources.GetLocalizedString(web, "Core", "Task");
                    SPUser objUser = GetSPUserFromName(web, pstrUserName);
                    // A user that cannot be resolved returns early with the table unchanged.
                    if (objUser == null)
                    {
                        return;
                    }
                    // The filter is the user ID followed by a semicolon, for example "15;".
                    // AssignedTo values start with the ID and ;#, so 15;#Name matches and
                    // 156;#Name does not.
                    string strFilterString = objUser.ID + ";";
                    // Every list in the web that has a content type with that name is searched.
                    var libs = web.Lists.OfType<SPList>().Where(l => l.ContentTypes[taskCT]  != null).ToList();

                        SPListItemCollection coll=null;
                        SPView objSPViewDefault = null;
                        SPQuery objSPQuery = null;

                        #region GetListItems

                        SPFieldCollection spFieldList;
                        string strFieldValue = string.Empty;

                        foreach (var lib in libs)
                        {
                            objSPViewDefault = lib.DefaultView;
                            objSPViewDefault = GetViewWithFields(lib.Title, lib, objSPViewDefault);

                            objSPQuery = new SPQuery(objSPViewDefault);
                            objSPQuery.RowLimit = 0;
                            objSPQuery.DatesInUtc = true;

                            coll = lib.GetItems(objSPQuery);

                            foreach (SPListItem objTempListItem in coll)
                            {
                                // We will do a manual filter because the Contains filter always brings in false positive results,
                                // i.e. looking up user id 1 may also return records where the user id 15 or 156 is populated.
                                try
                                {
                                    spFieldList = objTempListItem.Fields;
                                    strFieldValue = string.Empty;
                                    // Items whose list has no AssignedTo field, or whose
                                    // AssignedTo is empty, are not filtered out and are added to
                                    // the table.
                                    if (spFieldList.ContainsField("AssignedTo"))
                                    {
                                        if (objTempListItem["AssignedTo"] != null)
                                        {
                                            strFieldValue = objTempListItem["AssignedTo"].ToString();
                                            if (!strFieldValue.StartsWith(strFilterString, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                continue;
                                            }
                                        }
                                    }

                                    // pdtbl must have the columns filled below, such as
                                    // "ows_Created Date", ows_Id and ows_Title. Each is set only
                                    // when the field exists and is not null.
                                    drow = pdtbl.NewRow();

                                    if (spFieldList.ContainsField("Created_x0020_Date"))
                                    {
                                        if (objTempListItem["Created_x0020_Date"] != null)
                                        {
                                            drow["ows_Created Date"] = objTempListItem["Created_x0020_Date"];
                                        }
                                    }

                                    if (spFieldList.ContainsField("ID"))
                                    {
                                        if (objTempListItem["ID"] != null)
                                        {
                                            drow["ows_Id"] = objTempListItem["ID"];
                                        }
                                    }
                                    if (spFieldList.ContainsField("PercentComplete"))
                                    {
                                        if (objTempListItem["PercentComplete"] != null)
                                        {
                                            drow["ows_PercentComplete"] = objTempListItem["PercentComplete"];
                                        }
                                    }
                                    if (spFieldList.ContainsField("Status"))
                                    {
                                        if (objTempListItem["Status"] != null)
                                        {
                                            drow["ows_Status"] = objTempListItem["Status"];
                                        }
                                    }
                                    if (spFieldList.ContainsField("UniqueId"))
                                    {
                                        if (objTempListItem["UniqueId"] != null)
                                        {
                                            drow["ows_UniqueId"] = objTempListItem["UniqueId"];
                                        }
                                    }
                                    if (spFieldList.ContainsField("WorkflowLink"))
                                    {
                                        if (objTempListItem["WorkflowLink"] != null)
                                        {
                                            drow["ows_WorkflowLink"] = objTempListItem["WorkflowLink"];
                                        }
                                    }
                                    if (spFieldList.ContainsField("Priority"))
                                    {
                                        if (objTempListItem[SPBuiltInFieldId.Priority] != null)
                                        {
                                            drow["ows_Priority"] = objTempListItem[SPBuiltInFieldId.Priority];
                                        }
                                    }
                                    if (spFieldList.ContainsField("Title"))
                                    {
                                        if (objTempListItem[SPBuiltInFieldId.Title] != null)
                                        {
                                            drow["ows_Title"] = objTempListItem[SPBuiltInFieldId.Title];
                                        }
                                    }

                                    pdtbl.Rows.Add(drow);
                                }
                                catch (Exception ex)
                                {
                                    // An item that fails is logged, and the loop goes on with the
                                    // next item.
                                    Logger.Error(ex.Message, ex);
                                }
                            }
                        }
                        #endregion GetListItems
                    }
                }}
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                throw ex;
            }

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// To Get List By URL
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrListUrl"></param>
        /// <returns></returns>
        public static SPList GetListByURL(string pstrSiteUrl, string pstrListUrl)
        {
            SPList objSPList = null;

            using (SPSite site = new SPSite(pstrSiteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    // GetList takes the list's URL and throws when it does not point to a list.
                    objSPList = web.GetList(pstrListUrl);
                }
            }

            return objSPList;
        }

        /// <summary>
        /// To Get Tcode Value For DataFile
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="objSPListItem"></param>
        /// <param name="puintLcid"></param>
        /// <returns></returns>
        public static string GetTcodeValueForDataFile(string pstrSiteUrl, SPListItem objSPListItem, uint puintLcid)
        {
            string strMetaTcode = string.Empty;
            string shuttleFilePath = string.Empty;
            string strMultipleFileTcode = string.Empty;
            ArrayList alstSchemaFields;

            if (objSPListItem["ShuttleFilePath"] != null)
            {
                shuttleFilePath = objSPListItem["ShuttleFilePath"].ToString();
            }

            // A ShuttleFilePath holding the multi-file marker names an item whose MetaInfo
            // FilePath field points to an XML file that lists several files.
            if (shuttleFilePath.Contains("MultiplralneDorFiles"))
            {
                Logger.Debug("Entering If condition for multiplralnedorfile");
                //this is the multi file type we need to process

                alstSchemaFields = new ArrayList();
                alstSchemaFields.Add("MetaInfo FilePath");

                Hashtable objHstMetaInfo = GetListItemMetaInfo(pstrSiteUrl, shuttleFilePath, alstSchemaFields);

                // Fails if the linked item lacks that field, because the table then has no entry
                // for it.
                shuttleFilePath = objHstMetaInfo["MetaInfo FilePath"].ToString();
                Logger.Debug("link ShuttleFilePath is " + shuttleFilePath);

                Stream xmlStream = GetFile(pstrSiteUrl, shuttleFilePath);
                System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                xDoc.Load(xmlStream);
                Logger.Debug("XML file loaded successfully");

                string strExpression = string.Empty;

                strExpression = "DocumentElement/MultiplralneDorFiles";


                // Each matching node with child elements adds its TCode text, and the codes are
                // joined with semicolons, for example A1;B2.
                System.Xml.XmlNodeList nodeLst = xDoc.SelectNodes(strExpression);
                string strTablesUsed = string.Empty;

                Logger.Debug("iterate through all the files. and count = " + nodeLst.Count);

                foreach (System.Xml.XmlNode fileNode in nodeLst)
                {
                    if (fileNode.ChildNodes.Count != 0)
                    {
                        if (string.IsNullOrEmpty(strMultipleFileTcode))
                        {
                            strMultipleFileTcode = fileNode["TCode"].InnerText.ToString();

                        }
                        else
                        {
                            strMultipleFileTcode += ";";
                            strMultipleFileTcode += fileNode["TCode"].InnerText.ToString();
                        }
                    }
                }
                strMetaTcode = strMultipleFileTcode;
            }
            else
            {
                if (objSPListItem["TCode"] != null)
                    strMetaTcode = objSPListItem["TCode"].ToString();
                else
                {
                    // A single-file item with no TCode throws a localized error in the language
                    // given by puintLcid.
                    throw new Exception(SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common._BAL_IDS_MetadataTCode__, puintLcid));
                }
            }

            return strMetaTcode;
        }


        #region Private functions

        /// <summary>
        /// To Get User TimeZone
        /// </summary>
        /// <returns></returns>
        private static SPTimeZone GetUserTimeZone()
        {
            if (SPContext.Current != null)
            {
                SPUser objSPUser = SPContext.Current.Web.CurrentUser;
                // Uses the context user's own time zone when the user has regional settings, and
                // otherwise the web's.
                if ((objSPUser != null) && (objSPUser.RegionalSettings != null))
                {
                    return objSPUser.RegionalSettings.TimeZone;
                }
                else
                {
                    return SPContext.Current.Web.RegionalSettings.TimeZone;
                }
            }
            else
            {
                // Without a SharePoint context, a localized exception is thrown.
                throw new Exception(SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.SPCommonFunction_IDM_TimeZoneForUserNotDetermined));
            }
        }

        /// <summary>
        /// To Get User TimeZone
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <param name="pstrUserName"></param>
        /// <returns></returns>
        private static SPTimeZone GetUserTimeZone(string pstrSiteUrl, string pstrUserName)
        {
            SPTimeZone objSPTimeZone = null;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                // EnsureUser runs its own elevation. If the user cannot be resolved or has no
                // regional settings, the web's time zone is used.
                SPUser objSPUser = SPCommonFunctions.EnsureUser(pstrUserName, pstrSiteUrl);
                if ((objSPUser != null) && (objSPUser.RegionalSettings != null))
                {
                    objSPTimeZone = objSPUser.RegionalSettings.TimeZone;
                }
                else
                {
                    using (SPSite site = new SPSite(pstrSiteUrl))
                    {
                        using (SPWeb web = site.OpenWeb())
                        {
                            objSPTimeZone = web.RegionalSettings.TimeZone;
                        }
                    }
                }
                return;
            });
            return objSPTimeZone;
        }

        /// <summary>
        /// To Update SupportingDoc Link
        /// </summary>
        /// <param name="pobjSPListItem"></param>
        /// <param name="pstrDestinationUrl"></param>
        /// <param name="pstrHistoryList"></param>
        private static void UpdateSupportingDocLink(SPListItem pobjSPListItem, string pstrDestinationUrl, string pstrHistoryList)
        {
            // Update old list Item with supporting document link
            string strDocURL = CommonFunctions.CombineUrl(pobjSPListItem.Web.Url, "/_layouts/Talberen.ralneDor/ralneDorSupportingDocs.aspx");
            // A URL field value has the form "url, description", so the link points to the
            // destination file and shows the text View.
            strDocURL = strDocURL + "?FileURL=" + pstrDestinationUrl + ", View";
            pobjSPListItem["SupportingDocuments"] = strDocURL;
            pobjSPListItem["DataFileWorkflowHistory"] = pstrHistoryList;
            // Saved with SystemUpdate(false), so the moved item gets no new version and keeps its
            // Modified and Editor values.
            pobjSPListItem.SystemUpdate(false);
        }

        /// <summary>
        /// To Get View With Fields
        /// </summary>
        /// <param name="pstrListTitle"></param>
        /// <param name="pobjSPList"></param>
        /// <param name="pobjSPView"></param>
        /// <returns></returns>
        private static SPView GetViewWithFields(string pstrListTitle, SPList pobjSPList, SPView pobjSPView)
        {
            // Each well-known field the list has is added to the view's field list. Only the view
            // object in memory changes; nothing here calls Update on the view.
            if (pobjSPList.Fields.ContainsField("Link"))
            {
                pobjSPView.ViewFields.Add("Link");
            }
            if (pobjSPList.Fields.ContainsField("Status"))
            {
                pobjSPView.ViewFields.Add("Status");
            }
            if (pobjSPList.Fields.ContainsField("Priority"))
            {
                pobjSPView.ViewFields.Add("Priority");
            }
            if (pobjSPList.Fields.ContainsField("Due Date"))
            {
                pobjSPView.ViewFields.Add("Due Date");
            }
            if (pobjSPList.Fields.ContainsField("PercentComplete"))
            {
                pobjSPView.ViewFields.Add("PercentComplete");
            }
            if (pobjSPList.Fields.ContainsField("Title"))
            {
                pobjSPView.ViewFields.Add("Title");
            }
            if (pobjSPList.Fields.ContainsField("ID"))
            {
                pobjSPView.ViewFields.Add("ID");
            }
            if (pobjSPList.Fields.ContainsField("UniqueId"))
            {
                pobjSPView.ViewFields.Add("UniqueId");
            }
            if (pobjSPList.Fields.ContainsField("Created_x0020_Date"))
            {
                pobjSPView.ViewFields.Add("Created_x0020_Date");
            }
            if (pobjSPList.Fields.ContainsField("Created_x0020_By"))
            {
                pobjSPView.ViewFields.Add("Created_x0020_By");
            }
            if (pobjSPList.Fields.ContainsField("Created"))
            {
                pobjSPView.ViewFields.Add("Created");
            }
            if (pobjSPList.Fields.ContainsField("DataReviewProcess"))
            {
                pobjSPView.ViewFields.Add("DataReviewProcess");
            }
            if (pobjSPList.Fields.ContainsField("ContentType"))
            {
                pobjSPView.ViewFields.Add("ContentType");
            }
            if (pobjSPList.Fields.ContainsField("Related Content"))
            {
                pobjSPView.ViewFields.Add("Related Content");
            }
            if (pobjSPList.Fields.ContainsField("WorkflowLink"))
            {
                pobjSPView.ViewFields.Add("WorkflowLink");
            }
            return pobjSPView;
        }

        /// <summary>
        /// To get fully quliffed user name
        /// </summary>
        /// <param name="pstrUserName"></param>
        /// <returns></returns>
        private static string GetFullyQualifiedUserName(String pstrUserName)
        {
            Logger.Debug("Parameters: pstrUserName: " + pstrUserName);
            string[] strSplit = { pstrUserName };
            strSplit = (pstrUserName.IndexOf('\\') != -1) ? pstrUserName.Split('\\') : pstrUserName.Split(':');
            return (strSplit.Length > 1) ? strSplit[strSplit.Length - 1] : strSplit[0];
        }

        /// <summary>
        /// To Get UserID FromName
        /// </summary>
        /// <param name="site"></param>
        /// <param name="puserName"></param>
        /// <returns></returns>
        private static int GetUserIdFromName(SPWeb site, string puserName)
        {
            // Resolves the name against every principal type and source, and returns -1 when it
            // does not resolve.
            SPPrincipalInfo principalInfo = SPUtility.ResolvePrincipal(site, puserName, SPPrincipalType.All, SPPrincipalSource.All, null, false);
            if (principalInfo == null)
            {
                return -1;
            }
            else
            {
                return principalInfo.PrincipalId;
            }
        }
        /// <summary>
        /// To Get EmailIDsFromUserName
        /// </summary>
        /// <param name="pstrUserNames"></param>
        /// <param name="pstrSiteURL"></param>
        /// <returns></returns>
        private static string GetEmailIdsFromUserName(string pstrUserNames, string pstrSiteURL)
        {
            string strEmailIds = string.Empty;
            string[] separators = { ";" };
            // Empty entries are dropped, so a;;b gives two logins.
            string[] strUserList = pstrUserNames.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            int intCount = strUserList.Length;
            string strUserName = string.Empty;
            SPUser objSPUser = null;
            using (SPSite site = new SPSite(pstrSiteURL))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    for (int i = 0; i < intCount; i++)
                    {
                        strUserName = strUserList[i];
                        //data verficication getting a null value while using ensureuser with check for null.
                        objSPUser = EnsureUser(strUserName, pstrSiteURL);
                        if (objSPUser != null)
                        {
                            // Each address is put in front, followed by a semicolon. Logins a;b
                            // give "addrB;addrA;", and logins that do not resolve are skipped.
                            strEmailIds = objSPUser.Email + ";" + strEmailIds;
                        }
                    }
                }
            }
            return strEmailIds;
        }

        /// <summary>
        /// To Get WorkflowHistory Url
        /// </summary>
        /// <param name="pobjSPWorkflow"></param>
        /// <param name="pstrItemListId"></param>
        /// <param name="pstrSiteURL"></param>
        /// <returns></returns>
        private static string GetWorkflowHistoryUrl(SPWorkflow pobjSPWorkflow, string pstrItemListId, string pstrSiteURL)
        {
            string InstanceID = pobjSPWorkflow.InstanceId.ToString();
            string WfStatURL = CommonFunctions.CombineUrl(pstrSiteURL, "_layouts/WrkStat.aspx?");
            // Builds the WrkStat.aspx link from the list ID and the workflow instance ID.
            WfStatURL = WfStatURL + "List=" + pstrItemListId + "&WorkflowInstanceID=" + InstanceID;
            return WfStatURL;
        }

        /// <summary>
        /// To Check Association
        /// </summary>
        /// <param name="objSPContentType"></param>
        /// <param name="objSPWorkflowAssociation"></param>
        /// <returns></returns>
        private static bool CheckAssociation(SPContentType objSPContentType, SPWorkflowAssociation objSPWorkflowAssociation)
        {
            bool blnWorkFlowAssociated = false;

            try
            {
                SPWorkflowAssociation association = null;
                // Looks up the association by its fixed name in the current culture. A failed
                // lookup is logged and treated as not associated.
                association = objSPContentType.WorkflowAssociations.GetAssociationByName("Data File Review Workflow", System.Globalization.CultureInfo.CurrentCulture);
                if (association != null)
                {
                    blnWorkFlowAssociated = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message);
            }
            return blnWorkFlowAssociated;
        }

        public static string GetTablesForLinkQuery(string siteUrl, string fileUrl)
        {
            string tablesUsed = string.Empty;
            Stream xmlStream = GetFile(siteUrl, fileUrl);
            System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
            xDoc.Load(xmlStream);
            Logger.Debug("XML file loaded successfully");

            string strExpression = string.Empty;

            // The file's MultipleQueryFiles nodes are read, and each TablesUsed text that is not
            // empty is joined with commas, for example T1 and T2 give T1,T2.
            strExpression = "DocumentElement/MultipleQueryFiles";

            System.Xml.XmlNodeList nodeLst = xDoc.SelectNodes(strExpression);
            string strTablesUsed = string.Empty;

            Logger.Debug("iterate through all the files. and count = " + nodeLst.Count);

            foreach (System.Xml.XmlNode fileNode in nodeLst)
            {
                if (fileNode.ChildNodes.Count != 0)
                {
                    if (string.IsNullOrEmpty(tablesUsed))
                    {
                        string tables = fileNode["TablesUsed"].InnerText.ToString();
                        if (!string.IsNullOrEmpty(tables))
                        {
                            tablesUsed = tables;
                        }
                    }
                    else
                    {
                        string tables = fileNode["TablesUsed"].InnerText.ToString();
                        if (!string.IsNullOrEmpty(tables))
                        {
                            tablesUsed = tablesUsed + "," + tables;
                        }
                    }
                }
            }
            return tablesUsed;
        }

        //a common function to remove the error webpart from the page
        public static bool RemoveErroredWebPart(string siteurl, string _pageUrl)
        {
            bool blnResult = false;
            try
            {
                using (SPSite sitecoll = new SPSite(siteurl))
                {
                    using (SPWeb site = sitecoll.OpenWeb())
                    {
                        // get the webpart collection from the fetched web        
                        SPLimitedWebPartManager webPartManager = site.GetLimitedWebPartManager(_pageUrl, System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared);
                        // Goes through the parts backwards so that deleting one does not shift the
                        // indexes still to be visited.
                        for (int i = webPartManager.WebParts.Count - 1; i >= 0; i--)
                        {
                            // Parts are matched on their ToString value, which is the type name of
                            // the placeholder SharePoint uses for parts that failed to load. The
                            // result is true when at least one was deleted.
                            if (webPartManager.WebParts[i].ToString().Equals("Microsoft.SharePoint.WebPartPages.ErrorWebPart", StringComparison.InvariantCultureIgnoreCase))
                            {
                                webPartManager.DeleteWebPart((System.Web.UI.WebControls.WebParts.WebPart)webPartManager.WebParts[i]);
                                blnResult = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { Logger.Error("Error while deleting existing added chart web parts" + ex.Message); }
            return blnResult;
        }


        #endregion

    }
}

#endregion
