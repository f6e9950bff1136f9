/*
 * Lets a ralneDor site admin view and edit the development profile settings of three levels,
 * Basic, Standard and Advanced, for the current SharePoint web. On every request OnLoad first
 * checks the admin role and transfers anyone else to the exception page. On the first request
 * only, it maps the web's GUID to a site configuration id and fills each level's checkboxes and
 * max-table text box from the matching data row. BtnUpdate_Click reads the same controls back,
 * looks up the site configuration id again and saves the levels in order, stopping at the first
 * level whose save returns false. BtnCancel_Click leaves for the administration page without
 * saving.
 */
namespace Talberen.ralneDor.ApplicationPages
{
    using System;
    using System.Data;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using ApplicationPages.BusinessAccessLayer;
    using ApplicationPages.Common;
    using DataAccessLayer;
    using Logging;
    using Microsoft.SharePoint;
    using Talberen.ralneDor.Configuration;
    using Talberen.ralneDor.Localization;
    using System.Linq.Expressions;

    /// <summary>
    /// This class having method for develop profile level setting.
    /// It contains general info about system like how many tables can be added and other details.
    /// </summary>
    public class DevProfLevelSettings : CentralLayoutsPageBase
    {
        /// <summary>
        /// Control which contain allow join checkbox for basic level.
        /// </summary>
        protected CheckBox chkBasicAllowJoins;

        /// <summary>
        /// Control which contain allow cluster pool checkbox for basic level.
        /// </summary>
        protected CheckBox chkBasicAllowClusterPoolJoins;

        /// <summary>
        /// Control which contain enable query creation checkbox for basic level.
        /// </summary>
        protected CheckBox chkBasicEnableQueryCreationOnInfosets;

        /// <summary>
        /// Control which contain enable left outer join  checkbox for basic level.
        /// </summary>
        protected CheckBox chkBasicEnableLeftOuterJoin;

        /// <summary>
        /// Control which contain max table in qb text box for basic level.
        /// </summary>
        protected TextBox txtBasicMaxTableInQB;

        /// <summary>
        /// Control which contain allow join checkbox for standard level.
        /// </summary>
        protected CheckBox chkStandardAllowJoins;

        /// <summary>
        /// Control which contain allow cluster pool checkbox for standard level.
        /// </summary>
        protected CheckBox chkStandardAllowClusterPoolJoins;

        /// <summary>
        /// Control which contain enable query creation checkbox for standard level.
        /// </summary>
        protected CheckBox chkStandardEnableQueryCreationOnInfosets;

        /// <summary>
        /// Control which contain enable left outer join  checkbox for standard level.
        /// </summary>
        protected CheckBox chkStandardEnableLeftOuterJoin;

        /// <summary>
        /// Control which contain max table in qb text box for standard level.
        /// </summary>
        protected TextBox txtStandardMaxTableInQB;

        /// <summary>
        /// Control which contain allow join checkbox for advanced level.
        /// </summary>
        protected CheckBox chkAdvanceAllowJoins;

        /// <summary>
        /// Control which contain allow cluster pool checkbox for advanced level.
        /// </summary>
        protected CheckBox chkAdvanceAllowClusterPoolJoins;

        /// <summary>
        /// Control which contain enable query creation checkbox for advanced level.
        /// </summary>
        protected CheckBox chkAdvanceEnableQueryCreationOnInfosets;

        /// <summary>
        /// Control which contain enable left outer join  checkbox for advanced level.
        /// </summary>
        protected CheckBox chkAdvanceEnableLeftOuterJoin;

        /// <summary>
        /// Control which contain enable manual join checkbox for advanced level.
        /// </summary>
        protected CheckBox chkAdvanceEnableManualJoinMismatch;

        /// <summary>
        /// Control which contain max table in qb text box for advanced level.
        /// </summary>
        protected TextBox txtAdvanceMaxTableInQB;

        /// <summary>
        /// Control which contains update button
        /// </summary>
        protected Button btnUpdate;

