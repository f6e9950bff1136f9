/*
 * Runs a page that lists license activations for the local farm in one grid and, once an
 * activation is chosen, shows a second grid with one row per assigned user and a checkbox column
 * per product. The first load checks that the caller is a license admin, then binds the
 * activations. Choosing a row stores its index in a static field, and BindSelectedLicenseGrid
 * builds the product columns, fills the product list and calls BindData, which reshapes the
 * assignment rows through FilterdtblAssignedUsers. The Add button assigns the selected products to
 * people picked in the people editor. The Save button compares edited rows, whose user ids client
 * script collects in a hidden field, with the stored table and passes the differences to
 * AssignLicenses and then ReclaimAndAssignLicense. Sort keys live in ViewState, and most failures
 * end in a transfer to an exception page.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// This class is the code behind to ManageLicensesByActivation.aspx page.
    /// The page acts as a UI element to licenses by activation.
    /// </summary>
    public class ManageLicensesByActivation : CentralLayoutsPageBase
    {
        #region Private Static Variable
        /// <summary>
        /// Row index in dgvActivatedLicense of the activation being worked on, or -1 when none is
        /// chosen. Because it is static, the value outlives the page object and is read again on
        /// later postbacks. It is reset on first load, set in DgvActivatedLicense_RowCommand, and
        /// may be moved by BindGridToActivatedLicenses(true). BtnAdd_Click checks for -1 before
        /// using it; the other readers index Rows with it directly.
        /// </summary>
        private static int mintSelectedActivationRowIndex = -1;
        /// <summary>
        /// Static table holding the assigned-users grid in its reshaped form: UId, UserName,
        /// complete name, then a flag column and an "Id" column per product. CreatGridViewColumn
        /// gives it its schema, BindData replaces it with the reshaped data, and
        /// BindGridToActivatedLicenses sets it to null. BtnSave_Click clones its schema, and
        /// AssignLicenses reads its rows as the state before the user's edits.
        /// </summary>
        private static DataTable mdtblAssigenedUser = null;
        #endregion

        #region Controls
        /// <summary>
        /// Grid of activations. Several handlers address its columns by position (8, 9 and 10), so
        /// the markup's column order must stay in step with this code.
        /// </summary>
        protected GridView dgvActivatedLicense;
        /// <summary>
        /// Grid of users for the chosen activation. Its columns are created in code by BindData
        /// rather than declared, and they are cleared each time BindSelectedLicenseGrid runs.
        /// </summary>
        protected GridView dgvAssignedUsers;
        /// <summary>
        /// Products of the chosen activation, bound by BindSelectedLicenseGrid with TEXTFIELD as
        /// the text and PID as the value. BtnAdd_Click reads its selected items.
        /// </summary>
        protected ListBox lstProducts;
        protected Label lblMessage;
        protected Label lblAssignedUsers;
        protected Label lblActivationLicences;
        protected Button btnAdd;
        protected Button btnSaveTop;
        protected Button btnSaveBottom;
        /// <summary>
        /// Hidden field that collects the ids of edited user rows. Each checkbox's onclick calls
        /// SaveDirtyRows with the row's id. BtnSave_Click looks an id up as ",id,", and any
        /// non-comma character here counts as an unsaved edit that blocks paging of the users grid.
        /// </summary>
        protected HtmlInputHidden txtDirtyRowsUser;
        /// <summary>
        /// Hidden field that carries the selected activation row index to the browser. It is
        /// written whenever a row is selected or the selection is restored after a refresh.
        /// </summary>
        protected HtmlInputHidden hidSelectedIndex;
        /// <summary>
        /// People picker. Its Accounts filter the users grid (BtnSearch_Click, paging), and its
        /// ResolvedEntities are the users that BtnAdd_Click assigns licenses to.
        /// </summary>
        protected PeopleEditor pplEditor;
        #endregion

        #region Protected Methods
        /// <summary>
        /// Override To the Base Class’s Page_Load Event. Handles all the Page Load Events.
        /// </summary>
        /// <param name="e">The Event</param>
        protected override void OnLoad(EventArgs e)
        {
            // Opens its own SPSite and SPWeb from the current web's URL and disposes both through
            // using, rather than taking the context objects.
            using (SPSite spSite = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb spWeb = spSite.OpenWeb())
                {
                    try
                    {
                        // Check for Valid User before executing the Page_Load event.
                        Roles r = new Roles();
                        // Any caller who is not a license admin is sent to the exception page with
                        // the localized unauthorised message before any control is bound.
                        if (r.CheckralneDorLicenseAdmin(spWeb) == false)
                        {
                            string url = CommonFunctions.GetExceptionURL(SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_Unauthorised));
                            Server.Transfer(url);
                        }
                        string strWebID = spWeb.ID.ToString().ToUpper();
                        // Messages and empty-state labels are hidden at the start of every
                        // request. A handler that runs later in the lifecycle turns them back on
                        // when it has something to show.
                        lblMessage.Text = string.Empty;
                        lblActivationLicences.Visible = false;
                        lblAssignedUsers.Visible = false;
                        // Only on the first GET: clear the stored selection, wire the picker's
                        // client-side keypress and paste handlers, hide both save buttons and bind
                        // the activations grid. On postbacks the grids rely on their own state
                        // until a handler rebinds them.
                        if (!IsPostBack)
                        {
                            Logger.Debug("Page load started.");
                            mintSelectedActivationRowIndex = -1;
                            pplEditor.SetFocus();
                            pplEditor.Attributes.Add("onkeypress", "javascript:return CheckActivationSelected();");
                            pplEditor.Attributes.Add("onBeforePaste", "javascript:DisablePaste();");
                            btnSaveTop.Visible = false;
                            btnSaveBottom.Visible = false;
                            BindGridToActivatedLicenses(false);
                            Logger.Debug("Page load ended.");
                        }
                        // SetNoResultsFoundLabel disables the bottom save button, so it is enabled
                        // again here on every request and stays disabled only if this request
                        // finds no matching users.
                        btnSaveBottom.Enabled = true;
                        lblMessage.Visible = false;
                    }
                    catch (Exception exception)
                    {
                        Logger.Error("Error in Page Load.", exception);
                        Server.Transfer(CommonFunctions.GetExceptionURL(exception.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Evennt handler of dgvActivatedLicense’s RowDataBound. Fires when the row is bounded to a datasource.
        /// </summary>
        /// <param name="sender">Event object</param>
        /// <param name="e">Event data</param>
        protected void DgvActivatedLicense_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // Header and footer rows are skipped; only data rows get the confirm script and the
            // delete-link check.
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // Cell 8 asks for a client-side ConfirmMove confirmation, and its return value
                // decides whether the click posts back.
                e.Row.Cells[8].Attributes.Add("onclick", "javascript:return ConfirmMove()");

                Label lblActivationCode = (Label)e.Row.Cells[1].FindControl("lblActivationCode");
                LicensesActivated licenseActivated = new LicensesActivated();
                // Makes one business-layer call per bound row with the row's activation code. When
                // VerifyExpiryDateByActivation returns false, the row's delete link is hidden, so
                // RowDeleting can only be reached from rows where it returned true.
                bool blnExpiry = licenseActivated.VerifyExpiryDateByActivation(lblActivationCode.Text);
                
                if (blnExpiry == false)
                {
                    LinkButton lnkDelete = (LinkButton)e.Row.Cells[1].FindControl("lnkDelete");
                    lnkDelete.Visible = false;
                }
            }
        }

        /// <summary>
        /// Event handler for dgvActivatedLicense’s PageIndexChanging. Handles the page index change event of the activated grid view.
        /// </summary>
        /// <param name="sender">Event Object</param>
        /// <param name="e">Event data.</param>
        protected void DgvActivatedLicense_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The activations grid does not keep its data across postbacks, so changing the page
            // has to be followed by a full rebind from the database.
            dgvActivatedLicense.PageIndex = e.NewPageIndex;
            BindGridToActivatedLicenses(false);
        }

        /// <summary>
        /// Event handler of dgvAssignedUsers’ PageIndexChanging event. Handles page index changed event.
        /// </summary>
        /// <param name="sender">Event object</param>
        /// <param name="e">Event data</param>
        protected void DgvAssignedUsers_OnPageIndexChanging(Object sender, GridViewPageEventArgs e)
        {
            Logger.Debug("Entering...");
            string strCurrentlySelectedRowIds = txtDirtyRowsUser.Value;
            // Counts the characters left after removing commas. For example, ",12,7," becomes
            // "127" (length 3) and blocks paging, while an empty or comma-only value gives 0.
            int intTotalEdits = strCurrentlySelectedRowIds.Replace(",", string.Empty).Trim().Length;
            // check dgvAssignedUsers.DataSource == null, if true then re-populate the grid.
            if (dgvAssignedUsers.DataSource == null)
            {
                // On a postback the grid's DataSource is not restored, so it is rebuilt with the
                // picker's current accounts as the filter. BindData leaves a DataTable in
                // DataSource, which the cast below relies on.
                BindSelectedLicenseGrid(pplEditor.Accounts);
            }

            // Paging is allowed only when there are no unsaved checkbox edits, because rebinding
            // would discard the unsaved checkbox states.
            if (intTotalEdits == 0)
            {
                //Retains sorting state during Paging operations.
                if ((this.ViewState["SortDirection"] != null) && (this.ViewState["SortExpression"] != null))
                {
                    // Applies the sort stored by DgvActivatedLicense_Sorting, for example "Name
                    // desc", to the freshly bound table, so paging keeps the order the user chose.
                    DataView dvGridSource = ((DataTable)dgvAssignedUsers.DataSource).DefaultView;
                    dvGridSource.Sort = this.ViewState["SortExpression"].ToString() + " " + this.ViewState["SortDirection"].ToString();
                    // Re - assign with sorted grid source.
                    dgvAssignedUsers.DataSource = dvGridSource;
                }
                dgvAssignedUsers.PageIndex = e.NewPageIndex;
                // Binding to the DataView shows the sorted rows; without the Sort above, the rows
                // keep BindData's UID order.
                dgvAssignedUsers.DataBind();
            }
            else
            {
                // Unsaved edits exist, stop paging.
                ClientScript.RegisterStartupScript(this.GetType(), "page_index_script",
                   @"javascript:StopPaging();", true);
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Event handler of dgvAssignedUsers RowDataBound. Fires once the dgvAssignedUsers’ row is databound to a datasource.
        /// </summary>
        /// <param name="sender">Event object</param>
        /// <param name="e">Event data.</param>
        protected void DgvAssignedUsers_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            GridViewRow gvr = e.Row;
            // Header cells are left-aligned; data rows get the dirty-tracking script below.
            if (e.Row.RowType == DataControlRowType.Header)
            {
                foreach (TableCell tc in e.Row.Cells)
                {
                    tc.HorizontalAlign = HorizontalAlign.Left;
                }
            }
            // Attach the dirty row tracking script to the check boxes of the row.
            if (gvr.RowType == DataControlRowType.DataRow)
            {
                string sUsername = string.Empty;
                string id = string.Empty;
                // Walks every cell's child controls in column order. The lblUId label is in the
                // first column, so sUsername is set before any checkbox of that row is reached.
                foreach (Control ctrlRow in gvr.Controls)
                {
                    foreach (Control ctrlCell in ctrlRow.Controls)
                    {
                        id = ctrlCell.ID;
                        if (id.StartsWith("lblUId", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Despite its name, sUsername holds the text of the lblUId label,
                            // which is the user id. That id is what BtnSave_Click searches for in
                            // txtDirtyRowsUser.
                            sUsername = ((Label)ctrlCell).Text;
                        }
                        else if (id.StartsWith("chk", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CheckBox chk = (CheckBox)ctrlCell;
                            // Every product checkbox of the row reports the same user id, so
                            // toggling any product marks the whole row as dirty.
                            chk.Attributes.Add("onclick", "javascript:SaveDirtyRows('" +
                                             sUsername + "');");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for dgvActivatedLicense’s RowCommand. Fires when a link is clicked in dgvActivatedLicense OR
        /// when a link button is clicked in dgvActivatedLicense’s template field.
        /// </summary>
        /// <param name="sender">Event Object</param>
        /// <param name="e">Event data</param>
        protected void DgvActivatedLicense_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            { 
            // Only custom commands such as row selection are handled here. Edit, Cancel, Update,
            // Delete and Page have their own GridView events and are ignored.
            if (!(e.CommandName.Equals("Edit",StringComparison.InvariantCultureIgnoreCase) || e.CommandName.Equals("Cancel",StringComparison.InvariantCultureIgnoreCase) || e.CommandName.Equals("Update",StringComparison.InvariantCultureIgnoreCase) || e.CommandName.Equals("Delete",StringComparison.InvariantCultureIgnoreCase) || e.CommandName.Equals("Page",StringComparison.InvariantCultureIgnoreCase)))
            {
                GridView gv = (GridView)sender;
                // Selecting an activation hides columns 9 and 10. BindGridToActivatedLicenses
                // later shows column 10 again only when column 9 is visible and View=All.
                gv.Columns[9].Visible = false;
                gv.Columns[10].Visible = false;

                // CommandArgument carries the row index. The row object is taken before the
                // rebind, and its RowIndex stays valid because the same data is bound again.
                GridViewRow gvr = (GridViewRow)((GridView)e.CommandSource).Rows[Convert.ToInt32(e.CommandArgument)];
                BindGridToActivatedLicenses(false);
                // Stores the selection both in the static field, for server-side handlers, and in
                // hidSelectedIndex for the page.
                mintSelectedActivationRowIndex = gvr.RowIndex;
                // The following code means that the actaivation has been selected.
                hidSelectedIndex.Value = mintSelectedActivationRowIndex.ToString();

                string gvActivatedLicenseID = ((Label)gvr.FindControl("lblLicenseActivationId")).Text;

                // Set the hidden field to blank
                txtDirtyRowsUser.Value = string.Empty;
                //Clear assigned users
                btnSaveBottom.Visible = true;
                // An empty account list makes BindData show every assigned user of the newly
                // chosen activation.
                BindSelectedLicenseGrid(new ArrayList());

                // Clears the picker so names entered for the previous activation are not carried
                // into Add or search.
                pplEditor.ResolvedEntities.Clear();
                pplEditor.Entities.Clear();
                
                // Any sort state from the previous activation is dropped, so paging and sorting
                // start from the default UID order.
                this.ViewState["SortExpression"] = null;
                this.ViewState["SortDirection"] = null;
            }
            }
            catch (Exception exception)
            {
                Server.Transfer(CommonFunctions.GetExceptionURL(exception.Message));
            }
        }

        /// <summary>
        /// Event handler for BtnSearch button. Handles Button Click event.
        /// </summary>
        /// <param name="sender">Event Object</param>
        /// <param name="e">Event Data</param>
        protected void BtnSearch_Click(object sender, EventArgs e)
        {
            Logger.Debug("Button Click: ");
            // Searching needs at least one person in the picker; otherwise an error message is
            // shown and the grid is left as it is.
            if (pplEditor.Accounts.Count < 1)
            {
                lblMessage.Text = string.Empty;
                lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_SpecifyPeople);
                lblMessage.CssClass = "ms-error";
                lblMessage.Visible = true;
                return;
            }
            try
            {
                Label lblActivationID = (Label)dgvActivatedLicense.Rows[mintSelectedActivationRowIndex].FindControl("lblLicenseActivationId");
                string strActivationID = lblActivationID.Text;
                Label lblActivationCode = (Label)dgvActivatedLicense.Rows[mintSelectedActivationRowIndex].FindControl("lblActivationCode");
                string strActivationCode = lblActivationCode.Text;
                // Rebinds the users grid, keeping only rows whose UserName equals one of the
                // picked account names.
                BindData(strActivationCode, pplEditor.Accounts);
            }
            catch (Exception exception)
            {
                Logger.Error("Error occured: ", exception);
                Server.Transfer(CommonFunctions.GetExceptionURL(exception.Message));
            }
        }

        /// <summary>
        /// Event handler of BtnAdd button. Handles button click event. This button allows you to assign licenses to new users.
        /// </summary>
        /// <param name="sender">Event object</param>
        /// <param name="e">Event data</param>
        protected void BtnAdd_Click(object sender, EventArgs e)
        {
            Logger.Debug("Button Click: ");
            // Assigning needs a chosen activation, because every step below reads labels from the
            // row at the stored index.
            if (mintSelectedActivationRowIndex == -1)
            {
                lblMessage.Text = string.Empty;
                lblMessage.Visible = true;
                lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_SelectActivationForAssign);
                lblMessage.CssClass = "ms-error";
                return;
            }
            LicenseAssignment licAssign = null;
            LicensesActivated licActivated = null;
            ShuttleUsers shuttleusers = null;
            CommonFunctions commonFunctionsObj = null;
            DataTable tblTotalLicenseDetail = null;
            DataTable tblActivationDetail = null;
            ArrayList alUserIds = null;
            ArrayList alstResolvedEntities = null;
            DataTable dtblAvailableLicensesOverall = null;
            PickerEntity pe = null;
            int intTotalUsers = 0;
            int intTotalLicensesBeingAssigned = 0;            
            int intUserId = 0;
            int intRequiredLicenses = 0;
            string UnAuth = string.Empty;
            string usralreadyAssingSingleProduct = string.Empty;
            string strLicensePID = string.Empty;
            string strUserName = string.Empty;
            string strAlreadyProductAssigned = string.Empty;
            string strNonSharepointUserCSV = string.Empty;
            string strEnterpriseAssignedCSV = string.Empty;
            string strOtherLicAssignedCSV = string.Empty;
            string strReviewerBothLicAssignedCSV = string.Empty;
            // Farm id used to look up the activation id that belongs to a particular product.
            string strFarmID = SPFarm.Local.Id.ToString();
            using (SPSite spSite = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb spWeb = spSite.OpenWeb())
                {
                    try
                    {
                        alUserIds = new ArrayList();
                        licAssign = new LicenseAssignment();
                        licActivated = new LicensesActivated();
                        commonFunctionsObj = new CommonFunctions();
                        shuttleusers = new ShuttleUsers();
                        ArrayList alIds = new ArrayList();
                        ArrayList arAccounts = pplEditor.Accounts;
                        alstResolvedEntities = pplEditor.ResolvedEntities;
                        Label lblLicenseActivationId = (Label)dgvActivatedLicense.Rows[mintSelectedActivationRowIndex].FindControl("lblLicenseActivationId");
                        string gvActivationID = lblLicenseActivationId.Text;
                        Label lblActivationCode = (Label)dgvActivatedLicense.Rows[mintSelectedActivationRowIndex].FindControl("lblActivationCode");
                        string gvActivationCode = lblActivationCode.Text;
                        Label lblLicenseType = (Label)dgvActivatedLicense.Rows[mintSelectedActivationRowIndex].FindControl("lblLicenseTypeID");
                        string gvlicType = lblLicenseType.Text;
                        // For license type "1", when the first selected product is not 5001, the
                        // activation id shown in the row is replaced with the id that
                        // GetActivationIDByActivationCode returns for that code, product and farm.
                        // Counts and expiry are then read for that id.
                        if (gvlicType.Equals("1"))
                        {
                            if (lstProducts.SelectedValue != 5001.ToString())
                            {
                                Logger.Debug("License is regular.");
                                gvActivationID = licActivated.GetActivationIDByActivationCode(gvActivationCode,
                                    lstProducts.SelectedValue, strFarmID).ToString();
                            }
                        }               
                        // Only resolved picker entries are counted; unresolved text in the picker
                        // adds no users.
                        intTotalUsers = Convert.ToInt32(pplEditor.ResolvedEntities.Count);
                        // Row 0 of the count table gives the available and total numbers for the
                        // activation. The lookup expects at least one row.
                        tblTotalLicenseDetail = licActivated.GetTotalAndAvailableCountByLicenseActivationId(gvActivationID);
                        int intAvailableLicenses = Convert.ToInt32(tblTotalLicenseDetail.Rows[0]["AvailableNumberOfLicenses"]);
                        int intTotalLicenses = Convert.ToInt32(tblTotalLicenseDetail.Rows[0]["TotalNumberOfLicenses"]);
                        tblActivationDetail = licActivated.GetExpiryDateByLicenseactivationID(gvActivationID);
                        DateTime dtExpDate = CommonFunctions.GetCurrentCultureDateTime(tblActivationDetail.Rows[0]["EXPIRYDATE"].ToString());
                        // Overall availability for product 5001. An empty value is treated as 0
                        // rather than failing the conversion.
                        dtblAvailableLicensesOverall = licActivated.GetTotalAndAvailableCountByPID(5001.ToString());                
                        if (dtblAvailableLicensesOverall.Rows[0]["AVAILABLENUMBEROFLICENSES"].ToString().Length == 0)
                        {
                            intTotalLicensesBeingAssigned = 0;
                        }
                        else
                        {
                            intTotalLicensesBeingAssigned = Convert.ToInt32(dtblAvailableLicensesOverall.Rows[0]["AVAILABLENUMBEROFLICENSES"].ToString());
                        }
                        // Asks the business layer how many licenses of this kind the picked users
                        // need. It is compared with the overall 5001 availability further down.
                        intRequiredLicenses = licAssign.GetRequiredralneDorLicenses(alstResolvedEntities);
                        // Compares calendar dates only, so an activation expiring today can still
                        // be used. One whose expiry date is yesterday stops here with the expiry
                        // date in the message.
                        if (dtExpDate.Date.CompareTo(DateTime.Now.Date) < 0)
                        {
                            lblMessage.Text = String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_LicenseExpired), dtExpDate.Date.ToString());
                            lblMessage.CssClass = "ms-error";
                            lblMessage.Visible = true;
                            return;
                        }
                        if (intTotalUsers < 1)
                        {
                            lblMessage.Text = string.Empty;
                            lblMessage.Visible = true;
                            lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_SelectUserToAssign);
                            lblMessage.CssClass = "ms-error";
                            return;
                        }

                        
                        // Get indices of all selected items in lstProducts.
                        int[] arSelectedIndices = lstProducts.GetSelectedIndices();

                        
                        // All other studio Selection

                        ArrayList arStudioSelectedIndices = new ArrayList();
                        int intStudioListItem = 0;
                        // Counts the selected products other than 5001. Only those are charged
                        // against this activation's available count.
                        for (int intItemCount = 0; intItemCount < lstProducts.Items.Count; intItemCount++)
                        {
                            if (lstProducts.Items[intItemCount].Selected)
                            {
                                if (lstProducts.Items[intItemCount].Value != 5001.ToString())
                                {
                                    arStudioSelectedIndices.Add(intItemCount);
                                    intStudioListItem += 1;
                                }
                            }
                        }

                        int inyProducID = 0;
                        // SelectedValue is the first selected item. If it does not parse, the id
                        // stays 0, and that value decides whether enterprise rules apply.
                        Int32.TryParse(lstProducts.SelectedValue, out inyProducID);
                        bool IsEnterpriseSelect = CommonFunctions.IsEnterpriseLicensing(inyProducID);

                        if (arSelectedIndices.Length < 1)
                        {
                            lblMessage.Text = string.Empty;
                            lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_SelectProductToAssign);
                            lblMessage.CssClass = "ms-error";
                            lblMessage.Visible = true;
                            return;
                        }
                        // Needed licenses equal users times selected non-5001 products. For
                        // example, 3 users and 2 products need 6, so with 5 available the
                        // assignment is refused and the available count is shown.
                        int intNoOfLicenseRequired = intTotalUsers * arStudioSelectedIndices.Count;
                        if (intNoOfLicenseRequired > intAvailableLicenses)
                        {
                            lblMessage.Text = string.Empty;
                            lblMessage.Visible = true;
                            lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_LicenseExceedThanAvailable) + " " + intAvailableLicenses + string.Empty;
                            lblMessage.CssClass = "ms-error";
                            return;
                        }
                        // The overall 5001 check is skipped for enterprise products. Otherwise the
                        // required count must not exceed the overall available count.
                        if (intRequiredLicenses > intTotalLicensesBeingAssigned && !IsEnterpriseSelect)
                        {

                            lblMessage.Text = string.Empty;
                            lblMessage.Visible = true;
                            lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_CentralLicenseLess) + intTotalLicensesBeingAssigned + string.Empty;
                            lblMessage.CssClass = "ms-error";
                            return;
                        }
                        // Each resolved user is handled on its own. A failure for one user is
                        // caught below and does not stop the loop for the others.
                        for (int i = 0; i < intTotalUsers; i++)
                        {
                            try
                            {                        
                                    pe = (PickerEntity)alstResolvedEntities[i];
                                    strUserName = pe.Key;
                                    // Users below contributor level on this web are collected for
                                    // a message and get no license at all.
                                    if (!commonFunctionsObj.CheckUserForMinimumContributorRole(spWeb, strUserName, spSite))
                                    {
                                        UnAuth = UnAuth + strUserName + "; ";
                                        continue;
                                    }
                                    // Makes sure the user has a row in the user table before its
                                    // numeric id is looked up.
                                    if (!shuttleusers.UserExists(strUserName))
                                    {
                                        shuttleusers.AddUser(strUserName);
                                    }
                                    intUserId = shuttleusers.GetUserIdByUsername(strUserName);
                                    // Handle normal(single) license products.
                                    for (int intPIDCount = 0; intPIDCount < lstProducts.Items.Count; intPIDCount++)
                                    {
                                        if (lstProducts.Items[intPIDCount].Selected)
                                        {
                                            strLicensePID = lstProducts.Items[intPIDCount].Value;
                                            int inyLic = Convert.ToInt16(strLicensePID);
                                            // A user who already holds product 5002 is listed once
                                            // for each selected product and receives nothing.
                                            bool isWorkgroupLic = licAssign.IsProductExistsByUID(intUserId, 5002.ToString());
                                            if (isWorkgroupLic)
                                            {
                                                strReviewerBothLicAssignedCSV = strReviewerBothLicAssignedCSV + strUserName + "; ";
                                                
                                            }
                                            else if (licAssign.IsProductExistsByUID(intUserId, strLicensePID))
                                            {
                                                usralreadyAssingSingleProduct = usralreadyAssingSingleProduct + "     " + strUserName + "      " + lstProducts.Items[intPIDCount].Text + Environment.NewLine;
                                            }
                                            else if (IsEnterpriseSelect && licAssign.GetNumberOfLicensesForUser(intUserId) > 0)
                                            {
                                                strOtherLicAssignedCSV = strOtherLicAssignedCSV + strUserName + "; ";
                                                
                                            }
                                            else if (inyLic == 5002 && licAssign.GetNumberOfLicensesForUser(intUserId) > 1)
                                            {
                                                strEnterpriseAssignedCSV += " ";
                                                strEnterpriseAssignedCSV = strEnterpriseAssignedCSV + strUserName + "; ";
                                               
                                            }
                                            else if ((inyLic == 5006 && licAssign.IsProductExistsByUID(intUserId, 5001.ToString()))
                                                || (inyLic == 5001 && licAssign.IsProductExistsByUID(intUserId, 5006.ToString())))
                                            {
                                                strAlreadyProductAssigned = strAlreadyProductAssigned + strUserName + "; ";
                                                lblMessage.Visible = true;
                                            }
                                            else
                                            {
                                                // Assigns the product under the (possibly
                                                // per-product) activation id. Element 0 of the
                                                // result is the success flag, and element 2 is the
                                                // activation id whose available count is then
                                                // reduced (false means decrease).
                                                alUserIds = licAssign.AssignProductByUserIDAndLicenseActivationID(intUserId, strLicensePID, gvActivationID, Web.CurrentUser.LoginName);
                                                bool assignResult = Convert.ToBoolean(alUserIds[0]);
                                                if (assignResult)
                                                {
                                                    licActivated.UpdateAvailableByLicenseActivationId(alUserIds[2].ToString(), false);
                                                }
                                                else
                                                {
                                                    usralreadyAssingSingleProduct = usralreadyAssingSingleProduct + "     " + strUserName + "      " + lstProducts.Items[intPIDCount].Text + Environment.NewLine;
                                                }
                                            }

                                        }
                                    }                    
                            }
                            catch
                            {                        
                                    // Any exception for this user, whether from role check, user
                                    // lookup or assignment, puts the user's name on the "not a
                                    // valid user" list.
                                    strNonSharepointUserCSV = strNonSharepointUserCSV + strUserName + "; ";                        
                            }
                        }

                        // Builds the feedback message. This first block sets Text and the later
                        // blocks append to it. Each Substring drops the last two characters: the
                        // trailing "; " of the semicolon lists, or Environment.NewLine for the
                        // per-product list.
                        if (usralreadyAssingSingleProduct.Length != 0)
                        {
                            lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_LicenseAlreadyAssing) + usralreadyAssingSingleProduct.Substring(0, usralreadyAssingSingleProduct.Length - 2) + ".<br>";
                            lblMessage.CssClass = "ms-error";
                            lblMessage.Visible = true;
                        }

                        if (UnAuth.Length != 0)
                        {
                            lblMessage.Text += SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_ReadOnlyRole) + UnAuth.Substring(0, UnAuth.Length - 2) + ".<br>";
                            lblMessage.CssClass = "ms-error";
                            lblMessage.Visible = true;
                        }
                        if (strNonSharepointUserCSV.Length != 0)
                        {
                            lblMessage.Text += SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_NotValidUser) + strNonSharepointUserCSV.Substring(0, strNonSharepointUserCSV.Length - 2) + ".<br>";
                            lblMessage.CssClass = "ms-error";
                            lblMessage.Visible = true;
                        }
                        if (strReviewerBothLicAssignedCSV.Length != 0)
                        {
                            lblMessage.Text += SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_StudiolicenseAssigned) + strReviewerBothLicAssignedCSV.Substring(0, strReviewerBothLicAssignedCSV.Length - 2) + ".<br>";
                            lblMessage.CssClass = "ms-error";
                            lblMessage.Visible = true;
                        }
                        if (strEnterpriseAssignedCSV.Length != 0)
                        {
                            lblMessage.Text += SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_OtherlicenseAssigned) + strEnterpriseAssignedCSV.Substring(0, strEnterpriseAssignedCSV.Length - 2) + ".<br>";
                            lblMessage.CssClass = "ms-error";
                            lblMessage.Visible = true;
                        }
                        if (strOtherLicAssignedCSV.Length != 0)
                        {
                            lblMessage.Text += SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_EnterpriseOtherlicenseAssigned) + strOtherLicAssignedCSV.Substring(0, strOtherLicAssignedCSV.Length - 2) + ".<br>";
                            lblMessage.CssClass = "ms-error";
                            lblMessage.Visible = true;
                        }

                        // The picker is cleared only when there was no 5001/5006 conflict.
                        // Otherwise the names stay so the admin can adjust the selection.
                        if (strAlreadyProductAssigned.Length != 0)
                        {
                            lblMessage.Text += SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_CentralReviewerBothtoUsers) + strAlreadyProductAssigned.Substring(0, strAlreadyProductAssigned.Length - 2) + ".<br>";
                            lblMessage.CssClass = "ms-error";
                            lblMessage.Visible = true;
                        }
                        else
                        {
                            pplEditor.Entities.Clear();
                        }               
                        // Rebinds both grids so available counts and checkboxes show the new
                        // assignments.
                        RefreshGrids();                
                    }
                    catch (Exception exception)
                    {
                        Logger.Error("Error occured: ", exception);
                        Server.Transfer(CommonFunctions.GetExceptionURL(exception.Message));
                    }
                    finally
                    {
                        // Drops references to the helpers and disposes the count table. The other
                        // tables are left to the garbage collector.
                        licAssign = null;
                        licActivated = null;
                        shuttleusers = null;
                        alUserIds = null;
                        alstResolvedEntities = null;
                        pe = null;
                        if (tblTotalLicenseDetail != null)
                            tblTotalLicenseDetail.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Event handler of BtnSave button. Handles button click event. Used to update assigned, reclaimed license(s).
        /// </summary>
        /// <param name="sender">Event object</param>
        /// <param name="e">Event data.</param>
        protected void BtnSave_Click(object sender, EventArgs e)
        {
            Control gvLblControl = null;
            DataTable dtblGridSaveState = null;
            DataRow drGridAssignUsers = null;
            string strLicenseActivationId = string.Empty;
            string selectedUserId = string.Empty;
            string strControlType = string.Empty;
            string strCurrentlySelectedRowIds = string.Empty;
            int intCurrentlySelectedRowCount = 0;
            int intTotalEdits = 0;
            try
            {
                //Check the use made pernonent edits in grid or not.            
                // Stop save operation if not having any changes to the grid.
                Logger.Debug("Button Click: ");
                strCurrentlySelectedRowIds = txtDirtyRowsUser.Value;
                // Same count as in paging: any non-comma character means at least one row was
                // edited.
                intTotalEdits = strCurrentlySelectedRowIds.Replace(",", string.Empty).Trim().Length;
                
                // With no edits nothing is saved, and a success-styled "no changes" message is
                // shown instead of an error.
                if (intTotalEdits == 0)
                {
                    lblMessage.Visible = true;
                    lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.IDM_NoChangesToSave);
                    lblMessage.CssClass = "ms-successcolor";
                    return;
                }
                dtblGridSaveState = new DataTable();
                // Create a table to store the data.Clone assigned user details here.
                dtblGridSaveState = mdtblAssigenedUser.Clone();
                Label lblLicenseActivationId = (Label)dgvActivatedLicense.Rows[mintSelectedActivationRowIndex].FindControl("lblLicenseActivationId");
                strLicenseActivationId = lblLicenseActivationId.Text;
                string strCheckBoxType = typeof(CheckBox).FullName;
                foreach (GridViewRow gvr in dgvAssignedUsers.Rows)
                {
                    if (gvr.RowType == DataControlRowType.DataRow)
                    {
                        // Each data row is identified by its hidden lblUId label, which BindData
                        // placed in the first column.
                        selectedUserId = ((Label)gvr.FindControl("lblUId")).Text;
                        // Check in dirty check list of selected rows. Here there will not be any instance of 
                        // starting comma (,) in dirty list and only ending comma (,). 
                        // Where selectedRow will have(,1111,).                        
                        if (strCurrentlySelectedRowIds.Contains("," + selectedUserId + ","))
                        {
                            drGridAssignUsers = dtblGridSaveState.NewRow();
                            intCurrentlySelectedRowCount = gvr.Cells.Count;
                            // Copies cell i into column i, which relies on the grid's columns
                            // having been added in the table's column order by BindData.
                            // Checkboxes store their Checked state and labels their text; cells
                            // whose first control is anything else leave that column unset.
                            for (int i = 0; i < intCurrentlySelectedRowCount; i++)
                            {
                                gvLblControl = gvr.Cells[i].Controls[0];
                                strControlType = gvLblControl.GetType().FullName.ToUpper();
                                switch (strControlType)
                                {
                                    case "SYSTEM.WEB.UI.WEBCONTROLS.CHECKBOX":
                                        drGridAssignUsers[i] = ((CheckBox)gvLblControl).Checked;
                                        break;
                                    case "SYSTEM.WEB.UI.WEBCONTROLS.LABEL":
                                        drGridAssignUsers[i] = ((Label)gvLblControl).Text;
                                        break;
                                }
                            }
                            dtblGridSaveState.Rows.Add(drGridAssignUsers);
                        }
                    }
                }
                // Turns the edited rows into assign and reclaim lists, applies them, clears the
                // dirty list and refreshes both grids.
                AssignLicenses(dtblGridSaveState);
                // A message set during saving, such as a license shortage or a failed assignment,
                // takes precedence over the success text.
                if (lblMessage.Text.Trim().Length == 0)
                {
                    lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_ChangesUpdated);
                    lblMessage.CssClass = "ms-successcolor";
                    lblMessage.Visible = true;
                }
                // Clears the picker because the grids were rebuilt without a filter.
                pplEditor.ResolvedEntities.Clear();
                pplEditor.Entities.Clear();
            }
            catch (Exception exception)
            {
                Logger.Error("Error occured: ", exception);
                Server.Transfer(CommonFunctions.GetExceptionURL(exception.Message));
            }
        }

        /// <summary>
        /// Event handler of dgvActivatedLicense RowCancelingEdit. The RowCancelingEdit event occurs when the Cancel button 
        /// of a row in edit mode in a GridView control is clicked, but before the row exits edit mode.
        /// </summary>
        /// <param name="sender">Event object</param>
        /// <param name="e">Event data.</param>
        protected void DgvActivatedLicense_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            try
            {
                // Leaves edit mode and rebinds. Column 8, hidden in RowEditing, is shown again.
                dgvActivatedLicense.EditIndex = -1;
                BindGridToActivatedLicenses(false);
                GridView gv = (GridView)sender;
                gv.Columns[8].Visible = true;
            }
            catch (Exception exception)
            {
                Logger.Error("Error occured: ", exception);
                Server.Transfer(CommonFunctions.GetExceptionURL(exception.Message));
            }
        }

        /// <summary>
        /// Event handler for DgvActivatedLicense’s RowEditing. Handles the OnRowEditing Event of the Activated Grid View.
        /// </summary>
        /// <param name="sender">Event Object</param>
        /// <param name="e">Event Data</param>
        protected void DgvActivatedLicense_RowEditing(object sender, GridViewEditEventArgs e)
        {
            try
            {
                GridView gv = (GridView)sender;
                // Hides column 8 while a row is being edited. Cancel and Update show it again.
                gv.Columns[8].Visible = false;
                dgvActivatedLicense.EditIndex = e.NewEditIndex;
                BindGridToActivatedLicenses(false);
            }
            catch (Exception exception)
            {
                Logger.Error("Error occured: ", exception);
                Server.Transfer(CommonFunctions.GetExceptionURL(exception.Message));
            }
        }

        /// <summary>
        /// Handles the row updating of dgvActivatedLicense. RowUpdating event occurs when the Update button of a row in edit mode in a GridView control is clicked, but before the GridView control updates the row.
        /// </summary>
        /// <param name="sender">Event object</param>
        /// <param name="e">Event data.</param>
        protected void DgvActivatedLicense_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");
                LicensesActivated licActivated = null;
                TextBox txtDescription = (TextBox)dgvActivatedLicense.Rows[e.RowIndex].Cells[1].FindControl("txtDescription");
                string strDescription = txtDescription.Text;
                strDescription = strDescription.Trim();
                Label lblActivationCode = (Label)dgvActivatedLicense.Rows[e.RowIndex].Cells[1].FindControl("lblActivationCode");
                string strActivationCode = lblActivationCode.Text;
                // Rejects single quotes, double quotes and periods in the description. For
                // example, "Sales pool" is accepted and "v1.2" is rejected. The check reads the
                // untrimmed text, but the trimmed text is what is saved.
                bool isDotCommaInvalid = txtDescription.Text.IndexOf('\'') >= 0 || txtDescription.Text.IndexOf('\"') >= 0 || (!(txtDescription.Text.IndexOf('.') < 0));
                // On invalid input the row stays in edit mode and only the message is shown, but
                // column 8 is still made visible below.
                if ((txtDescription.Text.Trim().Length == 0) || (isDotCommaInvalid))
                {
                    lblMessage.Visible = true;
                    lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_DescriptionNotValid);
                }
                else
                {
                    licActivated = new LicensesActivated();
                    // Updates the description by activation code, so every row sharing that code
                    // gets the same description.
                    licActivated.UpdateDescription(strActivationCode, strDescription);
                    dgvActivatedLicense.EditIndex = -1;
                    BindGridToActivatedLicenses(false);
                }
                GridView gv = (GridView)sender;
                gv.Columns[8].Visible = true;
                Logger.Debug("Exiting...");
            }
            catch (Exception exception)
            {
                Logger.Error("Error occured: ", exception);
                Server.Transfer(CommonFunctions.GetExceptionURL(exception.Message));
            }
        }

        /// <summary>
        /// Event handler for DgvActivatedLicense’s RowDeleting. Handles the OnRowDeleting Event of the Activated Grid View.
        /// </summary>
        /// <param name="sender">Event Object</param>
        /// <param name="e">Event Arguments</param>
        protected void DgvActivatedLicense_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            try
            {
                Logger.Debug("DgvActivatedLicense_RowDeleting started");
                Label lblActivationCode = (Label)dgvActivatedLicense.Rows[e.RowIndex].Cells[1].FindControl("lblActivationCode");
                // Before going for deletion, first check any uses has been assigned to the selected activation
                LicenseAssignment licAssignment = new LicenseAssignment();
                string activationCode = lblActivationCode.Text;
                Logger.Debug("Checking user assigned to this activation");
                // An activation can only be deleted when no user holds a license from it.
                // Otherwise the admin is told to remove the licenses first.
                DataTable dtUserList = licAssignment.GetAssignedUserListByActivationCode(activationCode);
                bool chkResult = false;
                Logger.Debug("assigned user count = " + dtUserList.Rows.Count.ToString());
                if (dtUserList.Rows.Count == 0)
                {
                    Logger.Debug("No user assigned any product to this activation.");
                    LicensesActivated licActivation = new LicensesActivated();
                    chkResult = licActivation.DeleteActivation(activationCode);
                    if (chkResult)
                    {
                        Logger.Debug("Activation successfully deleted.");
                        lblMessage.Visible = true;
                        lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.AuthorizationFields_IDM_SuccessfullyDeleted);
                        lblMessage.CssClass = "ms-successcolor";
                        // write in audit log
                        bool auditResult = AuditLogManager.DeleteExpiredLicenseActivationAuditLog(Web.CurrentUser.LoginName, activationCode);
                        if (!auditResult)
                        {
                            Logger.Error("couldn't Write Audit log for deleting activation " + activationCode);
                        }
                        // Navigates away through CommonFunctions.NavigateToPage with the raw URL,
                        // so the page is loaded again after the deletion.
                        CommonFunctions.NavigateToPage(Request.RawUrl, "ManageLicensesByActivation.aspx", Response, Server);
                    }
                    else
                    {
                        lblMessage.Visible = true;
                        lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.AuthorizationFields_IDM_EntryCannotBeDeleted);
                        lblMessage.CssClass = "ms-error";
                    }
                }
                else
                {
                    Logger.Debug("Some users assigned to this Activation");
                    lblMessage.Visible = true;
                    lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicenseByActivation_IDM_RemoveLicenseFirst);
                    lblMessage.CssClass = "ms-error";
                }
                Logger.Debug("DgvActivatedLicense_RowDeleting Exiting");
            }
            catch (Exception ex)
            {
                Logger.Error("Error: ", ex);
                lblMessage.Visible = true;
                lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicenseByActivation_IDM_ErrorDeletingEntry);
                lblMessage.CssClass = "ms-error";
            }
        }

        /// <summary>
        /// Event handler for DgvAssignedUsers’ sorting event. Handles Row Sorting Events of Assigned User Grid View.
        /// </summary>
        /// <param name="sender">Event Object</param>
        /// <param name="e">Event Arguments</param>
        protected void DgvActivatedLicense_Sorting(object sender, GridViewSortEventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");
                //Check the dgvAssignedUsers.DataSource is not null first,, is NULL,
                //then it is the first Sorting operation, repopulate the grid first        
                if (dgvAssignedUsers.DataSource == null)
                {
                    Label lblActivationID = (Label)dgvActivatedLicense.Rows[mintSelectedActivationRowIndex].FindControl("lblLicenseActivationId");
                    string strActivationID = lblActivationID.Text;
                    Label lblActivationCode = (Label)dgvActivatedLicense.Rows[mintSelectedActivationRowIndex].FindControl("lblActivationCode");
                    string strActivationCode = lblActivationCode.Text;
                    BindData(strActivationCode, pplEditor.Accounts);
                }

                string sortExpression = string.Empty;
                if (this.ViewState["SortExpression"] != null)
                {
                    sortExpression = this.ViewState["SortExpression"].ToString();
                }
                // The direction defaults to "asc", and so does the new request's direction unless
                // the same column is clicked again.
                string sortDirection = "asc";
                if (this.ViewState["SortDirection"] != null)
                {
                    sortDirection = this.ViewState["SortDirection"].ToString();
                }
                string sortDirectionForThisRequest = "asc";
                // Clicking the column already sorted on flips the direction; a different column
                // starts at ascending. For example, Name asc followed by Name gives Name desc, and
                // Name desc followed by a different column gives ascending.
                if (e.SortExpression == sortExpression)
                {
                    // Toggle sorting direction
                    sortDirectionForThisRequest = sortDirection == "asc" ? "desc" : "asc";
                }
                // Saved in ViewState so that paging can reapply the same order.
                this.ViewState["SortExpression"] = e.SortExpression;
                this.ViewState["SortDirection"] = sortDirectionForThisRequest;
                DataTable dtblAssignedUsers = (DataTable)dgvAssignedUsers.DataSource;
                DataView dvGridSource = dtblAssignedUsers.DefaultView;
                dvGridSource.Sort = e.SortExpression + " " + sortDirectionForThisRequest;
                // Re - assign with sorted grid source.
                dgvAssignedUsers.DataSource = dvGridSource;
                dgvAssignedUsers.DataBind();
            }
            catch (Exception exception)
            {
                Logger.Error("Error occured: ", exception);
                lblMessage.Visible = true;
                lblMessage.CssClass = "ms-error";
                lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageTimerJobs_IDM_Error) + exception.Message;
            }
        }

        /// <summary>
        /// This method binds the grid to selected license.
        /// </summary>
        /// <param name="alstAccounts"></param>
        protected void BindSelectedLicenseGrid(ArrayList alstAccounts)
        {
            string sActivationID = string.Empty;
            string sActivationCode = string.Empty;
            string sType = string.Empty;
            GridViewRow gvr;
            LicensesActivated licActivated = null;
            DataTable dtblActivatedLicensesToBind = null;
            DataTable dtblAssignedProducts = null;
            DataTable dtblRalneDorProdctTable = null;
            
            // Highlights the chosen activation row. The later lookups into Rows use the same index
            // without checking it.
            if (mintSelectedActivationRowIndex > -1)
            {
                gvr = (GridViewRow)dgvActivatedLicense.Rows[mintSelectedActivationRowIndex];
                gvr.BackColor = System.Drawing.ColorTranslator.FromHtml("#ffffda");
            }
            // The static table is emptied of rows and columns before CreatGridViewColumn adds this
            // activation's columns, so no schema from an earlier activation remains.
            if (mdtblAssigenedUser == null)
            {
                mdtblAssigenedUser = new DataTable();
            }
            mdtblAssigenedUser.Clear();
            mdtblAssigenedUser.Columns.Clear();
            // Get the productName for Creating the column.
            string strDisplieProductName = string.Empty;
            try
            {
                Logger.Debug("Entering...");
                // Removes the grid's existing columns so BindData adds a fresh set that matches
                // the new schema.
                dgvAssignedUsers.Columns.Clear();
                if (lstProducts == null)
                {
                    lstProducts = new ListBox();
                }
                lstProducts.Items.Clear();
                licActivated = new LicensesActivated();
                Label lblLicenseActivationId = (Label)dgvActivatedLicense.Rows[mintSelectedActivationRowIndex].FindControl("lblLicenseActivationId");
                sActivationID = lblLicenseActivationId.Text;
                Label lblActivationCode = (Label)dgvActivatedLicense.Rows[mintSelectedActivationRowIndex].FindControl("lblActivationCode");
                sActivationCode = lblActivationCode.Text;
                Label lblLicenseType = (Label)dgvActivatedLicense.Rows[mintSelectedActivationRowIndex].FindControl("lblLicenseTypeID");
                sType = lblLicenseType.Text;
                // Used only to decide whether the product list gets a default selection.
                dtblActivatedLicensesToBind = licActivated.GetActivatedLicenseDetailsByActivatedLicenseId(sActivationID);
                // License type "1" (logged as regular) and any other type (logged as enterprise)
                // call the same product lookup with a different flag.
                if (sType.Equals("1"))
                {
                    Logger.Debug("License is regular");
                    dtblAssignedProducts = licActivated.GetProductsListByActivation(sActivationCode, true);
                }
                else
                {
                    Logger.Debug("License is enterprise");
                    dtblAssignedProducts = licActivated.GetProductsListByActivation(sActivationCode, false);
                }
                // Appends product 5001 to the activation's product list by copying its values
                // column by column. Its details table must contain every column name of the
                // product table.
                dtblRalneDorProdctTable = licActivated.GetProductDetails(5001.ToString());
                //Add ralneDor license row to data table.
                if (dtblRalneDorProdctTable.Rows.Count > 0)
                {
                    Logger.Debug("Got ralneDor license details to merge.");
                    DataRow drAddRow = dtblAssignedProducts.NewRow();
                    foreach (DataColumn dt in dtblAssignedProducts.Columns)
                    {
                        drAddRow[dt.ColumnName] = dtblRalneDorProdctTable.Rows[0][dt.ColumnName];
                    }
                   dtblAssignedProducts.Rows.Add(drAddRow);
                }

                // Fixed leading columns: user id, login name and the localized complete name.
                // BindData marks them as hidden, shown and shown respectively.
                CreatGridViewColumn("UId", "lblUId", "UId", "Label", true);
                CreatGridViewColumn("UserName", "lblUserName", "UserName", "Label", true);
                CreatGridViewColumn(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.IDG_UserCompleteName), "lblUserCompleteName",
                                    SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.IDG_UserCompleteName), "Label", false);

               
                
                // Each product adds a flag column (checkbox "chk" + name) and a hidden id column
                // (label "lbl" + name + "Id"). For example, "Reviewer" becomes "Reviewer" and
                // "ReviewerId".
                foreach (DataRow drs in dtblAssignedProducts.Rows)
                {
                   strDisplieProductName = drs["ProductName"].ToString();
                   CreatGridViewColumn(strDisplieProductName, "chk" + strDisplieProductName, strDisplieProductName, "CheckBox", true);
                    strDisplieProductName += "Id";

                   CreatGridViewColumn(strDisplieProductName, "lbl" + strDisplieProductName, strDisplieProductName, "Label", false);
               }
                lstProducts.DataSource = dtblAssignedProducts;
                lstProducts.DataTextField = "TEXTFIELD";
                lstProducts.DataValueField = "PID";
                lstProducts.DataBind();
                Logger.Debug("Product list successfully bound.");

                // Selects the first product only when the activation has detail rows.
                if (dtblActivatedLicensesToBind.Rows.Count != 0)
                {
                    lstProducts.SelectedIndex = 0;
                }                
                // Builds the users grid with the schema created above. An empty account list shows
                // all users.
                BindData(sActivationCode, alstAccounts);                
                Logger.Debug("Exiting...");
            }
            catch (Exception exception)
            {
                Logger.Error("Error occured: ", exception);
                Server.Transfer(CommonFunctions.GetExceptionURL(exception.Message));
            }
        }

        /// <summary>
        /// Add the selected columns to the grid source table.
        /// </summary>
        /// <param name="pstrColumnName"></param>
        /// <param name="pstrCtrlId"></param>
        /// <param name="pstrColumnNameMapping"></param>
        /// <param name="pstrCtrlType"></param>
        /// <param name="pblnShowHeader"></param>
        protected void CreatGridViewColumn(string pstrColumnName, string pstrCtrlId, string pstrColumnNameMapping,
            string pstrCtrlType, bool pblnShowHeader)
        {
            // Every column is string-typed. ExtendedProperties carry the display settings that
            // BindData copies onto CustomBoundField.
            DataColumn dtColumn = new DataColumn(pstrColumnName);
            dtColumn.DataType = typeof(string);

            if (pstrCtrlType.Equals("CheckBox"))
            {
                dtColumn.ExtendedProperties["CheckBox"] = true;
                dtColumn.ExtendedProperties["ControlID"] = pstrCtrlId;
            }
            else if (pstrCtrlType.Equals("Label"))
            {
                bool isColumnHidden = false;
                dtColumn.ExtendedProperties["Editable"] = false;
                dtColumn.ExtendedProperties["ControlID"] = pstrCtrlId;
                // Label columns are hidden except UserName and the complete-name column, so UId
                // and every product "Id" column stay invisible while keeping their values in the
                // row.
                if ( ! (pstrColumnName.Equals("UserName", StringComparison.InvariantCultureIgnoreCase) ||
                        pstrColumnName.Equals(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.IDG_UserCompleteName), StringComparison.InvariantCultureIgnoreCase)))
                {
                    isColumnHidden = true;
                }
                dtColumn.ExtendedProperties["Hidden"] = isColumnHidden;
            }
            // A duplicate column name is ignored, so two products with the same name share one
            // pair of columns.
            if (!mdtblAssigenedUser.Columns.Contains(pstrColumnName))
            {
                mdtblAssigenedUser.Columns.Add(dtColumn);
            }
        }

        /// <summary>
        /// This method Sorts the datatable as per specified column.
        /// </summary>
        /// <param name="table">Table that has to be Sorted</param>
        /// <param name="pstrColumnName">Column Name as per which the Sorting has to be done.</param>
        /// <returns>Sorted Data Table</returns>
        protected DataTable SortTable(DataTable table, string pstrColumnName)
        {
            DataTable dtblSortedtable = null;
            // Works on a copy and sets only its DefaultView.Sort. The returned table's Rows stay
            // in their original order; only views of it are sorted.
            dtblSortedtable = table.Copy();
            dtblSortedtable.DefaultView.Sort = pstrColumnName + " asc";
            return dtblSortedtable;
        }

        /// <summary>
        /// This method re/binds the assigned users to the grid, for input activation id and
        /// assigned users list.
        /// </summary>
        /// <param name="pstrActivationCode">Activation Code.</param>
        /// <param name="alstAccounts">Selected Users Array List</param>
        protected void BindData(string pstrActivationCode, ArrayList alstAccounts)
        {
            LicenseAssignment licAssignment = null;
            DataTable dtblSelectedActUsers = null;
            DataTable dtblSelectedPIDUsers = null;
            try
            {
                Logger.Debug("Entering...");
                licAssignment = new LicenseAssignment();
                // Starts from the users of this activation and merges in every user of product
                // 5001, so those assignments show in the grid whatever activation is chosen.
                dtblSelectedActUsers = licAssignment.GetAssignedUserListByActivationCode(pstrActivationCode);
                dtblSelectedPIDUsers = licAssignment.GetAssignedUserListByPID(5001.ToString());
                //Merge ralneDor assigned user list.
                dtblSelectedActUsers.Merge(dtblSelectedPIDUsers);

                DataView dv = dtblSelectedActUsers.DefaultView;
                // Sorting by UID puts each user's rows next to each other, which
                // FilterdtblAssignedUsers needs because it starts a new output row whenever the
                // UId changes.
                dv.Sort = "UID ASC";
                dtblSelectedActUsers = dv.ToTable();
                dtblSelectedActUsers.AcceptChanges();
                // Turns one row per user and product into one row per user with a flag and an id
                // per product, using the schema in the static table.
                dtblSelectedActUsers = FilterdtblAssignedUsers(dtblSelectedActUsers);
                // Add the data columns to the assigned users grid.
                foreach (DataColumn dt in dtblSelectedActUsers.Columns)
                {
                    CustomBoundField deptField = new CustomBoundField();
                    deptField.DataField = dt.ColumnName;
                    deptField.HeaderText = dt.ColumnName;
                    if (dt.ColumnName.Equals(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.IDG_UserCompleteName), StringComparison.InvariantCultureIgnoreCase))
                    {
                        deptField.SortExpression = dt.ColumnName;
                    }
                    if (dt.ExtendedProperties["Editable"] != null)
                    {
                        deptField.Editable = Convert.ToBoolean(dt.ExtendedProperties["Editable"]);
                    }
                    if (dt.ExtendedProperties["CheckBox"] != null)
                    {
                        deptField.ShowCheckBox = Convert.ToBoolean(dt.ExtendedProperties["CheckBox"]);
                    }
                    if (dt.ExtendedProperties["Hidden"] != null)
                    {
                        deptField.Hidden = Convert.ToBoolean(dt.ExtendedProperties["Hidden"]);
                    }
                    if (dt.ExtendedProperties["ControlID"] != null)
                    {
                        deptField.ControlID = Convert.ToString(dt.ExtendedProperties["ControlID"]);
                    }
                    bool columnExist = false;
                    //check the column is in gridview's column list
                    foreach (CustomBoundField cbf in dgvAssignedUsers.Columns)
                    {
                        if (cbf.ToString().Equals(dt.ColumnName))
                        {
                            columnExist = true;
                            break;
                        }
                    }
                    if ( ! columnExist)
                    {
                        dgvAssignedUsers.Columns.Add(deptField);
                    }
                }
                
                // The reshaped table becomes the stored state that BtnSave_Click and
                // AssignLicenses compare edits against.
                mdtblAssigenedUser = dtblSelectedActUsers;
                if (dtblSelectedActUsers.Rows.Count == 0)
                {
                    lblAssignedUsers.Visible = true;
                }
                DataTable dtblUser = mdtblAssigenedUser.Clone();
                for (int index = 0; index < mdtblAssigenedUser.Rows.Count; index++)
                {
                    // Keeps rows whose UserName exactly matches a picked account (case-sensitive
                    // Equals). A user picked twice is imported twice.
                    foreach (object selectedUsers in alstAccounts)
                    {
                        string strVals = selectedUsers.ToString();
                        if (mdtblAssigenedUser.Rows[index]["UserName"].ToString().Equals(strVals))
                        {
                            dtblUser.ImportRow(mdtblAssigenedUser.Rows[index]);
                        }
                    }
                }
                // With accounts given, only matching users are shown, and an empty result shows
                // the no-records message and disables saving. With no accounts, every user is
                // shown.
                if (alstAccounts.Count > 0)
                {
                    dgvAssignedUsers.DataSource = dtblUser;
                    if ((dtblUser != null) && (dtblUser.Rows.Count <= 0))
                    {
                        // if there are no results to show, then display the following method.
                        SetNoResultsFoundLabel();
                    }
                }
                else
                {
                    dgvAssignedUsers.DataSource = mdtblAssigenedUser;
                }
                dgvAssignedUsers.DataBind();
                Logger.Debug("Exiting...");
            }
            catch (Exception exception)
            {
                Logger.Error("Error occured: ", exception);
                Server.Transfer(CommonFunctions.GetExceptionURL(exception.Message));
            }
        }

        /// <summary>
        /// Filters out the assigned users to fit the assigned user grid.
        /// </summary>
        /// <param name="pdtblAssignedUsers">All assigned users.</param>
        /// <returns>Table format consumable by assigned users grid.</returns>
        protected DataTable FilterdtblAssignedUsers(DataTable pdtblAssignedUsers)
        {
            // -1 is the "no user yet" marker, so the first input row always opens a new output
            // row.
            int intUserId = -1;
            int intPreUserId = -1;
            DataTable dtblAssignedUsers = new DataTable();
            DataRow drNewRow = null;
            try
            {
                //Get the clone of the assigned user table.
                //Collect unique users.
                dtblAssignedUsers = mdtblAssigenedUser.Clone();
                int iTotalColumns = dtblAssignedUsers.Columns.Count;
                foreach (DataRow drRow in pdtblAssignedUsers.Rows)
                {

                    intUserId = Convert.ToInt32(drRow["UId"]);
                    string strProductName = drRow["ProductName"].ToString();

                    string strProductPID = strProductName + "Id";
                    // A change of UId means the previous user's row is complete and is added
                    // before a new row is started.
                    if (intUserId != intPreUserId)
                    {
                        if (intPreUserId > -1)
                        {
                            dtblAssignedUsers.Rows.Add(drNewRow);
                            drNewRow = null;
                        }
                        drNewRow = dtblAssignedUsers.NewRow();
                        for (int index = 0; index < iTotalColumns; index++)
                        {
                            // Every cell starts as "0", so columns for products without a default
                            // below hold "0" instead of "false".
                            drNewRow[index] = "0";
                        }
                        // Add the userCompleteName

                        Logger.Debug("user name taken and user complete name is saved in different column work started");


                    // Fills the complete name by resolving each user through
                    // SPCommonFunctions.EnsureUser against this web. An empty string is used when
                    // no user is returned.
                    if (dtblAssignedUsers.Columns.Contains(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.IDG_UserCompleteName)))
                    {
                        SPUser spuser = SPCommonFunctions.EnsureUser(drRow["UserName"].ToString(), Web.Url);
                        if (spuser != null)
                        {
                            drNewRow[SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.IDG_UserCompleteName)] = spuser.Name;
                        }
                        else drNewRow[SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.IDG_UserCompleteName)] = string.Empty;

                    }
                        //Add false value to all products.
                        if (dtblAssignedUsers.Columns.Contains("TRANSACTIONId"))
                        {
                            drNewRow["TRANSACTIONId"] = 1001.ToString();
                            drNewRow["TRANSACTION"] = "false";
                        }
                        if (dtblAssignedUsers.Columns.Contains("RUNNER for TRANSACTIONId"))
                        {
                            drNewRow["RUNNER for TRANSACTIONId"] = 1002.ToString();
                            drNewRow["RUNNER for TRANSACTION"] = "false";
                        }
                        if (dtblAssignedUsers.Columns.Contains("QUERYId"))
                        {
                            drNewRow["QUERYId"] = 1003.ToString();
                            drNewRow["QUERY"] = "false";
                        }
                        if (dtblAssignedUsers.Columns.Contains("RUNNER for QUERYId"))
                        {
                            drNewRow["RUNNER for QUERYId"] = 1004.ToString();
                            drNewRow["RUNNER for QUERY"] = "false";
                        }
                        if (dtblAssignedUsers.Columns.Contains("CENTRALId"))
                        {
                            drNewRow["CENTRALId"] = 5001.ToString();
                            drNewRow["CENTRAL"] = "false";
                        }
                        //Added formserver to column.
                        if (dtblAssignedUsers.Columns.Contains("Talberen FormsId"))
                        {
                            drNewRow["Talberen FormsId"] = 1005.ToString();
                            drNewRow["Talberen Forms"] = "false";
                        }
                        //Added direct to column.
                        if (dtblAssignedUsers.Columns.Contains("Talberen DirectId"))
                        {
                            drNewRow["Talberen DirectId"] = 1006.ToString();
                            drNewRow["Talberen Direct"] = "false";
                        }
                        //Added Runner to column.
                        if (dtblAssignedUsers.Columns.Contains("Talberen RunnerId"))
                        {
                            drNewRow["Talberen RunnerId"] = 1007.ToString();
                            drNewRow["Talberen Runner"] = "false";
                        }

                        //Added Workgroup Studio to column.
                        if (dtblAssignedUsers.Columns.Contains("Workgroup StudioId"))
                        {
                            drNewRow["Workgroup StudioId"] = 5002.ToString();
                            drNewRow["Workgroup Studio"] = "false";
                        }
                        if (dtblAssignedUsers.Columns.Contains("Enterprise StudioId"))
                        {
                            drNewRow["Enterprise StudioId"] = 5003.ToString();
                            drNewRow["Enterprise Studio"] = "false";
                        }
                        if (dtblAssignedUsers.Columns.Contains("ProfessionalId"))
                        {
                            drNewRow["ProfessionalId"] = 5004.ToString();
                            drNewRow["Professional"] = "false";
                        }
                        if (dtblAssignedUsers.Columns.Contains("StandardId"))
                        {
                            drNewRow["StandardId"] = 5005.ToString();
                            drNewRow["Standard"] = "false";
                        }
                        if (dtblAssignedUsers.Columns.Contains("ReviewerId"))
                        {
                            drNewRow["ReviewerId"] = 5006.ToString();
                            drNewRow["Reviewer"] = "false";
                        }
                        drNewRow["UId"] = intUserId;
                        drNewRow["UserName"] = drRow["UserName"].ToString();
                    }
                    // Marks the product of this input row as held and stores its PID. For example,
                    // rows (7, Reviewer), (7, CENTRAL), (9, Reviewer) give user 7 with both flags
                    // "true" and user 9 with Reviewer "true".
                    drNewRow[strProductPID] = drRow["PId"].ToString();
                    drNewRow[strProductName] = "true";
                    intPreUserId = intUserId;
                }
                //After compliting a required operations put the new row in table.
                if (drNewRow != null)
                {
                    dtblAssignedUsers.Rows.Add(drNewRow);
                    drNewRow = null;
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Error occured: ", exception);
                Server.Transfer(CommonFunctions.GetExceptionURL(exception.Message));

            }
            finally
            {
                drNewRow = null;
            }
            return dtblAssignedUsers;
        }

        /// <summary>
        /// Refreshes contents of grid containing all Activations and grid containing assigned users.
        /// </summary>
        /// <param name="blnRefresh"></param>
        protected void BindGridToActivatedLicenses(bool blnRefresh)
        {
            bool blnShowAll = false;
            // "?View=All" asks GetActivatedLicenseList for all activations; otherwise the second
            // argument is false.
            if (Request.QueryString["View"] != null)
            {
                string strReqParam = Request.QueryString["View"].ToString();
                if (strReqParam.Equals("All", StringComparison.InvariantCultureIgnoreCase))
                {
                    blnShowAll = true;
                }
            }
            LicensesActivated licActivated = null;
            DataTable dtblOriginalActivation = null;
            DataTable dtblActivationToBind = null;
            try
            {
                Logger.Debug("Entering...");
                string strFarmID = SPFarm.Local.Id.ToString();
                licActivated = new LicensesActivated();
                dtblOriginalActivation = licActivated.GetActivatedLicenseList(strFarmID, blnShowAll);
                //Hide commonuse colum if showing only unassigned activations.
                if (!blnShowAll)
                {
                    // Column 10 is hidden when not showing all. When showing all, it is shown only
                    // if column 9 is visible, and RowCommand hides both.
                    dgvActivatedLicense.Columns[10].Visible = false;
                }
                else
                {
                    if (dgvActivatedLicense.Columns[9].Visible)
                    {
                        dgvActivatedLicense.Columns[10].Visible = true;
                    }
                }
                // Clone gives the same schema without rows; only rows that pass the filters below
                // are copied in.
                dtblActivationToBind = dtblOriginalActivation.Clone();
                string strActivationCode = string.Empty;
                bool blnAlreadyAdded = false;
                string strProductID = string.Empty;
                bool isActivationRalnedor = true;
                foreach (DataRow drActAdd in dtblOriginalActivation.Rows)
                {
                    // Rewrites the expiry in the current culture's short date form before binding.
                    drActAdd["EXPIRYDATE"] = CommonFunctions.GetCurrentCultureDateTime(drActAdd["EXPIRYDATE"].ToString()).ToShortDateString();
                    strActivationCode = drActAdd["ACTIVATIONCODE"].ToString();
                    // Keeps the first row for each activation code, so an activation listed once
                    // per product appears once.
                    blnAlreadyAdded = CheckActivationCodeAlreadyAdded(strActivationCode, dtblActivationToBind);
                    strProductID = drActAdd["PID"].ToString();
                    if (strProductID.Length > 0)
                    {
                        // Rows whose PID parses to 5001 are left out of the grid. Rows with any
                        // other PID, or an empty PID, are shown.
                        EnuProductType enuproductType = (EnuProductType)Enum.Parse(typeof(EnuProductType), strProductID, true);
                        if ((int)enuproductType == 5001)
                        {
                            isActivationRalnedor = true;
                        }
                        else
                        {
                            isActivationRalnedor = false;
                        }
                    }
                    else isActivationRalnedor = false;
                    if (!blnAlreadyAdded && (isActivationRalnedor == false))
                    {
                        DataRow drCentralView = dtblActivationToBind.NewRow();

                        //Bind this table.
                        foreach (DataColumn dc in dtblOriginalActivation.Columns)
                        {
                            drCentralView[dc.ColumnName] = drActAdd[dc.ColumnName];
                        }
                        dtblActivationToBind.Rows.Add(drCentralView);
                    }
                }
                if (dtblActivationToBind.Rows.Count == 0)
                {
                    lblActivationLicences.Visible = true;
                }

                foreach (DataRow dr in dtblActivationToBind.Rows)
                {
                    // Replaces the evaluation flag with display text: 1 gives "Yes" and any other
                    // number gives "No".
                    int evaluation = Convert.ToInt32(dr["EVALUATIONTYPE"].ToString());
                    if (evaluation == 1)
                    {
                        dr["EVALUATIONTYPE"] = "Yes";
                    }
                    else
                    {
                        dr["EVALUATIONTYPE"] = "No";
                    }
                }               
                dgvActivatedLicense.DataSource = dtblActivationToBind;
                dgvActivatedLicense.DataBind();

                // Drops the stored assigned-users table. BindSelectedLicenseGrid creates a new one
                // when the users grid is rebuilt.
                mdtblAssigenedUser = null;
                // On refresh, reads the activation id at the stored index of the rebound grid and
                // stores the index of the first row with that id, updating hidSelectedIndex to
                // match.
                if (blnRefresh)
                {
                    Control LblLicenseActivationId = dgvActivatedLicense.Rows[mintSelectedActivationRowIndex].FindControl("lblLicenseActivationId");
                    string strLicenseActivationId = ((Label)LblLicenseActivationId).Text;
                    string rowLicenseActivationId = string.Empty;
                    foreach (GridViewRow gvr in dgvActivatedLicense.Rows)
                    {
                        rowLicenseActivationId = ((Label)gvr.FindControl("lblLicenseActivationId")).Text;
                        bool isEqual = strLicenseActivationId.Equals(rowLicenseActivationId, StringComparison.InvariantCultureIgnoreCase);
                        // Start of code to select the earlier selected row after refresh.
                        if (isEqual)
                        {
                            mintSelectedActivationRowIndex = gvr.RowIndex;
                            hidSelectedIndex.Value = mintSelectedActivationRowIndex.ToString();
                            break;
                        }                        
                    }
                }
                Logger.Debug("Exiting...");
            }
            catch (Exception exception)
            {
                Logger.Error("Error occured: ", exception);
                Server.Transfer(CommonFunctions.GetExceptionURL(exception.Message));
            }
            finally
            {
                licActivated = null;
                // Disposes the source table even after an error. Only the filtered copy remains
                // bound to the grid.
                dtblOriginalActivation.Dispose();                
            }
        }

        /// <summary>
        /// Carries assignment and reclaiming duty.
        /// </summary>
        /// <param name="pdtblGridSaveState">Data having users to assign and reclaim licenses.</param>
        protected void AssignLicenses(DataTable pdtblGridSaveState)
        {
            int intUID = 0;
            int intPreUID = 0;
            string strPIDID = string.Empty;            
            bool blnSelected = false;
            bool blnExisting = false;
            DataTable dtReclaimLicense = null;
            DataTable dtAssignLicense = null;
            DataRow drtblGridSaveState = null;
            try
            {
                Logger.Debug("Entering...");

                // These two columns only supply names and types; the assign and reclaim tables
                // each get their own UId (int) and PId (string) columns.
                DataColumn assignUserIDCol = new DataColumn("UId");
                assignUserIDCol.DataType = typeof(int);

                DataColumn assignProductIDCol = new DataColumn("PId");
                assignProductIDCol.DataType = typeof(string);

                dtAssignLicense = new DataTable();
                dtReclaimLicense = new DataTable();
                dtReclaimLicense.Columns.Add(assignUserIDCol.ColumnName, typeof(int));
                dtReclaimLicense.Columns.Add(assignProductIDCol.ColumnName, typeof(string));
                dtAssignLicense.Columns.Add(assignUserIDCol.ColumnName, typeof(int));
                dtAssignLicense.Columns.Add(assignProductIDCol.ColumnName, typeof(string));
                //Build an array of the product IDs to traverse through.
                string[] arrProducts ;
                // Product names whose flag and "Id" columns may appear in the saved rows. Names
                // without a matching "Id" column in the table are skipped.
                arrProducts = new string[] { "TRANSACTION", "RUNNER for TRANSACTION", "QUERY", "RUNNER for QUERY", "Talberen Forms", "Talberen Direct", "Talberen Runner", "Workgroup Studio", "Enterprise Studio", "Professional", "Standard", "Reviewer", "CENTRAL" };
                foreach (DataRow drrtblGridSaveState in pdtblGridSaveState.Rows)
                {
                    intUID = Convert.ToInt32(drrtblGridSaveState["UId"]);
                    // Finds the same user in the stored table, which holds the state as loaded
                    // before the user's edits.
                    foreach (DataRow dr in mdtblAssigenedUser.Rows)
                    {
                        intPreUID = Convert.ToInt32(dr["UId"]);
                        if (intUID == intPreUID)
                        {
                            foreach (string productName in arrProducts)
                            {
                                if (pdtblGridSaveState.Columns.Contains(productName + "Id"))
                                {
                                    // The PID comes from the stored row's "Id" column, which
                                    // FilterdtblAssignedUsers filled even for products the user
                                    // lacks.
                                    strPIDID = dr[productName + "Id"].ToString();
                                    blnSelected = Convert.ToBoolean(drrtblGridSaveState[productName]);
                                    blnExisting = Convert.ToBoolean(dr[productName]);
                                    // Only changed products produce work. Newly checked adds
                                    // (user, PID) to the assign table; unchecked adds it to the
                                    // reclaim table. For example, Reviewer going from false to
                                    // true adds one assign row for that user.
                                    if (blnSelected != blnExisting)
                                    {
                                        if (blnSelected && !blnExisting)
                                        {
                                            drtblGridSaveState = dtAssignLicense.NewRow();
                                            drtblGridSaveState[assignUserIDCol.ColumnName] = intUID;
                                            drtblGridSaveState[assignProductIDCol.ColumnName] = strPIDID;
                                            dtAssignLicense.Rows.Add(drtblGridSaveState);
                                        }
                                        else
                                        {
                                            drtblGridSaveState = dtReclaimLicense.NewRow();
                                            drtblGridSaveState[assignUserIDCol.ColumnName] = intUID;
                                            drtblGridSaveState[assignProductIDCol.ColumnName] = strPIDID;
                                            dtReclaimLicense.Rows.Add(drtblGridSaveState);
                                        }
                                        drtblGridSaveState = null;
                                    }
                                }
                            }
                        }
                    }
                }
                // Applies reclaims and assignments, then clears the dirty list and rebuilds both
                // grids whatever the outcome.
                ReclaimAndAssignLicense(dtAssignLicense, dtReclaimLicense);
                txtDirtyRowsUser.Value = string.Empty;
                RefreshGrids();
                Logger.Debug("Exiting...");
            }
            catch (Exception exception)
            {
                Logger.Error("Error occured: ", exception);
                Server.Transfer(CommonFunctions.GetExceptionURL(exception.Message));
            }
        }

        /// <summary>
        /// Checks number concurrent of studio assignment allowed for a given userid.
        /// This method checks for studio combination assignment allowed or not.
        /// one user cannot have  multiple different class of licenses like Studio Workgroup, reviewr and other.
        /// </summary>
        /// <param name="intUserId"></param>
        /// <param name="strProductId"></param>
        /// <returns></returns>
        protected bool WithStudioAssignmentAllowed(int intUserId, string strProductId)
        {
            // Allowed unless a rule below says otherwise. Product 5001 is always allowed.
            bool blnAllowed = true;
            LicenseAssignment licAssignment = new LicenseAssignment();
            int intProductId = Convert.ToInt32(strProductId);
            // here if user has ralnedor licenses then return true;
            if (intProductId == 5001)
            {
                return blnAllowed;
            }
            //if user has a workgroup license
            if (intProductId == 5002)
            {
                // Product 5002 is refused when the user already holds more than one license.
                int intNoOfLic = licAssignment.GetNumberOfLicensesForUser(intUserId);
                // it could not have more than 1
                if (intNoOfLic > 1)
                {
                    blnAllowed = false;
                    return blnAllowed;
                }
            }
            else
            {
                // Any product other than 5001 and 5002 is refused for a user who already holds
                // 5002.
                bool blnExists = licAssignment.IsProductExistsByUID(intUserId, 5002.ToString());
                if (blnExists)
                {
                    blnAllowed = false;
                    return blnAllowed;
                }
            }
            return blnAllowed;            
        }       
        #endregion
        
        #region Refresh Grids

        protected void RefreshGrids()
        {
            // Rebinds the activations and restores the selection, then rebuilds the users grid
            // with no account filter.
            BindGridToActivatedLicenses(true);
            BindSelectedLicenseGrid(new ArrayList());
            //Reset the sorting states
            this.ViewState["SortExpression"] = null;
            this.ViewState["SortDirection"] = null;
        }

        #endregion

        #region Reclaim and Assignment

        /// <summary>
        /// Carries two operationally independent task. One is assignment and other is reclaim.
        /// But one should consume other partially.
        /// </summary>
        /// <param name="pdtblAssign">Table object of users to whom the selected 
        /// product have to be assigned.</param>
        /// <param name="pdtblReclaim">Table object for assigned user from whom the
        /// selected product have to be reclaimed.</param>
        protected void ReclaimAndAssignLicense(DataTable pdtblAssign, DataTable pdtblReclaim)
        {
            int totalAvailableLicense = 0;
            int totalAssigningLicense = 0;
            int totalReclaimingLicense = 0;
            int userID = 0;
            int intRequiredRalnedorLic = 0;
            int intAvailableRalnedorLic = 0;
            bool bRalnedorlicenseAssigned = false;
            LicensesActivated licActivated = null;
            LicenseAssignment licAssign = null;
            Products prdt = null;
            string gvLicenseActivationLicType = string.Empty;
            string strPid = string.Empty;
            DataTable dtblPIDAssign = new DataTable();
            DataTable dtblLicenseDetail = new DataTable();
            string strFarmId = SPFarm.Local.Id.ToString();
            string strActivationID = string.Empty;
            try
            {
                Logger.Debug("Entering...");
                licAssign = new LicenseAssignment();
                licActivated = new LicensesActivated();
                prdt = new Products();

                Label lblActivationID = (Label)dgvActivatedLicense.Rows[mintSelectedActivationRowIndex].FindControl("lblLicenseActivationId");
                strActivationID = lblActivationID.Text;
                Label lblLicenseType = (Label)dgvActivatedLicense.Rows[mintSelectedActivationRowIndex].FindControl("lblLicenseTypeID");
                gvLicenseActivationLicType = lblLicenseType.Text;
                Label lblActivationCode = (Label)dgvActivatedLicense.Rows[mintSelectedActivationRowIndex].FindControl("lblActivationCode");
                string strActivationCode = lblActivationCode.Text;

                // For license type "1", each distinct product being assigned is checked against
                // the available count of its own activation id (5001 keeps the row's id).
                if (gvLicenseActivationLicType.Equals("1"))
                {
                    Logger.Debug("Regular type license.");
                    dtblPIDAssign = GetDistinctPIDs(pdtblAssign);
                    GetDistinctPIDs(pdtblReclaim);
                    foreach (DataRow dr in dtblPIDAssign.Rows)
                    {
                        strPid = dr["PId"].ToString();
                        int intPID = 0;
                        Int32.TryParse(strPid, out intPID);
                        if (intPID != 5001)
                        {
                            strActivationID = licActivated.GetActivationIDByActivationCode(strActivationCode,
                                strPid, strFarmId).ToString();
                        }
                        dtblLicenseDetail = licActivated.GetTotalAndAvailableCountByLicenseActivationId(strActivationID);
                        totalAvailableLicense = Convert.ToInt32(dtblLicenseDetail.Rows[0]["AvailableNumberOfLicenses"].ToString());
                        totalReclaimingLicense = GetNumberOfUsers(pdtblReclaim, strPid);
                        totalAssigningLicense = GetNumberOfUsers(pdtblAssign, strPid);
                        // A product fails when net new licenses exceed availability. For example,
                        // assigning 4 and reclaiming 1 needs 3, so with 2 available the whole save
                        // stops before any change is made.
                        if (totalAssigningLicense - totalReclaimingLicense > totalAvailableLicense)
                        {
                            lblMessage.Visible = true;
                            lblMessage.Text = string.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_NoLicenseAvailableForProduct), prdt.GetProductNameById(Convert.ToInt32(strPid)));
                            lblMessage.CssClass = "ms-error";
                            return;
                        }
                    }
                }
                else
                {
                    Logger.Debug("Enterprise type license.");
                    dtblLicenseDetail = licActivated.GetTotalAndAvailableCountByLicenseActivationId(strActivationID);
                    totalAvailableLicense = Convert.ToInt32(dtblLicenseDetail.Rows[0]["AvailableNumberOfLicenses"].ToString());
                    // For other license types all rows count against the one activation, whatever
                    // their products.
                    totalReclaimingLicense = pdtblReclaim.Rows.Count;
                    totalAssigningLicense = pdtblAssign.Rows.Count;
                    if (totalAssigningLicense - totalReclaimingLicense > totalAvailableLicense)
                    {
                        lblMessage.Visible = true;
                        lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_NoLicenseAvailableForAssignment);
                        lblMessage.CssClass = "ms-error";
                        return;
                    }
                }

                // Check for Enterprise Only Restriction
                if (pdtblAssign.Rows.Count > 0)
                {

                    // Get product id for enterprise check
                    int inyProduct = 0;
                    // Decides enterprise handling from the first row to assign. If its PID parses
                    // to 0, the first row to reclaim is used instead. With nothing to assign, the
                    // flag stays false.
                    Int32.TryParse(pdtblAssign.Rows[0]["PId"].ToString(), out inyProduct);
                    if (inyProduct == 0 && pdtblReclaim.Rows.Count > 0)
                        Int32.TryParse(pdtblReclaim.Rows[0]["PId"].ToString(), out inyProduct);

                    bRalnedorlicenseAssigned = CommonFunctions.IsEnterpriseLicensing(inyProduct);
                }

                if (!bRalnedorlicenseAssigned)
                {
                    //Add licence check for ralnedor
                    DataTable dtblRalnedorLicense = licActivated.GetTotalAndAvailableCountByPID(5001.ToString());
                    // When not enterprise, the save stops if the business layer's required 5001
                    // count exceeds the available one. An unparsable available value counts as 0.
                    Int32.TryParse(dtblRalnedorLicense.Rows[0]["AVAILABLENUMBEROFLICENSES"].ToString(), out intAvailableRalnedorLic);
                    intRequiredRalnedorLic = licAssign.GetRequiredralneDorLicenses(pdtblAssign, pdtblReclaim);
                    if (intRequiredRalnedorLic > intAvailableRalnedorLic)
                    {
                        lblMessage.Visible = true;
                        lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_LessRalneDorLicense);
                        lblMessage.CssClass = "ms-error";
                        return;
                    }


                }
                //start of code to reclaim licenses.
                foreach (DataRow dr in pdtblReclaim.Rows)
                {
                    strPid = dr["PId"].ToString();
                    userID = Convert.ToInt32(dr["UId"]);
                    int intPID = 0;
                    Int32.TryParse(strPid, out intPID);
                    if (gvLicenseActivationLicType.Equals("1") && intPID != 5001)
                    {
                        strActivationID = licActivated.GetActivationIDByActivationCode(strActivationCode,
                                strPid, strFarmId).ToString();
                    }
                    ArrayList arl = licAssign.DeleteProductByUserIdAndLicenseActivationId(userID, strPid, strActivationID,
                        Web.CurrentUser.LoginName);
                    // Element 0 of the result is the success flag and element 2 the activation id
                    // whose count is raised (true means increase). On failure, element 1 is shown
                    // as the message.
                    bool deleResult = Convert.ToBoolean(arl[0]);
                    if (deleResult)
                    {
                        licActivated.UpdateAvailableByLicenseActivationId(arl[2].ToString(), true);
                    }
                    else
                    {
                        lblMessage.Text = arl[1].ToString();
                        lblMessage.CssClass = "ms-error";
                        lblMessage.Visible = true;
                    }
                }
                //End of code to reclaim licenses.

                //Start of code to assign licenses.
                //First check whether current date is equal or less than the value of EXPIRY field and display corresponding message.    
                DataTable dtblLicActivation = licActivated.GetExpiryDateByLicenseactivationID(strActivationID);
                // Perpetual License Selected
                DateTime dtExpdate = DateTime.Parse("2099-12-01");

                // An activation with no expiry row keeps the far-future default and never counts
                // as expired.
                if (dtblLicActivation.Rows.Count > 0)
                {
                    dtExpdate = CommonFunctions.GetCurrentCultureDateTime(dtblLicActivation.Rows[0]["EXPIRYDATE"].ToString());
                }
                if (pdtblAssign.Rows.Count > 0)
                {
                    if (dtExpdate.Date.CompareTo(DateTime.Now.Date) < 0)
                    {
                        lblMessage.Text = String.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_LicenseExpired), dtExpdate.Date.ToString());
                        lblMessage.CssClass = "ms-error";
                        lblMessage.Visible = true;
                        return;
                    }
                }
            
                // Each assignment is checked on its own. Refusals set lblMessage.Text rather than
                // append to it, so only the last refusal is shown.
                foreach (DataRow dr in pdtblAssign.Rows)
                {
                    strPid = dr["PId"].ToString();
                    userID = Convert.ToInt32(dr["UId"]);
                    int inyProduct = 0;
                    Int32.TryParse(strPid, out inyProduct);

                    bRalnedorlicenseAssigned = CommonFunctions.IsEnterpriseLicensing(inyProduct);
                    if (gvLicenseActivationLicType.Equals("1") && inyProduct != 5001)
                    {
                        strActivationID = licActivated.GetActivationIDByActivationCode(strActivationCode,
                                strPid, strFarmId).ToString();
                    }
                    // A product the user already has is refused with the "same product twice"
                    // message.
                    if (licAssign.IsProductExistsByUID(userID, strPid).Equals(false))
                    {
                        bool assignStudio = WithStudioAssignmentAllowed(userID, strPid);
                        if (assignStudio)
                        {
                            // An enterprise product is refused for a user who already holds any
                            // license, and the loop moves on to the next row.
                            if (bRalnedorlicenseAssigned && licAssign.GetNumberOfLicensesForUser(userID) > 0)
                            {

                                lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_EnterpriseOtherlicenseAssignedActivation);
                                lblMessage.CssClass = "ms-error";
                                lblMessage.Visible = true;
                                continue;
                            }
                            ArrayList arl = licAssign.AssignProductByUserIDAndLicenseActivationID(userID, strPid, strActivationID,
                                Web.CurrentUser.LoginName);
                            bool assignResult = Convert.ToBoolean(arl[0]);
                            if (assignResult)
                            {
                                // A successful assignment lowers the available count of the
                                // activation id returned in element 2.
                                licActivated.UpdateAvailableByLicenseActivationId(arl[2].ToString(), false);
                            }
                            else
                            {
                                lblMessage.Text = arl[1].ToString();
                                lblMessage.CssClass = "ms-error";
                                lblMessage.Visible = true;
                            }
                        }
                        else
                        {
                            lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_NoAssignStudioWithOther);
                            lblMessage.CssClass = "ms-error";
                            lblMessage.Visible = true;

                        }
                    }
                    else
                    {
                        lblMessage.Visible = true;
                        lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_SameProductTwice);
                        lblMessage.CssClass = "ms-error";
                    }
                }
                //End of code to assign licenses.
                Logger.Debug("Entering...");
            }

                        
            catch (Exception exception)
            {
                // Failures are shown as a save error on the page instead of transferring away, so
                // the caller's refresh still runs.
                Logger.Error("Error occured: ", exception);
                lblMessage.Visible = true;
                lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_ErrorWhileSaving);
                lblMessage.CssClass = "ms-error";

            }
            finally
            {
                licActivated = null;
                licAssign = null;
            }
        }
        #region Utility Methods Shared with ReclaimAndAssignLicense
        /// <summary>
        /// This method returns a table having distinct PID values from input table.
        /// </summary>
        /// <param name="dtblPIDs">Table to act upon.</param>
        /// <returns>Distinct PID table.</returns>
        private static DataTable GetDistinctPIDs(DataTable dtblPIDs)
        {
            Logger.Debug("Entering...");
            DataTable dtblDistinct = dtblPIDs.Clone();
            // ToTable(true, "PID") returns a table with only the PID column and one row per
            // distinct value. Column lookup ignores case, so the "PId" column matches.
            dtblDistinct = new DataView(dtblPIDs).ToTable(true, "PID");
            Logger.Debug("Exiting...");
            return dtblDistinct;
        }

        /// <summary>
        /// This method returns count of reclaimable Or assignable users for a given products.
        /// </summary>
        /// <param name="dtblAssignOrReclaim">Selected users.</param>
        /// <param name="strPID">Product id to check for.</param>
        /// <returns>Count for number of licenses for the input product.</returns>
        private static int GetNumberOfUsers(DataTable dtblAssignOrReclaim, string strPID)
        {
            DataRow[] drUsers;
            // Counts rows with the given PID, one per user and product. For example, "PID =
            // '5006'" over three rows with 5006 returns 3.
            string strFilterExpression = "PID = '" + strPID + "'";
            drUsers = dtblAssignOrReclaim.Select(strFilterExpression);
            return drUsers.Length;
        }
        #endregion
        /// <summary>
        /// Checks whether the table contains the given activation code.
        /// </summary>
        /// <param name="pstrActivationCode">Access code to be checked for.</param>
        /// <param name="dtblActivatedLicensesToBind">Table having access code details.</param>
        /// <returns>Flag value indicating whether the given activation is already added or not.</returns>
        private static bool CheckActivationCodeAlreadyAdded(string pstrActivationCode, DataTable dtblActivatedLicensesToBind)
        {
            DataRow[] drExistingActivations;
            // Builds a Select filter on the code, for example "ACTIVATIONCODE = 'ABC'", and
            // returns true when any row matches.
            string strFilterExpression = "ACTIVATIONCODE = '" + pstrActivationCode + "'";
            drExistingActivations = dtblActivatedLicensesToBind.Select(strFilterExpression);
            if (drExistingActivations.Length > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks whether the table contains the given activation code.
        /// </summary>
        /// <param name="pstrActivationCode">Access code to be checked for.</param>
        /// <param name="dtblActivatedLicensesToBind">Table having access code details.</param>
        /// <returns>Flag value indicating whether the given activation is already added or not.</returns>
        private static bool CheckActivationIsralneDor(string pstrActivationCode, DataTable dtblActivatedLicensesToBind)
        {
            DataRow[] drExistingActivations;
            // Returns true when any row has the given activation code; it runs the same filter as
            // CheckActivationCodeAlreadyAdded.
            string strFilterExpression = "ACTIVATIONCODE = '" + pstrActivationCode + "'";
            drExistingActivations = dtblActivatedLicensesToBind.Select(strFilterExpression);
            if (drExistingActivations.Length > 0)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Other Utility Methods
        /// <summary>
        /// Sets no results found label.
        /// </summary>
        private void SetNoResultsFoundLabel()
        {
            // Shows the localized no-records error and disables the bottom save button. OnLoad
            // enables the button again on the next request.
            lblMessage.Text = string.Empty;
            lblMessage.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.IDM_NoRecordsFound);
            lblMessage.CssClass = "ms-error";
            lblMessage.Visible = true;
            btnSaveBottom.Enabled = false;
        }
        #endregion
    }
}
