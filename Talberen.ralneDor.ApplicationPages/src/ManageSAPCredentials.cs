/*
 * Runs a SharePoint page where users keep SAP logon entries for the current site: a form (server,
 * user name, password, language) and two grids, one listing the caller's own entries and one
 * listing every entry for the site, or only the caller's when they are not a site admin. On the
 * first request OnLoad fills the server dropdown, and the query-string value View decides which
 * grid and whether the form are shown. Every request then runs CheckSPNegoEnabled, which reads the
 * selected server's logon settings to lock or unlock the user and password boxes. Grid row
 * commands delete entries or copy a row into the form, and the save button validates the form and
 * stores it through SAPCredentialsManager. After each change the affected grid is reloaded from
 * the data layer, and the single lblMsg label carries every status message. Failures are logged
 * and then shown in lblMsg, passed to an error page through Server.Transfer, or only logged,
 * depending on the handler.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization.Resources;
using Talberen.UtilityFunctions.EncryptionDecryption;
using System.Web.UI.WebControls.WebParts;
using System.Globalization;


namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// Class ManageSAPCredentials
    /// 
    /// Provider Page for ManageSapCredentials
    /// 
    /// </summary>
    public class ManageSAPCredentials : CentralLayoutsPageBase
    {
        /// <summary>
        /// The GridView containing the SAP credentials of the current user.
        /// </summary>
        protected System.Web.UI.WebControls.GridView dgvManageSAPCredentials;
        /// <summary>
        /// Grid of all entries for the site; DgvAllSAPCredentialsBind fills it with every entry
        /// when the caller is a site admin and with only their own otherwise.
        /// </summary>
        protected System.Web.UI.WebControls.GridView dgvAllSAPCredentials;
        protected System.Web.UI.WebControls.Label lblId;
        protected System.Web.UI.WebControls.Label lblUserName;
        /// <summary>
        /// Form fields: OnbtnSave_click reads them to save an entry, and the Edit row command fills
        /// them from a grid row.
        /// </summary>
        protected System.Web.UI.WebControls.TextBox txtUserName;
        protected System.Web.UI.WebControls.TextBox txtPassword;
        protected System.Web.UI.WebControls.TextBox txtLanguage;
        /// <summary>
        /// SAP servers bound by FillSAPServers, with the server ID as the value;
        /// CheckSPNegoEnabled, ValidateUserNamePassword and the save all convert SelectedValue to
        /// an int.
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList ddlSAPServer;
        /// <summary>
        /// Container for the entry form; LoadView hides it in the all-credentials view (View=0).
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlGenericControl divUserData;

        /// <summary>
        /// Shared status label for every handler; it is cleared at the start of each request, and a
        /// later bind or handler can overwrite what an earlier one wrote.
        /// </summary>
        protected System.Web.UI.WebControls.Label lblMsg;
        protected System.Web.UI.WebControls.Button btnSave;

        /// <summary>
        /// Page_load event is called on load of page.
        /// Fills the contorls.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            // The site and web are opened from the current context URL inside using blocks so both
            // are disposed when the request's load work ends, even after Server.Transfer.
            using (Microsoft.SharePoint.SPSite oSPsite = new Microsoft.SharePoint.SPSite(Microsoft.SharePoint.SPContext.Current.Web.Url))
            {
                using (Microsoft.SharePoint.SPWeb oSite = oSPsite.OpenWeb())
                {
                    try
                    {
                        string strSiteId = oSite.ID.ToString().ToUpper();

                        // The inner catch and the outer catch react the same way: log, build an
                        // error page URL from the exception message, and transfer there.
                        try
                        {
                            lblMsg.Text = string.Empty;
                            // The dropdown and grids are filled only on the first request; on
                            // postbacks their contents come back from view state, so rebinding
                            // here would undo the user's selection.
                            if (!Page.IsPostBack)
                            {
                                Logger.Debug("Page load started.");
                                // Must run before LoadView and CheckSPNegoEnabled, which both
                                // depend on the dropdown holding servers.
                                this.FillSAPServers();

                                // A missing View parameter gives null, which LoadView treats the
                                // same as any value other than "0".
                                string viewId = Request.QueryString["View"];

                                this.LoadView(viewId);

                                Logger.Debug("Page load ended.");
                            }
                            // Runs on postbacks too, so the enabled state of the user and password
                            // boxes always matches the server selected in the current request.
                            this.CheckSPNegoEnabled();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error occured: ", ex);
                            string strErrorMessage = ex.Message.ToString();
                            string strErrorPageURL = CommonFunctions.GetExceptionURL(strErrorMessage);
                            Server.Transfer(strErrorPageURL);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error in Page Load.", ex);
                        string strErrorMessage = ex.Message.ToString();
                        string strErrorPageURL = CommonFunctions.GetExceptionURL(strErrorMessage);
                        Server.Transfer(strErrorPageURL);
                    }
                }
            }
        }
        /// <summary>
        /// Looks up the selected server's row in GetSapServers and sets the user and password boxes
        /// from three columns: EPLogonUsing, SNCMode and SNCPartnerName. If the dropdown is empty,
        /// SelectedValue is an empty string, Convert.ToInt32 throws, and the catch only logs,
        /// leaving the boxes unchanged.
        /// </summary>
        private void CheckSPNegoEnabled()
        {
            try
            {
                // Defaults apply when no server row matches: logon mode "0" and no SNC, which
                // leaves both boxes enabled.
                string strEPLogonUsing = "0";
                bool bSNCMode = false;
                string strSNCPartnerName = string.Empty;
                int sapServerId = Convert.ToInt32(this.ddlSAPServer.SelectedValue);
                ShuttleServices objShuttleServices = new ShuttleServices();
                DataSet dsSapServer = objShuttleServices.GetSapServers(Web.Url);
                // DataTable.Select filter built from the integer ID, e.g. server 3 gives the
                // expression "ID = 3"; at most the first match is used below.
                DataRow[] dr = dsSapServer.Tables[0].Select("ID = " + sapServerId);
                if (dr != null && dr.Length > 0)
                {
                    strEPLogonUsing = dr[0]["EPLogonUsing"].ToString();
                    // TryParse accepts "True"/"False" in any case; a null or other value gives an
                    // empty or unparsable string, so bSNCMode stays false.
                    bool.TryParse(dr[0]["SNCMode"].ToString(), out bSNCMode);
                    strSNCPartnerName = dr[0]["SNCPartnerName"].ToString();
                }
                //2 for Windows Authentication
                if (strEPLogonUsing.Equals("2", StringComparison.InvariantCulture))
                {
                    this.txtUserName.Enabled = false;
                    this.txtPassword.Enabled = false;
                }
                else
                {
                    this.txtUserName.Enabled = true;
                    this.txtPassword.Enabled = true;
                    // SNC is treated as on when either the flag is set or a partner name is
                    // present; then only the password box is locked.
                    if (bSNCMode || !string.IsNullOrEmpty(strSNCPartnerName))
                    {
                        this.txtPassword.Enabled = false;
                        // A fixed non-empty value is written into the password box in place of a
                        // typed password.
                        this.txtPassword.Text = "$1$1$1$1";
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
            }
        }
        /// <summary>
        /// On change of sap server.
        /// Check if Negotiate and Single sign on are enabled then disable user name and password text box.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ddlSAPServer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Re-applies the lock/unlock rules for the newly chosen server; it relies on the
            // dropdown posting back on change.
            this.CheckSPNegoEnabled();
        }

        /// <summary>
        /// Bind Manage SAP Credentials gridview
        /// </summary>
        protected void DgvSAPCredentialsBind()
        {
            Logger.Debug("Entering...");
            SAPCredentials objCredentials = new SAPCredentials();
            ShuttleUsers objShuttleUser = new ShuttleUsers();
            SiteConfiguration objSiteConfig = new SiteConfiguration();

            DataTable dt = new DataTable();
            int iSiteConfigId = objSiteConfig.GetSiteConfigIDBySiteUrl(this.Web.Url);
            int iUserId = objShuttleUser.GetUserIdByUsername(Web.CurrentUser.LoginName);

            dt = objCredentials.GetDetailsForUserUI(iSiteConfigId, iUserId);
            if (dt.Rows.Count == 0)
            {
                lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageSAPCredentials_IDM_NoSAPCredentialsForYou);
                dgvManageSAPCredentials.Visible = false;
            }
            else
            {
                dgvManageSAPCredentials.DataSource = dt;
                dgvManageSAPCredentials.DataBind();
                dgvManageSAPCredentials.Visible = true;
                lblMsg.Text = string.Empty;
            }
            objSiteConfig = null;
            objCredentials = null;
            objShuttleUser = null;

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// This method happens on grid paging
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DgvManageSAPCredentials_PageIndexChanging(object sender, System.Web.UI.WebControls.GridViewPageEventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");
                // The new page index must be set before rebinding so DataBind renders the
                // requested page of the freshly loaded table.
                dgvManageSAPCredentials.PageIndex = e.NewPageIndex;
                DgvSAPCredentialsBind();
                Logger.Debug("Exiting...");
            }
            catch (Exception Err)
            {
                Logger.Error("Error occured: ", Err);
                string strErrorMessage = Err.Message.ToString();
                string strErrorPageURL = CommonFunctions.GetExceptionURL(strErrorMessage);
                Server.Transfer(strErrorPageURL);
            }
        }

        /// <summary>
        /// Function to Delete or Edit SAP Credentials
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DgvManageSAPCredentials_RowCommand(object sender, System.Web.UI.WebControls.GridViewCommandEventArgs e)
        {
            SAPCredentials objCredentials = null;
            try
            {
                Logger.Debug("Entering...");
                if (e.CommandName.Equals("Delete", StringComparison.InvariantCultureIgnoreCase))
                {
                    // CommandArgument is treated as an index into the grid's current Rows, e.g.
                    // "2" picks the third row on the page shown; the entry ID is read from a label
                    // in that row's template.
                    GridViewRow gvr = ((GridView)e.CommandSource).Rows[Convert.ToInt32(e.CommandArgument)];
                    Label lblSapCredentialsId = (Label)gvr.FindControl("lblSapCredentialsId");
                    int iSapCredentialsId = Convert.ToInt32(lblSapCredentialsId.Text);
                    objCredentials = new SAPCredentials();
                    // The login name is passed along with the ID, so the data layer can check or
                    // record who asked; false leads to the "cannot delete" message.
                    bool blnReturn = objCredentials.DeleteCredentialsByID(iSapCredentialsId, Web.CurrentUser.LoginName);
                    if (blnReturn)
                    {
                        lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageSAPCredentials_IDM_DeletionSuccessful);
                        lblMsg.CssClass = "ms-successcolor";
                    }
                    else
                    {
                        lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageSAPCredentials_IDM_CannotDeleteCredentials); ;
                        lblMsg.CssClass = "ms-error";
                    }
                    // Rebinds so the removed row disappears.
                    DgvSAPCredentialsBind();
                }
                else if (e.CommandName.Equals("Edit", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Its own try block keeps a bad row from reaching the error page: the failure
                    // is logged at debug level and shown in lblMsg instead.
                    try
                    {
                        GridViewRow gvr = ((GridView)e.CommandSource).Rows[Convert.ToInt32(e.CommandArgument)];
                        Label lblSAPUserName = (Label)gvr.FindControl("lblSAPUserName");
                        string strSAPUserName = lblSAPUserName.Text;
                        Label lblPassword = (Label)gvr.FindControl("lblPassword");
                        string strPassword = lblPassword.Text;
                        Label lblLanguage = (Label)gvr.FindControl("lblLanguage");
                        string strLanguage = lblLanguage.Text;
                        Label lblSapServerConfigId = (Label)gvr.FindControl("lblSapServerConfigId");
                        int iSapServerConfigId = Convert.ToInt32(lblSapServerConfigId.Text);
                        if (!string.IsNullOrEmpty(strPassword))
                        {
                            strPassword = EncryptionHandler.DecryptString(strPassword);
                        }
                        // Copies the row into the form; the password box is left blank in both its
                        // text and its rendered value attribute, so the user must type a password
                        // again before saving.
                        txtUserName.Text = strSAPUserName;
                        txtPassword.Text = string.Empty;
                        txtPassword.Attributes.Add("value", string.Empty);
                        txtLanguage.Text = strLanguage;
                        // Selecting the row's server only works if that ID is among the dropdown
                        // items; otherwise setting SelectedValue throws and the inner catch
                        // reports it.
                        ddlSAPServer.SelectedValue = iSapServerConfigId.ToString();
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug(ex.Message);
                        lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageSAPCredentials_IDM_CouldNotOpenCredentials) + ex.Message;
                        lblMsg.CssClass = "ms-error";
                    }
                    Logger.Debug("Exiting...");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                // Resource IDs in the message are replaced with localized text for the current UI
                // culture before the message is passed to the error page.
                string strErrorMessage = SPResources.ReplaceIdsWithLocalizedString(ex.Message.ToString(), Talberen_Common.ResourceManager.BaseName, (uint)System.Globalization.CultureInfo.CurrentUICulture.LCID);
                string strErrorPageURL = CommonFunctions.GetExceptionURL(strErrorMessage);
                Server.Transfer(strErrorPageURL);
            }
            finally
            {
                objCredentials = null;
            }
        }

        /// <summary>
        /// Runs after the Edit row command. NewEditIndex is never applied, so the grid stays in
        /// display mode while the form holds the row; when the CentralSPVersion setting starts with
        /// "15" the edit index is also reset and the grid rebound. CheckSPNegoEnabled then applies
        /// the lock rules for the server that the Edit command just selected.
        /// </summary>
        protected void DgvManageSAPCredentials_RowEditing(object sender, GridViewEditEventArgs e)
        {
            if (ConfigurationSettings.AppSettings["CentralSPVersion"].ToString().StartsWith("15"))
            {
                this.dgvManageSAPCredentials.EditIndex = -1;
                this.DgvSAPCredentialsBind();
            }

            CheckSPNegoEnabled();

        }

        /// <summary>
        /// Left empty because the delete already happened in RowCommand; a GridView without a data
        /// source control throws if it raises RowDeleting and no handler is attached.
        /// </summary>
        protected void DgvManageSAPCredentials_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
        }

        /// <summary>
        /// Adds a confirmation prompt to the delete button of each row
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DgvManageSAPCredentials_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                // Delete buttons are expected in the last column; a row with no more cells than
                // this index, such as a single-cell empty-data row, is skipped.
                int index = this.dgvManageSAPCredentials.Columns.Count - 1;
                // Make sure we aren't in header/footer rows
                if (e.Row.Cells.Count > index)
                {
                    foreach (Control ctl in e.Row.Cells[index].Controls)
                    {
                        IButtonControl button = ctl as IButtonControl;
                        // Only controls that implement IButtonControl and carry the command name
                        // "Delete" (case-sensitive here) get the prompt; the cast to WebControl
                        // assumes such buttons are web controls.
                        if (button != null && button.CommandName == "Delete")
                        {
                            ((System.Web.UI.WebControls.WebControl)ctl).Attributes.Add("onClick", "return confirm('" + SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageSAPCredentials_IDM_ConfirmDeletion) + "');");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error:", ex);
            }
        }

        /// <summary>
        /// Validate User name and Password for SAP credentials
        /// </summary>
        private void ValidateUserNamePassword()
        {
            int sapServerId = Convert.ToInt32(this.ddlSAPServer.SelectedValue);
            // The user name is trimmed, so spaces alone count as blank; the password is not
            // trimmed, so a password of only spaces passes.
            string strUserName = txtUserName.Text.Trim();
            string strPassword = this.txtPassword.Text;
            string strEPLogonUsing = "0";
            ShuttleServices objShuttleServices = new ShuttleServices();
            DataSet dsSapServer = objShuttleServices.GetSapServers(Web.Url);
            DataRow[] dr = dsSapServer.Tables[0].Select("ID = " + sapServerId);
            if (dr != null && dr.Length > 0)
            {
                strEPLogonUsing = dr[0]["EPLogonUsing"].ToString();
            }
            //2 for Windows Authentication
            if (!strEPLogonUsing.Equals("2", StringComparison.InvariantCulture))
            {
                if (string.IsNullOrEmpty(strUserName))
                {
                    throw new Exception(SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageSAPCredentials_IDS_BlankUser));
                }
                if (string.IsNullOrEmpty(strPassword))
                {
                    throw new Exception(SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageSAPCredentials_IDS_BlankPassword));
                }
            }
        }

        /// <summary>
        /// Function to Save SAP Credentials
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnbtnSave_click(object sender, EventArgs e)
        {
            Logger.Debug("Button Click: ");
            try
            {
                ValidateUserNamePassword();
                int sapServerId = Convert.ToInt32(this.ddlSAPServer.SelectedValue);
                string strUserName = txtUserName.Text.Trim();
                string strPassword = this.txtPassword.Text;
                string strLanguage = txtLanguage.Text.Trim();

                SAPCredentialsManager objSapCreManager = new SAPCredentialsManager();
                // The user name and language are trimmed before saving, but the password is saved
                // exactly as typed.
                bool bSaved = objSapCreManager.SaveCredentials(strUserName, strPassword, strLanguage, sapServerId, Web.Url, Web.CurrentUser.LoginName);

                if (bSaved)
                {
                    if (ConfigurationSettings.AppSettings["CentralSPVersion"].ToString().StartsWith("15"))
                    {
                        this.dgvManageSAPCredentials.EditIndex = -1;
                    }

                    // The rebind must come before the success message, because
                    // DgvSAPCredentialsBind clears lblMsg when rows exist.
                    this.DgvSAPCredentialsBind();
                    lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageSAPCredentials_IDM_SavingSuccessful);
                    lblMsg.CssClass = "ms-successcolor";
                    this.txtUserName.Text = string.Empty;
                    this.txtPassword.Text = string.Empty;
                    this.txtPassword.Attributes.Add("value", string.Empty);
                    this.txtLanguage.Text = string.Empty;
                    // Going back to the first server changes the selection, so the lock rules are
                    // applied again on the next line.
                    this.ddlSAPServer.SelectedIndex = 0;
                    this.CheckSPNegoEnabled();
                }
                else
                {
                    lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageSAPCredentials_IDM_SavingFailed); ;
                    lblMsg.CssClass = "ms-error";
                }
                Logger.Debug("Exiting...");
            }
            catch (Exception Err)
            {
                Logger.Error("Error occured: ", Err);
                lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageSAPCredentials_IDM_ErrorWhileSaving) + Err.Message;
                lblMsg.CssClass = "ms-error";
            }
        }

        /// <summary>
        /// Handles only Delete on the all-credentials grid, with the same row lookup as the
        /// caller's grid, then reloads this grid; other commands do nothing.
        /// </summary>
        protected void DgvAllSAPCredentials_RowCommand(object sender, System.Web.UI.WebControls.GridViewCommandEventArgs e)
        {
            SAPCredentials objCredentials = null;
            try
            {
                Logger.Debug("Entering...");
                if (e.CommandName.Equals("Delete", StringComparison.InvariantCultureIgnoreCase))
                {
                    GridViewRow gvr = ((GridView)e.CommandSource).Rows[Convert.ToInt32(e.CommandArgument)];
                    Label lblSapCredentialsId = (Label)gvr.FindControl("lblSapCredentialsId");
                    int iSapCredentialsId = Convert.ToInt32(lblSapCredentialsId.Text);
                    objCredentials = new SAPCredentials();
                    bool blnReturn = objCredentials.DeleteCredentialsByID(iSapCredentialsId, Web.CurrentUser.LoginName);
                    if (blnReturn)
                    {
                        lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageSAPCredentials_IDM_DeletionSuccessful);
                        lblMsg.CssClass = "ms-successcolor";
                    }
                    else
                    {
                        lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageSAPCredentials_IDM_CannotDeleteCredentials);
                        lblMsg.CssClass = "ms-error";
                    }
                    DgvAllSAPCredentialsBind();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrorMessage = SPResources.ReplaceIdsWithLocalizedString(ex.Message.ToString(), Talberen_Common.ResourceManager.BaseName, (uint)System.Globalization.CultureInfo.CurrentUICulture.LCID);
                string strErrorPageURL = CommonFunctions.GetExceptionURL(strErrorMessage);
                Server.Transfer(strErrorPageURL);
            }
            finally
            {
                objCredentials = null;
            }
        }

        /// <summary>
        /// Empty for the same reason as DgvManageSAPCredentials_RowDeleting: GridView needs a
        /// RowDeleting handler even though RowCommand does the delete.
        /// </summary>
        protected void DgvAllSAPCredentials_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
        }

        /// <summary>
        /// Bind Manage SAP Credentials gridview
        /// </summary>
        protected void DgvAllSAPCredentialsBind()
        {
            Logger.Debug("Entering...");
            SAPCredentials objCredentials = new SAPCredentials();
            ShuttleUsers objShuttleUser = new ShuttleUsers();
            SiteConfiguration objSiteConfig = new SiteConfiguration();

            DataTable dt = new DataTable();
            int iSiteConfigId = objSiteConfig.GetSiteConfigIDBySiteUrl(this.Web.Url);

            Roles objRoles = new Roles();
            bool blnIsAdmin = objRoles.CheckralneDorSiteAdmin(this.Web);
            if (blnIsAdmin)
            {
                dt = objCredentials.GetAllSAPCredsForSite(iSiteConfigId);
            }
            else
            {
                int iUserId = objShuttleUser.GetUserIdByUsername(Web.CurrentUser.LoginName);
                dt = objCredentials.GetDetailsForUserUI(iSiteConfigId, iUserId);

            }

            // With no rows the grid is hidden and lblMsg is overwritten with the "no credentials"
            // message.
            if (dt.Rows.Count == 0)
            {
                lblMsg.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageSAPCredentials_IDM_NoSAPCredentials);
                dgvAllSAPCredentials.Visible = false;
            }
            else
            {
                dgvAllSAPCredentials.DataSource = dt;
                dgvAllSAPCredentials.DataBind();
                dgvAllSAPCredentials.Visible = true;
            }
            objSiteConfig = null;
            objCredentials = null;
            objShuttleUser = null;

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Set Index for page change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DgvAllSAPCredentials_PageIndexChanging(object sender, System.Web.UI.WebControls.GridViewPageEventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");
                // The index is set before rebinding, because the grid is reloaded from the data
                // layer rather than from view state.
                dgvAllSAPCredentials.PageIndex = e.NewPageIndex;

                DgvAllSAPCredentialsBind();
                Logger.Debug("Exiting...");
            }
            catch (Exception Err)
            {
                Logger.Error("Error occured: ", Err);
                string strErrorMessage = Err.Message.ToString();
                string strErrorPageURL = CommonFunctions.GetExceptionURL(strErrorMessage);
                Server.Transfer(strErrorPageURL);
            }
        }

        /// <summary>
        /// Adds a confirmation prompt to the delete button of each row
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DgvAllSAPCredentials_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                // Same confirmation logic as DgvManageSAPCredentials_RowDataBound, applied to the
                // last column of the all-credentials grid.
                int index = this.dgvAllSAPCredentials.Columns.Count - 1;
                // Make sure we aren't in header/footer rows
                if (e.Row.Cells.Count > index)
                {

                    foreach (Control ctl in e.Row.Cells[index].Controls)
                    {
                        IButtonControl button = ctl as IButtonControl;
                        if (button != null && button.CommandName == "Delete")
                        {
                            ((System.Web.UI.WebControls.WebControl)ctl).Attributes.Add("onClick", "return confirm('" + SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ManageSAPCredentials_IDM_ConfirmDeletion) + "');");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error:", ex);
            }
        }

        /// <summary>
        /// Fills all the SAP servers to the respective dropdown.
        /// </summary>
        private void FillSAPServers()
        {
            Logger.Debug("Entering...");
            ShuttleServices objShuttleServices = new ShuttleServices();
            DataSet dsSapServer = objShuttleServices.GetSapServers(Web.Url);
            if (dsSapServer != null && dsSapServer.Tables.Count != 0 &&
                dsSapServer.Tables[0] != null && dsSapServer.Tables[0].Rows.Count > 0)
            {
                this.ddlSAPServer.DataTextField = "SAPServer";
                this.ddlSAPServer.DataValueField = "ID";
                this.ddlSAPServer.DataSource = dsSapServer.Tables[0];
                this.ddlSAPServer.DataBind();
                this.btnSave.Enabled = true;
            }
            else
            {
                this.btnSave.Enabled = false;
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Chooses the page layout from the View value: "0" shows only the all-credentials grid,
        /// and any other value, including null, shows the form with the caller's own grid. Each
        /// grid is bound only if it has no data source yet, which on the first request is always
        /// the case.
        /// </summary>
        private void LoadView(string pstrViewId)
        {
            try
            {
                // A null string in a C# switch matches no case label, so a missing View parameter
                // falls to the default branch.
                switch (pstrViewId)
                {
                    case "0":
                        this.dgvAllSAPCredentials.Visible = true;
                        if (dgvAllSAPCredentials.DataSource == null)
                        {
                            this.DgvAllSAPCredentialsBind();
                        }

                        // In the all-credentials view the form and the caller's grid are hidden,
                        // so only delete actions are offered there.
                        this.divUserData.Visible = false;
                        this.dgvManageSAPCredentials.Visible = false;
                        break;
                    default:
                        this.dgvAllSAPCredentials.Visible = false;
                        if (this.dgvManageSAPCredentials.DataSource == null)
                        {
                            this.DgvSAPCredentialsBind();
                        }

                        this.divUserData.Visible = true;
                        // Set after the bind because DgvSAPCredentialsBind hides the grid when
                        // there are no rows, and this forces it visible again.
                        this.dgvManageSAPCredentials.Visible = true;
                        break;
                }
            }
            catch (Exception err)
            {
                Logger.Error("Error occured: ", err);
                string strErrorMessage = err.Message.ToString();
                string strErrorPageURL = CommonFunctions.GetExceptionURL(strErrorMessage);
                Server.Transfer(strErrorPageURL);
            }
        }
    }
}
