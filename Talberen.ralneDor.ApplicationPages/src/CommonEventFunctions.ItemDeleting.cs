/*
 * Decides whether a SharePoint list item may be deleted and, when it may, removes the records and
 * folders tied to it. ItemDeleting and QueryItemDeleting share the same rule for folders: a
 * non-empty folder is blocked unless the user is a site admin or the CentralAllowFileDelete
 * setting is true. Any other item needs admin rights or that setting, and is then cleaned up:
 * helper folders, linked data templates or input folders, queued scheduled jobs and, in
 * ItemDeleting only, workflows that are still running. A delete is refused by setting
 * properties.Cancel and a localized ErrorMessage, and any unexpected exception refuses it the same
 * way. The two DeleteAssociatedTaskAndWorkflow overloads do the same workflow removal but find the
 * item in different ways.
 */
using System;


using System.Data.SqlClient;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Talberen.ralneDor.Configuration;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;

using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Microsoft.SharePoint.Workflow;


namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// Holds only static methods and keeps no state between calls, so each event call is
    /// independent.
    /// </summary>
    public class CommonEventFunctions
    {
        /// <summary>
        /// Handler for deleting a file-type item such as a txr document. When it returns without
        /// setting Cancel, the delete goes ahead after all the cleanup below has already run.
        /// </summary>
        public static void ItemDeleting(SPItemEventProperties properties)
        {
            Logger.Debug("Entering...");

            SPListItem objSPListItem = null;
            // Only the non-folder branch sets this to true, so the log line in that branch always
            // prints false.
            var blnAllowItemDeleting = false;

            try
            {
                objSPListItem = properties.ListItem;
                if (objSPListItem != null)
                {
                    Logger.Debug("properties.ListTitle: " + properties.ListTitle);

                    // The "Folder" content type name is read from the web's Core resources so the
                    // match also works on sites that are not in English; the custom
                    // "TalberenFolder" type is matched as well.
                    var tempStrFolder = SPResources.GetLocalizedString(properties.ListItem.Web, "Core", "Folder");
                    if (objSPListItem.ContentType.Name.Equals(tempStrFolder, StringComparison.InvariantCultureIgnoreCase) ||
                       objSPListItem.ContentType.Name.Equals("TalberenFolder", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Logger.Debug("site.CurrentUser.IsSiteAdmin = " + properties.ListItem.Web.CurrentUser.IsSiteAdmin);
                        // Admins, and everyone when CentralAllowFileDelete is true, skip the
                        // emptiness check entirely. Convert.ToBoolean accepts only "true" or
                        // "false"; any other text throws FormatException, and a missing key makes
                        // ToString throw, so both cases end in the outer catch and the delete is
                        // refused.
                        if (!properties.ListItem.Web.CurrentUser.IsSiteAdmin &&
                            !Convert.ToBoolean(ConfigurationSettings.AppSettings["CentralAllowFileDelete"].ToString().ToLower()))
                        {
                            int intFileCount = 0;
                            int intSubFolderCount = 0;
                            // A new SPSite and SPWeb are opened inside the delegate so the folder
                            // is read as the system account and not through the user's context.
                            // The counts leave the delegate through the captured locals, and the
                            // using blocks dispose both objects.
                            SPSecurity.RunWithElevatedPrivileges(delegate()
                            {
                                using (SPSite objsite = new SPSite(properties.ListItem.Web.Url))
                                {
                                    using (SPWeb objweb = objsite.OpenWeb())
                                    {
                                        SPFolder objspfolder = objweb.GetFolder(objSPListItem.Url);
                                        intFileCount = objspfolder.Files.Count;
                                        intSubFolderCount = objspfolder.SubFolders.Count;
                                    }
                                }
                            });

                            Logger.Debug("objspfolder.Files.Count = " + intFileCount + ",objspfolder.SubFolders.Count = " + intSubFolderCount );

                            // For example, a folder with 0 files and 1 subfolder is refused. An
                            // empty folder passes with no cleanup, because cleanup happens only in
                            // the non-folder branch.
                            if (intFileCount != 0 || intSubFolderCount != 0)
                            {
                                properties.ErrorMessage = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.EventHandler_IDM_FolderContainFiles);
                                properties.Cancel = true;
                            }
                        }
                    }
                    else
                    {
                        Logger.Debug("blnAllowItemDeleting: " + blnAllowItemDeleting);

                        // This is the reverse of the folder rule: a non-admin is refused here
                        // whatever the item holds, unless the setting is true.
                        if (properties.ListItem.Web.CurrentUser.IsSiteAdmin ||
                            Convert.ToBoolean(ConfigurationSettings.AppSettings["CentralAllowFileDelete"].ToString().ToLower()))
                        {
                            blnAllowItemDeleting = true;
                            Logger.Debug("Check IsSiteAdmin blnAllowItemDeleting: " + blnAllowItemDeleting);
                        }

                        if (!blnAllowItemDeleting)
                        {
                            properties.ErrorMessage = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.EventHandler_IDM_OnlySiteAdminCanDeleteItem);
                            properties.Cancel = true;
                        }
                        else
                        {
                            Logger.Debug("ContentType = " + objSPListItem.ContentType.Name);

                            // Only items of this exact content type ID, compared as text and
                            // ignoring case, have a helper folder under MultiplralneDorFiles. An
                            // exception while deleting that folder goes to the outer catch and
                            // refuses the whole delete.
                            if (objSPListItem.ContentType.Id.ToString().Equals("0x0101005925722AF397436E80A261E55958AAEE00D78164F893844A9190547B233052798B005562FA9E9A6E476187A2EF2877915EDA", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The helper folder is named after the item's Title plus a suffix.
                                // For example, Title "Report" with URL "Report.txr(multi)" gives
                                // "<web>/MultiplralneDorFiles/Report_multi". Any other URL gives
                                // "Report_link".
                                var strFolderURL = properties.ListItem.Web.Url + "/MultiplralneDorFiles/" + objSPListItem.Title;
                                if (objSPListItem.Url.EndsWith(".txr(multi)", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    strFolderURL = strFolderURL + "_multi";
                                }
                                else
                                {
                                    strFolderURL = strFolderURL + "_link";
                                }
                                Logger.Debug("strFolderURL: " + strFolderURL);
                                var objSPFolder = properties.ListItem.Web.GetFolder(strFolderURL);
                                objSPFolder.Delete();
                            }
                            
                            // Deleting Data template which is associated with the txr when user is deleting the txr.
                            if (objSPListItem.ContentType.Name.Equals("ShuttleFileDoc",
                                StringComparison.InvariantCultureIgnoreCase) ||
                                objSPListItem.ContentType.Name.Equals("MetaInfoShuttleFileDoc",
                                        StringComparison.InvariantCultureIgnoreCase)
                                )
                            {
                                // The empty catch swallows every failure in deleting the data
                                // template. Examples are an empty DataTemplatePath value, which
                                // makes ToString throw, or a path that does not resolve. The txr
                                // delete still goes ahead.
                                try
                                {
                                    // ContainsField only checks that the item has the field; it
                                    // does not check that the field holds a value.
                                    if (objSPListItem.Fields.ContainsField("DataTemplatePath"))
                                    {

                                        Logger.Debug("Trying to delete Associated data template");
                                        var dtPath = objSPListItem["DataTemplatePath"].ToString();
                                        var associatedDataTemplate = properties.ListItem.Web.GetListItem(dtPath);
                                        associatedDataTemplate.Delete();
                                        Logger.Debug(
                                            "Associated data template with txr successfully deleted.");
                                    }
                                }
                                catch
                                {
                                }
                            }
                            // Failures in removing workflows are only logged, so they never cancel
                            // the delete.
                            try
                            {
                                DeleteAssociatedTaskAndWorkflow(properties);
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("Error occured:  Error occured while removing workflow and deleting task ", ex);
                            }

                            // The queued job is found by the site configuration ID for this web's
                            // ID and by the file's URL before deletion, built by
                            // CommonFunctions.CombineUrl from WebUrl and BeforeUrl. An exception
                            // here goes to the outer catch and cancels the delete, even though
                            // earlier steps have already removed folders and workflows.
                            var SiteID = properties.ListItem.Web.ID.ToString();
                            var objSiteConfig = new SiteConfiguration();
                            var SiteConfigID = objSiteConfig.GetSiteConfigIDBySiteID(SiteID);
                            var strFileURL = CommonFunctions.CombineUrl(properties.WebUrl, properties.BeforeUrl);
                            //remove scheduled job that already created for the txr file
                            var objScheduledJobService = new ScheduledJobService();
                            objScheduledJobService.DeleteQueuedJobForFile(SiteConfigID, strFileURL);
                            objSiteConfig = null;
                            objScheduledJobService = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every uncaught failure refuses the delete. The localized message is used as a
                // format string with ex.Message as its argument, so the user sees the underlying
                // error text.
                Logger.Error("Error occured: ", ex);
                properties.ErrorMessage = string.Format(SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.EventHandler_IDM_InternalErrorOccured), ex.Message);
                properties.Cancel = true;
            }
            finally
            {
                // Only clears the local reference; nothing is disposed here.
                objSPListItem = null;
            }

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Counterpart of ItemDeleting for query files. It applies the same admin and setting rule
        /// and cleans up query helper and input folders and the queued job. It does not remove
        /// workflows.
        /// </summary>
        public static void QueryItemDeleting(SPItemEventProperties properties)
        {
            Logger.Debug("Entering...");

            SPListItem objSPListItem = null;
            try
            {
                objSPListItem = properties.ListItem;
                if (objSPListItem != null)
                {
                    Logger.Debug("properties.ListTitle: " + properties.ListTitle);
                    var tempStrFolder = SPResources.GetLocalizedString(properties.ListItem.Web, "Core", "Folder");
                    if (objSPListItem.ContentType.Name.Equals(tempStrFolder, StringComparison.InvariantCultureIgnoreCase) ||
                       objSPListItem.ContentType.Name.Equals("TalberenFolder", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Logger.Debug("site.CurrentUser.IsSiteAdmin = " + properties.ListItem.Web.CurrentUser.IsSiteAdmin);

                        // Same folder rule as in ItemDeleting: only non-admins without the setting
                        // are checked, and only non-empty folders are refused.
                        if (!properties.ListItem.Web.CurrentUser.IsSiteAdmin &&
                            !Convert.ToBoolean(ConfigurationSettings.AppSettings["CentralAllowFileDelete"].ToString().ToLower()))
                        {
                            int intFileCount = 0;
                            int intSubFolderCount = 0;
                            SPSecurity.RunWithElevatedPrivileges(delegate()
                            {
                                using (SPSite objsite = new SPSite(properties.ListItem.Web.Url))
                                {
                                    using (SPWeb objweb = objsite.OpenWeb())
                                    {
                                        SPFolder objspfolder = objweb.GetFolder(objSPListItem.Url);
                                        intFileCount = objspfolder.Files.Count;
                                        intSubFolderCount = objspfolder.SubFolders.Count;
                                    }
                                }
                            });

                            Logger.Debug("objspfolder.Files.Count = " + intFileCount + ",objspfolder.SubFolders.Count = " + intSubFolderCount);

                            if (intFileCount != 0 || intSubFolderCount != 0)
                            {
                                properties.ErrorMessage = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.EventHandler_IDM_FolderContainFiles);
                                properties.Cancel = true;
                            }
                        }
                    }
                    else
                    {
                        Logger.Debug("site.CurrentUser.IsSiteAdmin = " + properties.ListItem.Web.CurrentUser.IsSiteAdmin);

                        // A non-admin without the setting is refused for any non-folder item.
                        if (!properties.ListItem.Web.CurrentUser.IsSiteAdmin &&
                            !Convert.ToBoolean(ConfigurationSettings.AppSettings["CentralAllowFileDelete"].ToString().ToLower()))
                        {
                            properties.ErrorMessage = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.EventHandler_IDM_OnlySiteAdminCanDeleteItem);
                            properties.Cancel = true;
                        }
                        else
                        {

                            // For MetaInfoQueryFileDoc items the helper folder is named after the
                            // Title, with "_link" added only for URLs ending in ".qsq(link)". For
                            // example, Title "Sales" with URL "Sales.qsq(link)" gives
                            // "<web>/MultipleQueryFiles/Sales_link", and any other URL gives
                            // "<web>/MultipleQueryFiles/Sales". Errors in this block are logged
                            // and the delete still goes ahead.
                            if (objSPListItem.ContentType.Name.Equals("MetaInfoQueryFileDoc",
                                    StringComparison.InvariantCultureIgnoreCase))
                            {
                                try
                                {
                                    var strFolderURL = properties.ListItem.Web.Url + "/MultipleQueryFiles/" +
                                                       objSPListItem.Title;
                                    if (objSPListItem.Url.EndsWith(".qsq(link)",
                                            StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        strFolderURL = strFolderURL + "_link";
                                    }
                                    Logger.Debug("deleting inside query file for link query.");
                                    Logger.Debug("strFolderURL: " + strFolderURL);
                                    // This folder is deleted without an Exists check. If that
                                    // throws, the catch below also skips the input folder step.
                                    SPFolder objSPFolder = properties.ListItem.Web.GetFolder(strFolderURL);
                                    objSPFolder.Delete();

                                    // The input folder uses the bare Title with no suffix, and it
                                    // is deleted only when it exists.
                                    strFolderURL = properties.ListItem.Web.Url + "/QueryInputFiles/" + objSPListItem.Title;
                                    Logger.Debug("deleting input file for link query.");
                                    SPFolder folderExist = properties.ListItem.Web.GetFolder(strFolderURL);
                                    if (folderExist.Exists)
                                        folderExist.Delete();
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error("Error occured: ", ex);
                                }
                            }
                            else
                            {
                                // For other query items the folder comes from
                                // InputFilesFolderPath. An empty value makes ToString throw, so
                                // the outer catch refuses the delete.
                                string strInputFolderPath = objSPListItem["InputFilesFolderPath"].ToString();
                                Logger.Debug("strInputFolderPath: " + strInputFolderPath);

                                // "#" means the item has no input folder, so nothing is deleted.
                                if (!strInputFolderPath.Equals("#"))
                                {
                                    // Everything after the last "/" is dropped, so the parent
                                    // folder of the stored path is deleted:
                                    // "/sites/a/QueryInputFiles/Sales/in.csv" becomes
                                    // "/sites/a/QueryInputFiles/Sales". A path with no "/" makes
                                    // Substring throw, and the outer catch then refuses the
                                    // delete.
                                    string strFolderURL = strInputFolderPath.Substring(0, strInputFolderPath.LastIndexOf("/"));
                                    SPFolder objSPFolder = properties.ListItem.Web.GetFolder(strFolderURL);
                                    objSPFolder.Delete();
                                }
                            }

                            // Removes the queued job exactly as ItemDeleting does, keyed by site
                            // configuration ID and the URL before deletion.
                            var SiteID = properties.ListItem.Web.ID.ToString();
                            var objSiteConfig = new SiteConfiguration();
                            var SiteConfigID = objSiteConfig.GetSiteConfigIDBySiteID(SiteID);
                            var strFileURL = CommonFunctions.CombineUrl(properties.WebUrl, properties.BeforeUrl);
                            //remove scheduled job that already created for the txr file
                            var objScheduledJobService = new ScheduledJobService();
                            objScheduledJobService.DeleteQueuedJobForFile(SiteConfigID, strFileURL);
                            objSiteConfig = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Same catch-all as in ItemDeleting: the failure is logged and the delete is
                // refused with the formatted localized message.
                Logger.Error("Error occured: ", ex);
                properties.ErrorMessage = string.Format(SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.EventHandler_IDM_InternalErrorOccured), ex.Message);
                properties.Cancel = true;
            }
            finally
            {
                objSPListItem = null;
            }

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Deletes the associated task and workflow.
        /// </summary>
        /// <param name="properties">The properties.</param>
        public static void DeleteAssociatedTaskAndWorkflow(SPItemEventProperties properties)
        {
            Logger.Debug("Entering...");

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (var site = new SPSite(properties.SiteId)) //site collection URL where file is present
                {
                    using (var web = site.OpenWeb((properties.RelativeWebUrl))) //subsite URL where file is present
                    {
                        // The item is fetched again through the elevated web so the removal runs
                        // as the system account; properties.ListItem supplies only the ID.
                        var listItem = web.Lists[properties.ListId].GetItemById(properties.ListItem.ID);
                        // AllowUnsafeUpdates permits the workflow changes without the usual
                        // request security validation. It is set back to false before the web is
                        // disposed.
                        web.AllowUnsafeUpdates = true;
                        SPWorkflowManager wfManager = site.WorkflowManager;
                        SPWorkflowCollection wfCollection = wfManager.GetItemWorkflows(listItem);
                        foreach (SPWorkflow wfInstances in wfCollection)
                        {
                            if (wfInstances.IsCompleted == false)
                            {
                                wfManager.RemoveWorkflowFromListItem(wfInstances);
                                Logger.Debug("Removed workflow");
                            }
                        }
                        web.AllowUnsafeUpdates = false;
                        wfCollection = null;
                        wfManager.Dispose();
                    } //SPWeb object closed
                } //SPSite object closed
            });

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Deletes the associated task and workflow.
        /// </summary>
        /// <param name="pstrSiteUrl">The site URL.</param>
        /// <param name="pstrFileUrl">The file URL.</param>
        public static void DeleteAssociatedTaskAndWorkflow(string pstrSiteUrl,string pstrFileUrl)
        {
            Logger.Debug("Entering...");

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (var site = new SPSite(pstrSiteUrl)) //site collection URL where file is present
                {
                    using (var web = site.OpenWeb()) //subsite URL where file is present
                    {
                        var listItem = web.GetListItem(pstrFileUrl);
                        web.AllowUnsafeUpdates = true;
                        // The workflow manager is reached through the item's list, web and site
                        // chain rather than from the site opened above.
                        SPWorkflowManager wfManager = listItem.ParentList.ParentWeb.Site.WorkflowManager;
                        SPWorkflowCollection wfCollection = wfManager.GetItemWorkflows(listItem);
                        foreach (SPWorkflow wfInstances in wfCollection)
                        {
                            // Only workflows that are still running are removed. Each removal is
                            // logged at debug level.
                            if (wfInstances.IsCompleted == false)
                            {
                                wfManager.RemoveWorkflowFromListItem(wfInstances);
                                Logger.Debug("Removed workflow");
                            }
                        }
                        web.AllowUnsafeUpdates = false;
                        wfCollection = null;
                        wfManager.Dispose();
                    } //SPWeb object closed
                } //SPSite object closed
            });

            Logger.Debug("Exiting...");
        }
    }
}
