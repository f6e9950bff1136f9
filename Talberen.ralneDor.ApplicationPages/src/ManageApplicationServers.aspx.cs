/*
 * Provides an admin page for creating, editing and deleting one server connection record for the
 * current site. The record holds a system id, a three-character client, a server type, a
 * description and optional logon details: an application server or logon group, SNC partner, name
 * and QoP, and a portal URL with a logon method. The Status query value picks the mode, and hidden
 * fields carry the record ids across postbacks. OnLoad checks that the user is a site admin, then
 * binds the lists and, in Update mode, fills the form through GetExistingValues. Save packs the
 * inputs into one row with FillVariableinRow and passes it to SapServersConfiguration.Add, while
 * delete calls ShuttleServices.DeleteSAPServer. Success in save or delete navigates to
 * ApplicationServersList.aspx, and exceptions go to an error page through Server.Transfer.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Data;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using System.Linq.Expressions;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;
using System.Text.RegularExpressions;

using System.Globalization;

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// Web.CurrentUser, used by delete and by FillVariableinRow, is not declared in this class and
    /// reaches it through the base class.
    /// </summary>
    public class ManageApplicationServers : CentralLayoutsPageBase
    {
        #region Controls

        protected TextBox txtSystemID;
        protected TextBox txtClient;
        protected DropDownList ddlServerType;
        protected TextBox txtDescription;
        protected Button btnSave;
        protected Button btnDelete;
        protected Button btnCancel;
        protected Label lblStatus;
        protected Label lblSystemID;
        /// <summary>
        /// Holds the server configuration id from the ServerConfigID query value, set in
        /// GetExistingValues. Delete sends 0 when it is empty, and update save converts it
        /// directly, so an empty value there throws a FormatException.
        /// </summary>
        protected HtmlInputHidden hidServerConfigID;
        /// <summary>
        /// Holds the details row id loaded with the record. Update save converts it and writes it
        /// to the row's SAPServerConfigurationDetailsID column, while Add writes -1 instead.
        /// </summary>
        protected HtmlInputHidden hidSeverConfigDetailId;
        /// <summary>
        /// When checked, save requires a non-empty SNC partner name.
        /// </summary>
        protected CheckBox chkSSO1;
        /// <summary>
        /// Checked means logon type "2" and unchecked means "1". The value is saved only when
        /// chkAutoLogonDetails is checked.
        /// </summary>
        protected CheckBox chkLogonGroup;
        /// <summary>
        /// Gates all logon details. When unchecked, save leaves every logon field as an empty
        /// string, and LogonType stays empty, which GetExistingValues reads as no details.
        /// </summary>
        protected CheckBox chkAutoLogonDetails;
        /// <summary>
        /// When checked, save requires a portal URL and takes the logon method from
        /// ddlEpLogonUsing.
        /// </summary>
        protected CheckBox chkUseSAPPortal;
        protected TextBox txtAppServerHost;
        protected TextBox txtSystemNo;
        protected TextBox txtLogonGroup;
        protected TextBox txtMsgServerHost;
        protected TextBox txtPartner;
        protected TextBox txtSNCNameUser;
        protected TextBox txtEPPortalUrl;
        /// <summary>
        /// Its visibility follows chkAutoLogonDetails in Check_Clicked and in GetExistingValues. A
        /// hidden panel is not rendered.
        /// </summary>
        protected Panel pnlAutoLogonDetails;
        /// <summary>
        /// Filled from the fixed four-row table in BindSncQop.
        /// </summary>
        protected DropDownList ddlSncQop;
        /// <summary>
        /// Filled from the fixed two-row table in BindSAPEnterprisePortal.
        /// </summary>
        protected DropDownList ddlEpLogonUsing;

        #endregion

        #region Events

        /// <summary>
        /// Runs on every request, postbacks included. The admin check and the client script wiring
        /// happen each time, but data binding and loading happen only on the first request, so a
        /// postback keeps the user's edited values instead of rebinding over them.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Declared outside the try so the finally block can clear both.
            Roles objLoadServerRoles = null;
            DataAccessLayer.ServerTypes objLoadServerRolesDLL = null;

            try
            {
                // Opens a fresh SPSite from the current web's URL, and OpenWeb returns the web at
                // that URL. Both are disposed by their using blocks.
                using (SPSite objLoadServerSite = new SPSite(SPContext.Current.Web.Url))
                {
                    using (SPWeb objLoadServerWeb = objLoadServerSite.OpenWeb())
                    {
                        try
                        {
                            string strSiteID = objLoadServerWeb.ID.ToString().ToUpper();

                            objLoadServerRoles = new Roles();

                            // A non-admin is transferred to the error page with the localized
                            // unauthorised message, and Server.Transfer stops this page's
                            // processing, so the setup below does not run.
                            Boolean IsAdmin = objLoadServerRoles.CheckralneDorSiteAdmin(objLoadServerWeb);
                            if (!IsAdmin)
                            {
                                string strErrorMessage = Common.CommonFunctions.GetExceptionURL(Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_Unauthorised));
                                Server.Transfer(strErrorMessage);
                            }

                            try
                            {
                                lblStatus.Visible = false;
                                // Adds a browser confirm using the localized deletion prompt. If
                                // the user cancels, the click returns false, so no postback
                                // reaches OnbtnDelete_click.
                                btnDelete.Attributes.Add("onclick", "javascript:if(confirm('" + Localization.SPResources.GetLocalizedString<string>
                                (Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_ServerDeletion) + "')== false) return false;");
                                // Each of these three checkboxes runs a client-side function on
                                // click, so the related inputs toggle in the browser without a
                                // server round trip.
                                chkSSO1.Attributes.Add("onclick", "javascript:return DisableEnablePartner()");
                                chkLogonGroup.Attributes.Add("onclick", "javascript:return DisableEnableLogonGroup()");
                                chkUseSAPPortal.Attributes.Add("onclick", "javascript:return DisableEnableEPLogonDetails()");

                                // Runs only on the first request. On a postback, view state and
                                // posted values already hold the lists and the user's edits.
                                if (!IsPostBack)
                                {
                                    Logger.Debug("Page load started.");

                                    txtSystemID.Focus();
                                    // The mode comes from the query string. "Add" disables delete
                                    // and shows the editable system id box, "Update" shows the
                                    // read-only label and loads the record, and any other value
                                    // leaves the markup defaults.
                                    string strStatus = Request.QueryString["Status"];
                                    if (strStatus == "Add")
                                    {
                                        btnDelete.Enabled = false;
                                        lblSystemID.Visible = false;
                                        txtSystemID.Visible = true;
                                    }

                                    // The server type table supplies Description as the shown text
                                    // and ServerTypeID as the value that save converts to int.
                                    objLoadServerRolesDLL = new DataAccessLayer.ServerTypes();
                                    // Binding the serverTypes
                                    DataTable dtServerType = objLoadServerRolesDLL.GetServerTypeList();

                                    ddlServerType.DataSource = dtServerType;
                                    ddlServerType.DataTextField = "Description";
                                    ddlServerType.DataValueField = "ServerTypeID";
                                    ddlServerType.DataBind();

                                    // Both fixed lists are bound before GetExistingValues, because
                                    // that method selects stored SNCQop and EPLogonUsing values in
                                    // them.
                                    BindSncQop();
                                    BindSAPEnterprisePortal();

                                    if (strStatus == "Update")
                                    {
                                        // Convert.ToInt32 returns 0 when ServerConfigID is
                                        // missing. A non-numeric value throws, and the catch below
                                        // then transfers to the error page.
                                        int intServerConfigID = System.Convert.ToInt32(Request.QueryString["ServerConfigID"]);
                                        txtSystemID.Visible = false;
                                        lblSystemID.Visible = true;
                                        GetExistingValues(intServerConfigID);
                                    }
                                    objLoadServerRolesDLL = null;
                                    Logger.Debug("Page load ended.");
                                }
                            }
                            catch (Exception innerEx)
                            {
                                // Any failure during first-load setup is logged, and the user is
                                // sent to the error URL built from the exception message.
                                Logger.Error("Error occured: ", innerEx);
                                string strMessage = innerEx.Message.ToString();
                                string strErrorMessage = Common.CommonFunctions.GetExceptionURL(strMessage);
                                Server.Transfer(strErrorMessage);
                            }
                        }
                        catch (Exception ex)
                        {
                            // This outer catch only logs, so the page goes on rendering with
                            // whatever state it reached.
                            Logger.Error("Error in Page Load.", ex);
                        }
                    }
                }
            }
            finally
            {
                // Only clears the references. Neither object is disposed here.
                objLoadServerRoles = null;
                objLoadServerRolesDLL = null;
            }
        }

        /// <summary>
        /// Builds an in-memory two-column table and binds it so that each shown name maps to the
        /// value stored in SNCQop. For example, "Encryption" posts "3", and a stored "9" selects
        /// "Maximum Security Settings Available".
        /// </summary>
        private void BindSncQop()
        {
            DataTable dtQop = new DataTable();
            dtQop.Columns.Add("Name");
            dtQop.Columns.Add("Value");

            // NewRow creates a row with the table's schema, but the row does not appear in the
            // list until Rows.Add is called.
            DataRow dr = dtQop.NewRow();    //1

            dr["Name"] = "Authentication";
            dr["Value"] = "1";
            dtQop.Rows.Add(dr);
            dr = dtQop.NewRow();    //2
            dr["Name"] = "Integrity";
            dr["Value"] = "2";
            dtQop.Rows.Add(dr);
            dr = dtQop.NewRow();
            dr["Name"] = "Encryption";
            dr["Value"] = "3";
            dtQop.Rows.Add(dr);
            dr = dtQop.NewRow();
            dr["Name"] = "Maximum Security Settings Available";
            // "9" is also the default that save writes when no QoP is taken from the list.
            dr["Value"] = "9";
            dtQop.Rows.Add(dr);

            ddlSncQop.DataSource = dtQop;
            ddlSncQop.DataTextField = "Name";
            ddlSncQop.DataValueField = "Value";
            ddlSncQop.DataBind();
        }
        /// <summary>
        /// Binds two logon methods, "User credentials" with value 1 and "SPNego" with value 2. Save
        /// stores "0" when the portal is not used, and "0" is not in this list.
        /// </summary>
        private void BindSAPEnterprisePortal()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Name");
            dt.Columns.Add("Value");

            DataRow dr = dt.NewRow();    //1

            dr["Name"] = "User credentials";
            dr["Value"] = "1";
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr["Name"] = "SPNego";
            dr["Value"] = "2";
            dt.Rows.Add(dr);


            ddlEpLogonUsing.DataSource = dt;
            ddlEpLogonUsing.DataTextField = "Name";
            ddlEpLogonUsing.DataValueField = "Value";
            ddlEpLogonUsing.DataBind();
        }
        /// <summary>
        /// Loads the record with its details and fills the form from the first returned row. A
        /// non-empty LogonType marks stored logon details and shows the panel, while an empty one
        /// hides it. When no row comes back, the form stays empty and an error-styled status says
        /// the server was deleted.
        /// </summary>
        protected void GetExistingValues(int pintServerConfigID)
        {
            Logger.Debug("Entering...");

            DataAccessLayer.SapServersConfiguration objGetExistingValues = new DataAccessLayer.SapServersConfiguration();
            DataTable objGetExistingDataTable = objGetExistingValues.GetSapServerConfigurationBySapServerConfigIdIdWithDetails(pintServerConfigID);
            if ((objGetExistingDataTable != null) && (objGetExistingDataTable.Rows.Count > 0))
            {
                DataRow dr = objGetExistingDataTable.Rows[0];
                // The system id goes into both controls, but in Update mode only the label is
                // visible, and update save reads the label, so the id cannot be edited.
                lblSystemID.Text = dr["SystemId"].ToString();
                txtSystemID.Text = dr["SystemId"].ToString();
                // Setting SelectedValue to a value missing from the bound list throws, and
                // OnLoad's catch then sends the user to the error page.
                ddlServerType.SelectedValue = dr["ServerTypeId"].ToString();
                txtDescription.Text = dr["Description"].ToString();
                txtClient.Text = dr["Client"].ToString();
                string LogonType = dr["LogonType"].ToString();
                // Save writes "1" or "2" only when chkAutoLogonDetails is checked and an empty
                // string otherwise, so an empty value here means no logon details were saved.
                if (!string.IsNullOrEmpty(LogonType))
                {

                    chkAutoLogonDetails.Checked = true;
                    pnlAutoLogonDetails.Visible = true;

                    #region Load existing values
                    txtLogonGroup.Text = dr["MsgServerGroup"].ToString();
                    txtAppServerHost.Text = dr["AppServerAddress"].ToString();
                    txtSystemNo.Text = dr["SystemNumber"].ToString();
                    txtMsgServerHost.Text = dr["MsgServerAddress"].ToString();
                    string SNCPartnerName = dr["SNCPartnerName"].ToString();
                    string SNCMyName = dr["SNCMyName"].ToString();
                    // The chained assignment fills the text box and keeps a local copy for the
                    // test below.
                    string EPUrl = txtEPPortalUrl.Text = dr["EPUrl"].ToString();
                    // A non-empty URL is read as portal use, so the box is checked and the URL and
                    // logon-method inputs are enabled. An empty URL disables both.
                    if (EPUrl.Length > 0)
                    {
                        chkUseSAPPortal.Checked = true;
                        txtEPPortalUrl.Enabled = true;
                        ddlEpLogonUsing.Enabled = true;
                    }
                    else
                    {
                        chkUseSAPPortal.Checked = false;
                        txtEPPortalUrl.Enabled = false;
                        ddlEpLogonUsing.Enabled = false;
                    }
                    // A non-empty partner name is read as SSO in use, so the SNC inputs are
                    // enabled.
                    if (SNCPartnerName.Length > 0)
                    {
                        chkSSO1.Checked = true;
                        txtPartner.Enabled = true;
                        txtSNCNameUser.Enabled = true;
                        ddlSncQop.Enabled = true;
                    }
                    else
                    {
                        chkSSO1.Checked = false;
                        txtPartner.Enabled = false;
                        ddlSncQop.Enabled = false;
                    }
                    txtPartner.Text = SNCPartnerName;
                    txtSNCNameUser.Text = SNCMyName;
                    // Type "1" unchecks logon group and leaves the host inputs as the markup sets
                    // them. Type "2" checks it, disables the application server host and enables
                    // the group and message server inputs.
                    if (LogonType.Equals("1", StringComparison.InvariantCultureIgnoreCase))
                    {
                        chkLogonGroup.Checked = false;
                    }
                    if (LogonType.Equals("2", StringComparison.InvariantCultureIgnoreCase))
                    {
                        chkLogonGroup.Checked = true;
                        txtAppServerHost.Enabled = false;
                        txtLogonGroup.Enabled = true;
                        txtMsgServerHost.Enabled = true;
                    }

                    // Unlike EPLogonUsing below, this has no presence check, so a stored value
                    // outside 1, 2, 3 and 9 makes the setter throw.
                    ddlSncQop.SelectedValue = dr["SNCQop"].ToString();
                    txtEPPortalUrl.Text = dr["EPUrl"].ToString();
                    // The lookup avoids a throw when the stored method is "0", the value save
                    // writes when no portal is used. In that case the list keeps its first item
                    // selected.
                    if (ddlEpLogonUsing.Items.FindByValue(dr["EPLogonUsing"].ToString()) != null)
                    {
                        ddlEpLogonUsing.SelectedValue = dr["EPLogonUsing"].ToString();
                    }
                    #endregion
                }
                else
                {
                    chkAutoLogonDetails.Checked = false;
                    pnlAutoLogonDetails.Visible = false;
                }
                // The configuration id comes from the query string rather than from the row.
                hidServerConfigID.Value = Request.QueryString["ServerConfigID"];
                hidSeverConfigDetailId.Value = dr["SAPServerConfigurationDetailsID"].ToString();
            }
            else
            {
                // No record found. Both hidden ids stay empty, so a delete from this state sends
                // id 0.
                Logger.Debug("Server does not exist.");
                lblStatus.Visible = true;
                lblStatus.Text = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>
                 (Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageApplicationServers_IDM_ApplicationServerDeleted);
                lblStatus.CssClass = "ms-error";
            }
            objGetExistingValues = null;

            Logger.Debug("Exiting...");
        }
        /// <summary>
        /// Sends the hidden configuration id, or 0 when it is empty, to the delete service, along
        /// with the current user's login and the UI culture LCID cast to uint. It then navigates to
        /// the list. Any exception, including a non-numeric hidden value, is logged and sent to the
        /// error page.
        /// </summary>
        protected void OnbtnDelete_click(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Button Click: ");

                int intServerConfigID = 0;
                if (!string.IsNullOrEmpty(hidServerConfigID.Value))
                {
                    intServerConfigID = System.Convert.ToInt32(hidServerConfigID.Value);
                }
                ShuttleServices.DeleteSAPServer(intServerConfigID, Web.CurrentUser.LoginName, (uint)CultureInfo.CurrentUICulture.LCID);
                Logger.Debug("Delete successful");

                #region New Code
                CommonFunctions.NavigateToPage(Request.RawUrl, "ApplicationServersList.aspx", Response, Server);
                #endregion
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strMessage = ex.Message.ToString();

                string strErrorMessage = Common.CommonFunctions.GetExceptionURL(strMessage);
                Server.Transfer(strErrorMessage);
            }
        }

        /// <summary>
        /// Navigates back to the list without saving.
        /// </summary>
        protected void OnbtnCancel_click(object sender, EventArgs e)
        {
            Logger.Debug("Button Click: ");
            #region New Code
            CommonFunctions.NavigateToPage(Request.RawUrl, "ApplicationServersList.aspx", Response, Server);
            #endregion
        }
        /// <summary>
        /// Handles both modes. Each branch checks that the client has three characters, reads logon
        /// fields only when chkAutoLogonDetails is checked, checks the conditional fields, builds
        /// the row with FillVariableinRow and calls Add with the site configuration id. A true
        /// result returns to the list, and false shows a localized error.
        /// </summary>
        protected void OnbtnSave_click(object sender, EventArgs e)
        {
            DataAccessLayer.SiteConfiguration objGetSiteConfigDLL = null;
            DataAccessLayer.SapServersConfiguration serversConfig = null;

            using (SPSite objSite = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb objWeb = objSite.OpenWeb())
                {
                    try
                    {
                        Logger.Debug("Button Click: ");

                        #region Initialize all variables

                        objGetSiteConfigDLL = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.SiteConfiguration();
                        serversConfig = new DataAccessLayer.SapServersConfiguration();
                        // Status is read from the query string again on postback. A value other
                        // than Add or Update skips both branches, so the click changes nothing.
                        string strStatus = Request.QueryString["Status"];

                        //initialize all the variables here so that if any of the variables is null, empty string is inserted/updated accordingly in the database
                        string strAppServerHost = string.Empty, strSystemNumber = string.Empty, strLogonType = string.Empty,
                            strAutoLogonMessageServerGroup = string.Empty, strAutoLogonMessageServer = string.Empty,
                            strSNCPartnerName = string.Empty, strSNCMyName = string.Empty;


                        // Stays "9" when logon details are off. In Update mode it also stays "9"
                        // when SSO is unchecked.
                        string SNCqop = "9"; //Default value
                        // "0" stands for no portal logon method, and the URL stays empty unless
                        // the portal box is checked.
                        string strEPLogonUsing = "0", strEPURL = string.Empty;

                        #endregion

                        #region For Updating Existing Server Configuration

                        if (strStatus == "Update")
                        {
                            Logger.Debug("Click to Update");
                            // Comes from GetExistingValues. If the record was not found, the value
                            // is empty, Convert throws, and the catch below transfers to the error
                            // page.
                            int intServerConfigId = System.Convert.ToInt32(hidServerConfigID.Value);

                            string strSiteID = objWeb.ID.ToString().ToUpper();
                            // The site configuration id is looked up from the current web's GUID
                            // in upper case, the same key the Add branch uses.
                            int intSiteConfigID = objGetSiteConfigDLL.GetSiteConfigIDBySiteID(strSiteID);
                            int intServerTypeId = System.Convert.ToInt32(ddlServerType.SelectedValue);
                            // In this mode the read-only label is the source of the system id.
                            string strSystemID = lblSystemID.Text;
                            string strClient = txtClient.Text;

                            // Only the character count is checked, so "007" and "12a" pass while
                            // "01" fails. The method returns before anything is written.
                            if (txtClient.Text.Length != 3)
                            {
                                lblStatus.Visible = true;
                                lblStatus.Text = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>
                         (Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageApplicationServers_IDM_ClientShouldBeThreeDigit);
                                lblStatus.CssClass = "ms-error";
                                return;
                            }
                            string strDescription = txtDescription.Text;

                            //These fields are needed if any of the autologon or sso or ep logging is used
                            if (chkAutoLogonDetails.Checked == true)
                            {
                                strAppServerHost = txtAppServerHost.Text;
                                strSystemNumber = txtSystemNo.Text;
                                if (chkLogonGroup.Checked == true)
                                {
                                    strLogonType = "2";
                                }
                                else
                                {
                                    strLogonType = "1";
                                }
                                strAutoLogonMessageServerGroup = txtLogonGroup.Text;
                                strAutoLogonMessageServer = txtMsgServerHost.Text;
                                strSNCPartnerName = txtPartner.Text;
                                // The SNC name is trimmed before saving. The partner name is
                                // trimmed only for the emptiness test, so " P1 " is saved with its
                                // spaces and "   " fails the test.
                                strSNCMyName = txtSNCNameUser.Text.Trim();

                                //these fields only if either logon group or application server is used with
                                // or without SSO
                                if (chkUseSAPPortal.Checked == true)
                                {
                                    // A checked portal box with an empty URL stops the save. The
                                    // text box is re-enabled because GetExistingValues may have
                                    // disabled it, and the user must be able to type a URL on the
                                    // redrawn page.
                                    if (!string.IsNullOrEmpty(txtEPPortalUrl.Text))
                                    {
                                        strEPURL = txtEPPortalUrl.Text;
                                    }
                                    else
                                    {
                                        lblStatus.Visible = true;
                                        lblStatus.Text = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>
                             (Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageApplicationServers_IDM_FillEPurl);
                                        lblStatus.CssClass = "ms-error";
                                        txtEPPortalUrl.Enabled = true;
                                        return;
                                    }
                                    strEPLogonUsing = ddlEpLogonUsing.SelectedValue;
                                }

                                // The QoP is taken from the list only when SSO is checked, and
                                // otherwise the "9" default is kept. The Add branch instead takes
                                // it whenever logon details are on.
                                if (chkSSO1.Checked == true)
                                {
                                    SNCqop = ddlSncQop.SelectedValue; //Only if sso is selected
                                    if (strSNCPartnerName.Trim().Length == 0)
                                    {
                                        lblStatus.Visible = true;
                                        lblStatus.Text = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>
                             (Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageApplicationServers_IDM_FillPartner);
                                        lblStatus.CssClass = "ms-error";
                                        txtPartner.Enabled = true;
                                        return;
                                    }

                                }
                            }

                            // Comes from the details row loaded on first request. An empty value
                            // throws and ends at the error page.
                            int intSAPServerConfigDetailsID = System.Convert.ToInt32(hidSeverConfigDetailId.Value);
                            // Unchecked options contribute the empty strings and defaults set
                            // above, so the row always carries every column.
                            DataRow dr = FillVariableinRow(intServerConfigId, intServerTypeId, strSystemID, strClient,
                                strDescription, strAppServerHost, strSystemNumber, strLogonType, strAutoLogonMessageServerGroup,
                                strAutoLogonMessageServer, strSNCPartnerName, strSNCMyName, SNCqop, strEPLogonUsing, strEPURL,
                                intSAPServerConfigDetailsID);

                            //now add values, the logon details are addes as Logon Group/Server configuration
                            bool bolUpdate = serversConfig.Add(intSiteConfigID, dr);
                            // True returns to the list. False keeps the page open with the
                            // localized cannot-update message.
                            if (bolUpdate == true)
                            {
                                Logger.Debug("Update successful.");

                                #region New Code
                                CommonFunctions.NavigateToPage(Request.RawUrl, "ApplicationServersList.aspx", Response, Server);
                                #endregion
                            }
                            else
                            {
                                Logger.Debug("Update failed.");

                                lblStatus.Visible = true;
                                lblStatus.Text = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>
                        (Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageApplicationServers_IDM_ServerCannotBeUpdated);
                                lblStatus.CssClass = "ms-error";
                            }
                        }
                        #endregion

                        #region For a new Server configuration

                        // The add path mirrors update but checks the SSO partner before the portal
                        // URL. With both missing, the partner message shows first, whereas the
                        // update path reports the URL first.
                        if (strStatus == "Add")
                        {
                            Logger.Debug("Click to Add");
                            string strSiteID = objWeb.ID.ToString().ToUpper();
                            int intSiteConfigID = objGetSiteConfigDLL.GetSiteConfigIDBySiteID(strSiteID);
                            int intServerTypeId = System.Convert.ToInt32(ddlServerType.SelectedValue);
                            // In Add mode the system id comes from the editable text box.
                            string strSystemID = txtSystemID.Text;
                            string strClient = txtClient.Text;

                            if (txtClient.Text.Length != 3)
                            {
                                lblStatus.Visible = true;
                                lblStatus.Text = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>
                         (Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageApplicationServers_IDM_ClientShouldBeThreeDigit);
                                lblStatus.CssClass = "ms-error";
                                return;
                            }
                            string strDescription = txtDescription.Text;

                            //These fields are needed if any of the autologon or sso or ep logging is used
                            if (chkAutoLogonDetails.Checked == true)
                            {
                                if (chkLogonGroup.Checked == true)
                                {
                                    strLogonType = "2";
                                }
                                else
                                {
                                    strLogonType = "1";
                                }
                                strAppServerHost = txtAppServerHost.Text;
                                strSystemNumber = txtSystemNo.Text;
                                strAutoLogonMessageServerGroup = txtLogonGroup.Text;
                                strAutoLogonMessageServer = txtMsgServerHost.Text;
                                strSNCPartnerName = txtPartner.Text;
                                strSNCMyName = txtSNCNameUser.Text.Trim();

                                // The partner check applies only when SSO is checked. An empty
                                // name then stops the save and re-enables the partner box.
                                if (chkSSO1.Checked == true && strSNCPartnerName.Trim().Length == 0)
                                {
                                    lblStatus.Visible = true;
                                    lblStatus.Text = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>
                         (Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageApplicationServers_IDM_FillPartner);
                                    lblStatus.CssClass = "ms-error";
                                    txtPartner.Enabled = true;
                                    return;
                                }
                                // Taken whenever logon details are on, even with SSO unchecked.
                                // The stored QoP is then whatever the list shows.
                                SNCqop = ddlSncQop.SelectedValue;

                                //these fields only if either logon group or application server is used with
                                // or without SSO
                                if (chkUseSAPPortal.Checked == true)
                                {
                                    if (!string.IsNullOrEmpty(txtEPPortalUrl.Text))
                                    {
                                        strEPURL = txtEPPortalUrl.Text;
                                    }
                                    else
                                    {
                                        lblStatus.Visible = true;
                                        lblStatus.Text = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>
                             (Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageApplicationServers_IDM_FillEPurl);
                                        lblStatus.CssClass = "ms-error";
                                        txtEPPortalUrl.Enabled = true;
                                        return;
                                    }
                                    strEPLogonUsing = ddlEpLogonUsing.SelectedValue;
                                }
                            }

                            // Uses -1 for both the configuration id and the details id, because no
                            // record exists yet.
                            DataRow dr = FillVariableinRow(-1, intServerTypeId, strSystemID, strClient, strDescription,
                                strAppServerHost, strSystemNumber, strLogonType, strAutoLogonMessageServerGroup,
                                strAutoLogonMessageServer, strSNCPartnerName, strSNCMyName, SNCqop, strEPLogonUsing, strEPURL, -1);

                            //now add values, the logon details are addes as Logon Group/Server configuration
                            bool bolInsert = serversConfig.Add(intSiteConfigID, dr);
                            // A false result is reported with the localized server-exists message.
                            if (bolInsert == true)
                            {
                                Logger.Debug("Add successful.");

                                #region New Code
                                CommonFunctions.NavigateToPage(Request.RawUrl, "ApplicationServersList.aspx", Response, Server);
                                #endregion
                            }
                            else
                            {
                                Logger.Debug("Add failed.");

                                lblStatus.Visible = true;
                                lblStatus.Text = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>
                         (Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageApplicationServers_IDM_ServerExists);
                                lblStatus.CssClass = "ms-error";
                            }
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // Starts from the same exception text for two messages. Ids in it are
                        // replaced with strings in the UI culture for the error page URL, and in
                        // en-US for the log entry.
                        string strMessage = ex.Message.ToString(), strLocalizedMessage, strEnUSMessage;
                        strLocalizedMessage = SPResources.ReplaceIdsWithLocalizedString(strMessage, Resources.Talberen_Common.ResourceManager.BaseName, (uint)CultureInfo.CurrentUICulture.LCID);
                        string strErrorMessage = Common.CommonFunctions.GetExceptionURL(strLocalizedMessage);
                        strEnUSMessage = ex.Message.ToString();
                        strEnUSMessage = SPResources.ReplaceIdsWithLocalizedString(strMessage, Resources.Talberen_Common.ResourceManager.BaseName, (uint)CultureInfo.GetCultureInfo("en-us").LCID);
                        Logger.Error("Error occured: ", new Exception(strEnUSMessage));
                        // Transfers to the error page built from the localized message.
                        Server.Transfer(strErrorMessage);
                    }
                    finally
                    {
                        // Only clears the references. Neither data-layer object is disposed here.
                        serversConfig = null;
                        objGetSiteConfigDLL = null;
                    }
                }
            }
        }
        #endregion

        #region Functions

        /// <summary>
        /// Sets the panel's visibility from chkAutoLogonDetails on the server. While hidden, the
        /// panel's inputs are not rendered, and save ignores them because it reads them only when
        /// the box is checked.
        /// </summary>
        protected void Check_Clicked(object sender, EventArgs e)
        {
            try
            {

                if (chkAutoLogonDetails.Checked == true)
                {
                    pnlAutoLogonDetails.Visible = true;
                }
                else
                {
                    pnlAutoLogonDetails.Visible = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strMessage = ex.Message.ToString();
                string strErrorMessage = Common.CommonFunctions.GetExceptionURL(strMessage);
                Server.Transfer(strErrorMessage);
            }

        }

        /// <summary>
        /// Builds a new one-row table with 18 typed columns and returns a filled row that is not
        /// added to the table's Rows. Its column names match those GetExistingValues reads back.
        /// Callers pass -1 ids for a new record and the stored ids for an update.
        /// </summary>
        private DataRow FillVariableinRow(int pintServerConfigId, int pintServerTypeID,
                string pstrSystemID, string pstrClient, string pstrDescription,
                string pstrAppServerAddress, string pstrSystemNumber, string pstrLogonType,
                string pstrMsgServerGroup, string pstrMsgServerAddress, string pstrSNCPartnerName,
                string pstrSNCNameUser, string pstrSNCQop, string pstrEPLogonUsing,
                string pstrEPUrl, int intSAPServerConfigDetailsID)
        {
            DataTable tblLogonDetails = new DataTable();
            tblLogonDetails.Columns.Add("ID", typeof(int));
            tblLogonDetails.Columns.Add("ServerTypeId", typeof(int));
            tblLogonDetails.Columns.Add("SystemId", typeof(string));
            tblLogonDetails.Columns.Add("Client", typeof(string));
            tblLogonDetails.Columns.Add("Description", typeof(string));
            tblLogonDetails.Columns.Add("SystemName", typeof(string));
            tblLogonDetails.Columns.Add("AppServerAddress", typeof(string));
            tblLogonDetails.Columns.Add("SystemNumber", typeof(string));
            tblLogonDetails.Columns.Add("LogonType", typeof(string));
            tblLogonDetails.Columns.Add("MsgServerGroup", typeof(string));
            tblLogonDetails.Columns.Add("MsgServerAddress", typeof(string));

            tblLogonDetails.Columns.Add("SNCPartnerName", typeof(string));
            tblLogonDetails.Columns.Add("SNCMyName", typeof(string));
            tblLogonDetails.Columns.Add("SNCQop", typeof(string));
            tblLogonDetails.Columns.Add("EPUrl", typeof(string));
            tblLogonDetails.Columns.Add("EPLogonUsing", typeof(string));

            tblLogonDetails.Columns.Add("SAPServerConfigurationDetailsID", typeof(int));
            tblLogonDetails.Columns.Add("ShuttleUserName", typeof(string));

            // NewRow gives a row bound to this table's schema, and the row's Table property still
            // points to tblLogonDetails.
            DataRow drChild = tblLogonDetails.NewRow();
            drChild["ID"] = pintServerConfigId;
            drChild["ServerTypeId"] = pintServerTypeID;
            drChild["SystemId"] = pstrSystemID;
            drChild["Client"] = pstrClient;
            drChild["Description"] = pstrDescription;
            // SystemName receives the same value as SystemId, since the form has no separate
            // system name input.
            drChild["SystemName"] = pstrSystemID;
            drChild["AppServerAddress"] = pstrAppServerAddress;
            drChild["SystemNumber"] = pstrSystemNumber;
            drChild["LogonType"] = pstrLogonType;
            drChild["MsgServerGroup"] = pstrMsgServerGroup;
            drChild["MsgServerAddress"] = pstrMsgServerAddress;

            drChild["SNCPartnerName"] = pstrSNCPartnerName;
            drChild["SNCMyName"] = pstrSNCNameUser;
            drChild["SNCQop"] = pstrSNCQop;
            drChild["EPUrl"] = pstrEPUrl;
            drChild["EPLogonUsing"] = pstrEPLogonUsing;

            drChild["SAPServerConfigurationDetailsID"] = intSAPServerConfigDetailsID;
            // Stamps the current user's login on every saved row, taken from the inherited Web
            // property.
            drChild["ShuttleUserName"] = Web.CurrentUser.LoginName;

            return drChild;


        }

        #endregion
    }
}
