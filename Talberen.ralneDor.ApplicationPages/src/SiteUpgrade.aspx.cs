/*
 * Lets a site administrator move a SharePoint site collection's framework metadata to version
 * 10.6, and holds the helper routines such an upgrade can draw on. On first load the page compares
 * the version reported for the database with the version stamped on the site. It shows the upgrade
 * button only when the database says "10.6", the site does not, and the user is a site collection
 * administrator; otherwise it shows a localized message. On click it re-activates a site
 * collection feature under elevated privileges. For sites at 10.4 or 10.5 it then re-points event
 * receivers at the 10.6 assembly and stamps the site as 10.6, ending on a redirect to a success or
 * error page. Most helpers open their own SPSite and SPWeb from the current web URL, and many log
 * and swallow their own failures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Workflow;
using System.IO;
using System.Data.SqlClient;
using System.Xml.Linq;
using System.Configuration.Provider;
using System.Security.Authentication;
using System.Security.Policy;
using System.Reflection;
using System.Security.Cryptography;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization.Resources;
using ICSharpCode.SharpZipLib.Zip;
using System.Data.SqlTypes;
using System.Web.UI.MobileControls;
using Talberen.ralneDor.Localization;
using System.IO.Compression;
using Talberen.UtilityFunctions.EncryptionDecryption;
using Newtonsoft.Json;

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// Application page built on CentralLayoutsPageBase. The two protected fields bind to the
    /// controls of the same IDs declared in the page markup.
    /// </summary>
    public class SiteUpgrade : CentralLayoutsPageBase
    {
        /// <summary>
        /// OnLoad never hides this button, so beyond its declared state it only becomes visible
        /// when every version and permission check in OnLoad passes.
        /// </summary>
        protected global::System.Web.UI.WebControls.Button btnUpgrade;
        /// <summary>
        /// Receives one of two localized messages from OnLoad, each formatted with "10.6" as its
        /// {0} argument.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblMsg;

        /// <summary>
        /// Builds a fresh SPSite/SPWeb pair from the context URL inside using blocks, so both are
        /// disposed when the load ends. The checks run only on the first GET, not on postbacks. Any
        /// exception is logged and the page still renders, with the button left in its declared
        /// state and no message.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    try
                    {
                        if (!IsPostBack)
                        {

                            Logger.Debug("Page load started.");

                            Logger.Debug("Check for Upgrade and get the version from  database");

                            // The comparisons are exact string matches. Database "10.5" gives the
                            // database-not-upgraded message. Database "10.6" with site "10.6"
                            // gives the already-upgraded message. Database "10.6" with site "10.5"
                            // shows the button for a site admin; a non-admin sees neither button
                            // nor message.
                            string ralneDorVersion = string.Empty;

                            //To get the version from DB
                            ralneDorVersion = SiteUpgradeUtility.GetRalnedorversion();

                            // Check whether the sitecollection is already upgraded
                            if (ralneDorVersion == "10.6")
                            {
                                //To get the version from WEB
                                SiteCreation site1 = new SiteCreation();
                                // SiteCreation reads the version stamped on the site at this URL;
                                // BtnUpgrade_click reads and writes the same value.
                                string centralSiteVersion = site1.GetSiteVersion(web.Url);

                                // Enable the Upgrade button only if the site version is older than the DB version
                                if (centralSiteVersion != "10.6")
                                {
                                    // Check whether the current user is Site Administrator before enabling the Upgrade button
                                    if (web.CurrentUser.IsSiteAdmin == true)
                                    {
                                        // Setting Visible after view state tracking has begun lets
                                        // the visible state carry over to the postback that the
                                        // click raises.
                                        btnUpgrade.Visible = true;
                                    }
                                }
                                else
                                {
                                    // The site already carries the 10.6 stamp, so no upgrade is
                                    // offered.
                                    lblMsg.Text = string.Format(SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_SiteAlreadyUpgraded), "10.6");
                                }

                            }
                            else
                            {
                                // Any database version other than exactly "10.6", including an
                                // empty result, lands here, and the site version is never read.
                                lblMsg.Text = string.Format(SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_DBnotUpgraded), "10.6");
                            }

                            Logger.Debug("Page load ended.");
                        }
                    }

                    catch (System.Exception ex)
                    {
                        // Errors from the version lookups end up only in the log; the user sees
                        // the page without the button.
                        Logger.Error("Upgrade Page Load error : ", ex);
                    }
                }
            }
        }

        //<summary>
        //</ upgrade to ralnedor framework version 10.6 >
        //</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void BtnUpgrade_click(object sender, EventArgs e)
        {

            // SPLongOperation shows a progress page while the upgrade runs. Its leading and
            // trailing HTML must be set before Begin is called, and every path through the method
            // has to end with a call to End, which redirects the browser.
            using (SPLongOperation spLongOperation = new SPLongOperation(Page))
            {
                // Both progress texts come from the Talberen_Common resources and are placed into
                // the HTML wrappers below without encoding.
                string LeadingHTML = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.SiteUpgrade_IDC_UpgradeSite);
                string TrailingHTML = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.SiteUpgrade_IDC_UpgradeInProgress);

                spLongOperation.LeadingHTML = "<div><h4>" + LeadingHTML + "</h4></div>";
                spLongOperation.TrailingHTML = "<div><h5>" + TrailingHTML + " </h5></div>";
                // From here on, the response belongs to the long-operation page until End is
                // called.
                spLongOperation.Begin();

                Logger.Debug("Button Click: upgarde  to 10.6 button clicked");

                // The URL is taken once from the request context and reused for the feature reset
                // and the SPSite below.
                string siteURL = SPContext.Current.Web.Url;

                // Runs before the version check, so the feature is re-activated on every click,
                // even when the site version turns out to need no further steps.
                this.ResetSiteCollFeature(siteURL);

                using (SPSite site = new SPSite(siteURL))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        try
                        {
                            SiteCreation site1 = new SiteCreation();
                            // The site version is read again here instead of reusing the value
                            // from page load, because the click may come after another upgrade has
                            // already run.
                            string centralSiteVersion = site1.GetSiteVersion(web.Url);

                            // Only 10.4 and 10.5 take the upgrade path. Any other value, such as
                            // "10.3" or "10.6", skips every step below and still ends on the
                            // success redirect.
                            if (centralSiteVersion == "10.4" || centralSiteVersion == "10.5")
                            {
                                Logger.Debug(" 10.4/10.5 to 10.6  upgrade started.");

                                // AllowUnsafeUpdates applies to this SPWeb instance; the helper
                                // methods called next open their own SPSite and SPWeb objects.
                                web.AllowUnsafeUpdates = true;

                                // Receivers on the fixed list set, the web and the folder content
                                // type are rewritten first. If any named list is missing, the
                                // exception jumps to the catch below before the version is
                                // stamped.
                                this.UpdateEventHandlersVersion();
                                // Second pass over every document library. Receivers already
                                // rewritten by the previous call carry the 10.6 version string, so
                                // UpdateEventCollectionVersion leaves them alone.
                                UpdateEventHandlersVersionCustomLibraries();

                                // The version is stamped only after both receiver passes have
                                // returned. A failure earlier leaves the old version in place, so
                                // the button is offered again on the next load.
                                site1.UpdateSiteVersion(web.Url, "10.6");

                                // Reset only on the success path; when an exception occurs, the
                                // flag stays set on this SPWeb until it is disposed at the end of
                                // the using block.
                                web.AllowUnsafeUpdates = false;
                                Logger.Debug(" 10.4/10.5 to 10.6  upgrade Successfully completed.");
                            }

                        }
                        catch (System.Exception ex)
                        {
                            // Any failure is logged with its stack trace, while only the message
                            // text travels to the error page.
                            Logger.Error("Error on Button click upgrade to 10.6", ex);
                            string er = ex.Message;
                            // The exception message is URL-encoded into the msgEn query argument
                            // of error.aspx.
                            spLongOperation.End("error.aspx", SPRedirectFlags.Default, Context, "msgEn=" + Page.Server.UrlEncode(er));
                        }
                    }
                }
                // Success redirect to the prerequisites page with no query string.
                spLongOperation.End("ralneDorPreRequisites.aspx", SPRedirectFlags.Default, Context, string.Empty);
            }
        }

        /// <summary>
        /// Re-encrypts the stored SAP passwords for the current site configuration. Each stored
        /// password is decrypted with CommonFunctions.DecryptPassword, encrypted again with
        /// EncryptionHandler.EncryptString and written back row by row. Any exception stops the
        /// loop silently, so rows already written keep their new value while later rows keep the
        /// old one.
        /// </summary>
        private void UpdateSapCredetialToAES(string siteUrl)
        {
            try
            {
                var obj = new SAPCredentials();
                var siteConfig = new SiteConfiguration();
                // The configuration ID is looked up from the page's Web.Url, not from the siteUrl
                // argument.
                int siteConfigID = siteConfig.GetSiteConfigIDBySiteUrl(Web.Url);

                // Returns one row per stored credential; an empty table means nothing is written.
                DataTable dt = obj.GetAllSAPCredsForSite(siteConfigID);

                foreach (DataRow dr in dt.Rows)
                {
                    string pass = dr["PASSWORD"].ToString();
                    string systemId = dr["SYSTEMID"].ToString();
                    string client = dr["CLIENT"].ToString();

                    string uid = dr["UID"].ToString();
                    string sCredID = dr["SITECONFIGID"].ToString();
                    string language = dr["language"].ToString();
                    string userName = dr["USERNAME"].ToString();

                    int sysID = -1;
                    // TryParse always overwrites sysID, so a UID that is not an integer yields 0
                    // rather than the initial -1.
                    int.TryParse(uid, out sysID);

                    string orginalPass = CommonFunctions.DecryptPassword(pass);
                    string aesPass = EncryptionHandler.EncryptString(orginalPass);

                    // The update is attributed to the current user's login name and keeps every
                    // other column as read from the row.
                    obj.Update(siteConfigID, systemId, client, sysID, userName, aesPass, language, this.Web.CurrentUser.LoginName);
                }
            }
            catch (Exception)
            {
            }
        }

        // Retain Licenses upgrade during version upgrade
        private void ResetAllLicenses()
        {
            try
            {
                // LicenseAssignment.ResetOnUpgrade does the work; a failure is only logged.
                var licenseAssignment = new LicenseAssignment();
                licenseAssignment.ResetOnUpgrade();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
            }
        }

        // Query Data File Library
        private void ActivateQueryDataFileFeature()
        {
            try
            {
                // Checks the site collection for this feature and activates it only when it is
                // absent, so repeated calls do not re-activate it. The same ID is the feature
                // passed when CreateNewDocLibs creates the "QUERY Data Files" library.
                bool isActivated = SPCommonFunctions.CheckIfFeatureActivatedOnSite(Web.Url, "df846a4f-ca20-4ae9-b66b-56658af61175");
                if (!isActivated)
                {
                    SPCommonFunctions.ActivateSiteCollFeature(Web.Url, "df846a4f-ca20-4ae9-b66b-56658af61175");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error activating query datafile feature ", ex);
            }
        }

        // Workflow Package Library
        private void ActivateWorkflowPackageFeature()
        {
            try
            {
                // Same check-then-activate pattern; this ID matches the feature passed for the
                // "Solution Packages" library in CreateNewDocLibs.
                bool isActivated = SPCommonFunctions.CheckIfFeatureActivatedOnSite(Web.Url, "4eac4502-a9da-43ed-92c7-fd6966c4db45");
                if (!isActivated)
                {
                    SPCommonFunctions.ActivateSiteCollFeature(Web.Url, "4eac4502-a9da-43ed-92c7-fd6966c4db45");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error activating query datafile feature ", ex);
            }
        }

        /// <summary>
        /// Adds three web parts through SPCommonFunctions.AddWebPart, each given a list name, a
        /// view name and a title. DeleteWebPart removes web parts by the same three titles, so the
        /// two methods mirror each other.
        /// </summary>
        private void AddWebParts()
        {
            try
            {
                Logger.Debug("Entering...");
                using (SPSite site = new SPSite(SPContext.Current.Web.Url))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        // For Tasks, both the view name and the title come from SharePoint's own
                        // "Core" resource, so they follow the web's language; the other two use
                        // the Talberen_Common resources.
                        SPCommonFunctions.AddWebPart(web.Url, "Tasks", SPResources.GetLocalizedString(Web, "Core", "Tasks_MyTasks"), SPResources.GetLocalizedString(Web, "Core", "Tasks_MyTasks"));
                        SPCommonFunctions.AddWebPart(web.Url, "TRANSACTION Scripts", SPResources.GetLocalizedString(Web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Views_MyFiles), SPResources.GetLocalizedString(Web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.ActivateFeatures_IDS_MyTxScripts));
                        SPCommonFunctions.AddWebPart(web.Url, "Data Files", SPResources.GetLocalizedString(Web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Views_MyFiles), SPResources.GetLocalizedString(Web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.ActivateFeatures_IDS_MyDataFiles));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error adding web parts in 10.6 ", ex);
            }
        }

        /// <summary>
        /// Rewrites the assembly reference of the framework's event receivers on twelve named
        /// lists, then on the web itself, then on the folder content type. There is no try block,
        /// so a failure propagates to the caller and the remaining lists are not processed.
        /// </summary>
        private void UpdateEventHandlersVersion()
        {
            Logger.Debug("Entering...");
            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    // List titles must match exactly; web.Lists[title] throws when a list with
                    // that title is missing.
                    ArrayList listNames = new ArrayList();
                    listNames.Add("TRANSACTION Scripts");
                    listNames.Add("Data Files");
                    listNames.Add("Tasks");
                    listNames.Add("Completed Data Files");
                    listNames.Add("QUERY scripts");
                    listNames.Add("QUERY Templates");
                    listNames.Add("Query Input Files");
                    listNames.Add("Data Dictionaries");
                    listNames.Add("QUERY Data Files");
                    listNames.Add("CENTRAL Zip Files");
                    listNames.Add("Multiple QUERY Scripts");
                    listNames.Add("Multiple TRANSACTION Scripts");
                    Logger.Debug("Added Event ItemAdded to Zip Files List.");

                    SPEventReceiverDefinitionCollection eventReceivers = null;
                    Logger.Debug("Updating event handler version for each document List ShuttleFiles,DataFiles,Tasks,ArchiveFiles ");
                    foreach (string listName in listNames)
                    {
                        // Each list's receiver collection is handed to
                        // UpdateEventCollectionVersion, which changes only receivers still
                        // pointing at another version.
                        eventReceivers = web.Lists[listName].EventReceivers;
                        UpdateEventCollectionVersion(eventReceivers);
                    }

                    // Web-scoped receivers are rewritten by the same routine as the list-scoped
                    // ones.
                    UpdateEventCollectionVersion(web.EventReceivers);
                    // Adds the 10.6 folder receiver to the root web's content type; this call
                    // swallows its own errors.
                    UpdateTalberenFolderEventHandlerVersion();
                }
            }
            Logger.Debug("Updated event handler version for each document List ShuttleFiles,DataFiles,Tasks,ArchiveFiles ");
        }

        /// <summary>
        /// Runs UpdateEventCollectionVersion for every document library on the web, including the
        /// ones already handled by name. Each library sits in its own try block, so one failure is
        /// logged and the loop moves on to the next library.
        /// </summary>
        private void UpdateEventHandlersVersionCustomLibraries()
        {
            Logger.Debug("Entering...");
            SPList list = null;
            SPEventReceiverDefinitionCollection eventReceivers = null;
            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    // The count is taken once before the loop, so the loop assumes the set of
                    // libraries does not change while it runs.
                    SPListCollection docLibs = web.GetListsOfType(SPBaseType.DocumentLibrary);
                    int count = docLibs.Count;
                    for (int i = 0; i < count; i++)
                    {
                        // The finally block clears the list reference at the end of every
                        // iteration, whether or not the update succeeded.
                        try
                        {
                            list = docLibs[i];
                            eventReceivers = list.EventReceivers;
                            UpdateEventCollectionVersion(eventReceivers);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error on deleting event handlers from document library", ex);
                        }
                        finally
                        {
                            if (list != null)
                            {
                                list = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls SPCommonFunctions.RemoveEventHandlersExceptDeleting for nine fixed library titles
        /// in order. Nothing is caught here, so an exception from one call stops the rest and
        /// reaches the caller.
        /// </summary>
        private void RemoveEventHandlersExceptDeletingOOB()
        {
            SPCommonFunctions.RemoveEventHandlersExceptDeleting("TRANSACTION Scripts");
            SPCommonFunctions.RemoveEventHandlersExceptDeleting("Completed Data Files");
            SPCommonFunctions.RemoveEventHandlersExceptDeleting("Data Dictionaries");
            SPCommonFunctions.RemoveEventHandlersExceptDeleting("Data Files");
            SPCommonFunctions.RemoveEventHandlersExceptDeleting("Data Templates");
            SPCommonFunctions.RemoveEventHandlersExceptDeleting("QUERY Data Files");
            SPCommonFunctions.RemoveEventHandlersExceptDeleting("Query Input Files");
            SPCommonFunctions.RemoveEventHandlersExceptDeleting("QUERY scripts");
            SPCommonFunctions.RemoveEventHandlersExceptDeleting("QUERY Templates");
        }

        /// <summary>
        /// Same removal as the method above, but applied to every document library on the web,
        /// passing each library's title. Per-library failures are logged and skipped; the outer
        /// catch covers opening the site and enumerating the libraries.
        /// </summary>
        private void RemoveEventHandlersExceptDeletingCustomLibraries()
        {
            try
            {
                Logger.Debug("Entering...");
                SPList list = null;
                using (SPSite site = new SPSite(SPContext.Current.Web.Url))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPListCollection docLibs = web.GetListsOfType(SPBaseType.DocumentLibrary);
                        int count = docLibs.Count;
                        for (int i = 0; i < count; i++)
                        {
                            try
                            {
                                list = docLibs[i];
                                // The helper receives the title, not the SPList object.
                                SPCommonFunctions.RemoveEventHandlersExceptDeleting(list.Title);
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("Error on deleting event handlers from document library", ex);
                            }
                            finally
                            {
                                if (list != null)
                                {
                                    list = null;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error on deleting event handlers from document library", ex);
            }
        }

        /// <summary>
        /// Removes the three web parts that AddWebParts creates, found by the same localized
        /// titles. The three calls share one try block, so if the first removal throws, the other
        /// two are not attempted.
        /// </summary>
        private void DeleteWebPart()
        {
            try
            {
                Logger.Debug("Entering...");
                using (SPSite site = new SPSite(SPContext.Current.Web.Url))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        try
                        {
                            // The Tasks title is resolved from SharePoint's "Core" resource,
                            // matching how AddWebParts built it.
                            SPCommonFunctions.RemoveWebPart(web.Url, SPResources.GetLocalizedString(Web, "Core", "Tasks_MyTasks"));
                            SPCommonFunctions.RemoveWebPart(web.Url, SPResources.GetLocalizedString(Web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.ActivateFeatures_IDS_MyTxScripts));
                            SPCommonFunctions.RemoveWebPart(web.Url, SPResources.GetLocalizedString(Web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.ActivateFeatures_IDS_MyDataFiles));
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error occured in Deleting web parts ", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error on deleting event handlers from document library", ex);
            }
        }

        /// <summary>
        /// Deletes the data file and data template receivers from the "Data Files" list but keeps
        /// their ItemDeleting registrations. Matches are gathered first and deleted in a second
        /// loop, so the receiver collection is not changed while it is being enumerated.
        /// </summary>
        private void DeleteDataFileEventHandlers()
        {
            try
            {
                Logger.Debug("Entering...");
                using (SPSite site = new SPSite(SPContext.Current.Web.Url))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPList list = web.Lists["Data Files"];
                        // Buffer for the second pass; holding definitions here does not delete
                        // anything yet.
                        List<SPEventReceiverDefinition> receiversToDelete = new List<SPEventReceiverDefinition>();
                        SPEventReceiverDefinitionCollection eventReceivers = list.EventReceivers;
                        foreach (SPEventReceiverDefinition eventReceiver in eventReceivers)
                        {
                            // Class names are compared case-insensitively, so
                            // "talberen.ralnedor.applicationpages.datafiledoceventhandler" also
                            // matches.
                            if (eventReceiver.Class.Equals("Talberen.ralneDor.ApplicationPages.DataFileDocEventHandler", StringComparison.InvariantCultureIgnoreCase) || eventReceiver.Class.Equals("Talberen.ralneDor.ApplicationPages.DataTemplateDocEventHandler", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // An ItemDeleting receiver for either class stays registered;
                                // every other event type for those classes is removed.
                                if (eventReceiver.Type != SPEventReceiverType.ItemDeleting)
                                {
                                    try
                                    {
                                        receiversToDelete.Add(eventReceiver);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Debug("Error in deleting eventHandler" + ex);
                                    }
                                }
                            }
                        }

                        // A failing Delete here is not caught per item, so it stops the remaining
                        // deletions and is logged by the outer catch.
                        foreach (SPEventReceiverDefinition eventReceiver in receiversToDelete)
                        {
                            eventReceiver.Delete();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error on deleting event handlers from document library", ex);
            }
        }

        /// <summary>
        /// Deletes every receiver of the RalneDorBaseEventHandler class from the named list,
        /// whatever its event type. A missing list throws on lookup and is only logged.
        /// </summary>
        private void DeleteRalnedorBaseEventHandlers(string listName)
        {
            try
            {
                Logger.Debug("Entering...");
                using (SPSite site = new SPSite(SPContext.Current.Web.Url))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPList list = web.Lists[listName];
                        List<SPEventReceiverDefinition> receiversToDelete = new List<SPEventReceiverDefinition>();
                        SPEventReceiverDefinitionCollection eventReceivers = list.EventReceivers;
                        foreach (SPEventReceiverDefinition eventReceiver in eventReceivers)
                        {
                            // Matching is by class name only, case-insensitive; the assembly
                            // version is not checked.
                            if (eventReceiver.Class.Equals("Talberen.ralneDor.ApplicationPages.RalneDorBaseEventHandler", StringComparison.InvariantCultureIgnoreCase))
                            {
                                receiversToDelete.Add(eventReceiver);
                            }
                        }

                        // Each delete has its own catch, so one failure is logged at debug level
                        // and the rest still run.
                        foreach (SPEventReceiverDefinition eventReceiver in receiversToDelete)
                        {
                            try
                            {
                                eventReceiver.Delete();
                            }
                            catch (Exception ex)
                            {
                                Logger.Debug("Error in deleting eventHandler" + ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error on deleting event handlers from document library", ex);
            }
        }

        /// <summary>
        /// Removes two receiver classes registered on the web itself rather than on a list, using
        /// the same collect-then-delete pattern with a per-item catch.
        /// </summary>
        private void DeleteSiteLevelExtraEventHandlers()
        {
            try
            {
                Logger.Debug("Entering...");
                using (SPSite site = new SPSite(SPContext.Current.Web.Url))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        List<SPEventReceiverDefinition> receiversToDelete = new List<SPEventReceiverDefinition>();
                        SPEventReceiverDefinitionCollection eventReceivers = web.EventReceivers;
                        foreach (SPEventReceiverDefinition eventReceiver in eventReceivers)
                        {
                            // Both class names are compared case-insensitively against each
                            // web-scoped receiver.
                            if (eventReceiver.Class.Equals("Talberen.ralneDor.ApplicationPages.RunCompleteDocLib", StringComparison.InvariantCultureIgnoreCase) || eventReceiver.Class.Equals("Talberen.ralneDor.ApplicationPages.QueryDataFileDocLib", StringComparison.InvariantCultureIgnoreCase))
                            {
                                receiversToDelete.Add(eventReceiver);
                            }
                        }

                        foreach (SPEventReceiverDefinition eventReceiver in receiversToDelete)
                        {
                            try
                            {
                                eventReceiver.Delete();
                            }
                            catch (Exception ex)
                            {
                                Logger.Debug("Error in deleting site level eventHandler" + ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error on deleting event handlers from document library", ex);
            }
        }

        /// <summary>
        /// Like DeleteDataFileEventHandlers but for any list title passed in, and without sparing
        /// ItemDeleting receivers, so every receiver of the two classes is removed.
        /// </summary>
        private void RemoveEventHandlers(string strDocLibName)
        {
            try
            {
                Logger.Debug("Entering...");
                using (SPSite site = new SPSite(SPContext.Current.Web.Url))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPList list = web.Lists[strDocLibName];
                        List<SPEventReceiverDefinition> receiversToDelete = new List<SPEventReceiverDefinition>();
                        SPEventReceiverDefinitionCollection eventReceivers = list.EventReceivers;
                        foreach (SPEventReceiverDefinition eventReceiver in eventReceivers)
                        {
                            // Any event type matches here, including ItemDeleting.
                            if (eventReceiver.Class.Equals("Talberen.ralneDor.ApplicationPages.DataFileDocEventHandler", StringComparison.InvariantCultureIgnoreCase) || eventReceiver.Class.Equals("Talberen.ralneDor.ApplicationPages.DataTemplateDocEventHandler", StringComparison.InvariantCultureIgnoreCase))
                            {
                                try
                                {
                                    receiversToDelete.Add(eventReceiver);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Debug("Error in deleting eventHandler" + ex);
                                }
                            }
                        }

                        // No per-item catch: the first failing delete stops the loop and is logged
                        // by the outer catch.
                        foreach (SPEventReceiverDefinition eventReceiver in receiversToDelete)
                        {
                            eventReceiver.Delete();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error on deleting event handlers from document library", ex);
            }
        }

        /// <summary>
        /// Registers an ItemDeleting receiver for the TalberenFolder content type that points at
        /// the 10.6 build of the assembly.
        /// </summary>
        private void UpdateTalberenFolderEventHandlerVersion()
        {
            Logger.Debug("Entering...");
            SPContentType folderContentType = null;
            // The full assembly name must match the string UpdateEventCollectionVersion builds, so
            // that both routines point receivers at the same build.
            string assemblyName = "Talberen.ralneDor.ApplicationPages, Version=10.6.0.0, Culture=neutral, PublicKeyToken=9ebc6ede14ff7b28";
            string className = "Talberen.ralneDor.ApplicationPages.TalberenFolderEventHandler";
            try
            {
                using (SPSite site = new SPSite(SPContext.Current.Web.Url))
                {
                    // Always taken from the site collection's root web, even when the current web
                    // is a subsite; the indexer returns null when no content type has this name.
                    folderContentType = site.RootWeb.ContentTypes["TalberenFolder"];
                    // An ItemDeleting receiver for the 10.6 assembly is added to the
                    // TalberenFolder content type on the root web. Update(true) pushes the change
                    // down to list content types derived from it. Any failure, including a missing
                    // content type, is swallowed silently.
                    folderContentType.EventReceivers.Add(SPEventReceiverType.ItemDeleting, assemblyName, className);
                    folderContentType.Update(true);
                }
            }
            catch
            {
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Points every framework receiver in the collection at the 10.6 assembly. IDs are
        /// collected in a first pass and updated in a second, so the collection is not modified
        /// while it is enumerated. Receivers that already carry the 10.6 version are skipped, which
        /// makes repeated runs change nothing.
        /// </summary>
        private void UpdateEventCollectionVersion(SPEventReceiverDefinitionCollection objListEventsCollection)
        {
            Logger.Debug("Entering...");
            // Used both as the filter and as the version placed into the new assembly string.
            string version = "Version=10.6.0.0";
            ArrayList eventIds = new ArrayList();
            Logger.Debug("finding guids for list");
            foreach (SPEventReceiverDefinition eventReceiver in objListEventsCollection)
            {
                if (eventReceiver.Assembly.Contains("Talberen.ralneDor.ApplicationPages") && !eventReceiver.Assembly.Contains(version))
                {
                    Logger.Debug("Added guid" + eventReceiver.Id);
                    eventIds.Add(eventReceiver.Id);
                }
            }

            Logger.Debug("Updating guids for list");
            SPEventReceiverDefinition eventDefinition;
            // Each definition is fetched again from the collection by its Guid before it is
            // changed.
            foreach (Guid eventId in eventIds)
            {
                eventDefinition = objListEventsCollection[eventId];
                // The whole assembly string is replaced, so culture and public key token are
                // always set to the fixed values shown, whatever the old string held.
                eventDefinition.Assembly = "Talberen.ralneDor.ApplicationPages, " + version + ", Culture=neutral, PublicKeyToken=9ebc6ede14ff7b28";
                // A failed Update is logged and the loop continues with the next receiver.
                try
                {
                    eventDefinition.Update();
                    Logger.Debug("Updated guid" + eventDefinition.Id);
                }
                catch (Exception ex)
                {
                    Logger.Error("Error on updating event :", ex);
                }
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Creates the role definitions and SharePoint groups and adds the groups to quick launch
        /// </summary>
        private void UpdateRalneDorRoles()
        {
            // Creates role definitions and groups where they actually live, then adds the groups
            // to the current web's quick launch. Any failure is logged and rethrown as a new
            // exception carrying a localized prefix and the original message; the original
            // exception is not attached, so its stack trace appears only in the log.
            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    try
                    {
                        Logger.Debug("Creation of Role Definitions started");

                        // A subsite that inherits role definitions cannot hold its own, so in that
                        // case they are created on the root web.
                        if (web.IsRootWeb || web.HasUniqueRoleDefinitions)
                        {
                            Logger.Debug("Site is root web or with unique role definitions");
                            RoleDefinition.CreateRoleDefinitions(web.Url);
                        }
                        else
                        {
                            Logger.Debug("Site is not with unique role definitions..so creating role definitions on site collection");
                            RoleDefinition.CreateRoleDefinitions(site.RootWeb.Url);
                        }

                        Logger.Debug("Role Definitions created succesfully");

                        Logger.Debug("Creation of Sharepoint Groups started");

                        // Groups follow role assignments instead of role definitions: with
                        // inherited assignments they are created on the root web.
                        if (web.HasUniqueRoleAssignments)
                        {
                            Logger.Debug("Site has unique role assignments");
                            RALNEDORSPGroups.CreateSPGroups(web.Url);
                        }
                        else
                        {
                            Logger.Debug("Site has inherited role assignments..So creating groups on site collection");
                            RALNEDORSPGroups.CreateSPGroups(site.RootWeb.Url);
                        }


                        Logger.Debug("Sharepoint Groups created");

                        Logger.Debug("Adding Groups to quick launch...");
                        // The quick launch entries always go to the current web, whichever web
                        // received the groups.
                        RALNEDORSPGroups.AddGroupsToQuickLaunch(web.Url);
                        Logger.Debug("Groups added to quick launch.");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error occured: ", ex);
                        throw new Exception(SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.SiteUpgrade_IDM_ErrorCreatingRolesGroups) + Environment.NewLine + ex.Message);
                    }
                }
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Renames a list by changing its Title under elevated privileges when a list with the old
        /// title exists; the list's URL is not touched. When the old title is absent, nothing
        /// happens.
        /// </summary>
        private void Update_tx_qs_ListNamesfrom10to101(string strURL, string oldListName, string newListName)
        {
            SPSecurity.CodeToRunElevated oSPSecurity = null;

            // The existence check runs under the caller's identity, before elevation.
            if (SPCommonFunctions.CheckListExistsOnSite(strURL, oldListName))
            {
                if (oSPSecurity == null)
                {
                    // The SPSite is created inside the delegate so that it runs under the elevated
                    // identity; objects opened before the elevated call would keep the caller's
                    // rights.
                    oSPSecurity = new SPSecurity.CodeToRunElevated(delegate ()
                    {
                        using (var site = new SPSite(strURL))
                        {
                            using (var web = site.OpenWeb())
                            {
                                web.AllowUnsafeUpdates = true;
                                SPListCollection spLists = web.Lists;
                                SPList oldList = spLists[oldListName];
                                // Setting the title followed by Update persists the new name;
                                // later lookups by the old title will no longer find the list.
                                oldList.Title = newListName;
                                oldList.Update();
                            }
                        }
                    });
                }

                SPSecurity.RunWithElevatedPrivileges(oSPSecurity);
            }
        }

        /// <summary>
        /// Adds a required Boolean column named "Is System Post Designer" to the "QUERY Developer
        /// Metadata" list under elevation, then sets it to false on every existing item. Nothing
        /// happens when the list is absent.
        /// </summary>
        private void Add_SystemPostDesignerRole_InQueryMetaDataList(string strURL)
        {
            SPSecurity.CodeToRunElevated oSPSecurity = null;

            if (SPCommonFunctions.CheckListExistsOnSite(strURL, "QUERY Developer Metadata"))
            {
                if (oSPSecurity == null)
                {
                    oSPSecurity = new SPSecurity.CodeToRunElevated(delegate ()
                    {
                        using (var site = new SPSite(strURL))
                        {
                            using (var web = site.OpenWeb())
                            {
                                web.AllowUnsafeUpdates = true;
                                SPListCollection spLists = web.Lists;
                                SPList dataFiles = spLists["QUERY Developer Metadata"];
                                // The third argument marks the field as required, which is why
                                // existing items are given a value right after.
                                dataFiles.Fields.Add("Is System Post Designer", SPFieldType.Boolean, true);
                                dataFiles.Update();

                                // Walks the full item collection and updates each item one by one,
                                // so the cost grows with the number of items in the list.
                                foreach (SPListItem item in dataFiles.Items)
                                {
                                    item["Is System Post Designer"] = "false";
                                    item.Update();
                                }
                                dataFiles.Update();
                                Logger.Debug("SystemPostDesigner Role Added In QueryMetaDataList.");
                            }
                        }
                    });
                }

                SPSecurity.RunWithElevatedPrivileges(oSPSecurity);
            }
        }

        /// <summary>
        /// Replaces the framework's timer jobs on the web application. Both named jobs are deleted,
        /// then "Talberen CENTRAL Jobs" is created again on a minute schedule; "Talberen Server
        /// TRANSACTION" is not recreated. Nothing happens when the interval setting is absent.
        /// </summary>
        private void CreateTimerJob()
        {
            if (global::Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["TimerJobIntervalMints"] != null)
            {
                // Convert.ToInt32 throws on a non-numeric value, and this happens outside any try
                // block, so the exception reaches the caller.
                var intTimerJobInterval = Convert.ToInt32(global::Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["TimerJobIntervalMints"]);

                // Elevation is used for reading and changing the web application's job
                // definitions.
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    SPWebApplication webApp = Web.Site.WebApplication;
                    // Every job with either name is removed first, so the create step below always
                    // starts from a clean slate.
                    this.DeleteTimerJob("Talberen CENTRAL Jobs", webApp);
                    this.DeleteTimerJob("Talberen Server TRANSACTION", webApp);

                    // Checked right after the deletes; it is only true if a job with this name was
                    // not removed.
                    if (!IsJobExists("Talberen CENTRAL Jobs", webApp))
                    {
                        try
                        {
                            Logger.Debug("creating Talberen timer job ");
                            var job = new global::Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.TimerJob(
                                "Talberen CENTRAL Jobs", webApp);
                            // BeginSecond 0 and EndSecond 59 let the job start at any second
                            // within its minute window. An interval of 5 from configuration means
                            // the job runs every five minutes.
                            var minSchedule = new SPMinuteSchedule();
                            minSchedule.BeginSecond = 0;
                            minSchedule.EndSecond = 59;
                            minSchedule.Interval = intTimerJobInterval;
                            job.Schedule = minSchedule;

                            job.Title = "Talberen CENTRAL Jobs";
                            ((SPJobDefinition)job).Update();
                            Logger.Debug("Talberen timer job created.");
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error occured: ", ex);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Linear scan of the web application's job definitions; the name comparison is exact and
        /// case-sensitive, and the scan stops at the first match.
        /// </summary>
        private Boolean IsJobExists(string jobName, global::Microsoft.SharePoint.Administration.SPWebApplication webApp)
        {
            bool isJobNameFound = false;
            Logger.Debug("Check Talberen timer job Name exists :-  " + jobName);
            foreach (SPJobDefinition job in webApp.JobDefinitions)
            {
                if (job.Name == jobName)
                {
                    isJobNameFound = true;
                    return isJobNameFound;
                }
            }

            return isJobNameFound;
        }

        /// <summary>
        /// Deletes each job whose name matches exactly, so duplicates with the same name are all
        /// removed.
        /// </summary>
        private void DeleteTimerJob(string jobName, global::Microsoft.SharePoint.Administration.SPWebApplication webApp)
        {
            Logger.Debug("Delete Talberen timer job, Name =  " + jobName);
            foreach (SPJobDefinition job in webApp.JobDefinitions)
            {
                if (job.Name == jobName)
                {
                    job.Delete();
                    Logger.Debug("Job successfully Deleted =  " + jobName);
                }
            }
        }

        // This methods creates presence of query datafiles and supporting documents
        private void CreateNewDocLibs(string strSiteURL)
        {
            // Creates each framework library that does not exist yet, so a rerun skips libraries
            // already present. Every new library gets localized descriptions and the settings from
            // CustomizeDocumentLibSettings.
            Logger.Debug("Query Data files doc lib created");

            using (SPSite site = new SPSite(strSiteURL))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    // Existence is checked by title through SPCommonFunctions before each
                    // Lists.Add call.
                    if (!SPCommonFunctions.CheckListExistsOnSite(strSiteURL, "QUERY Data Files"))
                    {
                        string Description = global::Talberen.ralneDor.Localization.SPResources.GetLocalizedString(web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_QueryDataFile);
                        // The Lists.Add overload takes title, description, URL, feature ID, list
                        // template type, document template type and quick launch option. Only
                        // "QUERY Data Files" and "Solution Packages" are placed on quick launch.
                        web.Lists.Add("QUERY Data Files", Description, "QueryDataFiles", "df846a4f-ca20-4ae9-b66b-56658af61175", 88109, "100", SPListTemplate.QuickLaunchOptions.On);

                        SPList list = null;
                        list = web.Lists["QUERY Data Files"];
                        CustomizeDocumentLibSettings(list, "CreateDocLibs_IDS_QueryDataFile");
                        Logger.Debug("Query Data files doc lib created");
                    }

                    if (!SPCommonFunctions.CheckListExistsOnSite(strSiteURL, "Backup Restore Log Files"))
                    {
                        string Description = global::Talberen.ralneDor.Localization.SPResources.GetLocalizedString(web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_BackRestoreLogFiles);
                        web.Lists.Add("Backup Restore Log Files", Description, "BackupRestoreLogFiles", "00BFEA71-E717-4E80-AA17-D0C71B360101", 101, "100", SPListTemplate.QuickLaunchOptions.Off);

                        SPList list = null;
                        list = web.Lists["Backup Restore Log Files"];
                        CustomizeDocumentLibSettings(list, "CreateDocLibs_IDS_BackRestoreLogFiles");
                        Logger.Debug("Supporting files doc lib created");
                    }

                    if (!SPCommonFunctions.CheckListExistsOnSite(strSiteURL, "Trash"))
                    {
                        string Description = global::Talberen.ralneDor.Localization.SPResources.GetLocalizedString(web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_Trash);
                        web.Lists.Add("Trash", Description, "Trash", "57d900b8-aa68-447c-900b-68098211e321", 88103, "100", SPListTemplate.QuickLaunchOptions.Off);

                        SPList list = web.Lists["Trash"];
                        CustomizeDocumentLibSettings(list, "CreateDocLibs_IDS_Trash");
                        Logger.Debug("Trash doc lib created");
                    }

                    if (!SPCommonFunctions.CheckListExistsOnSite(strSiteURL, "Solution Packages"))
                    {
                        string Description = global::Talberen.ralneDor.Localization.SPResources.GetLocalizedString(web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_WorkflowsPackage);
                        web.Lists.Add("Solution Packages", Description, "SolutionPackages", "4eac4502-a9da-43ed-92c7-fd6966c4db45", 88111, "100", SPListTemplate.QuickLaunchOptions.On);

                        SPList list = null;
                        list = web.Lists["Solution Packages"];
                        CustomizeDocumentLibSettings(list, "CreateDocLibs_IDS_WorkflowsPackage");
                        Logger.Debug("Query Data files doc lib created");
                    }
                }
            }

            // This library is checked and created in a separate SPSite/SPWeb pair after the first
            // pair has been disposed.
            if (!SPCommonFunctions.CheckListExistsOnSite(strSiteURL, "Multiple QUERY Scripts"))
            {
                Logger.Debug("multiple Queryfiles doc lib creation started");
                using (SPSite site = new SPSite(strSiteURL))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        string Description = SPResources.GetLocalizedString(web, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_MultipleQueryFiles);
                        web.Lists.Add("Multiple QUERY Scripts", Description, "MultipleQueryFiles", "01371827-69c1-42b7-8da9-0eb367176d49", 88110, "100", SPListTemplate.QuickLaunchOptions.Off);

                        SPList list = null;
                        list = web.Lists["Multiple QUERY Scripts"];
                        CustomizeDocumentLibSettings(list, "CreateDocLibs_IDS_MultipleQueryFiles");
                        Logger.Debug("multiple Queryfiles files doc lib created");
                    }
                }
            }
        }

        //To Customize the property settings of Library
        private void CustomizeDocumentLibSettings(SPList pobjSPList, String strFieldname)
        {
            string strDescription = string.Empty;
            SPLanguageCollection collSPLanguageCollection = SPRegionalSettings.GlobalInstalledLanguages;
            System.Globalization.CultureInfo objCultureInfo = null;

            // Runs once per language installed on the farm. With English (1033) and German (1031)
            // installed, the description is set twice, each value read from the resource key named
            // by strFieldname for that LCID.
            for (int i = 0; i < collSPLanguageCollection.Count; i++)
            {
                objCultureInfo = new System.Globalization.CultureInfo(collSPLanguageCollection[i].LCID);

                // strFieldname is a resource key name, the same key CreateNewDocLibs used for the
                // initial description.
                strDescription = global::Talberen.ralneDor.Localization.SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, strFieldname, (uint)objCultureInfo.LCID);

                pobjSPList.DescriptionResource.SetValueForUICulture(objCultureInfo, strDescription);
                objCultureInfo = null;
            }

            // All three settings and the per-culture descriptions are saved by the single Update
            // call below.
            pobjSPList.EnableVersioning = true;
            pobjSPList.ForceCheckout = true;
            pobjSPList.ContentTypesEnabled = true;
            pobjSPList.Update();
        }

        //To add the Content Type to a list.
        private void AddContentTypeToList(string contentTypeId, SPSite site, SPList list)
        {
            // Looks up a site content type by its ID string on the root web. If no content type
            // has that ID, the lookup yields null and the Name access throws to the caller.
            SPContentTypeId ctid = new SPContentTypeId(contentTypeId);
            SPContentType contentType = site.RootWeb.ContentTypes[ctid];
            // A content type is added only when the list has none with the same name, so repeated
            // calls do not add duplicates.
            if (list.ContentTypes[contentType.Name] == null)
            {
                list.ContentTypes.Add(contentType);
                list.Update();
            }
        }

        /// <summary>
        /// Associates the data file review workflow with the DataFileDoc_stp content type
        /// </summary>
        private void AddWorkflowToSTPCOntentType()
        {
            // Attaches the "CENTRAL DataReviewWorkflow" template to the DataFileDoc_stp content
            // type of the "Data Files" list, or re-enables an existing association. Task and
            // history lists are passed by title, and every failure is logged and swallowed.
            try
            {
                Logger.Debug("Entering...");
                using (SPSite site = new SPSite(SPContext.Current.Web.Url))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPList list = web.Lists["Data Files"];
                        string sTaskName = "Tasks";
                        SPList taskList = web.Lists[sTaskName];
                        SPList workFlowList = web.Lists["CENTRAL Workflow History"];

                        SPContentType DataFileDoc_stp = list.ContentTypes["DataFileDoc_stp"];

                        // The template is found by name in the current thread culture; a missing
                        // template leaves dataFileWorkflow null and the next line throws into the
                        // catch.
                        SPWorkflowTemplate dataFileWorkflow = web.WorkflowTemplates.GetTemplateByName("CENTRAL DataReviewWorkflow", System.Globalization.CultureInfo.CurrentCulture);
                        dataFileWorkflow.AutoStartCreate = true;

                        // The association is built whether or not it ends up being used; it starts
                        // manually, on item creation and on item change.
                        SPWorkflowAssociation dataFileWorkflowAssociation = SPWorkflowAssociation.CreateSiteContentTypeAssociation(dataFileWorkflow, "Data File Review Workflow", taskList.Title, workFlowList.Title);
                        dataFileWorkflowAssociation.AllowManual = true;
                        dataFileWorkflowAssociation.AutoStartChange = true;
                        dataFileWorkflowAssociation.AutoStartCreate = true;

                        // A new association is added only when the content type has none at all.
                        if (DataFileDoc_stp.WorkflowAssociations.Count == 0)
                        {
                            Logger.Debug("DataFileDoc WorkflowAssociations.Count=0. Adding workflow association.");
                            DataFileDoc_stp.AddWorkflowAssociation(dataFileWorkflowAssociation);
                        }
                        else
                        {
                            // Only the first existing association is checked; it is enabled
                            // through the list if disabled, and any others are left as they are.
                            SPWorkflowAssociation spwflAssociation = DataFileDoc_stp.WorkflowAssociations[0];
                            if (!spwflAssociation.Enabled)
                            {
                                Logger.Debug("DataFileDoc WorkflowAssociations.Count != 0. Just enabling workflow association.");
                                spwflAssociation.Enabled = true;
                                list.UpdateWorkflowAssociation(spwflAssociation);
                                list.Update();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error on Adding workflow on DataFileDoc_stp content type", ex);
            }
        }

        /// <summary>
        /// Set DataFileDoc_stp as default content type
        /// </summary>
        /// <param name="list"></param>
        private void SetDataFileDoc_stpDefault(SPList list)
        {
            // Makes the DataFileDoc_stp content types the only ones offered on the list's root
            // folder, with the first match as the default. When no name matches, the existing
            // order is left unchanged.
            try
            {
                Logger.Debug(" SetDataFileDoc_stpDefault content type STARTED.");
                var listContentTypes = list.ContentTypes;
                List<SPContentType> contentTypesInOrder = new List<SPContentType>();
                foreach (SPContentType type in listContentTypes)
                {
                    // Case-sensitive substring match, so "DataFileDoc_stp" and names that extend
                    // it are kept, while plain "DataFileDoc" is not.
                    if (type.Name.Contains("DataFileDoc_stp"))
                    {
                        contentTypesInOrder.Add(type);
                    }
                }

                if (contentTypesInOrder.Count > 0)
                {
                    // UniqueContentTypeOrder limits the New menu to the types in this list, and
                    // the folder Update below saves that order.
                    list.RootFolder.UniqueContentTypeOrder = contentTypesInOrder;
                    list.RootFolder.Update();
                }

                Logger.Debug(" SetDataFileDoc_stpDefault content type Success.");
            }
            catch (Exception ex)
            {
                Logger.Error(" Error setting DataFileDoc_stp default content type." + ex.ToString());
            }
        }

        /// <summary>
        /// Remove associated workflows from DataFileDoc content type
        /// </summary>
        private void RemoveWorkflowsFromDataFileDoc(string pstrSiteURL)
        {
            // Removes the "Data File Review Workflow" association from the DataFileDoc content
            // type of the "Data Files" list under elevation. When the list is not found, nothing
            // is removed, and web.Update still runs.
            SPSecurity.CodeToRunElevated oSPSecurity = null;
            Logger.Debug("Parameters: pstrSiteURL: " + pstrSiteURL);

            try
            {
                if (oSPSecurity == null)
                {
                    oSPSecurity = new SPSecurity.CodeToRunElevated(delegate ()
                    {
                        using (SPSite site = new SPSite(pstrSiteURL))
                        {
                            using (SPWeb web = site.OpenWeb())
                            {
                                SPListCollection lists = web.Lists;
                                SPContentType dataFileDocCntType = null;
                                SPWorkflowAssociation workflowAssociation = null;
                                // TryGetList is expected to return null rather than throw for a
                                // missing list, which the null check below relies on.
                                SPList dataFilesList = SPCommonFunctions.TryGetList(web, "Data Files");
                                if (dataFilesList != null)
                                {
                                    // If the list has no DataFileDoc content type, the next line
                                    // throws; the exception leaves the elevated call and is logged
                                    // by the outer catch.
                                    dataFileDocCntType = dataFilesList.ContentTypes["DataFileDoc"];
                                    // Remove DataFileReview workflow
                                    workflowAssociation = dataFileDocCntType.WorkflowAssociations.GetAssociationByName("Data File Review Workflow", System.Globalization.CultureInfo.CurrentCulture);
                                    if (workflowAssociation != null)
                                    {
                                        dataFileDocCntType.RemoveWorkflowAssociation(workflowAssociation);
                                        workflowAssociation = null;
                                    }
                                }
                                // Runs whether or not anything was removed.
                                web.Update();
                            }
                        }
                    });
                }
                // Exceptions thrown inside the delegate surface here and are caught by the catch
                // below.
                SPSecurity.RunWithElevatedPrivileges(oSPSecurity);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while removing workflow associations from content types.", ex);
            }
        }

        /// <summary>
        /// Reset site collection feature, this is used for updating meta data
        /// </summary>
        private void ResetSiteCollFeature(string siteURL)
        {
            // Deactivates the site-scoped feature with this ID if it is active and then activates
            // it again, so its activation code runs once more on every upgrade click. Everything
            // runs elevated, and failures are logged by message only.
            SPSecurity.CodeToRunElevated oSPSecurity = null;

            try
            {
                if (oSPSecurity == null)
                {
                    oSPSecurity = new SPSecurity.CodeToRunElevated(delegate ()
                    {
                        using (SPSite site = new SPSite(siteURL))
                        {
                            site.AllowUnsafeUpdates = true;
                            using (SPWeb web = site.OpenWeb())
                            {
                                web.AllowUnsafeUpdates = true;
                                // The page's context is saved so it can be put back once the
                                // feature calls are done.
                                var currrentContext = Context;
                                // HttpContext.Current is cleared while the feature is removed and
                                // added, so code running during activation cannot take anything
                                // from the page request's context.
                                HttpContext.Current = null;
                                var features = site.Features;
                                var featureID = new Guid("{5FC923C0-E84A-4909-84C6-F64942BABD26}");
                                // Removal happens only when the feature is already active;
                                // otherwise the next step activates it for the first time.
                                if (features[featureID] != null)
                                {
                                    site.Features.Remove(new Guid("{5FC923C0-E84A-4909-84C6-F64942BABD26}"));
                                }
                                // The feature is activated whether it had just been removed or was
                                // never active.
                                site.Features.Add(new Guid("{5FC923C0-E84A-4909-84C6-F64942BABD26}"));
                                web.AllowUnsafeUpdates = false;
                                // Restored only on the normal path through the delegate.
                                HttpContext.Current = currrentContext;
                            }
                            site.AllowUnsafeUpdates = false;
                        }
                    });
                }
                SPSecurity.RunWithElevatedPrivileges(oSPSecurity);
            }
            catch (Exception ex)
            {
                Logger.Error("Activate deactivate Site Coll feature on site upgrade  " + ex.Message);
            }
        }

        /// <summary>
        /// Writes a DataFileDoc_Stp_CreatedVer web property only for webs stamped with version
        /// 10.3.1. Any error is logged and swallowed.
        /// </summary>
        private void CreatePropertyFor103HotFix(SPWeb site)
        {
            try
            {
                Logger.Debug("creating property CreatePropertyFor103HotFix started.");

                // A web without a CentralSiteVersion property is left untouched.
                if (site.Properties.ContainsKey("CentralSiteVersion"))
                {
                    var version = site.Properties["CentralSiteVersion"].ToString();
                    if (version.Equals("10.3.1", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // An existing DataFileDoc_Stp_CreatedVer value is never overwritten; the
                        // property is added with "10.6" and saved only when absent.
                        if (!site.Properties.ContainsKey("DataFileDoc_Stp_CreatedVer"))
                        {
                            site.Properties.Add("DataFileDoc_Stp_CreatedVer", "10.6");
                            site.Properties.Update();
                        }
                    }
                }

                Logger.Debug("creating property CreatePropertyFor103HotFix success.");
            }
            catch (Exception ex)
            {
                Logger.Error(" Error creating DataFileDoc_Stp_CreatedVer property.", ex);
            }
        }
    }
}
