/*
 * Central administration page for viewing and changing the audit flags of the current site
 * collection. OnLoad sends users who fail the Roles admin check to an error page and fills the
 * title strings. OnPreRender loads the radio buttons and checkboxes from Site.Audit.AuditFlags on
 * the first request only. The radio handler presets the checkboxes. Submit writes the chosen mask
 * back with elevated privileges, and another button deletes the audit entries. The AppSettings key
 * SharePointAuditManagement decides whether the controls can be edited. Every handler catches its
 * own exceptions, logs them, and shows the localized error text plus the exception message in
 * lblMessage.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using System.Web.UI;
using Microsoft.SharePoint.Utilities;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;

namespace Talberen.ralneDor.ApplicationPages
{
    public class AuditConfig : CentralLayoutsPageBase
    {

        #region MetaData

        /// <summary>
        /// Set in OnLoad from localized resources. The description has the site URL appended.
        /// </summary>
        protected string strPageTitle;

        protected string strPageTitleInArea;

        protected string strPageDescription;

        /// <summary>
        /// The three radio buttons choose among no auditing (mask None), full auditing (mask All),
        /// and a custom mask built from the checkboxes.
        /// </summary>
        protected RadioButton radAuditingOff;

        protected RadioButton radAuditingOnFull;

        protected RadioButton radAuditingOnSelective;

        /// <summary>
        /// Enabled only when selective auditing is chosen and auditing management is allowed, so
        /// the checkboxes can be edited only in that mode.
        /// </summary>
        protected Panel pnlSelectiveAuditControls;

        /// <summary>
        /// Each audit checkbox matches exactly one SPAuditMaskType flag, both when it is read in
        /// GetSelectiveAuditingFlags and when it is set in InitializeSelectiveAuditingControls.
        /// </summary>
        protected CheckBox chkAuditView;

        protected CheckBox chkAuditUpdate;

        protected CheckBox chkAuditCopy;

        protected CheckBox chkAuditMove;

        protected CheckBox chkAuditDelete;

        protected CheckBox chkAuditUndelete;

        protected CheckBox chkAuditCheckIn;

        protected CheckBox chkAuditCheckOut;

        protected CheckBox chkAuditSearch;

        protected CheckBox chkAuditWorkflow;

        protected CheckBox chkAuditSecurityChange;

        protected CheckBox chkAuditProfileChange;

        protected CheckBox chkAuditSchemaChange;

        protected Button btnSubmit;

        protected Button btnDeleteAllEntries;

        protected Label lblMessage;

        /// <summary>
        /// Made visible only when a submit fails with exactly System.Security.SecurityException and
        /// the CentralSPVersion setting does not start with "12".
        /// </summary>
        protected Label lblCommandMessage;

        #endregion

        #region Methods

        protected override void OnLoad(EventArgs e)
        {
            try
            {
                Roles roleAccess = new Roles();
                // The check runs against the current Web. Non-admins are transferred to the page
                // from CommonFunctions.GetExceptionURL, carrying the localized unauthorised
                // message.
                bool CentralAdmin = roleAccess.CheckralneDorSiteAdmin(Web);
                if (!CentralAdmin)
                {
                    string strExceptionMessage = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_Unauthorised);
                    string strExceptionURL = CommonFunctions.GetExceptionURL(strExceptionMessage);
                    Server.Transfer(strExceptionURL);
                }

                strPageTitle = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AdminAuditReport_IDPT);
                strPageTitleInArea = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AdminAuditReport_IDPT_InArea);
                // The site collection URL is appended to the localized description, so the page
                // shows which site collection it changes.
                strPageDescription = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AdminAuditReport_IDPD) + Site.Url;
            }
            catch (Exception ex)
            {
                Logger.Error("Error in Page Load.", ex);
                lblMessage.CssClass = "ms-error";
                lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurred) + ex.Message;
            }
        }

        /// <summary>
        /// Controls are loaded from the stored flags only on the first request. On postback they
        /// keep the user's selections, which CmdSubmit_OnClick and GetSelectiveAuditingFlags then
        /// read.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            try
            {
                base.OnPreRender(e);
                if (!Page.IsPostBack)
                {
                    InitializeControls();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error in Page Load.", ex);
                lblMessage.CssClass = "ms-error";
                lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurred) + ex.Message;
            }
        }

        /// <summary>
        /// Presets the checkboxes for the chosen mode. Full checks all and locks the panel. Off
        /// clears all and locks the panel. Selective unlocks the panel and starts with all boxes
        /// checked.
        /// </summary>
        protected void OnCheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // Disabled first so that only the selective branch leaves the panel editable.
                pnlSelectiveAuditControls.Enabled = false;

                if (radAuditingOnFull.Checked)
                {
                    SetAuditingControls(true);
                }
                else if (radAuditingOff.Checked)
                {
                    SetAuditingControls(false);
                }
                else if (radAuditingOnSelective.Checked)
                {
                    pnlSelectiveAuditControls.Enabled = true;
                    SetAuditingControls(true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error in Page Load.", ex);
                lblMessage.CssClass = "ms-error";
                lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurred) + ex.Message;
            }
        }

        protected void CmdCancel_OnClick(object sender, EventArgs e)
        {
            try
            {
                // The path is resolved relative to the layouts folder, and CheckUrl makes
                // SharePoint validate the target before redirecting.
                SPUtility.Redirect("Talberen.ralneDor/administration.aspx", SPRedirectFlags.CheckUrl | SPRedirectFlags.RelativeToLayoutsPage, System.Web.HttpContext.Current);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                lblMessage.CssClass = "ms-error";
                lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurred) + ex.Message;
            }
        }

        /// <summary>
        /// Saves the mask chosen on the page to the site collection's audit settings, then reloads
        /// the controls from what was stored.
        /// </summary>
        protected void CmdSubmit_OnClick(object sender, EventArgs e)
        {
            try
            {
                // The form digest is validated before elevation, so a post without a valid digest
                // throws and reaches the catch before anything changes.
                SPUtility.ValidateFormDigest();
                // The URL is read from the current context before elevation. Inside the delegate a
                // new SPSite is opened from it, so the audit update runs under the elevated
                // identity and not the user's.
                string siteurl = Site.Url;
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite sourceSite = new SPSite(siteurl))
                    {
                        using (SPWeb web = sourceSite.OpenWeb())
                        {
                            sourceSite.AllowUnsafeUpdates = true;
                            web.AllowUnsafeUpdates = true;

                            // Each radio is tested on its own. If none is checked, the flags stay
                            // as they were, but Update still runs.
                            if (radAuditingOff.Checked)
                                sourceSite.Audit.AuditFlags = SPAuditMaskType.None;

                            if (radAuditingOnFull.Checked)
                                sourceSite.Audit.AuditFlags = SPAuditMaskType.All;

                            if (radAuditingOnSelective.Checked)
                                sourceSite.Audit.AuditFlags = GetSelectiveAuditingFlags();


                            // Persists the AuditFlags change. Without this call the assignment
                            // above would not be stored.
                            sourceSite.Audit.Update();
                            web.AllowUnsafeUpdates = false;
                            sourceSite.AllowUnsafeUpdates = false;
                        }
                    }
                    lblMessage.CssClass = "ms-successcolor";
                    lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditConfig_IDM_AuditUpdateSuccess);
                    // Re-reads the stored flags into the controls, so the page shows the saved
                    // state and not just the submitted one.
                    InitializeControls();
                }
                );
            }
            catch (Exception ex)
            {
                // The test compares the full type name, so only an exact SecurityException reaches
                // the first branch. Derived types take the else branch and hide the label.
                Type type = ex.GetType();

                if (type.FullName == "System.Security.SecurityException")
                {
                    if(!ConfigurationSettings.AppSettings["CentralSPVersion"].ToString().StartsWith("12"))
                    {
                        lblCommandMessage.Visible = true;
                    }                    
                }
                else
                {
                        lblCommandMessage.Visible = false;
                }

                Logger.Error("Error occured: ", ex);
                lblMessage.CssClass = "ms-error";
                lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurred) + ex.Message;
            }
        }

        /// <summary>
        /// ORs together one flag for each checked box, starting from None. For example, View and
        /// Delete checked gives View | Delete. No box checked gives None, the same mask as turning
        /// auditing off.
        /// </summary>
        protected SPAuditMaskType GetSelectiveAuditingFlags()
        {
            SPAuditMaskType auditMask = SPAuditMaskType.None;
            
            if (chkAuditView.Checked)
                auditMask = auditMask | SPAuditMaskType.View ;

            if (chkAuditUpdate.Checked)
                auditMask = auditMask | SPAuditMaskType.Update ;

            if (chkAuditCopy.Checked)
                auditMask = auditMask | SPAuditMaskType.Copy ;

            if (chkAuditMove.Checked)
                auditMask = auditMask | SPAuditMaskType.Move ;

            if (chkAuditDelete.Checked)
                auditMask = auditMask | SPAuditMaskType.Delete ;

            if (chkAuditUndelete.Checked)
                auditMask = auditMask | SPAuditMaskType.Undelete ;

            if (chkAuditCheckIn.Checked)
                auditMask = auditMask | SPAuditMaskType.CheckIn ;

            if (chkAuditCheckOut.Checked)
                auditMask = auditMask | SPAuditMaskType.CheckOut ;

            if (chkAuditSearch.Checked)
                auditMask = auditMask | SPAuditMaskType.Search ;

            if (chkAuditWorkflow.Checked)
                auditMask = auditMask | SPAuditMaskType.Workflow ;

            if (chkAuditSecurityChange.Checked)
                auditMask = auditMask | SPAuditMaskType.SecurityChange ;

            if (chkAuditProfileChange.Checked)
                auditMask = auditMask | SPAuditMaskType.ProfileChange ;

            if (chkAuditSchemaChange.Checked)
                auditMask = auditMask | SPAuditMaskType.SchemaChange ;

            return auditMask;
        }

        /// <summary>
        /// Loads the page state from Site.Audit.AuditFlags inside an elevated delegate. Any
        /// exception, including a missing configuration key, is caught and shown in lblMessage.
        /// </summary>
        protected void InitializeControls()
        {
            SPSecurity.CodeToRunElevated elevatedCode = null;

            try
            {
                if (elevatedCode == null)
                    elevatedCode = delegate()
                    {
                        // A missing SharePointAuditManagement key throws a localized exception,
                        // which the outer catch shows, so the controls keep their defaults.
                        if (ConfigurationSettings.AppSettings["SharePointAuditManagement"] == null)
                            throw new Exception(SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditConfig_IDS_Exception));

                        // Convert.ToBoolean accepts only "True" or "False" in any case. Any other
                        // text throws FormatException and ends up in the outer catch.
                        bool strSPAuditManagement = Convert.ToBoolean(ConfigurationSettings.AppSettings["SharePointAuditManagement"].ToString());
                        // When management is switched off, the current settings are still
                        // displayed, but every input and both buttons are disabled, so the page is
                        // read-only.
                        if (strSPAuditManagement == false)
                        {
                            InitializeSelectiveAuditingControls();
                            pnlSelectiveAuditControls.Enabled = false;
                            btnSubmit.Enabled = false;
                            btnDeleteAllEntries.Enabled = false;
                            radAuditingOff.Enabled = false;
                            radAuditingOnFull.Enabled = false;
                            radAuditingOnSelective.Enabled = false;

                            SPAuditMaskType audit = Site.Audit.AuditFlags;

                            // Only an exact None or All mask selects the off or full radio. Any
                            // other combination, such as View | Update, falls to default and is
                            // shown as selective.
                            switch (audit)
                            {
                                case SPAuditMaskType.None:
                                    radAuditingOff.Checked = true;
                                    pnlSelectiveAuditControls.Enabled = false;
                                    break;

                                case SPAuditMaskType.All:
                                    radAuditingOnFull.Checked = true;
                                    pnlSelectiveAuditControls.Enabled = false;
                                    break;

                                default:
                                    radAuditingOnSelective.Checked = true;
                                    pnlSelectiveAuditControls.Enabled = false;
                                    break;
                            }
                        }
                        else
                        {

                            btnSubmit.Enabled = true;
                            btnDeleteAllEntries.Enabled = true;
                            radAuditingOff.Enabled = true;
                            radAuditingOnFull.Enabled = true;
                            radAuditingOnSelective.Enabled = true;

                            InitializeSelectiveAuditingControls();
                            // Same mapping as the read-only branch, except that the panel is
                            // unlocked in the default case so the custom flags can be edited.
                            switch (Site.Audit.AuditFlags)
                            {
                                case SPAuditMaskType.None:
                                    radAuditingOff.Checked = true;
                                    pnlSelectiveAuditControls.Enabled = false;
                                    break;

                                case SPAuditMaskType.All:
                                    radAuditingOnFull.Checked = true;
                                    pnlSelectiveAuditControls.Enabled = false;
                                    break;

                                default:
                                    radAuditingOnSelective.Checked = true;
                                    pnlSelectiveAuditControls.Enabled = true;
                                    break;
                            }
                        }
                    };

                SPSecurity.RunWithElevatedPrivileges(elevatedCode);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                lblMessage.CssClass = "ms-error";
                lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurred) + ex.Message;
            }
        }

        /// <summary>
        /// Checks each box whose flag bit is set in the stored mask. For example, a mask of View |
        /// Delete checks only chkAuditView and chkAuditDelete. When the mask is All, every box ends
        /// up checked.
        /// </summary>
        protected void InitializeSelectiveAuditingControls()
        {
            chkAuditView.Checked = (SPAuditMaskType.View & Site.Audit.AuditFlags) != 0;
            chkAuditUpdate.Checked = (SPAuditMaskType.Update & Site.Audit.AuditFlags) != 0;
            chkAuditCopy.Checked = (SPAuditMaskType.Copy & Site.Audit.AuditFlags) != 0;
            chkAuditMove.Checked = (SPAuditMaskType.Move & Site.Audit.AuditFlags) != 0;
            chkAuditDelete.Checked = (SPAuditMaskType.Delete & Site.Audit.AuditFlags) != 0;
            chkAuditUndelete.Checked = (SPAuditMaskType.Undelete & Site.Audit.AuditFlags) != 0;
            chkAuditCheckIn.Checked = (SPAuditMaskType.CheckIn & Site.Audit.AuditFlags) != 0;
            chkAuditCheckOut.Checked = (SPAuditMaskType.CheckOut & Site.Audit.AuditFlags) != 0;
            chkAuditSearch.Checked = (SPAuditMaskType.Search & Site.Audit.AuditFlags) != 0;
            chkAuditWorkflow.Checked = (SPAuditMaskType.Workflow & Site.Audit.AuditFlags) != 0;
            chkAuditSecurityChange.Checked = (SPAuditMaskType.SecurityChange & Site.Audit.AuditFlags) != 0;
            chkAuditProfileChange.Checked = (SPAuditMaskType.ProfileChange & Site.Audit.AuditFlags) != 0;
            chkAuditSchemaChange.Checked = (SPAuditMaskType.SchemaChange & Site.Audit.AuditFlags) != 0;
        }

        /// <summary>
        /// Sets all thirteen audit checkboxes to the same value. OnCheckedChanged uses it to preset
        /// the full, off and selective modes.
        /// </summary>
        protected void SetAuditingControls(bool value)
        {
            chkAuditView.Checked = value;
            chkAuditUpdate.Checked = value;
            chkAuditCopy.Checked = value;
            chkAuditMove.Checked = value;
            chkAuditDelete.Checked = value;
            chkAuditUndelete.Checked = value;
            chkAuditCheckIn.Checked = value;
            chkAuditCheckOut.Checked = value;
            chkAuditSearch.Checked = value;
            chkAuditWorkflow.Checked = value;
            chkAuditSecurityChange.Checked = value;
            chkAuditProfileChange.Checked = value;
            chkAuditSchemaChange.Checked = value;
        }

        /// <summary>
        /// Deletes the site collection's audit entries with elevated privileges and reports success
        /// in lblMessage from inside the delegate.
        /// </summary>
        protected void CmdDeleteAllEntries_Click(object sender, EventArgs e)
        {
            SPSecurity.CodeToRunElevated elevatedCode = null;

            try
            {
                // The digest is checked before the elevated delegate runs, so a post without a
                // valid digest fails before any deletion.
                SPUtility.ValidateFormDigest();
                if (elevatedCode == null)
                    elevatedCode = delegate()
                    {
                        // The site is reopened by the current context site's ID inside the
                        // elevated delegate, so the deletion runs under the elevated identity.
                        using (SPSite sourceSite = new SPSite(SPContext.Current.Site.ID))
                        {
                            using (SPWeb web = sourceSite.OpenWeb())
                            {
                                sourceSite.AllowUnsafeUpdates = true;
                                web.AllowUnsafeUpdates = true;

                                // The cutoff is one day after the current time, so entries dated
                                // up to tomorrow are removed, which covers every entry already
                                // written.
                                sourceSite.Audit.DeleteEntries(DateTime.Now.ToLocalTime().AddDays(1));
                                sourceSite.Audit.Update();
                                web.AllowUnsafeUpdates = false;
                                sourceSite.AllowUnsafeUpdates = false;
                                lblMessage.CssClass = "ms-successcolor";
                                lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditConfig_IDM_AuditDeleteSuccess);
                            }
                        }
                    };

                SPSecurity.RunWithElevatedPrivileges(elevatedCode);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                lblMessage.CssClass = "ms-error";
                lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurred) + ex.Message;
            }
        }
    }

        #endregion
}
