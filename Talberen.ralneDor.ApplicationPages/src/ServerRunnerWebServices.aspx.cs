/*
 * Lists published web services, filtered by a product drop-down, and lets users delete entries and
 * edit the cache settings of query services. On the first request the drop-down is filled and set
 * to product 1001. After that, each grid event (paging, deleting, editing, cancelling, updating)
 * changes grid state and then rebinds through BindGridToPublishedWebServices, using the
 * drop-down's current value. That method looks up the server URLs for the product and fills one
 * grid or both: 1001 fills the TX grid, 1003 the QS grid, and 0 ("All") both. Row binding hides
 * delete and edit controls from users who are neither site admins nor the row's publisher. It also
 * divides stored cache timeouts by 60 for display, and updating multiplies the entered value by 60
 * before saving.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;

using Talberen.ralneDor.ApplicationPages;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// Between requests, page state lives only in the controls and their ViewState: the drop-down
    /// selection, each grid's PageIndex and EditIndex. Every handler therefore reads
    /// ddlProduct.SelectedValue again to choose what to rebind.
    /// </summary>
    public class ServerRunnerWebServices : CentralLayoutsPageBase
    {
        #region [Protected Member Varialbes]

        //Display the list of published web services
        protected System.Web.UI.WebControls.GridView dgvPublishedWebServices;
        /// <summary>
        /// Grid for product 1003 (and for "All"). Unlike the other grid it supports row editing of
        /// the cache-enabled flag and the cache timeout.
        /// </summary>
        protected System.Web.UI.WebControls.GridView dgvQSPublishedWebServices;

        //To display the status
        protected System.Web.UI.WebControls.Label lblNoPublishedWebService;

        /// <summary>
        /// Product filter. Its values are the "PID" column of the product list plus "0" for all
        /// products, and handlers parse the value with Convert.ToInt32.
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList ddlProduct;
        /// <summary>
        /// Shows the outcome of delete, edit and update actions. Its CssClass is switched between
        /// "ms-successcolor" and "ms-error" to match.
        /// </summary>
        protected System.Web.UI.WebControls.Label lblStatus;
        /// <summary>
        /// Heading for the QS grid. It is hidden whenever that grid is hidden or its data is null
        /// or empty.
        /// </summary>
        protected System.Web.UI.WebControls.Label lblQuery;
        /// <summary>
        /// Heading for the TX grid. It is hidden whenever that grid is hidden or its data is null
        /// or empty.
        /// </summary>
        protected System.Web.UI.WebControls.Label lbltxShuttle;
        /// <summary>
        /// Optional service-name filter. BindGridToPublishedWebServices checks it for null before
        /// reading it in the single-product cases.
        /// </summary>
        protected System.Web.UI.WebControls.TextBox txtServiceName;
        #endregion

        #region [Page Load Events]
        /// <summary>
        /// The drop-down and grids are bound only on the first request. On postbacks their
        /// ViewState carries the contents, and the event handlers rebind after changing state.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (!IsPostBack)
            {
                try
                {
                    Talberen.ralneDor.Logging.Logger.Debug("Page load started.");
                    // The drop-down must be bound before a value is selected in it, since the
                    // selected value has to match one of the bound items.
                    this.DdlProductBind();
                    // Bind grid only for the 1st time. Not for postbacks and avoids ViewState problems.
                    if (!IsPostBack)
                    {
                        // Selects product 1001 by default, so the first view shows only the TX
                        // grid. If no bound item carries "1001", the setter throws and the catch
                        // below transfers to the error page.
                        this.ddlProduct.SelectedValue = 1001.ToString();
                        this.BindGridToPublishedWebServices(Convert.ToInt32(this.ddlProduct.SelectedValue));
                        Talberen.ralneDor.Logging.Logger.Debug("Page load ended.");
                    }
                }
                catch (Exception Ex)
                {
                    Talberen.ralneDor.Logging.Logger.Error("Error in Page Load.", Ex);
                    // The localized prefix is joined directly to the exception text. The combined
                    // message is passed to the error page URL.
                    string exceptionMessage = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.ServerRunnerWebServices_IDM_ErrorWhileRetrievingWebService) + Ex.Message; // error while retreiving web service
                    string redirectPage = Common.CommonFunctions.GetExceptionURL(exceptionMessage);
                    // Server.Transfer hands the request to the error page, so nothing further of
                    // this page is rendered.
                    Server.Transfer(redirectPage);
                }
            }
            // This runs on every request, postbacks included. With no pager template, both grids
            // fall back to the default pager built from their PagerSettings.
            dgvPublishedWebServices.PagerTemplate = null;
            dgvQSPublishedWebServices.PagerTemplate = null;
        }
        #endregion

        #region [Grid event Methods]

        /// <summary>
        /// Switching products rebinds with the new value. For example, choosing "All" passes 0,
        /// which makes both grids visible and fills each.
        /// </summary>
        protected void DdlProduct_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                this.BindGridToPublishedWebServices(Convert.ToInt32(this.ddlProduct.SelectedValue));
            }
            catch (Exception Ex)
            {
                Talberen.ralneDor.Logging.Logger.Error("Selected Index Changed Error", Ex);
                string exceptionMessage = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.ServerRunnerWebServices_IDM_ErrorWhileRetrievingWebService) + Ex.Message; // error while retreiving web service
                string redirectPageURL = Common.CommonFunctions.GetExceptionURL(exceptionMessage);
                Server.Transfer(redirectPageURL);
            }
        }

        /// <summary>
        /// Setting PageIndex before the rebind makes DataBind render the requested page. The rebind
        /// uses the current product, so with "All" selected both grids are bound again.
        /// </summary>
        protected void DgvPublishedWebServices_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                this.dgvPublishedWebServices.PageIndex = e.NewPageIndex;
                this.BindGridToPublishedWebServices(Convert.ToInt32(this.ddlProduct.SelectedValue));
            }
            catch (Exception Ex)
            {
                Talberen.ralneDor.Logging.Logger.Error("Page Index Changed Error", Ex);
                string exceptionMessage = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.ServerRunnerWebServices_IDM_ErrorWhileRetrievingWebService) + Ex.Message; // error while retreiving web service
                string redirectPageURL = Common.CommonFunctions.GetExceptionURL(exceptionMessage);
                Server.Transfer(redirectPageURL);
            }
        }


        /// <summary>
        /// Same as the TX grid paging handler but for the QS grid. Each grid keeps its own
        /// PageIndex, so paging one leaves the other on its current page.
        /// </summary>
        protected void DgvQsPublishedWebServices_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                this.dgvQSPublishedWebServices.PageIndex = e.NewPageIndex;
                this.BindGridToPublishedWebServices(Convert.ToInt32(this.ddlProduct.SelectedValue));
            }
            catch (Exception Ex)
            {
                Talberen.ralneDor.Logging.Logger.Error("Page Index Changed Error", Ex);
                string exceptionMessage = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.ServerRunnerWebServices_IDM_ErrorWhileRetrievingWebService) + Ex.Message; // error while retreiving web service
                string redirectPageURL = Common.CommonFunctions.GetExceptionURL(exceptionMessage);
                Server.Transfer(redirectPageURL);
            }
        }

        /// <summary>
        /// The key of the row to delete is read from labels inside the row's second cell. The
        /// service name and the product ID are passed as text with the site URL.
        /// </summary>
        protected void DgvPublishedWebServices_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            try
            {
                Label lblServiceName = (Label)dgvPublishedWebServices.Rows[e.RowIndex].Cells[1].FindControl("lblServiceName");
                Label lblProductID = (Label)dgvPublishedWebServices.Rows[e.RowIndex].Cells[1].FindControl("lblProductID");
                CentralServerRunnerCofig objCentralServerRunnerCofig = new CentralServerRunnerCofig();
                bool bolret = objCentralServerRunnerCofig.DeletePublishedWebService(Web.Url, lblServiceName.Text, lblProductID.Text);
                // The grid is rebound only after a successful delete, so the removed row
                // disappears. On failure the grid keeps showing the row and only the status
                // message changes.
                if (bolret)
                {
                    lblStatus.Text = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.ServerRunnerWebServices_IDM_WSDeleted);//Service was database deleted successfully.
                    lblStatus.CssClass = "ms-successcolor";
                    BindGridToPublishedWebServices(Convert.ToInt32(ddlProduct.SelectedValue));
                }
                else
                {
                    lblStatus.Text = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.ServerRunnerWebServices_IDM_EntryCouldNotBeDeleted);//Entry couldn't be deleted
                    lblStatus.CssClass = "ms-error";
                }

            }
            catch (Exception Ex)
            {
                Talberen.ralneDor.Logging.Logger.Error("Error: ", Ex);
                lblStatus.Text = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.ServerRunnerWebServices_IDM_ErrorOccuredWhiledeletingWebService) + Ex.Message;
                lblStatus.CssClass = "ms-error";
            }
        }

        /// <summary>
        /// Same delete flow as the TX grid, reading the same label IDs from the QS grid's rows.
        /// </summary>
        protected void DgvQsPublishedWebServices_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            try
            {
                Label lblServiceName = (Label)dgvQSPublishedWebServices.Rows[e.RowIndex].Cells[1].FindControl("lblServiceName");
                Label lblProductID = (Label)dgvQSPublishedWebServices.Rows[e.RowIndex].Cells[1].FindControl("lblProductID");
                CentralServerRunnerCofig objCentralServerRunnerCofig = new CentralServerRunnerCofig();
                bool bolret = objCentralServerRunnerCofig.DeletePublishedWebService(Web.Url, lblServiceName.Text, lblProductID.Text);
                if (bolret)
                {
                    lblStatus.Text = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.ServerRunnerWebServices_IDM_WSDeleted);//Service was database deleted successfully.
                    lblStatus.CssClass = "ms-successcolor";
                    BindGridToPublishedWebServices(Convert.ToInt32(ddlProduct.SelectedValue));
                }
                else
                {
                    lblStatus.Text = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.ServerRunnerWebServices_IDM_EntryCouldNotBeDeleted);//Entry couldn't be deleted
                    lblStatus.CssClass = "ms-error";
                }

            }
            catch (Exception Ex)
            {
                Talberen.ralneDor.Logging.Logger.Error("Error: ", Ex);
                lblStatus.Text = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.ServerRunnerWebServices_IDM_ErrorOccuredWhiledeletingWebService) + Ex.Message;
                lblStatus.CssClass = "ms-error";
            }
        }

        /// <summary>
        /// Runs once per bound row. Header, footer and pager rows are skipped by the RowType check.
        /// </summary>
        protected void DgvPublishedWebServices_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    Label lblServicePublisher = (Label)e.Row.Cells[1].FindControl("lblServicePublisher");
                    ImageButton imgButton = (ImageButton)e.Row.Cells[1].FindControl("imgButton");
                    Label lblProduct = (Label)e.Row.Cells[1].FindControl("lblProductID");
                    Roles objRole = new Roles();
                    // The admin check is repeated for every data row. A new Roles instance is made
                    // each time.
                    bool isAdmin = objRole.CheckralneDorSiteAdmin(SPContext.Current.Web);
                    if (!isAdmin)
                    {
                        // A non-admin keeps the delete button only when the row's publisher text
                        // equals their login name exactly. string.Equals here is ordinal and
                        // case-sensitive.
                        if (!lblServicePublisher.Text.Equals(SPContext.Current.Web.CurrentUser.LoginName))
                        {
                            imgButton.Visible = false;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Talberen.ralneDor.Logging.Logger.Error("Error occured: ", Ex);
                string exceptionMessage = Ex.Message.ToString();
                string redirectPageURL = Common.CommonFunctions.GetExceptionURL(exceptionMessage);
                Server.Transfer(redirectPageURL);
            }
        }

        /// <summary>
        /// Besides the publisher check, this converts the displayed cache timeout. It also limits
        /// editing to rows whose product label reads "QUERY".
        /// </summary>
        protected void DgvQSPublishedWebServices_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    Label lblServicePublisher = (Label)e.Row.Cells[1].FindControl("lblServicePublisher");
                    ImageButton imgButton = (ImageButton)e.Row.Cells[1].FindControl("imgButton");
                    Label lblProduct = (Label)e.Row.Cells[1].FindControl("lblProductID");
                    LinkButton lbtnEdit = (LinkButton)e.Row.Cells[1].FindControl("lbtnEdit");
                    Label lb = (Label)e.Row.Cells[1].FindControl("lblCacheTimeout");
                    int seconds = 0;
                    TextBox tb = null;
                    int val = 0;
                    // In display mode the timeout is in a label and is shown divided by 60 with
                    // integer division. For example, 150 becomes "2" and 59 becomes "0". An empty
                    // label is left unchanged.
                    if (lb != null && !string.IsNullOrEmpty(lb.Text))
                    {
                        seconds =Convert.ToInt32(lb.Text) / 60;
                        lb.Text = seconds.ToString();
                    }
                    else if (lb == null) 
                    {
                        tb = (TextBox)e.Row.Cells[1].FindControl("txtCacheTimeout");
                        val = Convert.ToInt32(tb.Text) / 60;
                        tb.Text = val.ToString();
                    }
                    // The edit link stays enabled only when the product label, trimmed, equals
                    // "QUERY" ignoring case. For any other product it is shown but disabled.
                    if (!lblProduct.Text.Trim().Equals("QUERY", StringComparison.InvariantCultureIgnoreCase))
                    {
                        lbtnEdit.Enabled = false;
                    }
                    Roles objRole = new Roles();
                    bool isAdmin = objRole.CheckralneDorSiteAdmin(SPContext.Current.Web);
                    // A non-admin who did not publish the row loses both the delete button and the
                    // edit link. An admin keeps both, subject to the "QUERY" rule above.
                    if (!isAdmin)
                    {
                        if (!lblServicePublisher.Text.Equals(SPContext.Current.Web.CurrentUser.LoginName))
                        {
                            imgButton.Visible = false;
                            lbtnEdit.Visible = false;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Talberen.ralneDor.Logging.Logger.Error("Error occured: ", Ex);
                string exceptionMessage = Ex.Message.ToString();
                string redirectPageURL = Common.CommonFunctions.GetExceptionURL(exceptionMessage);
                Server.Transfer(redirectPageURL);
            }
        }


        /// <summary>
        /// Setting EditIndex and then rebinding makes that row render with its edit template.
        /// RowDataBound then finds txtCacheTimeout instead of the label and converts it.
        /// </summary>
        protected void DgvQSPublishedWebServices_RowEditing(object sender, GridViewEditEventArgs e)
        {
            try
            {
                dgvQSPublishedWebServices.EditIndex = e.NewEditIndex;
                BindGridToPublishedWebServices(Convert.ToInt32(ddlProduct.SelectedValue));
            }
            catch (Exception ex)
            {
                Talberen.ralneDor.Logging.Logger.Error("Error: ", ex);
                lblStatus.Text = SPResources.GetLocalizedString<string>(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.AuthorizationFields_IDM_ErrorEnablingEditing);//Error: Enabling row editing
                lblStatus.CssClass = "ms-error";
            }
        }

        protected void DgvQSPublishedWebServices_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            try
            {
                // EditIndex -1 returns every row to display mode on the next bind.
                dgvQSPublishedWebServices.EditIndex = -1;
                BindGridToPublishedWebServices(Convert.ToInt32(ddlProduct.SelectedValue));
            }
            catch (Exception ex)
            {
                Talberen.ralneDor.Logging.Logger.Error("Error: ", ex);
                lblStatus.Text = SPResources.GetLocalizedString<string>(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.AuthorizationFields_IDM_ErrorCanceling);//Error: Error Canceling
                lblStatus.CssClass = "ms-error";
            }
        }

        protected void DgvQSPublishedWebServices_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            try
            {
                Talberen.ralneDor.Logging.Logger.Debug("Entering...");
                // The checkbox is found by the ID "chkBoxEditCacingEnabled" in cell 1, while the
                // timeout textbox is looked up from cell 2.
                CheckBox chkBoxEditCachingEnabled = (CheckBox)dgvQSPublishedWebServices.Rows[e.RowIndex].Cells[1].FindControl("chkBoxEditCacingEnabled");
                TextBox txtCacheTimeOut = (TextBox)dgvQSPublishedWebServices.Rows[e.RowIndex].Cells[2].FindControl("txtCacheTimeout");

                Label lblServiceName = (Label)dgvQSPublishedWebServices.Rows[e.RowIndex].Cells[1].FindControl("lblServiceName");
                Label lblProductID = (Label)dgvQSPublishedWebServices.Rows[e.RowIndex].Cells[1].FindControl("lblProductID");

                Boolean blnCacheEnabled = chkBoxEditCachingEnabled.Checked;
                Int32 intCacheTimout = 0;
                string strCacheTimeOut = txtCacheTimeOut.Text;
                // The text is parsed only when caching is enabled and the box is not empty. When
                // caching is disabled the timeout stays 0, but the update below still runs if the
                // box has text.
                if ((blnCacheEnabled == true) && !string.IsNullOrEmpty(strCacheTimeOut))
                {
                    try
                    {
                        intCacheTimout = Convert.ToInt32(txtCacheTimeOut.Text.Trim());
                    }
                    catch
                    {
                        throw new Exception(SPResources.GetLocalizedString<string>(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerRunnerWebServices_IDM_EnterOnlyInteger));//Please enter only integer value for CacheTimeOut
                    }
                    // The entered value is multiplied by 60 to reverse the division done in
                    // RowDataBound. For example, 5 is saved as 300, which will display as 5 again.
                    intCacheTimout = intCacheTimout * 60;
                }

                // An empty timeout box blocks the update whether or not caching is enabled, and
                // the "fields empty" message is shown instead.
                if (txtCacheTimeOut.Text.Length != 0)
                {

                    CentralServerRunnerCofig objCentralServerRunnerCofig = new CentralServerRunnerCofig();
                    Qs_Security objqs = new Qs_Security();
                    // Only the trimmed service name identifies the row here. Unlike the delete
                    // handlers, the product ID label read above is not passed.
                    bool blnret = objCentralServerRunnerCofig.UpdateQueryCacheData(Web.Url, lblServiceName.Text.Trim(), blnCacheEnabled, intCacheTimout);
                    if (blnret == true)
                    {
                        lblStatus.Text = SPResources.GetLocalizedString<string>(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.AuthorizationFields_IDM_SuccessfullyUpdated);//Service updated successfully.
                        lblStatus.CssClass = "ms-successcolor";
                        // On success the row leaves edit mode before rebinding. On failure the row
                        // stays in edit mode so the values can be corrected.
                        dgvQSPublishedWebServices.EditIndex = -1;
                        BindGridToPublishedWebServices(Convert.ToInt32(ddlProduct.SelectedValue));
                    }
                    else
                    {
                        lblStatus.Text = SPResources.GetLocalizedString<string>(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.AuthorizationFields_IDM_EntryNotUpdated);//Entry couldn't be updated.
                        lblStatus.CssClass = "ms-error";
                    }
                }
                else
                {
                    lblStatus.Text = SPResources.GetLocalizedString<string>(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.AuthorizationFields_IDM_FieldsEmpty);//Some of the fields were Empty. Try again
                    lblStatus.CssClass = "ms-error";
                }
                Talberen.ralneDor.Logging.Logger.Debug("Exiting...");

            }
            catch (Exception ex)
            {
                Talberen.ralneDor.Logging.Logger.Error("Error: ", ex);
                lblStatus.Text = SPResources.GetLocalizedString<string>(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.ServerRunnerWebServices_IDM_ErrorUpdating) + " " + ex.Message;
                lblStatus.CssClass = "ms-error";
            }
        }
        #endregion

        #region[Private Methods]
        /// <summary>
        /// Callers must set grid PageIndex or EditIndex before calling, since this method binds
        /// with whatever state the grids hold. Product IDs other than 1001, 1003 and 0 leave
        /// visibility and grid data unchanged when the server is configured.
        /// </summary>
        private void BindGridToPublishedWebServices(int intProductID)
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            Talberen.ralneDor.Logging.Logger.Debug("Parameters: intProductID: " + intProductID);
            String strTXServerURL = string.Empty, strQSServerURL = string.Empty;

            //Added for role base
            string strCurrentUser = Web.CurrentUser.LoginName;
            // An empty string is passed when the filter box is absent.
            string strServiceName = txtServiceName == null ? string.Empty : txtServiceName.Text;
            Roles Objrole = new Roles();
            bool RolesIsAdmin = Objrole.CheckralneDorSiteAdmin(Web);
            // Site admins pass an empty user name instead of their login, while other users pass
            // their own login name to the service queries.
            if (RolesIsAdmin == true)
            {
                strCurrentUser = string.Empty;
            }
            //End////
            bool bolret = false;
            object[] objTxPublishedServiceData = null;
            object[] objQsPublishedServiceData = null;

            CentralServerRunnerCofig objCentralServerRunnerCofig = new CentralServerRunnerCofig();
            // GetServerRunnerURL fills both server URLs through ref parameters. A false result
            // sends the method to the "not configured" branch, where both grids are hidden.
            bolret = objCentralServerRunnerCofig.GetServerRunnerURL(intProductID, ref strTXServerURL, ref strQSServerURL, Web.Url);
            if (bolret == true)
            {
                // The service queries and bindings run inside RunWithElevatedPrivileges. The user
                // filter was computed beforehand from the caller's own login.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    switch (intProductID)
                    {
                        // Product 1001 shows only the TX grid and its heading. The heading is
                        // hidden again when the query returns null or no rows, while the grid
                        // stays visible.
                        case 1001:
                            this.lbltxShuttle.Visible = true;
                            this.dgvPublishedWebServices.Visible = true;
                            this.dgvQSPublishedWebServices.Visible = false;
                            this.lblQuery.Visible = false;
                            objTxPublishedServiceData = objCentralServerRunnerCofig.GetTXPublishedWebServices(strTXServerURL, Web.Url, strCurrentUser,strServiceName);
                            if (objTxPublishedServiceData == null || objTxPublishedServiceData.Length == 0)
                                this.lbltxShuttle.Visible = false;
                            this.dgvPublishedWebServices.DataSource = objTxPublishedServiceData;
                            this.dgvPublishedWebServices.DataBind();
                            break;
                        // Product 1003 mirrors the 1001 case for the QS grid and its lblQuery
                        // heading.
                        case 1003:
                            this.lbltxShuttle.Visible = false;
                            this.dgvPublishedWebServices.Visible = false;
                            this.dgvQSPublishedWebServices.Visible = true;
                            this.lblQuery.Visible = true;
                            objQsPublishedServiceData = objCentralServerRunnerCofig.GetQsPublishedWebServices(strQSServerURL, Web.Url, strCurrentUser, strServiceName); ;
                            if (objQsPublishedServiceData == null || objQsPublishedServiceData.Length == 0)
                                this.lblQuery.Visible = false;
                            this.dgvQSPublishedWebServices.DataSource = objQsPublishedServiceData;
                            this.dgvQSPublishedWebServices.DataBind();
                            break;
                        // "All" queries both servers and binds both grids. Each heading is hidden
                        // separately when its own result is null or empty.
                        case 0:
                            this.lbltxShuttle.Visible = true;
                            this.dgvPublishedWebServices.Visible = true;
                            this.dgvQSPublishedWebServices.Visible = true;
                            this.lblQuery.Visible = true;
                            objTxPublishedServiceData = objCentralServerRunnerCofig.GetTXPublishedWebServices(strTXServerURL, Web.Url, strCurrentUser, txtServiceName.Text);
                            objQsPublishedServiceData = objCentralServerRunnerCofig.GetQsPublishedWebServices(strQSServerURL, Web.Url, strCurrentUser, txtServiceName.Text);
                            if (objTxPublishedServiceData == null)
                                this.lbltxShuttle.Visible = false;
                            else if (objTxPublishedServiceData.Length == 0)
                                this.lbltxShuttle.Visible = false;
                            if (objQsPublishedServiceData == null)
                                this.lblQuery.Visible = false;
                            else if (objQsPublishedServiceData.Length == 0)
                                this.lblQuery.Visible = false;
                            this.dgvPublishedWebServices.DataSource = objTxPublishedServiceData;
                            this.dgvPublishedWebServices.DataBind();
                            this.dgvQSPublishedWebServices.DataSource = objQsPublishedServiceData;
                            this.dgvQSPublishedWebServices.DataBind();
                            break;
                    }
                });
            }
            else
            {
                // Both grids and headings are hidden, and only this branch makes
                // lblNoPublishedWebService visible with the localized "not configured" text.
                Talberen.ralneDor.Logging.Logger.Debug("Talberen Server not configured");
                this.lblQuery.Visible = false;
                this.lbltxShuttle.Visible = false;
                this.dgvPublishedWebServices.Visible = false;
                this.dgvQSPublishedWebServices.Visible = false;
                this.lblNoPublishedWebService.Visible = true;
                this.lblNoPublishedWebService.Text = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_TalberenServerNotConfigured);// "Talberen Server is not configured. Please goto ralneDor homepage and select Configure Talberen Server to do the setting.";
            }
            Talberen.ralneDor.Logging.Logger.Debug("Exiting...");
        }

        /// <summary>
        /// The DataTable must supply "Name" and "PID" columns, because they are used as the item
        /// text and value.
        /// </summary>
        private void DdlProductBind()
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            Products products = new Products();
            DataTable dt = products.GetWebServiceProductList();
            this.ddlProduct.DataSource = dt;
            this.ddlProduct.DataTextField = "Name";
            this.ddlProduct.DataValueField = "PID";
            this.ddlProduct.DataBind();
            // The "All" item is inserted after DataBind. Binding replaces the item list, so
            // inserting it earlier would lose it. Its value "0" selects the case in
            // BindGridToPublishedWebServices that fills both grids.
            ListItem li = new ListItem(SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.IDC_All), "0");
            ddlProduct.Items.Insert(0, li);
            products = null;
            Talberen.ralneDor.Logging.Logger.Debug("Exiting...");
        }

        #endregion

    }

}
