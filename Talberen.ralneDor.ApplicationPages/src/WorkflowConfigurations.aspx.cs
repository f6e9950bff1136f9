/*
 * Runs a settings page for the current SharePoint web that stores two site-level configuration
 * keys: "WorkflowadminsiteURL" as a string and "WorkflowPackageApproval" as a boolean. On the
 * first request, OnPageLoad checks that the user is a site admin, loads whatever values already
 * exist and sets the Save/Update captions and the visibility of the delete buttons. Later
 * postbacks rely on the state the controls carry across requests. The button handlers test the
 * workflow service connection, save or delete one key, and report the outcome in lblMsg.
 * Unexpected errors in loading, deleting or setting the script path send the user to an exception
 * page through Server.Transfer. After a successful URL save, the web's custom JavaScript file is
 * also set if it has none yet.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using System.Diagnostics;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using System.Globalization;
#region Namespace

#endregion Namespace

#region Talberen.ralneDor.ApplicationPages

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// The button handlers read and write the current web through the base page's Web property.
    /// lblMsg is their shared status output, and its CssClass switches between the success and
    /// error styles.
    /// </summary>
    public class WorkflowConfigurations : CentralLayoutsPageBase
    {
        protected TextBox txtWFadminSiteURL;
        protected Label lblWFadminSiteURL;
        protected Button btnPrefSave;
        protected Button btnPrefDelete;
        protected Button btnUrlSave;
        protected Button btnUrlDelete;
        protected Label lblMsg;
        protected Label lblErrorMsg;
        protected Label lblAutoPostSetting;
        protected Label lblEnableAutoPostSetting;
        protected RequiredFieldValidator requiredFieldValidator1;
        protected CheckBox chkAutoPost;
        protected CheckBox chkReviewerCreator;
        protected CheckBox chkSystemPost;
        protected Panel pnlPreferences;
        protected Panel pnlAutoPost;
        protected PeopleEditor pplEditor;
        protected HtmlGenericControl divPplEditor;
        protected HtmlGenericControl divAutoPost;
        /// <summary>
        /// Its text is the name put into the {0} placeholder of the not-added, deleted and
        /// not-deleted messages.
        /// </summary>
        protected Literal literalWorkflowServiceConfig;
        /// <summary>
        /// Mirrors the stored "WorkflowPackageApproval" value, which is written from its Checked
        /// state and read back into it.
        /// </summary>
        protected CheckBox chkWorkflowPackageApproval;

        protected override void OnLoad(EventArgs e)
        {
            OnPageLoad();
        }

        /// <summary>
        /// Tests the workflow connection without storing anything. It reports the service's version
        /// text on success and the service's error text on failure.
        /// </summary>
        protected void OnbtnTestConn_click(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Button Click: ");

                Workflow workflow = new Workflow();

                // The result list is read positionally: element 0 is the success flag, element 1
                // is the error text used on failure, and element 2 is the text shown on success.
                ArrayList retObject = workflow.TestConnection(Web.Url);

                // If element 0 can't be converted to a boolean, the conversion throws, and the
                // catch below shows the generic connection-failed message.
                bool success = Convert.ToBoolean(retObject[0]);

                if (success)
                {
                    // Fills the {0} placeholder of the localized success message. For example, a
                    // returned "2.1" appears where the message template holds {0}.
                    string patchVersion = Convert.ToString(retObject[2]);
                    lblMsg.Text = string.Format(
                        SPResources.GetLocalizedString(
                            Talberen_Products.ResourceManager.BaseName,
                            () => Talberen_Products.WorkflowConfig_IDM_ConnectionTestSuccessful),
                        patchVersion);

                    lblMsg.CssClass = "ms-successcolor";
                }
                else
                {
                    // The error text is HTML-encoded before it goes into the Label, because a
                    // Label renders its Text as raw HTML.
                    retObject[1] = Server.HtmlEncode(retObject[1].ToString());
                    lblMsg.Text = retObject[1].ToString(); ;
                    lblMsg.CssClass = "ms-error";
                }

            }
            catch (Exception ex)
            {
                // The exception message is appended in single quotes after the localized failure
                // prefix.
                lblMsg.Text = SPResources.GetLocalizedString(
                                    Talberen_Products.ResourceManager.BaseName,
                                    () => Talberen_Products.ServerRunnerConfig_IDM_ConnnectionTestFailAs) + " '" + ex.Message + "'";

                lblMsg.CssClass = "ms-error";
            }
        }

        /// <summary>
        /// Saves the package-approval preference from the checkbox. Unlike the URL save, no
        /// connection test runs first.
        /// </summary>
        protected void OnbtnPrefSave_click(object sender, EventArgs e)
        {
            ConfigurationManager objConfigManager = null;

            try
            {

                Logger.Debug("Button Click: ");

                objConfigManager = new ConfigurationManager();

                Workflow objWorkflow = new Workflow();
                string currentUserLoginName = Web.CurrentUser.LoginName;
                // The current time is converted to UTC and formatted as an ISO 8601 string. It is
                // stored together with the user's login name on the configuration entry.
                string modifiedDate = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());
                bool bAddConfigSuccess = false;
                            
                SiteLevelConfiguration objSitelevelConfiguration = new SiteLevelConfiguration();
                objSitelevelConfiguration = new SiteLevelConfiguration();
                objSitelevelConfiguration.SiteURL = Web.Url;
                objSitelevelConfiguration.Key = "WorkflowPackageApproval";
                // bool.ToString gives "True" or "False". OnPageLoad turns this back into a boolean
                // with Convert.ToBoolean, which accepts either form.
                objSitelevelConfiguration.Value = chkWorkflowPackageApproval.Checked.ToString();
                objSitelevelConfiguration.DataType = "SYSTEM.BOOLEAN";
                // The description and configuration type are set with GetPropertyName rather than
                // GetLocalizedString. They are the same two values the URL setting uses.
                objSitelevelConfiguration.Description = SPResources.GetPropertyName(()=> Talberen_Common.IDDD_WorkflowAdminSiteDesc);
                objSitelevelConfiguration.Configurationtype = SPResources.GetPropertyName(() => Talberen_Common._AD_IDS_WorkflowAdminSiteConfigurationType__);


                // A false result shows the formatted not-added message. An exception goes to the
                // catch, which puts that same message template, unformatted, in front of the
                // exception text.
                bAddConfigSuccess = objConfigManager.AddSiteLevelConfiguration(objSitelevelConfiguration, currentUserLoginName, modifiedDate);

                if (bAddConfigSuccess)
                {
                    btnPrefDelete.Visible = false;
                    // The caption becomes Update because a stored value now exists; a later click
                    // writes the same key again.
                    btnPrefSave.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName,() => Talberen_Common.IDC_Update);
                    lblMsg.Text = SPResources.GetLocalizedString(
                                    Talberen_Products.ResourceManager.BaseName,
                                    () => Talberen_Products.WorkflowPref_IDM_Added);
                    lblMsg.CssClass = "ms-successcolor";
                }
                else
                {


                    lblMsg.Text = string.Format(SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_NotAddedAs), literalWorkflowServiceConfig.Text);
                    lblMsg.CssClass = "ms-error";
                }

            }
            catch (Exception ex)
            {
                string message = ex.Message.ToString();
                message = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_NotAddedAs) + message;

                lblMsg.Text = message;
                lblMsg.CssClass = "ms-error";
            }
            finally
            {
                objConfigManager = null;

            }
        }
        /// <summary>
        /// Stores the admin site URL only after a connection test passes. When the test fails, it
        /// shows the encoded error text and stores nothing.
        /// </summary>
        protected void OnbtnUrlSave_click(object sender, EventArgs e)
        {
            ConfigurationManager objConfigManager = null;
            try
            {

                Logger.Debug("Button Click: ");

                objConfigManager = new ConfigurationManager();

                Workflow objWorkflow = new Workflow();

                // This test uses the site collection's URL, while the entry below is keyed by the
                // current web's URL.
                ArrayList retObject = objWorkflow.TestConnection(Web.Site.Url);

                bool success = Convert.ToBoolean(retObject[0]);

                if (success)
                {

                    string currentUserLoginName = Web.CurrentUser.LoginName;
                    string modifiedDate = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());
                    bool bAddConfigSuccess = false;

                    SiteLevelConfiguration objSitelevelConfiguration = new SiteLevelConfiguration();
                    objSitelevelConfiguration.SiteURL = Web.Url;
                    objSitelevelConfiguration.Key = "WorkflowadminsiteURL";
                    // The textbox text is stored exactly as typed under the string data type.
                    objSitelevelConfiguration.Value = txtWFadminSiteURL.Text;
                    objSitelevelConfiguration.DataType = "SYSTEM.STRING";
                    objSitelevelConfiguration.Description = SPResources.GetPropertyName(() => Talberen_Common.IDDD_WorkflowAdminSiteDesc);
                    objSitelevelConfiguration.Configurationtype = SPResources.GetPropertyName(() => Talberen_Common._AD_IDS_WorkflowAdminSiteConfigurationType__);

                    bAddConfigSuccess = objConfigManager.AddSiteLevelConfiguration(objSitelevelConfiguration, currentUserLoginName, modifiedDate);

                    if (bAddConfigSuccess)
                    {
                        // The script path is set only after the entry was added. Then the delete
                        // button is shown, so the stored value can be removed.
                        UpdateSiteJSPath();
                        btnUrlDelete.Visible = true;

                        // Element 2 of the test result fills the same success message the test
                        // button uses.
                        string successMsg = Convert.ToString(retObject[2]);
                        btnUrlSave.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName,() => Talberen_Common.IDC_Update);
                        lblMsg.Text = string.Format(
                            SPResources.GetLocalizedString(
                                Talberen_Products.ResourceManager.BaseName,
                                () => Talberen_Products.WorkflowConfig_IDM_ConnectionTestSuccessful),
                            successMsg);
                        lblMsg.CssClass = "ms-successcolor";
                    }
                    else
                    {
                        lblMsg.Text = string.Format(SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_NotAddedAs), literalWorkflowServiceConfig.Text);
                        lblMsg.CssClass = "ms-error";
                    }

                }
                else
                {
                    // The service error text is encoded before display, because the Label renders
                    // it as HTML. It is appended after the localized "not added, test failed"
                    // prefix.
                    retObject[1] = Server.HtmlEncode(retObject[1].ToString());
                    lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.WorkflowConfig_IDM_ConfigNotAdded_testFail) + retObject[1];
                    lblMsg.CssClass = "ms-error";
                }

            }
            catch (Exception ex)
            {
                string message = ex.Message.ToString();
                message = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_NotAddedAs) + message;

                lblMsg.Text = message;
                lblMsg.CssClass = "ms-error";
            }
            finally
            {
                objConfigManager = null;
            }
        }
        /// <summary>
        /// Removes the stored "WorkflowPackageApproval" entry for the current web. It resets the
        /// checkbox and the caption only when the delete reports success.
        /// </summary>
        protected void OnbtnPrefDelete_click(object sender, EventArgs e)
        {
            SiteLevelConfiguration siteLevelWorkflowConfig = null;
            try
            {

                Logger.Debug("Button Click: ");

                // The constructor takes the web URL and the key, and it addresses the same entry
                // that OnPageLoad reads and the save handler writes.
                siteLevelWorkflowConfig = new SiteLevelConfiguration(Web.Url, "WorkflowPackageApproval");

                string currentuser = Web.CurrentUser.LoginName;
                // The login name of the current user is passed to Delete, which returns whether
                // the entry was removed.
                bool isDeleted = siteLevelWorkflowConfig.Delete(currentuser);

                if (isDeleted)
                {
                    // Puts the controls back into the no-stored-value state: unchecked, with a
                    // Save caption, and with a message naming the setting.
                    chkWorkflowPackageApproval.Checked = false;

                    btnPrefDelete.Visible = false;
                    btnPrefSave.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.IDC_Save);
                    lblMsg.Visible = true;
                    lblMsg.Text = string.Format(
                        SPResources.GetLocalizedString(
                            Talberen_Common.ResourceManager.BaseName,
                            () => Talberen_Common.Messages_IDM_SuccessfullyDeleted),
                        literalWorkflowServiceConfig.Text);
                    lblMsg.CssClass = "ms-successcolor";
                }
                else
                {
                    lblMsg.Text = string.Format(
                        SPResources.GetLocalizedString(
                            Talberen_Common.ResourceManager.BaseName,
                            () => Talberen_Common.Messages_IDM_NotDeleted),
                        literalWorkflowServiceConfig.Text);

                    lblMsg.CssClass = "ms-error";
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);


                // Any resource IDs in the exception text are replaced with localized strings for
                // the current UI culture. The culture's LCID is cast to uint for this call.
                string errmessage = SPResources.ReplaceIdsWithLocalizedString(
                                                ex.Message.ToString(),
                                                Talberen_Common.ResourceManager.BaseName,
                                                (uint)CultureInfo.CurrentUICulture.LCID);

                string url = CommonFunctions.GetExceptionURL(errmessage);
                // Server.Transfer ends the current request by throwing ThreadAbortException. The
                // finally block still runs before the exception page renders.
                Server.Transfer(url);
            }
            finally
            {
                siteLevelWorkflowConfig = null;
            }
        }

        /// <summary>
        /// Removes the stored "WorkflowadminsiteURL" entry and clears the textbox. It follows the
        /// same success, failure and exception paths as the preference delete.
        /// </summary>
        protected void OnbtnUrlDelete_click(object sender, EventArgs e)
        {
            SiteLevelConfiguration siteLevelWorkflowConfig = null;
            try
            {

                Logger.Debug("Button Click: ");

                siteLevelWorkflowConfig = new SiteLevelConfiguration(Web.Url, "WorkflowadminsiteURL");

                string currentuser = Web.CurrentUser.LoginName;
                bool isDeleted = siteLevelWorkflowConfig.Delete(currentuser);

                if (isDeleted)
                {
                    // Once the entry is gone, the empty textbox, the hidden delete button and the
                    // Save caption match what OnPageLoad shows when no value exists.
                    txtWFadminSiteURL.Text = string.Empty;
                    btnUrlDelete.Visible = false;
                    btnUrlSave.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.IDC_Save);
                    lblMsg.Visible = true;
                    lblMsg.Text = string.Format(
                        SPResources.GetLocalizedString(
                            Talberen_Common.ResourceManager.BaseName,
                            () => Talberen_Common.Messages_IDM_SuccessfullyDeleted),
                        literalWorkflowServiceConfig.Text);
                    lblMsg.CssClass = "ms-successcolor";
                }
                else
                {
                    lblMsg.Text = string.Format(
                        SPResources.GetLocalizedString(
                            Talberen_Common.ResourceManager.BaseName,
                            () => Talberen_Common.Messages_IDM_NotDeleted),
                        literalWorkflowServiceConfig.Text);

                    lblMsg.CssClass = "ms-error";
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);


                string errmessage = SPResources.ReplaceIdsWithLocalizedString(
                                                ex.Message.ToString(),
                                                Talberen_Common.ResourceManager.BaseName,
                                                (uint)CultureInfo.CurrentUICulture.LCID);

                string url = CommonFunctions.GetExceptionURL(errmessage);
                Server.Transfer(url);
            }
            finally
            {
                siteLevelWorkflowConfig = null;
            }
        }

        /// <summary>
        /// Sets the web's custom JavaScript file URL from the "ZentevexJSPath" application setting.
        /// It changes the web only when no custom script is set yet.
        /// </summary>
        private void UpdateSiteJSPath()
        {
            string message = string.Empty;
            try
            {

                Logger.Debug("Entering...");

                // The URL is copied to a plain string before elevation. Only objects opened inside
                // the delegate run under the elevated identity, so the web must be reopened from
                // this URL there.
                string strSiteURL = Web.Url;

                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    string strUrl = string.Empty;
                    using (SPSite elevatedsite = new SPSite(strSiteURL))
                    {
                        using (SPWeb elevatedweb = elevatedsite.OpenWeb())
                        {
                            // An existing custom script URL is left unchanged, so repeated URL
                            // saves never overwrite it.
                            if (string.IsNullOrEmpty(elevatedweb.CustomJavaScriptFileUrl))
                            {
                                // Unsafe updates are allowed only around this single Update call
                                // and switched off right after it.
                                elevatedweb.AllowUnsafeUpdates = true;

                                // If the setting is missing, the indexer returns null and ToString
                                // throws. The catch below then sends the user to the exception
                                // page.
                                elevatedweb.CustomJavaScriptFileUrl = ConfigurationSettings.AppSettings["ZentevexJSPath"].ToString();
                                elevatedweb.Update();
                                elevatedweb.AllowUnsafeUpdates = false;
                            }

                        }
                    }
                });

                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                message = ex.Message.ToString();

                string url = CommonFunctions.GetExceptionURL(message);
                Server.Transfer(url);
            }

        }

        /// <summary>
        /// Runs on every load but does its work only on the first request. Postbacks keep the
        /// values and visibility set here through the controls' saved state.
        /// </summary>
        private void OnPageLoad()
        {
            SiteConfiguration siteConfig = null;
            // Opens its own site and web from the context URL. Both are disposed when the using
            // blocks end.
            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    try
                    {

                        siteConfig = new SiteConfiguration();


                        ArrayList roles = new ArrayList();

                        // On postbacks, this block is skipped so that control values the user
                        // changed are not overwritten before the click handlers read them.
                        if (!IsPostBack)
                        {
                            Logger.Debug("Page load started.");

                            // The web's GUID is formatted in upper case, for example "1A2B…",
                            // before the site configuration lookup.
                            string currentSiteID = web.ID.ToString().ToUpper();

                            Roles objUserRoles = new Roles();
                            bool hasPermission = objUserRoles.CheckralneDorSiteAdmin(web);

                            if (!hasPermission)
                            {

                                string message = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_Unauthorised);
                                string url = CommonFunctions.GetExceptionURL(message);
                                // An unauthorised user is sent to the exception page. The transfer
                                // throws ThreadAbortException, so none of the setting lookups
                                // below run.
                                Server.Transfer(url);
                            }

                            // Exists tells whether the key is stored for this web. It decides
                            // between the Update caption with a visible delete button and the Save
                            // caption with a hidden one.
                            SiteLevelConfiguration siteLevelWorkflowConfig = new SiteLevelConfiguration(web.Url, "WorkflowadminsiteURL");

                            if (siteLevelWorkflowConfig.Exists)
                            {
                                txtWFadminSiteURL.Text = siteLevelWorkflowConfig.Value;
                                btnUrlSave.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.IDC_Update);
                                btnUrlDelete.Visible = true;
                            }
                            else
                            {
                                btnUrlSave.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.IDC_Save);
                                btnUrlDelete.Visible = false;
                            }

                            siteLevelWorkflowConfig = new SiteLevelConfiguration(web.Url, "WorkflowPackageApproval");

                            if (siteLevelWorkflowConfig.Exists)
                            {
                                // The stored "True" or "False" text is converted back into the
                                // checkbox state.
                                chkWorkflowPackageApproval.Checked = Convert.ToBoolean(siteLevelWorkflowConfig.Value);
                                btnPrefSave.Text = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.IDC_Update);
                                btnPrefDelete.Visible = false;
                            }
                            else
                            {
                                chkWorkflowPackageApproval.Checked = false;
                                btnPrefDelete.Visible = false;
                            }

                            siteConfig.GetSiteConfigIDBySiteID(currentSiteID);

                            string message_delete = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.WorkflowConfigurations_IDM_ConfirmDeleteConfig);
                            // The browser's confirm dialog returns false on Cancel, and returning
                            // false from onclick stops the postback, so no delete handler runs.
                            btnPrefDelete.Attributes.Add("onclick", "javascript:return confirm('" + message_delete + "')");
                            btnUrlDelete.Attributes.Add("onclick", "javascript:return confirm('" + message_delete + "')");
                        }
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure is logged and then shown on the exception page, with
                        // the raw exception message as its text.
                        Logger.Error("Error occured: ", ex);
                        string message = ex.Message.ToString();
                        string url = CommonFunctions.GetExceptionURL(message);
                        Server.Transfer(url);
                    }
                    finally
                    {
                        siteConfig = null;
                    }
                }
            }

        }
    }
}
#endregion Talberen.ralneDor.ApplicationPages
