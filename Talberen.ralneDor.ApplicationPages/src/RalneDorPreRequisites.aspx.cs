/*
 * Prepares the current web on its first GET request, then redirects back to the web. The steps run
 * in order: store a site configuration entry with localized role names, adjust task fields and the
 * My Tasks view, associate the workflow, add event receivers, and activate a feature. If any of
 * these throws, the remaining steps are skipped and the user is sent to error.aspx. The later
 * steps are optional and only log their errors: adding web parts in site-definition installs,
 * pushing application content for site collection admins, and adding document icon mappings to
 * DOCICON.XML.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System;
using System.IO;
using System.Xml;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages
{
    public class RalneDorPreRequisites : CentralLayoutsPageBase
    {
        /// <summary>
        /// Cached DOCICON.XML path, computed on first use by DocIconFilePath.
        /// </summary>
        string _docIconFilePath;
        string DocIconFilePath
        {
            get
            {
                if (_docIconFilePath == null)
                {
                    _docIconFilePath = Path.Combine(SPUtility.GetGenericSetupPath("TEMPLATE\\XML"), "DOCICON.XML");
                    // A "\14\" hive segment is rewritten to "\15\". For example,
                    // "...\14\TEMPLATE\XML\DOCICON.XML" becomes "...\15\TEMPLATE\XML\DOCICON.XML",
                    // so reads and writes target the 15 hive. A path without that segment is left
                    // unchanged.
                    _docIconFilePath = _docIconFilePath.Replace("\\14\\", "\\15\\");
                }
                return _docIconFilePath;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // All setup work runs only on the initial request. A postback does nothing.
            if (!IsPostBack)
            {
                SiteCreation siteCreationManager = null;
                Logger.Debug("Page load started.");

                SPWeb site = Web;
                {
                    SPSite sitecoll = Site;
                    {
                        SiteConfiguration siteConfiguration = null;
                        try
                        {
                            // The web's GUID as an upper-case string is the key passed to the site
                            // configuration.
                            var siteID = site.ID.ToString().ToUpper();
                            siteCreationManager = new SiteCreation();

                            // Role names are localized against the root web, so the stored names
                            // follow the root web's language rather than the current web's.
                            string siteAdministratorsRoleDefinitionName = SPResources.GetLocalizedString(sitecoll.RootWeb, Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.RoleDefinationName_RALNEDORSiteAdministrators);
                            string queryRunnersRoleDefinitionName = SPResources.GetLocalizedString(sitecoll.RootWeb, Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.RoleDefinationName_QueryRunners);

                            siteConfiguration = new SiteConfiguration();
                            // This is the first step that writes anything. If it throws, none of
                            // the task, workflow or feature steps run, and the catch redirects to
                            // the error page.
                            siteConfiguration.AddWithOnlySiteID(siteID, siteAdministratorsRoleDefinitionName, queryRunnersRoleDefinitionName, site.Url);
                            siteCreationManager.UpdateTaskFields(site);
                            siteCreationManager.UpdateMyTasksView(site);
                            siteCreationManager.AssociateWorkflowWithContentType(site);
                            siteCreationManager.AddEventReceivers(site);
                            SPCommonFunctions.ActivateCentralRoleDefinitionFeature(Web.Url);

                            // The three web parts are added only when this check reports a
                            // site-definition installation.
                            bool isServerCentral = SPCommonFunctions.CheckIfSiteDefinitionInstallation();

                            if (isServerCentral)
                            {
                                // Each web part has its own try, so a failure in one is logged and
                                // the others are still attempted without leaving the page.
                                try
                                {
                                    SPCommonFunctions.AddWebPart(Web.Url, "Tasks",
                                   SPResources.GetLocalizedString(Web, "Core", "Tasks_MyTasks"),
                                   SPResources.GetLocalizedString(Web, "Core", "Tasks_MyTasks"));
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error("Error occured in adding web part ralneDor SiteMap", ex);
                                }
                                try
                                {
                                    SPCommonFunctions.AddWebPart(Web.Url, "TRANSACTION Scripts",
                                   SPResources.GetLocalizedString(Web, Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Views_MyFiles),
                                   SPResources.GetLocalizedString(Web, Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.ActivateFeatures_IDS_MyTxScripts));
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error("Error occured in adding web part ralneDor SiteMap", ex);
                                }
                                try
                                {
                                    SPCommonFunctions.AddWebPart(Web.Url, "Data Files",
                                   SPResources.GetLocalizedString(Web, Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Views_MyFiles),
                                   SPResources.GetLocalizedString(Web, Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.ActivateFeatures_IDS_MyDataFiles));
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error("Error occured in adding web part ralneDor SiteMap", ex);
                                }
                            }
                            // Only site collection administrators trigger the elevated
                            // ApplyApplicationContentToLocalServer calls, for both the farm's
                            // SPWebService and this web application's service. Failures are logged
                            // and setup continues.
                            if (site.CurrentUser.IsSiteAdmin)
                            {
                                try
                                {
                                    var runElevated = new SPSecurity.CodeToRunElevated(delegate
                                    {
                                        SPFarm.Local.Services.GetValue<SPWebService>().ApplyApplicationContentToLocalServer();
                                        site.Site.WebApplication.WebService.ApplyApplicationContentToLocalServer();
                                    });
                                    SPSecurity.RunWithElevatedPrivileges(runElevated);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error("Error occured in merging ralneDor SiteMap", ex);
                                }
                            }
                            // Icon mappings are written for every user who reaches this point,
                            // admin or not, because WriteXmlforIcons elevates itself.
                            WriteXmlforIcons(site, sitecoll);
                            Logger.Debug("Page load ended.");
                            // Passing false avoids ending the response with a
                            // ThreadAbortException. Such an exception would be caught below and
                            // turn a successful run into an error redirect.
                            Response.Redirect(site.Url, false);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error occured: ", ex);
                            string strMessage = ex.Message;
                            // The exception message is URL-encoded into the msgEn query parameter
                            // of error.aspx.
                            Response.Redirect("error.aspx" + "?msgEn=" + Server.UrlEncode(strMessage), false);
                        }
                        finally
                        {
                            siteConfiguration = null;
                            siteCreationManager = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds mappings for five extensions with elevated privileges, because the target file sits
        /// in the setup folder. Each WriteDocIconXML call loads and saves the file independently,
        /// so one failing extension does not stop the others.
        /// </summary>
        private void WriteXmlforIcons(SPWeb site, SPSite sitecoll)
        {
            Logger.Debug("Entering...");
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                WriteDocIconXML("txr", "txr.ico");
                WriteDocIconXML("txr(multi)", "txr_multi.ico");
                WriteDocIconXML("txr(link)", "txr_link.ico");
                WriteDocIconXML("qsq", "qsq.ico");
                WriteDocIconXML("qsq(link)", "qsq_link.ico");
            });
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Ensures DOCICON.XML has a ByExtension/Mapping whose Key is pstrFileExt. If one already
        /// exists, the file is left untouched, even when its icon differs, so repeated runs add
        /// nothing. Otherwise a new Mapping with the given icon is inserted in key order and the
        /// file is saved.
        /// </summary>
        private void WriteDocIconXML(string pstrFileExt, string pstrFileIcon)
        {
            try
            {
                Logger.Debug("Entering...");
                XmlDocument newdoc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities referenced by
                // the file.
                newdoc.XmlResolver = null;
                newdoc.Load(DocIconFilePath);
                XmlNode root = newdoc.DocumentElement;
                XmlNode ext = root.SelectSingleNode("ByExtension/Mapping[@Key='" + pstrFileExt + "']");
                if (ext == null)
                {
                    ext = newdoc.CreateElement("Mapping");
                    ext.Attributes.Append(newdoc.CreateAttribute("Key")).Value = pstrFileExt;
                    ext.Attributes.Append(newdoc.CreateAttribute("Value")).Value = pstrFileIcon;
                    ext.Attributes.Append(newdoc.CreateAttribute("EditText")).Value = "Talberen";
                    ext.Attributes.Append(newdoc.CreateAttribute("OpenControl")).Value = "SharePoint.OpenDocuments";

                    bool isElementAdded = false;
                    XmlNode byExtactionNode = root.SelectSingleNode("ByExtension");
                    // The new element is inserted before the first existing Mapping whose Key
                    // sorts after it, using culture-sensitive CompareTo. For example, with keys
                    // "pdf" and "rtf", "qsq" goes between them. Every child is expected to carry a
                    // Key attribute; a child without one throws, and the catch logs it without
                    // saving.
                    foreach (XmlNode node in byExtactionNode.ChildNodes)
                    {
                        if (node.Attributes["Key"].Value.CompareTo(pstrFileExt) > 0)
                        {
                            byExtactionNode.InsertBefore(ext, node);
                            isElementAdded = true;
                            break;
                        }
                    }
                    if (!isElementAdded)
                    {
                        // No existing key sorts after the new one, so it goes last.
                        byExtactionNode.AppendChild(ext);
                    }
                    newdoc.Save(DocIconFilePath);
                }
                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the page still goes on to redirect to the web.
                Logger.Error("Error occured: ", ex);
            }
        }
    }
}
