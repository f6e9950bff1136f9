/*
 * Runs an administration page that lists the farm's activated licenses per product and lets an
 * admin assign users to a product's activations, either by adding people from a picker or by
 * ticking checkboxes in a users grid. Picking a row in the license grid stores its product ID in
 * hidPID and the product's activation IDs, joined by ';', in hidLicenseActivationID. It then
 * builds the users grid with one checkbox column per activation, in the same order, so grid and
 * table column k+3 match ID k. The users table, its snapshot and the chosen row index are static
 * fields, so one copy is held for the whole application domain. Later postbacks (search, sort,
 * paging, add, save) rely on that shared state and on the hidden fields to rebuild the grid. Save
 * first validates per-activation counts and expiry dates, then reclaims the old assignments of the
 * changed users and assigns the newly checked ones.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web.UI;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;

using Talberen.ralneDor.ApplicationPages.Common;

using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.Logging;

using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;


namespace Talberen.ralneDor.ApplicationPages
{
  public partial class ManageLicensesByProduct : CentralLayoutsPageBase
  {
    #region Variables
    /// <summary>
    /// Activated licenses, one row per product; each data row carries an lblPID label that the
    /// handlers read, and its fifth cell asks for confirmation when clicked.
    /// </summary>
    protected GridView dgvActivatedLicense;
    /// <summary>
    /// Users of the selected product; its columns are added in code on each build: hidden UID, user
    /// name, complete name, then one checkbox column per activation.
    /// </summary>
    protected GridView dgvAssignedUsers;
    protected DataTable dtblAssignedUsersSchema;
    /// <summary>
    /// People picker; its Accounts filter the users grid, and its ResolvedEntities are the users
    /// that Add assigns.
    /// </summary>
    protected PeopleEditor pplEditor;
    /// <summary>
    /// Activations of the selected product; the selected value is the activation Add assigns from,
    /// and the first item is preselected after each bind.
    /// </summary>
    protected ListBox lstActivation;
    /// <summary>
    /// Product ID of the selected license row, written by BindSelectedLicenseGrid and read by later
    /// postbacks, so it must be set before BindDataToAssignedUsers, Add or Save run.
    /// </summary>
    protected System.Web.UI.HtmlControls.HtmlInputHidden hidPID;
    protected Label lblMessage;
    /// <summary>
    /// Read as ';'-separated UIDs of rows whose checkboxes were clicked; each checkbox passes its
    /// row's UID to the client function ChangesDone. Non-empty means there are pending changes:
    /// Save acts on them and users-grid paging is held back.
    /// </summary>
    protected System.Web.UI.HtmlControls.HtmlInputHidden hidUID;
    /// <summary>
    /// Static backing table of the users grid, so every request in the application domain shares
    /// one instance; BindSelectedLicenseGrid recreates it and BindDataToAssignedUsers refills its
    /// rows.
    /// </summary>
    protected static DataTable dt = null;
    /// <summary>
    /// Static copy of dt, taken by IsMoreThanAvailable at save time as the before-state of the
    /// assignments.
    /// </summary>
    protected static DataTable dtblOriginalAssignment = null;
    protected Button btnSave;
    protected Label lblNoUsers;
    /// <summary>
    /// Activation IDs joined by ';' in the order GetActivationByProduct returns them; entry k is
    /// the activation behind table and grid column k+3.
    /// </summary>
    protected System.Web.UI.HtmlControls.HtmlInputHidden hidLicenseActivationID;
    /// <summary>
    /// Row index of the chosen license row on the current page, kept across postbacks so the row
    /// can be highlighted again after each rebind.
    /// </summary>
    protected System.Web.UI.HtmlControls.HtmlInputHidden hidSelectedRowIndex;
    /// <summary>
    /// Static index of the chosen license row, -1 until a row is picked; search and sort use it to
    /// find the product ID again.
    /// </summary>
    private static int mintSelectedActivationRowIndex = -1;

    /// <summary>
    /// Shown only when neither license query returns rows.
    /// </summary>
    protected Label lblNoLicenses;
    #endregion

    #region Page Events

    /// <summary>
    /// Opens its own SPSite and SPWeb from the context URL; the using blocks dispose both on exit.
    /// An unauthorised user, or any exception, is sent to the error page through Server.Transfer.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
      using (SPSite site = new SPSite(SPContext.Current.Web.Url))
      {
        using (SPWeb web = site.OpenWeb())
        {
          try
          {
            Roles objRoles = new Roles();
            // The role check runs on every request, postbacks included, so each button handler is
            // behind it.
            bool bIsAdmin = objRoles.CheckralneDorLicenseAdmin(web);
            if (!bIsAdmin)
            {
              string strSecurityMessage = SPResources.GetLocalizedString(
                  Resources.Talberen_Common.ResourceManager.BaseName
                  , () => Resources.Talberen_Common.Messages_IDM_Unauthorised);
              string url = CommonFunctions.GetExceptionURL(strSecurityMessage);
              Server.Transfer(url);
            }

            string strFarootGuid = web.ID.ToString().ToUpper();
            // First request only: wire up the picker's client handlers, hide the labels and the
            // save button, and bind the license grid. The users grid stays empty until a license
            // row is chosen.
            if (!IsPostBack)
            {
              Logger.Debug("Page load started.");

              pplEditor.SetFocus();
              // A javascript handler that returns false in onKeyPress cancels the keystroke, so
              // typing depends on the client-side CheckProductSelected result.
              pplEditor.Attributes.Add("onKeyPress", "javascript:return CheckProductSelected();");
              pplEditor.Attributes.Add("onBeforePaste", "javascript:DisablePaste();");
              lblMessage.Visible = false;
              lblNoUsers.Visible = false;
              lblNoLicenses.Visible = false;
              btnSave.Visible = false;

              BindGridToActivatedLicenses();
              Logger.Debug("Page load ended.");
            }
            // Runs on every request before the event handlers, which may then show the message
            // again or disable save (SetNoResultsFoundLabel).
            btnSave.Enabled = true;
            lblMessage.Visible = false;
          }
          catch (Exception objException)
          {
            Logger.Error("Error in Page Load.", objException);
            string error = objException.Message.ToString();
            string url = CommonFunctions.GetExceptionURL(error);
            Server.Transfer(url);
          }
        }
      }
    }

    /// <summary>
    /// Adds the confirmation script to cell index 4 of each data row and gives the header row the
    /// ms-vh2 class.
    /// </summary>
    protected void DgvActivatedLicense_RowDataBound(object sender, GridViewRowEventArgs e)
    {
      try
      {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
          // The ConfirmMove result is returned from onclick, so a false answer cancels the click
          // in the browser.
          e.Row.Cells[4].Attributes.Add("onclick", "javascript:return ConfirmMove()");
        }
        else if (e.Row.RowType == DataControlRowType.Header)
        {
          e.Row.CssClass = "ms-vh2";
        }
      }
      catch (Exception objException)
      {
        Logger.Error("Error in Page Load.", objException);
        string error = objException.Message.ToString();
        string url = CommonFunctions.GetExceptionURL(error);
        Server.Transfer(url);
      }
    }

    /// <summary>
    /// Left-aligns header cells and, for data rows, gives every checkbox an onclick that passes the
    /// row's UID to ChangesDone.
    /// </summary>
    protected void DgvAssignedUsers_RowDataBound(object sender, GridViewRowEventArgs e)
    {
      try
      {
        string text = string.Empty;
        if (e.Row.RowType == DataControlRowType.Header)
        {
          foreach (TableCell cell in e.Row.Cells)
          {
            cell.HorizontalAlign = HorizontalAlign.Left;
          }
        }
        else if (e.Row.RowType == DataControlRowType.DataRow)
        {
          // Cells are visited left to right, and the UID column is added first in
          // BindSelectedLicenseGrid, so text already holds this row's UID when the checkbox cells
          // are reached.
          foreach (Control control in e.Row.Controls)
          {
            foreach (Control innerControl in control.Controls)
            {
              if (innerControl.ID.Equals("UID", StringComparison.InvariantCultureIgnoreCase))
              {
                text = ((Label)innerControl).Text;
              }
              else if (innerControl.ID.Contains("chk"))
              {
                CheckBox chkbox = (CheckBox)innerControl;
                chkbox.Attributes.Add("onclick", "javascript:ChangesDone('" + text + "')");
              }
            }
          }
        }
      }
      catch (Exception objException)
      {
        Logger.Error("Error in Page Load.", objException);
        string error = objException.Message.ToString();
        string url = CommonFunctions.GetExceptionURL(error);
        Server.Transfer(url);
      }
    }

    /// <summary>
    /// Handles a click on a license row. Paging commands are skipped because PageIndexChanging
    /// handles them; CommandArgument is the row's index on the current page.
    /// </summary>
    protected void DgvActivatedLicense_RowCommand(object sender, GridViewCommandEventArgs e)
    {
      try
      {

        if (e.CommandName != "Page")
        {
          GridView gdview = (GridView)sender;
          GridViewRow row = ((GridView)e.CommandSource).Rows[Convert.ToInt32(e.CommandArgument)];

          // Set before BindGridToActivatedLicenses, which reads this field to highlight the chosen
          // row.
          hidSelectedRowIndex.Value = string.Empty;
          hidSelectedRowIndex.Value = row.RowIndex.ToString();

          // Kept in the static field as well, because BtnSearch_Click and sorting find the product
          // again by this index.
          mintSelectedActivationRowIndex = row.RowIndex;

          // Read before the rebind so it comes from the row the user clicked.
          string strPID = ((Label)row.FindControl("lblPID")).Text;
          this.BindGridToActivatedLicenses();
          // FillLicenseActivationID appends to the existing value, so the field is emptied first
          // to hold only this product's IDs.
          hidLicenseActivationID.Value = String.Empty;
          FillLicenseActivationID(strPID);
          // An empty list means no account filter, so every user assigned to the product is shown.
          BindSelectedLicenseGrid(strPID, new ArrayList());
          btnSave.Visible = true;

          // A new product has no pending checkbox changes, so the change list is reset along with
          // the picker.
          hidUID.Value = String.Empty;
          lblMessage.Visible = false;
          if (lstActivation.Items.Count > 0)
          {
            lstActivation.SelectedIndex = 0;
          }
          pplEditor.ResolvedEntities.Clear();
          pplEditor.Entities.Clear();
          // Clearing the sort state makes the next sort on this product start ascending.
          this.ViewState["SortExpression"] = null;
          this.ViewState["SortDirection"] = null;
        }

      }
      catch (Exception objException)
      {
        Logger.Error("Error occured: ", objException);
        string error = objException.Message.ToString();
        string url = CommonFunctions.GetExceptionURL(error);
        Server.Transfer(url);
      }
    }

    /// <summary>
    /// Filters the users grid of the chosen product to the accounts in the picker; with no accounts
    /// it only shows an error message.
    /// </summary>
    protected void BtnSearch_Click(object sender, EventArgs e)
    {
      Logger.Debug("Button Click: ");
      if (pplEditor.Accounts.Count < 1)
      {
        lblMessage.Text = string.Empty;
        lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
            , () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_SpecifyPeople);
        lblMessage.CssClass = "ms-error";
        lblMessage.Visible = true;
        return;
      }
      try
      {

        // Uses the static row index from the last row click; while it is still -1, Rows[-1] throws
        // and the catch sends the user to the error page.
        Control ctrl = dgvActivatedLicense.Rows[mintSelectedActivationRowIndex].FindControl("lblPID");
        string strPID = ((Label)ctrl).Text;
        this.BindGridToActivatedLicenses();
        FillLicenseActivationID(strPID);
        // Passing the picker accounts makes BindDataToAssignedUsers bind only the matching rows.
        BindSelectedLicenseGrid(strPID, pplEditor.Accounts);

        btnSave.Visible = true;

        hidUID.Value = string.Empty;
        if (lstActivation.Items.Count > 0)
        {
          lstActivation.SelectedIndex = 0;
        }

      }
      catch (Exception exp)
      {
        Logger.Error("Error occured: ", exp);
        string strException = CommonFunctions.GetExceptionURL(exp.Message);
        Server.Transfer(strException);

      }
    }

    /// <summary>
    /// Appends each LICENSEACTIVATIONID of the product to hidLicenseActivationID, separated by ';'.
    /// Example: rows 11 and 12 on an empty field give "11;12". Existing content is kept, which is
    /// why RowCommand clears the field first.
    /// </summary>
    protected void FillLicenseActivationID(string strPID)
    {
      Logger.Debug("Entering...");

      LicensesActivated objLicenseActivated = new LicensesActivated();
      DataTable dtblProducts = objLicenseActivated.GetActivationByProduct(strPID);
      string strTmpValue = "";
      foreach (DataRow drw in dtblProducts.Rows)
      {
        strTmpValue = drw["LICENSEACTIVATIONID"].ToString();

        if (hidLicenseActivationID.Value.Length > 0)
          hidLicenseActivationID.Value += ";" + strTmpValue;
        else
          hidLicenseActivationID.Value = strTmpValue;
      }
      Logger.Debug("Exiting...");
    }

    /// <summary>
    /// Binds grid with master columns
    /// </summary>
    protected void BindSelectedLicenseGrid(string strPID, ArrayList palstUsers)
    {
      LicensesActivated objLicensesActivated = null;
      DataTable dtblSelectedColumns = null;

      // Replaces the static table on every call, so its columns always belong to the product
      // passed in.
      dt = new DataTable();
      try
      {

        Logger.Debug("Entering...");

        // Columns are cleared so they can be rebuilt for this product without piling up from
        // earlier builds.
        if (dgvAssignedUsers.Columns.Count > 0)
          dgvAssignedUsers.Columns.Clear();

        objLicensesActivated = new LicensesActivated();

        dtblSelectedColumns = objLicensesActivated.GetActivationByProduct(strPID);
        // Stored here because BindDataToAssignedUsers reads the product ID from this field, not
        // from a parameter.
        hidPID.Value = strPID;

        DataColumn dclm = new DataColumn(this.ID, typeof(System.Int32));
        dclm.AutoIncrement = true;

        // UID is column 0: hidden, not editable, with control ID "UID". The row handlers find the
        // UID label by that ID, and IsMoreThanAvailable selects rows by it.
        dclm = new DataColumn("UID", typeof(System.String));
        dclm.ExtendedProperties["Editable"] = false;
        dclm.ExtendedProperties["ControlID"] = "UID";
        dclm.ExtendedProperties["Hidden"] = true;
        dt.Columns.Add(dclm);

        // Column names come from localized resources, so every lookup by name later repeats the
        // same resource call.
        dclm = new DataColumn(SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
            , () => Resources.Talberen_Products.IDG_UserName), typeof(System.String));
        dclm.ExtendedProperties["Editable"] = false;
        dclm.ExtendedProperties["ControlID"] = "Username";
        dt.Columns.Add(dclm);

        dclm = new DataColumn(SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
            , () => Resources.Talberen_Products.IDG_UserCompleteName), typeof(System.String));
        dclm.ExtendedProperties["Editable"] = false;
        dclm.ExtendedProperties["ControlID"] = "UserCompleteName";
        dt.Columns.Add(dclm);

        dtblSelectedColumns = objLicensesActivated.GetActivationByProduct(strPID);
        // The running number keeps column names unique when activations share a description, for
        // example "Std" twice becomes "Std1" and "Std2"; DataTable rejects duplicate column names.
        int n = 1;
        foreach (DataRow drw in dtblSelectedColumns.Rows)
        {
          string columnText = drw["DESCRIPTION"].ToString() + n.ToString();
          string strLicenseActivationID = drw["LICENSEACTIVATIONID"].ToString();
          // The activation ID in the control ID ties each checkbox column to its activation.
          // Columns are added in the same row order that FillLicenseActivationID uses, so column
          // index i matches activation entry i-3.
          string controlID = "chk" + strLicenseActivationID;

          dclm = new DataColumn(columnText, typeof(System.String));
          dclm.ExtendedProperties["CheckBox"] = true;
          dclm.ExtendedProperties["ControlID"] = controlID;
          dt.Columns.Add(dclm);
          n = n + 1;
        }

        // One CustomBoundField per table column, in table order. Only the complete-name column is
        // given HeaderText and SortExpression here.
        foreach (DataColumn dc in dt.Columns)
        {


          CustomBoundField templateField = new CustomBoundField();
          templateField.DataField = dc.ColumnName;

          if (dc.ColumnName.Equals(SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
              , () => Resources.Talberen_Products.IDG_UserCompleteName), StringComparison.InvariantCultureIgnoreCase))
          {
            templateField.HeaderText = dc.ColumnName;
            templateField.SortExpression = dc.ColumnName;

          }

          // Only the UID, user-name and complete-name columns carry Editable. For the two columns
          // with no Hidden property, Convert.ToBoolean(null) gives false, so only UID is hidden.
          if (dc.ExtendedProperties["Editable"] != null)
          {
            templateField.Editable = Convert.ToBoolean(dc.ExtendedProperties["Editable"]);
            templateField.Hidden = Convert.ToBoolean(dc.ExtendedProperties["Hidden"]);
          }
          if (dc.ExtendedProperties["CheckBox"] != null)
          {
            templateField.ShowCheckBox = Convert.ToBoolean(dc.ExtendedProperties["CheckBox"]);

          }

          if (dc.ExtendedProperties["ControlID"] != null)
          {
            templateField.ControlID = Convert.ToString(dc.ExtendedProperties["ControlID"]);

          }
          dgvAssignedUsers.Columns.Add(templateField);
        }

        // Called after the columns are in place, because the rows fill the columns just defined.
        BindDataToAssignedUsers(palstUsers);
        Logger.Debug("Exiting...");
      }
      catch (Exception exp)
      {
        Logger.Error("Error occured: ", exp);
        string strException = CommonFunctions.GetExceptionURL(exp.Message);
        Server.Transfer(strException);
      }
      finally
      {
        objLicensesActivated = null;
      }
    }

    /// <summary>
    /// Binds data to gridview
    /// </summary>
    protected void BindDataToAssignedUsers(ArrayList alstAccounts)
    {
      LicensesActivated objLicensesActivated = new LicensesActivated();

      string strPID = hidPID.Value;

      DataTable dtblAssignedUsersList = objLicensesActivated.GetAssignedUsersList(strPID);

      DataTable dtblSelectedColumns = objLicensesActivated.GetActivationByProduct(strPID);

      // Rows are cleared but columns kept, so repeat calls reuse the schema built for the product.
      dt.Rows.Clear();
      try
      {
        // With no assigned users, dt stays empty and only the no-users label is shown; the grid
        // and the activation list are still bound below.
        if (dtblAssignedUsersList.Rows.Count == 0)
        {
          lblNoUsers.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
              , () => Resources.Talberen_Products.ManageLicensesByProduct_IDM_ProductNotAssigned);
          lblNoUsers.Visible = true;
        }
        else
        {
          lblNoUsers.Text = string.Empty;
          lblNoUsers.Visible = false;
          foreach (DataRow drw in dtblAssignedUsersList.Rows)
          {
            string strUserName = drw["USERNAME"].ToString();
            string strUID = drw["UID"].ToString();
            string strLicenseActivationID = drw["LICENSEACTIVATIONID"].ToString();
            string[] arrLicenseActivationID = hidLicenseActivationID.Value.Split(';');

            DataRow row = dt.NewRow();
            row["UID"] = strUID;
            row[SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
                , () => Resources.Talberen_Products.IDG_UserName)] = strUserName;
            // Checkbox columns start at index 3, after UID, user name and complete name. Example:
            // IDs "11;12" and a user holding 12 give column 3 "False" and column 4 "True", so at
            // most one column per row is "True".
            for (int i = 3; i < dt.Columns.Count; i++)
            {
              if (strLicenseActivationID == arrLicenseActivationID[i - 3])
              {
                row[i] = "True";
              }
              else
              {
                row[i] = "False";
              }
            }
            dt.Rows.Add(row);
          }
        }

        Logger.Debug("for all rows user name taken and user complete name is saved in different column work started");
        // Each login is resolved through EnsureUser on the current web; if no user comes back, the
        // complete name is left empty.
        foreach (DataRow drw in dt.Rows)
        {
          SPUser spUsers = (SPUser)SPCommonFunctions.EnsureUser(drw[SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
              , () => Resources.Talberen_Products.IDG_UserName)].ToString(), Web.Url);
          if (spUsers != null)
            drw[SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
                , () => Resources.Talberen_Products.IDG_UserCompleteName)] = spUsers.Name;
          else
            drw[SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
                , () => Resources.Talberen_Products.IDG_UserCompleteName)] = string.Empty;
        }

        dgvAssignedUsers.DataSource = dt;


        // Clone copies only the schema; ImportRow then copies every row whose user name exactly
        // equals one of the accounts. A row that matches two account entries is imported twice.
        DataTable Datatable = dt.Clone();

        for (int i = 0; i < dt.Rows.Count; i++)
        {
          foreach (object obj in alstAccounts)
          {
            string strLogin = obj.ToString();
            if (dt.Rows[i][SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
                  , () => Resources.Talberen_Products.IDG_UserName)].ToString().Equals(strLogin))
              Datatable.ImportRow(dt.Rows[i]);

          }
        }


        // An empty account list means no filter and the whole table is bound. A non-empty list
        // with no matches binds an empty table, shows the no-records message and disables save.
        if (alstAccounts.Count > 0)
        {
          dgvAssignedUsers.DataSource = Datatable;
          if (Datatable != null && Datatable.Rows.Count <= 0)
          {
            SetNoResultsFoundLabel();
          }
        }
        else
        {
          dgvAssignedUsers.DataSource = dt;
        }
        dgvAssignedUsers.DataBind();

        // Loaded from the product's activation rows, with TEXTFIELD as text and
        // LICENSEACTIVATIONID as value.
        lstActivation.DataSource = dtblSelectedColumns;
        lstActivation.DataTextField = "TEXTFIELD";
        lstActivation.DataValueField = "LICENSEACTIVATIONID";
        lstActivation.DataBind();

        foreach (ListItem item in lstActivation.Items)
        {
          // The title attribute shows the full item text on hover in the list box.
          item.Attributes.Add("title", item.Text);
        }

        // Preselecting the first activation gives Add a selection whenever the product has
        // activations.
        if (dtblSelectedColumns.Rows.Count != 0)
        {
          lstActivation.SelectedIndex = 0;
        }
      }
      catch (Exception exp)
      {
        Logger.Error("Error occured: ", exp);
        string strException = CommonFunctions.GetExceptionURL(exp.Message);
        Server.Transfer(strException);
      }
      finally
      {
        objLicensesActivated = null;
      }
    }

    /// <summary>
    /// Binds the license grid for the local farm ID from one of two queries, preferring
    /// GetActivatedLicenseListForProduct; it then highlights the chosen row again.
    /// </summary>
    protected void BindGridToActivatedLicenses()
    {
      LicensesActivated objLicensesActivated = null;
      try
      {
        Logger.Debug("Entering...");

        objLicensesActivated = new LicensesActivated();
        string strAppFarmID = SPFarm.Local.Id.ToString();

        DataTable dtblLicenses = objLicensesActivated.GetActivatedLicenseListForProduct(strAppFarmID);
        DataTable dtblActivatedLicenses = objLicensesActivated.GetAllActivatedLicenseListForProduct(strAppFarmID);

        // When only the second query returns rows, every row's available count is set to "0"
        // before that table is shown.
        if (dtblLicenses.Rows.Count == 0 && dtblActivatedLicenses.Rows.Count != 0)
        {
          foreach (DataRow drw in dtblActivatedLicenses.Rows)
          {
            drw["AVAILABLENUMBEROFLICENSES"] = "0";

          }
        }

        // Exactly one branch runs: with both tables empty no data is bound and the no-licenses
        // label is shown; otherwise the first non-empty table is bound.
        if (dtblLicenses.Rows.Count == 0 && dtblActivatedLicenses.Rows.Count == 0)
        {
          lblNoLicenses.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
              , () => Resources.Talberen_Products.ManageLicensesByProduct_IDM_NoActivatedLicenses);
          lblNoLicenses.Visible = true;

        }
        else if (dtblLicenses.Rows.Count != 0)
        {
          dgvActivatedLicense.DataSource = dtblLicenses;
          dgvActivatedLicense.DataBind();
        }
        else if (dtblActivatedLicenses.Rows.Count != 0)
        {
          dgvActivatedLicense.DataSource = dtblActivatedLicenses;
          dgvActivatedLicense.DataBind();
        }

        // The stored index is a row on the current page; the chosen row gets a light yellow
        // background after every rebind.
        if (hidSelectedRowIndex.Value.Length > 0)
        {
          int intRow = Convert.ToInt32(hidSelectedRowIndex.Value);
          GridViewRow gvRow = dgvActivatedLicense.Rows[intRow];
          gvRow.BackColor = System.Drawing.ColorTranslator.FromHtml("#ffffda");
        }
        Logger.Debug("Exiting...");
      }
      catch (Exception exp)
      {
        Logger.Error("Error occured: ", exp);
        string strException = CommonFunctions.GetExceptionURL(exp.Message);
        Server.Transfer(strException);
      }
      finally
      {
        // Runs in finally, so it is called whether or not the queries and the binding succeed.
        objLicensesActivated.DeleteTempTable();
        objLicensesActivated = null;
      }
    }

    /// <summary>
    /// Saves pending checkbox changes. Nothing is saved when no row changed or when a row has two
    /// activations checked. Otherwise IsMoreThanAvailable validates and applies the changes, and
    /// both grids are rebuilt from the database.
    /// </summary>
    protected void OnbtnSave_click(object sender, EventArgs e)
    {
      try
      {
        Logger.Debug("Button Click: ");
        if (hidUID.Value.Length != 0)
        {

          LicenseAssignment objLicensesAssignment = new LicenseAssignment();
          LicensesActivated objLicensesActivated = new LicensesActivated();
          string strValue = hidUID.Value;
          string strPID = hidPID.Value;
          string[] arrValue = strValue.Split(';');
          // The grid is not rebuilt when this returns true, so the user's checkbox state and the
          // error message stay on screen.
          bool flag = AreMultipleActivationsChecked();

          if (flag == false)
          {
            // Must run before the rebinds below, because it reads checkbox states from the posted
            // grid rows and the current static dt, which rebinding would replace.
            bool Save = IsMoreThanAvailable();
            this.BindGridToActivatedLicenses();
            // Rebinding with an empty list does not touch lblMessage, so a validation message set
            // by IsMoreThanAvailable stays visible.
            this.BindSelectedLicenseGrid(strPID, new ArrayList());
            hidUID.Value = string.Empty;

            if (Save == true)
            {
              lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
                  , () => Resources.Talberen_Products.IDM_ChangesUpdatedSuccessfully);
              lblMessage.CssClass = "ms-successcolor";
              lblMessage.Visible = true;
            }
          }
        }
        else
        {
          // With no pending changes, Save only clears the picker and the message.
          pplEditor.ResolvedEntities.Clear();
          pplEditor.Entities.Clear();
          lblMessage.Text = string.Empty;
          lblMessage.Visible = false;
        }
      }
      catch (Exception exp)
      {
        Logger.Error("Error occured: ", exp);
        string strException = exp.Message.ToString();
        string strUrl = CommonFunctions.GetExceptionURL(strException);
        Server.Transfer(strUrl);
      }
    }

    #endregion

    #region Sorting

    /// <summary>
    /// Sorts the users grid by the clicked column. If the grid has no DataSource in this request,
    /// the grid is first rebuilt from the static row index and the picker accounts. Clicking the
    /// same column again toggles the direction; a new column starts ascending. Example: name asc,
    /// name again desc, another column asc.
    /// </summary>
    protected void DgvAssignedUsers_Sorting(object sender, GridViewSortEventArgs e)
    {
      try
      {
        Logger.Debug("Entering...");

        // DataSource is not kept between requests, so on a sort postback it is normally null and
        // the grid must be rebuilt first.
        if (dgvAssignedUsers.DataSource == null)
        {
          Logger.Debug("Setting data tables and data views prior to Sort.");
          Control ctrl = dgvActivatedLicense.Rows[mintSelectedActivationRowIndex].FindControl("lblPID");
          string strPID = ((Label)ctrl).Text;
          this.BindGridToActivatedLicenses();
          FillLicenseActivationID(strPID);
          BindSelectedLicenseGrid(strPID, pplEditor.Accounts);

          btnSave.Visible = true;

          hidUID.Value = string.Empty;
          lblMessage.Visible = false;
          if (lstActivation.Items.Count > 0)
          {
            lstActivation.SelectedIndex = 0;
          }
        }
        string sortExpression = string.Empty;
        if (this.ViewState["SortExpression"] != null)
          sortExpression = this.ViewState["SortExpression"].ToString();

        string direction = "asc";
        if (this.ViewState["SortDirection"] != null)
          direction = this.ViewState["SortDirection"].ToString();

        string sortDirection = "asc";
        if (e.SortExpression == sortExpression)
        {
          sortDirection = direction == "asc" ? "desc" : "asc";
        }
        // Stored in ViewState so the next sort and the users-grid paging can reuse the expression
        // and direction.
        this.ViewState["SortExpression"] = e.SortExpression;
        this.ViewState["SortDirection"] = sortDirection;
        // DataView.Sort takes "column direction", for example "Name desc"; the view is bound in
        // place of the table.
        DataTable dtbl = (DataTable)dgvAssignedUsers.DataSource;
        DataView dataView = dtbl.DefaultView;
        dataView.Sort = e.SortExpression + " " + sortDirection;
        dgvAssignedUsers.DataSource = dataView;
        dgvAssignedUsers.DataBind();
      }
      catch (Exception exp)
      {
        Logger.Error("Error occured: ", exp);
        lblMessage.CssClass = "ms-error";
        lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
            , () => Resources.Talberen_Products.ManageTimerJobs_IDM_Error) + exp.Message;

      }
    }

    /// <summary>
    /// Assigns the activation selected in lstActivation to each user resolved in the picker. Checks
    /// run in order: an activation is selected; for non-enterprise products, enough central
    /// licenses exist; at least one user is picked; the activation has enough free licenses and is
    /// not expired. Each user then passes per-user rules before being assigned, and the users
    /// skipped by each rule are reported in one combined message.
    /// </summary>
    protected void OnbtnAdd_click(object sender, EventArgs e)
    {
      LicenseAssignment objLicensesAssignment = null;
      LicensesActivated objLicensesActivated = null;
      CommonFunctions objUtilities = null;
      string strPID = hidPID.Value;
      string strMessageForUserExistsForSameProduct = string.Empty;
      string strMessageForNotHavingContributorRole = string.Empty;
      string strMessageOfLicenseUnavailability = string.Empty;
      string strMessageForOtherProduct = string.Empty;
      string strMessageForOtherProduct5 = string.Empty;
      string strMessageForOtherProduct6 = string.Empty;
      string strMessageForOtherProduct2 = string.Empty;
      // Cleared up front because the message below is built by appending to this text.
      lblMessage.Text = string.Empty;
      using (SPSite site = new SPSite(SPContext.Current.Web.Url))
      {
        using (SPWeb web = site.OpenWeb())
        {

          try
          {
            Logger.Debug("Button Click: ");
            if (lstActivation.SelectedIndex == -1)
            {
              lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
                  , () => Resources.Talberen_Products.ManageLicensesByProduct_IDM_SelectActivationToAssignLicense);
              lblMessage.CssClass = "ms-error";
              lblMessage.Visible = true;
              if (hidPID.Value.Length > 0)
              {
                BindDataToAssignedUsers(new ArrayList());
              }
            }
            else
            {
              // An empty or non-numeric hidPID makes this conversion throw, which the outer catch
              // sends to the error page.
              int intProductID = Convert.ToInt16(strPID);
              objLicensesAssignment = new LicenseAssignment();
              objLicensesActivated = new LicensesActivated();
              objUtilities = new CommonFunctions();
              ShuttleUsers objUsers = new ShuttleUsers();
              ArrayList alstSelectedSearchAccounts = new ArrayList();
              ArrayList alstSelectedSPUsers = pplEditor.Accounts;
              ArrayList alstSelectedPickerEntities = pplEditor.ResolvedEntities;
              ArrayList alstStatus = new ArrayList();
              string strUserLoginName = string.Empty;

              // Counts resolved entities, the same list the assignment loop walks, not
              // pplEditor.Accounts.
              int iNoOfUsersSelected = Convert.ToInt32(pplEditor.ResolvedEntities.Count);
              bool bIsEnterpriseLicensing = CommonFunctions.IsEnterpriseLicensing(intProductID);
              int intAvailableEntLicensesCount = 0;
              int intRequiredEntLicenses = 0;

              // Only non-enterprise products check the central count: required licenses for the
              // picked entities against the AVAILABLENUMBEROFLICENSES of product ID 5001. An empty
              // value counts as zero.
              if (!bIsEnterpriseLicensing)
              {
                intRequiredEntLicenses = objLicensesAssignment.GetRequiredralneDorLicenses(alstSelectedPickerEntities);//ralneDor_5001
                DataTable dtbl = objLicensesActivated.GetTotalAndAvailableCountByPID(5001.ToString());
                if (dtbl.Rows[0]["AVAILABLENUMBEROFLICENSES"].ToString().Length == 0)
                {
                  Logger.Debug("ralneDor licenses available string empty.");
                  intAvailableEntLicensesCount = 0;
                }
                else
                {
                  intAvailableEntLicensesCount = System.Convert.ToInt32(dtbl.Rows[0]["AVAILABLENUMBEROFLICENSES"].ToString());
                }
                intRequiredEntLicenses = objLicensesAssignment.GetRequiredralneDorLicenses(alstSelectedPickerEntities);
              }

              // the no. of people selected for ralneDor job
              if (iNoOfUsersSelected == 0)
              {
                lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
                    , () => Resources.Talberen_Products.ManageLicensesByProduct_IDM_SelectUserToAssignLicense);
                lblMessage.CssClass = "ms-error";
                lblMessage.Visible = true;
                if (hidPID.Value.Length > 0)
                {
                  BindDataToAssignedUsers(new ArrayList());
                }
              }
              else if (intRequiredEntLicenses > intAvailableEntLicensesCount && bIsEnterpriseLicensing == false)
              {
                lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
                    , () => Resources.Talberen_Products.ManageLicensesByProduct_IDM_NotEnoughCentralLicense);
                lblMessage.CssClass = "ms-error";
                lblMessage.Visible = true;
                if (hidPID.Value.Length > 0)
                {
                  BindDataToAssignedUsers(new ArrayList());
                }

              }
              else
              {
                string strActivatonID = lstActivation.SelectedValue;
                DataTable objTranColumns = objLicensesActivated.GetTotalAndAvailableCountByLicenseActivationId(strActivatonID);
                // Free licenses of the chosen activation; the table must have a row and a numeric
                // value, or the conversion throws into the outer catch.
                int iAvailableLicences = System.Convert.ToInt32(objTranColumns.Rows[0]["AVAILABLENUMBEROFLICENSES"].ToString());

                DataTable dtbl = objLicensesActivated.GetExpiryDateByLicenseactivationID(strActivatonID);
                System.DateTime dtExpirationDate = CommonFunctions.GetCurrentCultureDateTime(dtbl.Rows[0]["EXPIRYDATE"].ToString());

                // Compared against every resolved user, before any are skipped by the per-user
                // rules. Example: 2 free and 3 users picked shows the error followed by 2.
                if (iAvailableLicences < iNoOfUsersSelected)
                {
                  lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
                      , () => Resources.Talberen_Products.ManageLicensesByProduct_IDM_NotEnoughLicense)
                      + iAvailableLicences;
                  lblMessage.CssClass = "ms-error";
                  lblMessage.Visible = true;
                  BindDataToAssignedUsers(new ArrayList());
                }
                else if (dtExpirationDate.Date.CompareTo(System.DateTime.Now.Date) < 0)
                {
                  lblMessage.Text = String.Format(SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
                      , () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_LicenseExpired), dtExpirationDate.Date.ToString());
                  lblMessage.CssClass = "ms-error";
                  lblMessage.Visible = true;
                  BindDataToAssignedUsers(new ArrayList());
                }
                else
                {
                  // Each user is ensured in the user store (added if missing) so it has a UID
                  // before the rules run.
                  for (int i = 0; i < iNoOfUsersSelected; i++)
                  {
                    try
                    {
                      PickerEntity oPickerEntity = (PickerEntity)pplEditor.ResolvedEntities[i];
                      strUserLoginName = oPickerEntity.Key;

                      if (objUsers.UserExists(strUserLoginName) == false)
                      {
                        objUsers.AddUser(strUserLoginName);
                      }
                      int iUID = objUsers.GetUserIdByUsername(strUserLoginName);

                      // The rules form an else-if chain, so a user is listed only under the first
                      // rule it meets, and only users that meet none are assigned.
                      if (objLicensesAssignment.IsProductExistsByUID(iUID, strPID))
                      {
                        strMessageForUserExistsForSameProduct =
                            strMessageForUserExistsForSameProduct + strUserLoginName + "; ";
                        lblMessage.Visible = true;
                      }
                      else if (objUtilities.CheckUserForMinimumContributorRole(web, strUserLoginName, site) == false)
                      {
                        strMessageForNotHavingContributorRole =
                            strMessageForNotHavingContributorRole + strUserLoginName + "; ";
                        lblMessage.Visible = true;
                      }
                      else if (bIsEnterpriseLicensing && objLicensesAssignment.GetNumberOfLicensesForUser(iUID) > 0)
                      {
                        strMessageForOtherProduct6 = strMessageForOtherProduct6 + strUserLoginName + "; ";
                        lblMessage.Visible = true;
                      }
                      else if (objLicensesAssignment.IsProductExistsByUID(iUID, "5002"))
                      {
                        strMessageForOtherProduct5 = strMessageForOtherProduct5 + strUserLoginName + "; ";
                        lblMessage.Visible = true;
                      }
                      else if ((intProductID == 5002 || intProductID == 5003)
                      && objLicensesAssignment.GetNumberOfLicensesForUser(iUID) > 1)
                      {
                        strMessageForOtherProduct = strMessageForOtherProduct + strUserLoginName + "; ";
                        lblMessage.Visible = true;
                      }
                      else if ((intProductID == 5006 || intProductID == 5001)
                      && objLicensesAssignment.CheckUserHasCentralOrReviewerLicense(strUserLoginName))
                      {
                        strMessageForOtherProduct2 = strMessageForOtherProduct2 + strUserLoginName + "; ";
                        lblMessage.Visible = true;
                      }
                      else
                      {
                        //update activation count
                        objLicensesActivated.UpdateAvailableByLicenseActivationId(strActivatonID, false);
                        // The activation's free count is lowered before this call. If the call
                        // throws, the catch lists the user under license unavailability and the
                        // loop goes on with the next user.
                        objLicensesAssignment.AssignProductByUserID(iUID, strPID, strActivatonID, Web.CurrentUser.LoginName);

                      }
                    }
                    catch
                    {
                      // Any exception for one user is caught here so the remaining users are still
                      // processed.
                      strMessageOfLicenseUnavailability =
                          strMessageOfLicenseUnavailability + strUserLoginName + "; ";
                      lblMessage.Visible = true;
                    }
                  }

                  // The first list replaces the message text and every later one appends to it.
                  // Substring drops the trailing "; ", for example "a; b; " becomes "a; b", and
                  // "<br>" puts each list on its own line.
                  if (strMessageForUserExistsForSameProduct.Length != 0)
                  {
                    lblMessage.Text =
                        SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
                            , () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_LicenseAlreadyAssing)
                            + strMessageForUserExistsForSameProduct.Substring(0,
                        strMessageForUserExistsForSameProduct.Length - 2) + ".<br>";
                    lblMessage.CssClass = "ms-error";
                    lblMessage.Visible = true;
                  }
                  if (strMessageForNotHavingContributorRole.Length != 0)
                  {
                    lblMessage.Text = lblMessage.Text +
                        SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
                            , () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_ReadOnlyRole)
                            + strMessageForNotHavingContributorRole.Substring(0,
                        strMessageForNotHavingContributorRole.Length - 2) + ".<br>";
                    lblMessage.CssClass = "ms-error";
                    lblMessage.Visible = true;
                  }
                  if (strMessageOfLicenseUnavailability.Length != 0)
                  {
                    lblMessage.Text = lblMessage.Text +
                        SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
                            , () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_NotValidUser)
                            + strMessageOfLicenseUnavailability.Substring(0,
                        strMessageOfLicenseUnavailability.Length - 2) + ".<br>";
                    lblMessage.CssClass = "ms-error";
                    lblMessage.Visible = true;
                  }
                  if (strMessageForOtherProduct.Length != 0)
                  {
                    lblMessage.Text = lblMessage.Text +
                        SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
                            , () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_OtherlicenseAssigned)
                            + strMessageForOtherProduct.Substring(0,
                        strMessageForOtherProduct.Length - 2) + ".<br>";
                    lblMessage.CssClass = "ms-error";
                    lblMessage.Visible = true;
                  }
                  if (strMessageForOtherProduct5.Length != 0)
                  {
                    lblMessage.Text = lblMessage.Text +
                        SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
                            , () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_StudiolicenseAssigned)
                            + strMessageForOtherProduct5.Substring(0,
                        strMessageForOtherProduct5.Length - 2) + ".<br>";
                    lblMessage.CssClass = "ms-error";
                    lblMessage.Visible = true;
                  }
                  if (strMessageForOtherProduct6.Length != 0)
                  {
                    lblMessage.Text = lblMessage.Text +
                        SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
                            , () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_EnterpriseOtherlicenseAssigned)
                            + strMessageForOtherProduct6.Substring(0,
                        strMessageForOtherProduct6.Length - 2) + ".<br>";
                    lblMessage.CssClass = "ms-error";
                    lblMessage.Visible = true;
                  }
                  // The success branch is the else of this last check, so it runs only when this
                  // list is empty too, meaning no user was skipped.
                  if (strMessageForOtherProduct2.Length != 0)
                  {
                    lblMessage.Text = lblMessage.Text +
                        SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
                            , () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_CentralReviewerBothtoUsers)
                            + strMessageForOtherProduct2.Substring(0,
                        strMessageForOtherProduct2.Length - 2) + ".<br>";
                    lblMessage.CssClass = "ms-error";
                    lblMessage.Visible = true;
                  }
                  else if (strMessageForUserExistsForSameProduct.Length == 0
                      && strMessageForNotHavingContributorRole.Length == 0
                      && strMessageOfLicenseUnavailability.Length == 0
                      && strMessageForOtherProduct.Length == 0
                      && strMessageForOtherProduct5.Length == 0
                      && strMessageForOtherProduct6.Length == 0)
                  {
                    // On full success the picker is cleared so the same users cannot be submitted
                    // again.
                    pplEditor.ResolvedEntities.Clear();
                    pplEditor.Entities.Clear();
                    lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
                        , () => Resources.Talberen_Products.ManageLicensesByProduct_IDM_LicenseAssigned);
                    lblMessage.CssClass = "ms-successcolor";
                    lblMessage.Visible = true;
                    lblNoUsers.Text = string.Empty;
                    lblNoUsers.Visible = false;
                  }
                  // Both grids are rebuilt so the counts and assignments shown come from the
                  // database after the changes.
                  BindGridToActivatedLicenses();
                  BindSelectedLicenseGrid(strPID, new ArrayList());

                }
              }
            }

          }
          catch (Exception exp)
          {
            Logger.Error("Error occured: ", exp);
            string strException = exp.Message.ToString();
            string strUrl = CommonFunctions.GetExceptionURL(strException);
            Server.Transfer(strUrl);
          }
          finally
          {
            objLicensesActivated = null;
            objLicensesAssignment = null;
            objUtilities = null;
          }

        }
      }
    }

    #endregion

    #region Paging

    /// <summary>
    /// Moves the license grid to the new page and rebinds it. The highlight index from
    /// hidSelectedRowIndex is then applied to the row at that position on the new page.
    /// </summary>
    protected void DgvActivatedLicense_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
      try
      {
        Logger.Debug("Entering...");

        dgvActivatedLicense.PageIndex = e.NewPageIndex;
        this.BindGridToActivatedLicenses();
        Logger.Debug("Exiting...");

      }
      catch (Exception objException)
      {
        Logger.Error("Error occured: ", objException);
        string error = objException.Message.ToString();
        string url = CommonFunctions.GetExceptionURL(error);
        Server.Transfer(url);
      }
    }

    /// <summary>
    /// Pages the users grid, rebuilding it first if this request has no DataSource.
    /// </summary>
    protected void DgvAssignedUsers_OnPageIndexChanged(object sender, GridViewPageEventArgs e)
    {
      try
      {
        Logger.Debug("Entering...");
        string strPID = hidPID.Value;
        if (dgvAssignedUsers.DataSource == null)
        {
          BindSelectedLicenseGrid(strPID, pplEditor.Accounts);
        }

        // With pending checkbox changes, the page index is left as it is and the client script
        // StopPaging runs on load.
        if (hidUID.Value.Length > 0)
        {
          ClientScript.RegisterStartupScript(this.GetType(), "page_index_script", "javascript:StopPaging();", true);
        }
        else
        {

          // The sort saved in ViewState is applied again so the new page follows the same order as
          // the sorted grid.
          if (this.ViewState["SortDirection"] != null && this.ViewState["SortExpression"] != null)
          {
            DataView dView = ((DataTable)dgvAssignedUsers.DataSource).DefaultView;
            dView.Sort = this.ViewState["SortExpression"].ToString() + " " +
                this.ViewState["SortDirection"].ToString();
            dgvAssignedUsers.DataSource = dView;

          }

          dgvAssignedUsers.PageIndex = e.NewPageIndex;
          dgvAssignedUsers.DataBind();
        }

        Logger.Debug("Exiting...");
      }
      catch (Exception objException)
      {
        Logger.Error("Error occured: ", objException);
        string error = objException.Message.ToString();
        string url = CommonFunctions.GetExceptionURL(error);
        Server.Transfer(url);
      }
    }

    #endregion

    #region Save Functions

    /// <summary>
    /// Returns true, and shows an error, as soon as any data row of the current page has two or
    /// more activation checkboxes checked. Example: a row with columns 3 and 5 checked stops the
    /// scan at column 5. It expects the first control of each cell from index 3 to be a CheckBox.
    /// </summary>
    bool AreMultipleActivationsChecked()
    {
      Logger.Debug("Entering...");
      bool flag = false;
      foreach (GridViewRow dgvr in dgvAssignedUsers.Rows)
      {
        // Reset for each row, because the limit is one checked activation per user, not per grid.
        bool IsMultipleActivationChecked = false;
        if (dgvr.RowType == DataControlRowType.DataRow)
        {
          for (int i = 3; i < dgvr.Cells.Count; i++)
          {
            CheckBox chk = (CheckBox)dgvr.Cells[i].Controls[0];
            bool IsChecked = chk.Checked;
            if (IsChecked == true)
            {
              if (IsMultipleActivationChecked == false)
              {
                IsMultipleActivationChecked = true;
              }
              else
              {
                lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
                    , () => Resources.Talberen_Products.ManageLicensesByActivation_IDM_SameProductTwice);
                lblMessage.CssClass = "ms-error";
                lblMessage.Visible = true;
                flag = true;
                return flag;
              }
            }
          }
        }
      }
      Logger.Debug("Exiting...");

      return flag;

    }

    /// <summary>
    /// Checks the pending changes and, if they pass, applies them through AssignLicenses. It
    /// returns false with a message for a count or expiry failure, and false with no message when
    /// there is no snapshot or a UID is not found. The before rows are taken from a copy of dt for
    /// each UID in hidUID; the after rows are the same rows with their checkbox values read from
    /// the posted grid.
    /// </summary>
    bool IsMoreThanAvailable()
    {
      LicensesActivated objLicensesActivated = null;
      bool bChanges = false;
      try
      {
        Logger.Debug("Entering...");
        objLicensesActivated = new LicensesActivated();

        // Copy duplicates schema and data, so the snapshot is unaffected when dt is later rebuilt.
        dtblOriginalAssignment = dt.Copy();
        DataTable dtblBeforeChanged = dtblOriginalAssignment.Clone();
        DataTable dtblAfterChanged = dtblOriginalAssignment.Clone();
        string strSelectedUIDs = hidUID.Value;
        string[] arrLicensesActivationID = hidLicenseActivationID.Value.Split(';');
        string[] arrSelectedUIDs;
        string strPID = hidPID.Value;
        arrSelectedUIDs = strSelectedUIDs.Split(';');
        if (dtblOriginalAssignment.Rows.Count == 0)
        {
          return bChanges;
        }
        foreach (string strUID in arrSelectedUIDs)
        {

          DataRow[] drws = null;
          // in below search query UID is string because schema is defined like that
          string strSearchExpression = "UID = '" + strUID.Replace("'", "''") + "'";
          drws = dtblOriginalAssignment.Select(strSearchExpression);
          //UID' is assumed as PK
          if (drws.Length == 0)
          {
            // A UID from hidUID that is not in the snapshot stops the save, and no message is set.
            return bChanges;
          }
          DataRow objDataRow = dtblBeforeChanged.NewRow();
          objDataRow = drws[0];
          // ImportRow copies the row, so the before table keeps the stored values even though the
          // snapshot rows are changed below.
          dtblBeforeChanged.ImportRow(objDataRow);

        }
        // GridView.Rows holds only the rows of the page currently shown.
        foreach (GridViewRow gridViewRow in dgvAssignedUsers.Rows)
        {
          string strLabelUID = ((Label)gridViewRow.FindControl("UID")).Text;
          foreach (string strUID in arrSelectedUIDs)
          {
            if (strLabelUID == strUID)
            {
              DataRow objDataRow = dt.NewRow();
              DataRow[] articleIDs = null;
              string strSearchExpression = "UID = '" + strUID.Replace("'", "''") + "'";
              articleIDs = dtblOriginalAssignment.Select(strSearchExpression);
              // This writes into the snapshot row itself; dtblBeforeChanged already holds its own
              // copies, so only dtblAfterChanged sees the new values.
              objDataRow = articleIDs[0];
              for (int i = 3; i < gridViewRow.Cells.Count; i++)
              {

                CheckBox chk = (CheckBox)gridViewRow.Cells[i].Controls[0];

                bool IsChecked = chk.Checked;


                // Columns from index 3 are string columns, and the values are compared
                // case-insensitively with "true" below.
                objDataRow[i] = IsChecked;
              }
              dtblAfterChanged.ImportRow(objDataRow);
            }
          }
        }

        // For each activation column, the checked counts before and after are compared on running
        // totals row by row. Example: 2 checked before, 4 after, 1 free gives a net increase of 2
        // greater than 1, so the save stops and the message shows 1. A net decrease never trips
        // this check.
        for (int i = 3; i < dtblBeforeChanged.Columns.Count; i++)
        {
          string strLicenseActivationID = arrLicensesActivationID[i - 3];
          DataTable objTranColumns = objLicensesActivated.GetTotalAndAvailableCountByLicenseActivationId(strLicenseActivationID);
          int iNoOFAvailableCount = System.Convert.ToInt32(objTranColumns.Rows[0]["AVAILABLENUMBEROFLICENSES"].ToString());

          DataTable dtblAvailableColumns = objLicensesActivated.GetTotalAndAvailableCountByLicenseActivationId(strLicenseActivationID);
          int iAvailableColumnCount = System.Convert.ToInt32(dtblAvailableColumns.Rows[0]["AVAILABLENUMBEROFLICENSES"].ToString());
          int iTotalColumnChangesBeforeChange = 0;
          int iTotalColumnChangesAfterChange = 0;
          for (int j = 0; j < dtblBeforeChanged.Rows.Count; j++)
          {
            string strValueBeforeChange = dtblBeforeChanged.Rows[j][i].ToString();
            string strValueAfterChange = dtblAfterChanged.Rows[j][i].ToString();
            if (strValueBeforeChange.Equals("true", StringComparison.InvariantCultureIgnoreCase))
              iTotalColumnChangesBeforeChange++;
            if (strValueAfterChange.Equals("true", StringComparison.InvariantCultureIgnoreCase))
              iTotalColumnChangesAfterChange++;

            if ((iTotalColumnChangesAfterChange - iTotalColumnChangesBeforeChange) > iNoOFAvailableCount)
            {
              lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
                  , () => Resources.Talberen_Products.ManageLicensesByProduct_IDM_AvailableLessLicenses)
                  + iNoOFAvailableCount;
              lblMessage.CssClass = "ms-error";
              lblMessage.Visible = true;
              return bChanges;
            }
            if ((iTotalColumnChangesAfterChange - iTotalColumnChangesBeforeChange) > iAvailableColumnCount)
            {
              lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
                  , () => Resources.Talberen_Products.ManageLicensesByProduct_IDM_AvailableLessCentralLicenses)
                  + iAvailableColumnCount;
              lblMessage.CssClass = "ms-error";
              lblMessage.Visible = true;
              return bChanges;
            }
            // Hidden after each row that passes, so only a failing row leaves a message behind.
            lblMessage.Visible = false;
          }
        }

        // Every cell checked after the change, including ones that were already checked, must
        // belong to an activation whose expiry date is not before today.
        for (int i = 3; i < dtblAfterChanged.Columns.Count; i++)
        {
          string strLicenseActivationID = arrLicensesActivationID[i - 3];

          for (int j = 0; j < dtblAfterChanged.Rows.Count; j++)
          {
            string strValueAfterChange = dtblAfterChanged.Rows[j][i].ToString();


            if (strValueAfterChange.Equals("true", StringComparison.InvariantCultureIgnoreCase))
            {
              DataTable dtbl = objLicensesActivated.GetExpiryDateByLicenseactivationID(strLicenseActivationID);
              string strExpirationDate = dtbl.Rows[0]["EXPIRYDATE"].ToString();
              System.DateTime dtExpirationDate
                  = CommonFunctions.GetCurrentCultureDateTime(strExpirationDate) ;

              if (dtExpirationDate.Date.CompareTo(System.DateTime.Now.Date) < 0)
              {
                lblMessage.Text = String.Format(SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
                    , () => Resources.Talberen_Products.ManageLicensesByProduct_IDM_ActivationExpired), dtExpirationDate.Date.ToString());
                lblMessage.CssClass = "ms-error";
                lblMessage.Visible = true;
                return bChanges;
              }
              continue;
            }
            lblMessage.Visible = false;
          }
        }
        bChanges = true;

        // The method's result is the result of applying the changes.
        bChanges = AssignLicenses(dtblAfterChanged, dtblBeforeChanged);
        Logger.Debug("Exiting...");
        return bChanges;
      }
      catch (Exception exp)
      {
        Logger.Error("Error occured: ", exp);
        string strException = exp.Message.ToString();
        string strUrl = CommonFunctions.GetExceptionURL(strException);
        // Server.Transfer is called before the return, so in practice the return value is not used
        // by the page.
        Server.Transfer(strUrl);
        return bChanges;
      }
      finally
      {
        objLicensesActivated = null;
      }

    }

    /// <summary>
    /// Applies the changes in two passes. First, for each before row, every checked activation is
    /// reclaimed from the user for the product and, on success, its free count is raised. Then, for
    /// each after row, every checked activation is assigned and, on success, its free count is
    /// lowered. Example: a user moving from activation 11 to 12 gives +1 on 11 and -1 on 12, and an
    /// unchanged user is reclaimed and reassigned with no net change. It returns false if any call
    /// reports failure, and the message shows the last failure.
    /// </summary>
    bool AssignLicenses(DataTable dtblAfterChanged, DataTable dtblBeforeChanged)
    {
      LicenseAssignment objLicensesAssignment = null;
      LicensesActivated objLicensesActivated = null;
      bool bLicensesUnAssigned = true;
      try
      {
        Logger.Debug("Entering...");

        objLicensesAssignment = new LicenseAssignment();
        objLicensesActivated = new LicensesActivated();
        string strPID = hidPID.Value;
        // Entry i-3 is the activation ID for column i, as in BindSelectedLicenseGrid.
        string[] arrLicensesActivationID = hidLicenseActivationID.Value.Split(';');

        foreach (DataRow drw in dtblBeforeChanged.Rows)
        {
          int iUID = System.Convert.ToInt32(drw["UID"].ToString());

          for (int i = 3; i < dtblBeforeChanged.Columns.Count; i++)
          {
            string strLicenseActivationID = arrLicensesActivationID[i - 3];
            string strChangedValue = drw[i].ToString();
            if (strChangedValue.Equals("true", StringComparison.InvariantCultureIgnoreCase))
            {

              // The reclaim is by user and product; the activation ID only decides which count
              // goes back up.
              ArrayList alstStatus = objLicensesAssignment.ReclaimProductByUserID(iUID, strPID
                  , Web.CurrentUser.LoginName);
              // The status list holds a success flag at index 0 and, on failure, a message at
              // index 1.
              if (System.Convert.ToBoolean(alstStatus[0]))
              {
                objLicensesActivated.UpdateAvailableByLicenseActivationId(strLicenseActivationID, true);
              }
              else
              {
                bLicensesUnAssigned = false;
                lblMessage.Text = alstStatus[1].ToString();
                lblMessage.CssClass = "ms-error";
                lblMessage.Visible = true;
              }
            }
          }
        }

        foreach (DataRow drw in dtblAfterChanged.Rows)
        {
          int iUID = System.Convert.ToInt32(drw["UID"].ToString());

          for (int i = 3; i < dtblAfterChanged.Columns.Count; i++)
          {
            string strLicenseActivationID = arrLicensesActivationID[i - 3];
            string strChangedValue = drw[i].ToString();
            if (strChangedValue.Equals("true", StringComparison.InvariantCultureIgnoreCase))
            {

              // Runs only after every reclaim pass is done, so a user's old assignment is released
              // before the new one is made.
              ArrayList alstStatus = objLicensesAssignment.AssignProductByUserID(iUID, strPID
                  , strLicenseActivationID, Web.CurrentUser.LoginName);
              if (System.Convert.ToBoolean(alstStatus[0]))
              {
                objLicensesActivated.UpdateAvailableByLicenseActivationId(strLicenseActivationID, false);
              }
              else
              {
                bLicensesUnAssigned = false;
                lblMessage.Text = alstStatus[1].ToString();
                lblMessage.CssClass = "ms-error";
                lblMessage.Visible = true;
              }
            }
          }
        }
        Logger.Debug("Exiting...");

        return bLicensesUnAssigned;
      }
      catch (Exception exp)
      {
        Logger.Error("Error occured: ", exp);
        string strException = exp.Message.ToString();
        string strUrl = CommonFunctions.GetExceptionURL(strException);
        Server.Transfer(strUrl);
        return false;
      }
      finally
      {
        objLicensesActivated = null;
        objLicensesAssignment = null;
      }
    }

    /// <summary>
    /// Shows the no-records message and disables save; OnLoad enables save again on the next
    /// request.
    /// </summary>
    private void SetNoResultsFoundLabel()
    {
      lblMessage.Text = string.Empty;
      lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Products.ResourceManager.BaseName
          , () => Resources.Talberen_Products.IDM_NoRecordsFound);
      lblMessage.CssClass = "ms-error";
      lblMessage.Visible = true;
      btnSave.Enabled = false;
    }

    #endregion
  }
}
