/*
 * Builds an administration landing page for a SharePoint site, showing or hiding groups of admin
 * links based on how the site is set up and which roles the current user holds. On a first load
 * (not a postback), OnLoad runs a chain of gates in a fixed order: installation type and required
 * feature activation, then the stored site version, then whether the site still needs prerequisite
 * activation, then the role checks. BindNavigationURLs fills in the link targets last. A gate that
 * fails shows a message or hides link sections and returns early, so the role checks and URL
 * binding run only for a site that passed every gate. Sections are hidden by writing a
 * display:none style into their attributes rather than by setting Visible. A link button switches
 * workflow association between restore and remove, and its own text records which action comes
 * next. Errors are logged and the request is transferred to the URL returned by
 * CommonFunctions.GetExceptionURL.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Linq.Expressions;

using Microsoft.SharePoint;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Localization;
using Talberen.UtilityFunctions;
using Talberen.ralneDor.Localization.Resources;
namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// Code-behind for the administration page. The protected fields are the page's controls, which
    /// ASP.NET connects to the markup by matching IDs, so renaming a field also requires renaming
    /// the control in the markup.
    /// </summary>
    public class Administration : CentralLayoutsPageBase
    {
        /// <summary>
        /// Shown only to a SharePoint site collection admin when the activation check finds the
        /// site not yet prepared. Clicking it runs OnlbtnPreRequisites_click.
        /// </summary>
        protected LinkButton lbtnPreRequisites;
        protected HtmlImage imgPreRequisites;
        protected HyperLink hlnkLogSettings;
        protected HtmlImage imgLogSettings;
        protected HyperLink hlnkActivateLicenses;
        protected HtmlImage imgActivateLicenses;
        protected HyperLink hlnkManageLicenses;
        protected HtmlImage imgManageLicenses;
        protected HyperLink hlnkLicenseStatus;
        protected HtmlImage imgLicenseStatus;
        protected HyperLink hlnkManageLDAPConn;
        protected HyperLink hlnkBackupRestore;
        protected HyperLink hlnkWorkflowConfig;
        protected HyperLink hlnkWorkflowadminsite;
        protected HtmlImage imgManageLDAPConn;
        protected HyperLink hlnkManageSAPCredentials;
        /// <summary>
        /// The text of this link doubles as the workflow state. OnLoad sets it to the Remove label
        /// when workflows are associated and to the Restore label otherwise, and the click handler
        /// compares the text to pick its action.
        /// </summary>
        protected LinkButton lnkRestoreCentralWorkflows;
        protected HyperLink hlnkTransactionReports;
        protected HyperLink hlnkQueryReports;
        protected HyperLink hlnkFormsReports;
        protected HyperLink hlnkAuditConfig;
        protected HyperLink hlnkAuditLogViewer;
        protected HyperLink hlnkRolesByUsers;
        protected HtmlImage imgManageSAPCredentials;
        protected HyperLink hlnkAdminAuditReport;
        protected HyperLink hlnManageApplicationSettings;
        protected HyperLink hlnManageMasterPages;
        protected HyperLink hlnEmailTemplates;
        protected HyperLink hlnManageScheduledJobs;
        protected HyperLink hlnTimerJobHistory;
        protected HyperLink hlnkDBConnConfig;
        protected Label lblSiteURL2;
        protected Label lblMoblieSiteURL2;
        protected Label lblVersion2;
        /// <summary>
        /// Hidden at the start of every first load, then made visible with a localized explanation
        /// whenever a gate stops the page, either directly or through DisplaySiteDiv.
        /// </summary>
        protected Label lblMessage;
        protected Label lblBuildVersion;
        protected Label lblProdVersion;
        protected LinkButton lbtnBack;
        protected HtmlImage imgWorkflowAdminSite;
        /// <summary>
        /// The div fields are section containers. Every show or hide decision in this class writes
        /// their Style attribute rather than their Visible property.
        /// </summary>
        protected HtmlGenericControl divCommonLinks;
        protected HtmlGenericControl divCommonLinks2;
        protected HtmlGenericControl divSAPCredentials;
        protected HtmlGenericControl divSiteAdminCentralAdmin;
        protected HtmlGenericControl divCentralAdmin;
        protected HtmlGenericControl divLicAdmin;
        protected HtmlGenericControl divCentralReports;
        protected HtmlGenericControl divSiteAdmin;
        protected HtmlGenericControl divAuditConfigLnk;
        protected HtmlGenericControl divRptLinks;
        protected HtmlGenericControl divTalberenServerLinks;
        protected HtmlGenericControl divTalberenServerCommonLinks;
        /// <summary>
        /// Besides being hidden, this header is given relative right offsets by the role check so
        /// it shifts when neighbouring sections are hidden.
        /// </summary>
        protected HtmlGenericControl divTalbeRenHeader;
        protected HyperLink hlnkTxPolicies;
        protected HtmlImage imgTxPolicies;
        protected HyperLink hlnkTxPreferences;
        protected HtmlImage imgTxPreferences;
        protected HyperLink hlnkTxApplicationServers;
        protected HtmlImage imgTxApplicationServers;
        protected HyperLink hlnkTxManageClientFeatures;
        protected HtmlImage imgTxManageClientFeatures;
        protected HyperLink hlnkServerRunnerConfig;
        protected HtmlImage imgServerRunnerConfig;
        protected HyperLink hlnkServerRunnerWebServices;
        protected HtmlImage imgServerRunnerWebServices;
        protected HyperLink hlnkManageTxDevRole;
        protected HtmlImage imgManageTxDevRole;
        protected HyperLink hlnkTxROIChart;
        protected HtmlGenericControl divTxLinks;
        protected HyperLink hlnkQsPolicies;
        protected HtmlImage imgQsPolicies;
        protected HyperLink hlnkQsPreferences;
        protected HtmlImage imgQsPreferences;
        protected HyperLink hlnkQsApplicationServers;
        protected HtmlImage imgQsApplicationServers;
        protected HyperLink hlnkQsSystemUsageLevels;
        protected HtmlImage imgQsSystemUsageLevels;
        protected HyperLink hlnkQsDevProfLevels;
        protected HtmlImage imgQsDevProfLevels;
        protected HyperLink hlnkQsAuthFields;
        protected HyperLink hlnTalberenServerQuery;
        protected HyperLink hlnkManageQsDevRole;
        protected HtmlGenericControl divQsLinks;

        /// <summary>
        /// Opens its own SPSite and SPWeb from the current context URL. The using blocks dispose
        /// them on every exit path, including the many early returns. All work is inside the
        /// !IsPostBack block, so on a postback nothing here is recomputed and the page keeps only
        /// what its controls persist themselves.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            using (SPSite objSite = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb objWeb = objSite.OpenWeb())
                {
                    SiteConfiguration objSiteConfiguration = null;
                    Roles objRoles = null;
                    try
                    {
                        if (!IsPostBack)
                        {
                            // The version labels and site URL labels are filled before any gate
                            // runs, so they appear even when a later check stops the page.
                            Logger.Debug("Page load started.");

                            lblProdVersion.Text = CommonFunctions.GetProductVersion();
                            lblBuildVersion.Text = CommonFunctions.GetBuildVersion();


                            SPUser objSPUser = objWeb.CurrentUser;
                            lblSiteURL2.Text = objWeb.Url;
                            // The mobile URL is the web URL with "/m/" appended. For example, a
                            // web at "/sites/a" shows "/sites/a/m/".
                            lblMoblieSiteURL2.Text = objWeb.Url + "/m/";

                            lblMessage.Visible = false;

                            objSiteConfiguration = new SiteConfiguration();
                            // The web's ID as an upper-case GUID string. It is passed to
                            // AddWithOnlySiteID below as the site key.
                            string strSiteID = objWeb.ID.ToString().ToUpper();
                            // Defaults to true so that the non-site-definition branch, which never
                            // computes it, cannot fail the later activation check through this
                            // flag. Only the site-definition branch overwrites it.
                            bool isEvnLstMatch = true;
                            bool isSiteDefinationinstallation;
                            //if condition added to check if is central site, if non sitedefine give error and return
                            isSiteDefinationinstallation = SPCommonFunctions.CheckIfSiteDefinitionInstallation();
                            // The two installation kinds check different features. Each branch
                            // returns early with a localized message when its required feature is
                            // missing.
                            if (isSiteDefinationinstallation)
                            {
                                //Checking if central feature is activated
                                bool isFeatureActivated = SPCommonFunctions.CheckIfFeatureActivatedOnSiteCollection(objWeb.Url, "1B197049-B703-47AE-9C55-6CD96601D149");
                                // On a site-definition install with the feature active,
                                // isEvnLstMatch is set from the central role definition feature
                                // check. A false value there later sends the page down the
                                // not-activated path.
                                if (!isFeatureActivated)
                                {
                                    string strSiteDefError = SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.Administration_IDM_CentralFeatureNotActivated);
                                    DisplaySiteDiv(strSiteDefError);
                                    return;
                                }
                                else
                                    isEvnLstMatch = SPCommonFunctions.CheckIfCentralRoleDefinitionFeatureActivated(objWeb.Url);
                            }
                            else
                            {
                                Logger.Debug("Check web non sitedefinition feature activated");
                                bool isNonSiteDefinationFeatureActivated = SPCommonFunctions.CheckIfCentralNonSiteDefinitionFeatureActivated(objWeb.Url);
                                // A non-site-definition install must have its own central feature
                                // activated. Otherwise the page shows the not-a-central-site
                                // message and stops.
                                if (!isNonSiteDefinationFeatureActivated)
                                {
                                    string strSiteDefError = SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.Administration_IDM_NotCentralSite);
                                    DisplaySiteDiv(strSiteDefError);
                                    Logger.Debug("web non site definition feature is not activated");
                                    return;
                                }
                            }

                            #region Site Activation Check
                            //First check Central + Site Level Version
                            //if not versioned - site is not activated for this site - show UI accordingly 
                            //if first time site activated or upgraded from older version--- site needs to be activated by sitecollection admin

                            Logger.Debug("Check Site Level Central Version Property bag Exists and check the version ");
                            // The stored site version is compared as an exact string. Any value
                            // other than "10.6" is treated as needing an upgrade, whether it is an
                            // older or a different value.
                            SiteCreation objSiteCreation = new SiteCreation();
                            string v = objSiteCreation.GetSiteVersion(objWeb.Url);
                            if (v != "10.6")
                            {
                                // Site collection admins are sent to the upgrade page. Everyone
                                // else gets the upgrade-required message and the hidden sections,
                                // and the page stops.
                                if (objWeb.CurrentUser.IsSiteAdmin == true)//if user is site admin redirect the user to upgrade page
                                {
                                    CommonFunctions.NavigateToPage(Request.RawUrl, "siteupgrade.aspx", Response, Server);
                                    return;
                                }
                                else
                                {
                                    lblMessage.Visible = true;
                                    lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.Administration_IDM_UpgradeReqd);
                                    DisplaySiteDiv(lblMessage.Text);
                                    return;
                                }
                            }

                            // Both role names are localized against the site collection's root web
                            // and passed with the site ID and URL to AddWithOnlySiteID.
                            string sStrAdminSiteAdministratorsRoleName = SPResources.GetLocalizedString<string>(objWeb.Site.RootWeb, Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.RoleDefinationName_RALNEDORSiteAdministrators);
                            string sStrAdminRunnersRoleName = SPResources.GetLocalizedString<string>(objWeb.Site.RootWeb, Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.RoleDefinationName_QueryRunners);

                            // The check below treats a true result as meaning the site still needs
                            // activation, alongside a web with no event receivers or a false
                            // isEvnLstMatch.
                            bool isABC = objSiteConfiguration.AddWithOnlySiteID(strSiteID, sStrAdminSiteAdministratorsRoleName, sStrAdminRunnersRoleName, objWeb.Url);
                            Logger.Debug("Parameters to check site activation status;");
                            string debugSTR = isABC.ToString() + ";" + objWeb.EventReceivers.Count.ToString() + ";";
                            Logger.Debug(debugSTR);
                            // Reads the receiver count again after logging it. A count of zero
                            // alone is enough to block the page.
                            int evntLstCount = objWeb.EventReceivers.Count;

                            //if the particular site is not yet associated/activated with sharepoint lists/contents/workflows
                            // if added, it would return true to the above condition
                            if (isABC || evntLstCount == 0 || isEvnLstMatch == false)
                            {
                                // Admins get the prerequisites button and no message. Other users
                                // get the prerequisites message instead, so either way there is a
                                // next step shown.
                                if (objWeb.CurrentUser.IsSiteAdmin == true)
                                {
                                    lbtnPreRequisites.Visible = true;
                                }
                                else
                                {
                                    lblMessage.Visible = true;
                                    lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.Administration_IDM_PreRequisites);
                                }

                                // Hides the same sections that DisplaySiteDiv hides. It is written
                                // out here because DisplaySiteDiv always makes lblMessage visible,
                                // which would show an empty label to admins, who are given only
                                // the button.
                                divCommonLinks2.Attributes["Style"] = "display: none";
                                divTxLinks.Attributes["Style"] = "display: none";
                                divQsLinks.Attributes["Style"] = "display: none";
                                divSAPCredentials.Attributes["Style"] = "display: none";
                                divRptLinks.Attributes["Style"] = "display: none";
                                divTalberenServerLinks.Attributes["Style"] = "display: none";
                                divTalbeRenHeader.Attributes["Style"] = "display: none";
                                divTalberenServerCommonLinks.Attributes["Style"] = "display: none";

                                // Returning here skips the role checks and BindNavigationURLs, so
                                // the link targets stay unset while the site is unactivated.
                                return;
                            }
                            #endregion Site Activation Check

                            #region Role Check
                            ///will proceed if ...
                            ///user is a site admin
                            ///user is a site reports viewer
                            string strUserID = objWeb.CurrentUser.LoginName;


                            //Hide ralneDor>Active Licenses Page if user is not licenseadmin
                            //Hide ralneDor>Central Admin Page if user is not a siteadmin and central role
                            //Hide ralneDor>Central Transaction Report (only)  Page if user is not a reportviewer and not siteadmin and central role

                            bool blnLStatusPgShow = false, blnSAdminShow = false, blnSSiteAdminShow = false;

                            // Three independent role checks against the opened web decide the
                            // license admin section, the central admin sections and the reports
                            // section.
                            objRoles = new Roles();
                            CommonFunctions objCommonFunctions = new CommonFunctions();


                            blnLStatusPgShow = objRoles.CheckralneDorLicenseAdmin(objWeb);
                            blnSAdminShow = objRoles.CheckralneDorSiteAdmin(objWeb);
                            blnSSiteAdminShow = objRoles.CheckeReportsViewerRole(objWeb);

                            // Users without the license admin role lose the license section. This
                            // does not affect any other section.
                            if (blnLStatusPgShow == false)
                                divLicAdmin.Attributes["Style"] = "display: none";

                            // Users without the central site admin role lose the central admin,
                            // transaction, query, audit and server link sections. The header is
                            // shifted with a relative offset instead of being hidden.
                            if (blnSAdminShow == false)
                            {
                                divCentralAdmin.Attributes["Style"] = "display: none";
                                divTxLinks.Attributes["Style"] = "display: none";
                                divQsLinks.Attributes["Style"] = "display: none";
                                divAuditConfigLnk.Attributes["Style"] = "display: none";
                                divTalberenServerLinks.Attributes["Style"] = "display: none";
                                divTalbeRenHeader.Attributes["Style"] = "position: relative; right:173%;";
                            }
                            else
                            {
                                Logger.Debug("User is Site admin.");
                                // Admins see the toggle link labelled with the action still
                                // available. If workflows are currently associated with the
                                // content types, the link reads Remove; otherwise it reads
                                // Restore.
                                this.lnkRestoreCentralWorkflows.Text = SPCommonFunctions.CheckWorkflowAssociationWithContentTypes(objWeb.Url) ? SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.Administration_IDC_RemoveWF) : SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.Administration_IDC_RestoreWF);

                                Logger.Debug("Associate CENTRAL workflows link set.");
                            }
                            // This section stays visible if the user has either the central site
                            // admin role or SharePoint site collection admin rights. It is hidden
                            // only when both are false.
                            if (blnSAdminShow == false && base.Web.CurrentUser.IsSiteAdmin == false)
                                divSiteAdminCentralAdmin.Attributes["Style"] = "display: none";

                            // The central reports section depends only on the reports viewer role.
                            if (blnSSiteAdminShow == false)
                                divCentralReports.Attributes["Style"] = "display: none";

                            // The site admin section depends only on the SharePoint IsSiteAdmin
                            // flag, not on the product's own roles.
                            if (objWeb.CurrentUser.IsSiteAdmin == false)
                                divSiteAdmin.Attributes["Style"] = "display: none";

                            // Applies when the user has neither role. This runs after the earlier
                            // header offset, so it overrides it. For example, with both checks
                            // false, the header first gets right:173%, then ends at right:300%
                            // with the report links hidden.
                            if (blnSSiteAdminShow == false && blnSAdminShow == false)
                            {
                                divRptLinks.Attributes["Style"] = "display: none";
                                divTalbeRenHeader.Attributes["Style"] = "position: relative; right:300%;";
                            }

                            #endregion Role Check

                            // Called only after every gate has passed, so unauthorized or
                            // unactivated visits never get link targets.
                            BindNavigationURLs();

                            Logger.Debug("Page load ended.");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error in Page Load.", ex);

                        // The exception message is passed to GetExceptionURL, and the request is
                        // transferred to the URL it returns, replacing this page's output.
                        string strErr = ex.Message.ToString();
                        string strURL = CommonFunctions.GetExceptionURL(strErr);
                        Server.Transfer(strURL);
                    }
                    finally
                    {
                        // Runs on the early returns as well as after errors. It only clears the
                        // local references.
                        objSiteConfiguration = null;
                        objRoles = null;
                    }
                }
            }
        }
        /// <summary>
        /// Navigates to the prerequisites page using the current raw URL as the base, in the same
        /// way the other navigations in this class do.
        /// </summary>
        protected void OnlbtnPreRequisites_click(object sender, EventArgs e)
        {
            CommonFunctions.NavigateToPage(Request.RawUrl, "ralneDorPreRequisites.aspx", Response, Server);
        }

        /// <summary>
        /// Runs on postback, where OnLoad does nothing. The decision here therefore rests only on
        /// the role check and the link's current text.
        /// </summary>
        protected void OnLinkRestoreCentralWorkflows_Click(object sender, EventArgs e)
        {
            // Starts empty and is replaced with an action-specific prefix just before the
            // SharePoint call that might fail. The error page then gets that prefix followed by
            // the exception message. A failure before either branch gives the bare message.
            string ErrorMsg = string.Empty;

            try
            {
                Logger.Debug("Restore CENTRAL workflows started.");

                // The role is checked again here because the postback can arrive without the page
                // having shown the link. Users without the central site admin role return silently
                // with no message.
                if (!new Roles().CheckralneDorSiteAdmin(base.Web))
                {
                    Logger.Debug("User is not Site admin. Restore CENTRAL workflows exited.");
                    return;
                }

                // Compares against the localized Restore label, case-insensitively in the
                // invariant culture. Any other text, including the Remove label, takes the remove
                // branch.
                if (lnkRestoreCentralWorkflows.Text.Equals(SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.Administration_IDC_RestoreWF), StringComparison.InvariantCultureIgnoreCase))
                {
                    Logger.Debug("CENTRAL workflows Restore started.");

                    ErrorMsg = SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.Administration_IDM_ErrorRestoringWF);
                    // Restoring associates the workflows with the content type through the current
                    // web object. Removing, below, works from the web URL instead.
                    SPCommonFunctions.AssociateWorkflowWithDataFileContentType(base.Web);



                    // Flipping the label after a successful call means the next click performs the
                    // opposite action. If the call throws, the label keeps its old text.
                    this.lnkRestoreCentralWorkflows.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.Administration_IDC_RemoveWF);

                    Logger.Debug("CENTRAL workflows Restored.");

                    // Audit entries record the login name, the site configuration ID looked up by
                    // web URL, and the word "Restore" or "Remove" as the action.
                    AuditLogManager.UpdateRemoveRestoreWorkflowsAuditLog(base.Web.CurrentUser.LoginName, new SiteConfiguration().GetSiteConfigIDBySiteUrl(base.Web.Url), "Restore"); //Additional Audit Logging 
                    Logger.Debug("CENTRAL workflows Restoration Audit Log Written.");
                }
                else // this else means the workflows are there. so need to remove it...
                {
                    Logger.Debug("CENTRAL workflows Remove started.");
                    ErrorMsg = SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.Administration_IDM_ErrorRemovingWF);

                    // Removal is the else-branch action, so it runs whenever the link text is
                    // anything other than the Restore label.
                    SPCommonFunctions.RemoveWorkflowsFromCentralContentTypes(base.Web.Url);

                    this.lnkRestoreCentralWorkflows.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Settings.ResourceManager.BaseName, () => Resources.Talberen_Settings.Administration_IDC_RestoreWF);

                    Logger.Debug("CENTRAL workflows Removed.");

                    AuditLogManager.UpdateRemoveRestoreWorkflowsAuditLog(base.Web.CurrentUser.LoginName, new SiteConfiguration().GetSiteConfigIDBySiteUrl(base.Web.Url), "Remove"); //Additional Audit Logging 
                    Logger.Debug("CENTRAL workflows Removal Audit Log Written.");

                }


                Logger.Debug("Restore CENTRAL workflows exited.");
            }
            catch (Exception ex)
            {
                // Same error path as OnLoad, except the message carries the prefix for the
                // attempted action.
                Logger.Error("Error occured: ", ex);

                string errorMessage = ErrorMsg + ex.Message.ToString();
                string strURL = CommonFunctions.GetExceptionURL(errorMessage);
                Server.Transfer(strURL);

            }

        }

        #region Bind Query String Values
        /// <summary>
        /// Each link target comes from CommonFunctions.ReplaceURL applied to the current raw URL
        /// and a target page name. Links are set even inside sections the role checks hid, because
        /// hiding is done only by style.
        /// </summary>
        private void BindNavigationURLs()
        {

            //Common Links
            hlnkLogSettings.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "LogSettings.aspx");

            //License Admin Links
            hlnkManageLicenses.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "ManageLicensesByProduct.aspx");
            hlnkActivateLicenses.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "Activation.aspx");
            hlnkManageLDAPConn.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "ManageLDAPConn.aspx");

            //Central Admin Links
            hlnkBackupRestore.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "BackupRestore.aspx");
            hlnkDBConnConfig.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "DBConnStringConfig.aspx");
            hlnkWorkflowConfig.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "WorkflowConfigurations.aspx");
            hlnkLicenseStatus.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "ManageLicenseCheckOuts.aspx");

            //Central Report Links
            hlnkTransactionReports.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "Reports.aspx");
            // The transaction and query report links both point to Reports.aspx. The query link
            // differs only by its PID query value.
            hlnkQueryReports.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "Reports.aspx?PID=1003");
            
            //Audit Configurations
            hlnkAuditConfig.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "AuditConfig.aspx");
            hlnkAuditLogViewer.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "AuditLogViewer.aspx");
            hlnkRolesByUsers.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "RolesByUsers.aspx");
            hlnkAdminAuditReport.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "AdminAuditReport.aspx");

            // The forms reports link passes PID=1001, the same value the transaction links use
            // elsewhere in this method.
            hlnkFormsReports.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "FormsReports.aspx?PID=1001");

            // Reads a site-level setting during link binding. If that read throws, its own handler
            // transfers the request, and the links after this call are not set.
            BindWorkflowAdminSiteURL();


            //Wintrans 
            hlnkTxApplicationServers.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "ApplicationServersList.aspx");
            // The same list pages serve two link groups, told apart only by PID. This group passes
            // 1001 and the query group below passes 1003.
            hlnkTxPolicies.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "PolicyList.aspx?PID=1001");
            hlnkTxPreferences.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "PreferencesList.aspx?PID=1001");
            hlnkTxManageClientFeatures.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "ManageClientFeatures.aspx");

            // The server runner configuration page is also shared. This link passes PID=1001, and
            // hlnTalberenServerQuery passes PID=1003.
            hlnkServerRunnerConfig.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "ServerRunnerConfig.aspx?PID=1001");
            hlnkServerRunnerWebServices.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "ServerRunnerWebServices.aspx");

            hlnkManageSAPCredentials.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "ManageSAPCredentials.aspx");
            hlnkManageTxDevRole.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "ManageTxDevRole.aspx");

            hlnkTxROIChart.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "TxROIChart.aspx");

            //WinQS

            hlnkQsSystemUsageLevels.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "SystemUsageLevelSettings.aspx");
            hlnkQsDevProfLevels.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "DevProfLevelSettings.aspx");
            hlnkQsAuthFields.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "AuthorizationFields.aspx");
            hlnkManageQsDevRole.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "ManageQSDevRole.aspx");
            // Both groups' application server links resolve to the same URL with no PID.
            hlnkQsApplicationServers.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "ApplicationServersList.aspx");
            hlnkQsPolicies.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "PolicyList.aspx?PID=1003");
            hlnkQsPreferences.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "PreferencesList.aspx?PID=1003");

            hlnTalberenServerQuery.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "ServerRunnerConfig.aspx?PID=1003");

            //ralneDor Admin Links
            hlnManageApplicationSettings.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "ManageApplicationSettings.aspx");
            hlnManageMasterPages.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "MasterPagePicker.aspx");

            //ralneDor Email Templates
            hlnEmailTemplates.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "EmailTemplates.aspx");

            //ralneDor Manage Scheduled Jobs
            hlnManageScheduledJobs.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "ManageTimerJobs.aspx");

            //ralneDor Timer Job History
            hlnTimerJobHistory.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "TimerJobHistory.aspx");
        }

        /// <summary>
        /// Binds the Workflow Admin Site URL
        /// </summary>
        private void BindWorkflowAdminSiteURL()
        {
            try
            {
                Logger.Debug("Entering...");

                // Looks up the site-level configuration entry named WorkflowadminsiteURL for the
                // current web.
                SiteLevelConfiguration objSlevel = new SiteLevelConfiguration(base.Web.Url, "WorkflowadminsiteURL");
                if (objSlevel.Exists)
                {
                    // The stored value is used directly as the link target, without going through
                    // ReplaceURL.
                    this.hlnkWorkflowadminsite.NavigateUrl = objSlevel.Value;
                    // The chained assignment shows the link and its image together. They are
                    // hidden together in the else branch when no value is stored.
                    this.imgWorkflowAdminSite.Visible = this.hlnkWorkflowadminsite.Visible = true;
                }
                else
                {
                    this.imgWorkflowAdminSite.Visible = this.hlnkWorkflowadminsite.Visible = false;
                }
                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErr = ex.Message.ToString();
                string strURL = CommonFunctions.GetExceptionURL(strErr);
                Server.Transfer(strURL);
            }
        }
        #endregion Bind Query String Values

        #region Server Methods
        /// <summary>
        /// Shows the given message and hides the main link sections. Callers return right after
        /// calling it, so the role checks and link binding never run on that request.
        /// </summary>
        private void DisplaySiteDiv(string strMessage)
        {
            lblMessage.Visible = true;
            lblMessage.Text = strMessage;

            divCommonLinks2.Attributes["Style"] = "display: none";
            divTxLinks.Attributes["Style"] = "display: none";
            divQsLinks.Attributes["Style"] = "display: none";
            divSAPCredentials.Attributes["Style"] = "display: none";
            divRptLinks.Attributes["Style"] = "display: none";
            divTalberenServerLinks.Attributes["Style"] = "display: none";
            divTalbeRenHeader.Attributes["Style"] = "display: none";
            divTalberenServerCommonLinks.Attributes["Style"] = "display: none";
        }
        #endregion Server Methods
    }
}