        /// <summary>
        /// Control which contains cancel button
        /// </summary>
        protected Button btnCancel;

        /// <summary>
        /// Control which contains status label
        /// </summary>
        protected Label lblStatus;

        /// <summary>
        /// Method called on page load event.
        /// </summary>
        /// <param name="e">Event argument</param>
        protected override void OnLoad(EventArgs e)
        {
            // Declared before the try so that the finally block can reach them.
            Roles objRoles = null;
            SiteConfiguration objSiteConfiguration = null;
            QsDevProfLvl objQsDevelopmentProfileLevel = null;

            // The SPSite and SPWeb are created here from the context URL, so this page owns them,
            // and the using blocks dispose both when OnLoad returns or throws.
            using (SPSite currentSite = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb web = currentSite.OpenWeb())
                {
                    try
                    {
                        // The web's GUID is turned into an upper-case string; BtnUpdate_Click
                        // builds the same form, so both handlers look up the same site
                        // configuration.
                        string siteID = web.ID.ToString().ToUpper();
                        objRoles = new Roles();
                        objQsDevelopmentProfileLevel = new QsDevProfLvl();

                        // The admin check runs on every request, including postbacks, before any
                        // settings are loaded. Users who are not ralneDor site admins are
                        // transferred to the exception page with the localized "unauthorised"
                        // message.
                        bool IsSPSiteAdmin = objRoles.CheckralneDorSiteAdmin(web);
                        if (!IsSPSiteAdmin)
                        {
                            string strUnauthorizeDescription = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_Unauthorised);
                            string ExceptionURL = CommonFunctions.GetExceptionURL(strUnauthorizeDescription);

                            // Server.Transfer ends the request by throwing ThreadAbortException,
                            // so for non-admins nothing below runs; the first catch rethrows that
                            // exception so it is not treated as an error.
                            this.Server.Transfer(ExceptionURL);
                        }

                        // Settings are read only on the first request. On a postback OnLoad runs
                        // before the click handler, and the controls carry the values the user
                        // posted, so reloading here would overwrite the edits before
                        // BtnUpdate_Click reads them.
                        if (!this.IsPostBack)
                        {
                            Logger.Debug("Page load started.");
                            objSiteConfiguration = new SiteConfiguration();
                            // Maps the upper-case web GUID to the site configuration id, which
                            // keys the profile level rows read next.
                            int siteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteID(siteID);

                            // Each row describes one level for this configuration. Every column
                            // read below must exist in the row, or the DataRow indexer throws and
                            // the general catch takes over.
                            DataTable dtDevProfLvllst =
                                objQsDevelopmentProfileLevel.
                                    GetDevProfLevelSettingsBySiteConfigId(
                                        siteConfigID);

                            // No rows means nothing has been set up for this site, and the else
                            // branch shows a message and blocks saving.
                            if (dtDevProfLvllst.Rows.Count > 0)
                            {
                                int intDevProfLevelID;
                                // Rows are applied in table order. If two rows carry the same
                                // level id, the later row overwrites the values the earlier one
                                // set.
                                foreach (DataRow dtRow in dtDevProfLvllst.Rows)
                                {
                                    // DevProfLevelMstrID decides which group of controls this row
                                    // fills.
                                    intDevProfLevelID = Convert.ToInt32(
                                        dtRow["DevProfLevelMstrID"]);

                                    // A level id that matches none of CommonConstants.INT_ONE,
                                    // INT_TWO or INT_THREE falls to default and is skipped, so
                                    // those controls keep their markup defaults.
                                    switch (intDevProfLevelID)
                                    {
                                        case CommonConstants.INT_ONE:
                                            // Convert.ToBoolean on a DBNull column throws
                                            // InvalidCastException, which the general catch turns
                                            // into a transfer to the exception page with that
                                            // message.
                                            this.chkBasicAllowJoins.Checked =
                                                Convert.ToBoolean(
                                                    dtRow["AllowJoinsCreationDeletion"]);
                                            this.chkBasicAllowClusterPoolJoins.Checked =
                                                Convert.ToBoolean(
                                                    dtRow["AllowClusterPoolJoins"]);
                                            this.chkBasicEnableQueryCreationOnInfosets.Checked =
                                              Convert.ToBoolean(
                                                   dtRow["ENABLEQUERYCREATIONONINFOSET"]);
                                            this.chkBasicEnableLeftOuterJoin.Checked =
                                                Convert.ToBoolean(
                                                    dtRow["EnableLeftOuterJoin"]);
                                            // MaxTablesInQB is shown as plain text. A DBNull value
                                            // becomes an empty string, which Convert.ToInt32 in
                                            // BtnUpdate_Click cannot parse.
                                            this.txtBasicMaxTableInQB.Text =
                                                dtRow["MaxTablesInQB"].ToString();

                                            break;
                                        case CommonConstants.INT_TWO:
                                            this.chkStandardAllowJoins.Checked =
                                                Convert.ToBoolean(
                                                    dtRow["AllowJoinsCreationDeletion"]);
                                            this.chkStandardAllowClusterPoolJoins.Checked =
                                                Convert.ToBoolean(
                                                    dtRow["AllowClusterPoolJoins"]);
                                            this.chkStandardEnableQueryCreationOnInfosets.Checked =
                                                Convert.ToBoolean(
                                                    dtRow["ENABLEQUERYCREATIONONINFOSET"]);
                                            this.chkStandardEnableLeftOuterJoin.Checked =
                                                Convert.ToBoolean(
                                                    dtRow["EnableLeftOuterJoin"]);
                                            this.txtStandardMaxTableInQB.Text =
                                                dtRow["MaxTablesInQB"].ToString();

                                            break;
                                        case CommonConstants.INT_THREE:
                                            this.chkAdvanceAllowJoins.Checked =
                                                Convert.ToBoolean(
                                                    dtRow["AllowJoinsCreationDeletion"]);
                                            this.chkAdvanceAllowClusterPoolJoins.Checked =
                                                Convert.ToBoolean(
                                                    dtRow["AllowClusterPoolJoins"]);
                                            this.chkAdvanceEnableQueryCreationOnInfosets.Checked =
                                                Convert.ToBoolean(
                                                    dtRow["ENABLEQUERYCREATIONONINFOSET"]);
                                            this.chkAdvanceEnableLeftOuterJoin.Checked =
                                                Convert.ToBoolean(
                                                    dtRow["EnableLeftOuterJoin"]);
                                            this.txtAdvanceMaxTableInQB.Text =
                                                dtRow["MaxTablesInQB"].ToString();
                                            // Only the Advanced level reads
                                            // AllowManualJoinMismatchField, because only it has a
                                            // checkbox for that flag.
                                            this.chkAdvanceEnableManualJoinMismatch.Checked =
                                                Convert.ToBoolean(
                                                    dtRow["AllowManualJoinMismatchField"]);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                // With no rows to edit, the localized no-entry message is shown in
                                // the ms-error style and Update is disabled, so no save can be
                                // started from this page.
                                lblStatus.Visible = true;
                                lblStatus.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.DevProfLevelSettings_IDM_NoEntry);
                                lblStatus.CssClass = "ms-error";
                                btnUpdate.Enabled = false;
                            }
                            Logger.Debug("Page load ended.");
                        }
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure, such as a failed lookup or a bad column value, is
                        // logged, and the raw exception message is passed to the exception page
                        // through the URL built by GetExceptionURL.
                        Logger.Error("Error in Page Load.", ex);
                        string strException = ex.Message.ToString();
                        string ExceptionURL = CommonFunctions.GetExceptionURL(strException);
                        this.Server.Transfer(ExceptionURL);
                    }
                    finally
                    {
                        objRoles = null;
                        objQsDevelopmentProfileLevel = null;
                    }
                }
            }
        }

        /// <summary>
        /// Method called on button cancel click.
        /// </summary>
        /// <param name="sender">Contains sender type</param>
        /// <param name="e">Event argument</param>
        protected void BtnCancel_Click(object sender, EventArgs e)
        {
            Logger.Debug("Button Click: ");
            // Passes the current raw URL and the target page name to the shared navigation helper.
            // Nothing entered on this page is saved.
            CommonFunctions.NavigateToPage(Request.RawUrl , "Administration.aspx", Response, Server);
        }

        /// <summary>
        /// Method called on button update click.
        /// </summary>
        /// <param name="sender">Contains sender type</param>
        /// <param name="e">Event argument</param>
        protected void BtnUpdate_Click(object sender, EventArgs e)
        {
            // The click opens its own SPSite and SPWeb, separate from the pair in OnLoad, and the
            // using blocks dispose them when the handler ends.
            using (SPSite currentSite = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb web = currentSite.OpenWeb())
                {
                    SiteConfiguration objSiteConfiguration = null;
                    QsDevProfLvl objQsDevelopmentProfileLevel = null;

                    try
                    {
                        Logger.Debug("Button Click: ");
                        // Basic Section
                        bool blnBasicAllowJoins = Convert.ToBoolean(this.chkBasicAllowJoins.Checked);
                        bool blnBasicAllowClusterPoolJoins =
                            Convert.ToBoolean(this.chkBasicAllowClusterPoolJoins.Checked);
                        bool blnBasicEnableQueryCreationOnInfosets =
                           chkBasicEnableQueryCreationOnInfosets.Checked;
                        bool blnBasicEnableLeftOuterJoin =
                            this.chkBasicEnableLeftOuterJoin.Checked;
                        // Convert.ToInt32(string) throws FormatException for empty or non-numeric
                        // text, for example "" or "5a", and OverflowException above
                        // Int32.MaxValue, for example "3000000000". All of this parsing happens
                        // before the first Update call, so such input saves no level and ends on
                        // the exception page.
                        int intBasicMaxTableInQB = Convert.ToInt32(
                            this.txtBasicMaxTableInQB.Text);
                        // Basic and Standard have no manual join mismatch control, so every save
                        // sends the fixed value CommonConstants.BOOL_FALSE for them.
                        bool blnBasicAllowManualJoinMismatchField = CommonConstants.BOOL_FALSE;

                        // Standard Section
                        bool blnStandardAllowJoins = Convert.ToBoolean(
                            this.chkStandardAllowJoins.Checked);
                        bool blnStandardAllowClusterPoolJoins =
                            Convert.ToBoolean(this.chkStandardAllowClusterPoolJoins.Checked);
                        bool blnStandardEnableQueryCreationOnInfosets =
                            chkStandardEnableQueryCreationOnInfosets.Checked;
                        bool blnStandardEnableLeftOuterJoin =
                            this.chkStandardEnableLeftOuterJoin.Checked;
                        int intStandardMaxTableInQB = Convert.ToInt32(
                            this.txtStandardMaxTableInQB.Text);
                        bool blnStandardAllowManualJoinMismatchField = CommonConstants.BOOL_FALSE;

                        // Advance Section
                        bool blnAdvanceAllowJoins = Convert.ToBoolean(
                            this.chkAdvanceAllowJoins.Checked);
                        bool blnAdvanceAllowClusterPoolJoins =
                            Convert.ToBoolean(this.chkAdvanceAllowClusterPoolJoins.Checked);
                        bool blnAdvanceEnableQueryCreationOnInfosets =
                           chkAdvanceEnableQueryCreationOnInfosets.Checked;
                        bool blnAdvanceEnableLeftOuterJoin =
                            this.chkAdvanceEnableLeftOuterJoin.Checked;
                        int intAdvanceMaxTableInQB = Convert.ToInt32(
                            this.txtAdvanceMaxTableInQB.Text);
                        // Advanced is the only level whose mismatch flag comes from the page.
                        bool blnAdvanceAllowManualJoinMismatchField =
                            this.chkAdvanceEnableManualJoinMismatch.Checked;

                        #region New Update Procedure

                        objSiteConfiguration = new SiteConfiguration();
                        objQsDevelopmentProfileLevel = new QsDevProfLvl();

                        string siteID = web.ID.ToString().ToUpper();
                        // Nothing keeps the configuration id between requests, so it is looked up
                        // again from the web GUID in the same upper-case form OnLoad uses.
                        int siteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteID(siteID);
                        bool isUpdate = CommonConstants.BOOL_FALSE;
                        // The current user's login name is recorded as the modifier for all three
                        // levels. It is read from base.Web, not from the web opened above.
                        string modifiedBy = base.Web.CurrentUser.LoginName;

                        // The levels are saved one call at a time: Basic, then Standard, then
                        // Advanced. Each later call runs only if the previous one returned true.
                        // For example, if Standard returns false, Advanced is never sent and the
                        // error message is shown, while the Basic values already sent by this
                        // first call are not undone here.
                        isUpdate = objQsDevelopmentProfileLevel.Update(
                             EnuDevProfLevel.Basic,
                             siteConfigID,
                             blnBasicAllowJoins,
                             blnBasicAllowClusterPoolJoins,
                             blnBasicEnableQueryCreationOnInfosets,
                             intBasicMaxTableInQB, modifiedBy,
                             blnBasicEnableLeftOuterJoin,
                             blnBasicAllowManualJoinMismatchField);

                        if (isUpdate)
                        {
                            isUpdate = objQsDevelopmentProfileLevel.Update(
                                EnuDevProfLevel.Standard, siteConfigID,
                                blnStandardAllowJoins, blnStandardAllowClusterPoolJoins,
                                blnStandardEnableQueryCreationOnInfosets,
                                intStandardMaxTableInQB, modifiedBy,
                                blnStandardEnableLeftOuterJoin,
                                blnStandardAllowManualJoinMismatchField);
                        }

                        if (isUpdate)
                        {
                            isUpdate = objQsDevelopmentProfileLevel.Update(
                                 EnuDevProfLevel.Advanced, siteConfigID,
                                 blnAdvanceAllowJoins,
                                 blnAdvanceAllowClusterPoolJoins,
                                 blnAdvanceEnableQueryCreationOnInfosets,
                                 intAdvanceMaxTableInQB, modifiedBy,
                                 blnAdvanceEnableLeftOuterJoin,
                                 blnAdvanceAllowManualJoinMismatchField);
                        }

                        // isUpdate ends true only when all three Update calls returned true.
                        if (isUpdate)
                        {
                            // The controls are not reloaded after saving, so they keep showing the
                            // submitted values next to the success message.
                            lblStatus.Visible = true;
                            lblStatus.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.IDM_ChangesUpdatedSuccessfully);
                            lblStatus.CssClass = "ms-successcolor";
                        }
                        else
                        {
                            // This message does not say which level failed. Any levels before the
                            // failing one have already been sent.
                            lblStatus.Visible = true;
                            lblStatus.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.DevProfLevelSettings_IDM_ErrorInSaving);
                            lblStatus.CssClass = "ms-error";
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // An exception thrown before the first Update call means no level was
                        // saved. One thrown by a later call may come after levels that were
                        // already sent.
                        Logger.Error("Error occured: ", ex);
                        string strException = ex.Message.ToString();
                        string ExceptionURL = CommonFunctions.GetExceptionURL(strException);
                        // Server.Transfer ends the request from inside this catch. The finally
                        // block still runs, but the status label is never shown.
                        this.Server.Transfer(ExceptionURL);
                    }
                    finally
                    {
                        objQsDevelopmentProfileLevel = null;
                        objSiteConfiguration = null;
                    }
                }
            }
        }
    }
}
