/*
 * Shows a paged, sortable grid of users with their role, group and group type for the current
 * site, filtered by product type, an optional role and an optional person, and can export the same
 * rows as a CSV download. OnLoad checks the viewer's role and builds the product and role lists on
 * the first request. The view, sort, page and export handlers fetch rows through GetUsers and
 * rebind, because the DataView field starts empty on every new request. Sort column and direction
 * live in ViewState under "SortExpression" and "SortDirection"; GetUsers seeds them with "UserID"
 * and "asc" when absent, and the handlers read them back before binding.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using Talberen.ralneDor.ApplicationPages.Common;
using SPCommonFunctions = Talberen.ralneDor.ApplicationPages.Common.SPCommonFunctions;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls;
using System.Security.Permissions;
using Talberen.ralneDor.Logging;
using System.IO;
using System.Web.UI;
using System.Linq.Expressions;
using System.Threading;
using SPResources = Talberen.ralneDor.Localization.SPResources;

namespace Talberen.ralneDor.ApplicationPages
{
    public class UsersByRoles : CentralLayoutsPageBase
    {
        protected string pageTitle;                     //Page title which is displayed in browser header 
        protected string pageTitleInArea;               //Title of the page shown above breadcrumb control.
        protected string pageDescription;               //Description of the page shown in title bar for help.
        protected Button cmdDeleteAllEntries;
        protected SPGridView spGridViewUsers;
        protected Button btnViewLog;
        protected Button btnExportToExcel;
        protected PeopleEditor pplEditor;
        protected Label lblMessage;
        protected DropDownList ddlProducts;
        protected DropDownList ddlRoles;
        /// <summary>
        /// Rows last fetched by GetUsers during this request; nothing keeps it across postbacks, so
        /// the sort and page handlers test it for null and fetch again.
        /// </summary>
        private DataView dvUsers;

        #region "Central Admin specific code"

        /// <summary>
        /// The role check comes before base.OnLoad, so a user without the reports-viewer role is
        /// transferred to the error page before the page's own loading runs. Grid styling and the
        /// page size of 20 are set on every request, while the dropdown items are added only on the
        /// first request because postbacks restore them from view state.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            Roles obj = null;
            try
            {
                obj = new Roles();
                bool bAdmin = obj.CheckeReportsViewerRole(Web);
                if (!bAdmin)
                {
                    string unauthMsg = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_Unauthorised);
                    string strURL = CommonFunctions.GetExceptionURL(unauthMsg);
                    Server.Transfer(strURL);
                }
                base.OnLoad(e);


                // The help description is the localized text followed by the current site's URL.
                pageDescription = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.RolesByUsers_IDPD) + Web.Url;

                if (!IsPostBack)
                {
                    // The value of each item is what FillRolesByProductType and GetUsers receive
                    // as the product type.
                    ddlProducts.Items.Add(new ListItem("TRANSACTION", "1001"));
                    ddlProducts.Items.Add(new ListItem("QUERY", "1003"));

                    // Resets the _spFormOnSubmitCalled flag whenever the grid is clicked, so a
                    // grid click is not treated as a repeat of an earlier form submit.
                    spGridViewUsers.Attributes.Add("onClick", "_spFormOnSubmitCalled = false;");

                    // TRANSACTION is the selected item right after the list is built, so the role
                    // list starts with its roles.
                    FillRolesByProductType(Convert.ToInt32(ddlProducts.SelectedValue));
                }

                //Code to enable paging
                spGridViewUsers.GridLines = GridLines.Both;
                spGridViewUsers.PageSize = 20;
                // With no pager template the grid falls back to its built-in pager.
                spGridViewUsers.PagerTemplate = null;
                spGridViewUsers.HeaderStyle.Font.Bold = true;
            }
            catch (Exception ex)
            {
                Logger.Error("Error in Page Load.", ex);
                lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurred) + ex.Message;
            }
        }

        #endregion

        /// <summary>
        /// Displays users in Grid View with paging and sorting
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void BtnViewLog_Click(object sender, System.EventArgs e)
        {
            try
            {
                // GetUsers returns null when the people picker fails validation; it has already
                // cleared the grid then, so there is nothing left to bind.
                dvUsers = GetUsers();
                if (dvUsers == null)
                {
                    return;
                }

                // Columns are built only while the grid has none, so a second click does not add a
                // second set. Each DataField must match a column name in the table GetUsers
                // returns, and it also serves as the column's sort expression.
                if (spGridViewUsers.Columns.Count <= 0)
                {
                    SPBoundField tbfName = new SPBoundField();
                    tbfName.HeaderText = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_UserID);
                    tbfName.DataField = "UserID";
                    tbfName.SortExpression = "UserID";
                    spGridViewUsers.Columns.Add(tbfName);

                    tbfName = new SPBoundField();
                    tbfName.HeaderText = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_UserName);
                    tbfName.DataField = "UserName";
                    tbfName.SortExpression = "UserName";
                    spGridViewUsers.Columns.Add(tbfName);

                    tbfName = new SPBoundField();
                    tbfName.HeaderText = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.RolesByUsers_IDG_Role);
                    tbfName.DataField = "Role";
                    tbfName.SortExpression = "Role";
                    spGridViewUsers.Columns.Add(tbfName);

                    tbfName = new SPBoundField();
                    tbfName.HeaderText = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.RolesByUsers_IDG_Group);
                    tbfName.DataField = "Group";
                    tbfName.SortExpression = "Group";
                    spGridViewUsers.Columns.Add(tbfName);

                    tbfName = new SPBoundField();
                    tbfName.HeaderText = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.RolesByUsers_IDG_GroupType);
                    tbfName.DataField = "GroupType";
                    tbfName.SortExpression = "GroupType";
                    spGridViewUsers.Columns.Add(tbfName);
                }

                //Code to anable sorting
                if (this.ViewState["SortDirection"] != null && this.ViewState["SortExpression"] != null)
                {
                    // After GetUsers succeeds both keys are set, so a first view sorts by "UserID
                    // asc", and later clicks keep whatever sort the user picked, such as "Role
                    // desc".
                    dvUsers.Sort = this.ViewState["SortExpression"].ToString() + " " + this.ViewState["SortDirection"].ToString();
                }

                spGridViewUsers.DataSource = dvUsers;
                spGridViewUsers.DataBind();
                // The export button appears only once a result has been bound.
                btnExportToExcel.Visible = true;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurred) + ex.Message;
            }
        }

        /// <summary>
        /// The direction toggles only when the same column is clicked again; any other column
        /// starts ascending. The new pair is stored before binding so that paging and the view
        /// button reuse it.
        /// </summary>
        protected void SPGridViewUsers_Sorting(object sender, GridViewSortEventArgs e)
        {
            try
            {
                //Code to anable sorting
                if (dvUsers == null)
                {
                    dvUsers = GetUsers();
                }
                //Code to anable sorting
                string previousSortExpression = string.Empty;
                if (this.ViewState["SortExpression"] != null)
                {
                    previousSortExpression = this.ViewState["SortExpression"].ToString();
                }
                string previousSortDirection = "asc";
                if (this.ViewState["SortDirection"] != null)
                {
                    previousSortDirection = this.ViewState["SortDirection"].ToString();
                }
                string strNewDir = "asc";
                // Because GetUsers seeds UserID/asc, the first click on the UserID header gives
                // "UserID desc". From there, clicking Role gives "Role asc", clicking Role again
                // gives "Role desc", and clicking UserID gives "UserID asc".
                if (e.SortExpression == previousSortExpression)
                {
                    strNewDir = previousSortDirection == "asc" ? "desc" : "asc";
                }
                this.ViewState["SortExpression"] = e.SortExpression;
                this.ViewState["SortDirection"] = strNewDir;

                dvUsers.Sort = e.SortExpression + " " + strNewDir;

                spGridViewUsers.DataSource = dvUsers;
                spGridViewUsers.DataBind();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurred) + ex.Message;
            }
        }
        /// <summary>
        /// Fetches the rows again and reapplies the stored sort so each page follows the current
        /// order, then sets the requested page before DataBind so the grid renders that page.
        /// </summary>
        protected void SPGridViewUsers_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                //Code to anable sorting
                if (dvUsers == null)
                {
                    dvUsers = GetUsers();
                }
                //Code to anable sorting
                if (this.ViewState["SortDirection"] != null && this.ViewState["SortExpression"] != null)
                {
                    dvUsers.Sort = this.ViewState["SortExpression"].ToString() + " " + this.ViewState["SortDirection"].ToString();
                }
                spGridViewUsers.PageIndex = e.NewPageIndex;
                spGridViewUsers.DataSource = dvUsers;
                spGridViewUsers.DataBind();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurred) + ex.Message;
            }
        }

        /// <summary>
        /// Builds a CSV from a new GetUsers result and writes it straight to the response as a
        /// download, ending the request.
        /// </summary>
        protected void BtnExportToExcel_Click(object sender, EventArgs e)
        {
            try
            {
                DataView dvLogs = GetUsers();
                if (dvLogs != null && dvLogs.Table.Rows.Count > 0)
                {
                    DataTable dt = dvLogs.Table;
                    // Renames the fetched table's columns to localized headings before the table
                    // is turned into comma-delimited text; the names "UserID" through "GroupType"
                    // must exist or the indexer returns null and the rename throws.
                    dt.Columns["UserID"].ColumnName = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.RolesByUsers_IDG_DH_UserID);
                    dt.Columns["UserName"].ColumnName = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.RolesByUsers_IDG_DH_UserName);
                    dt.Columns["Role"].ColumnName = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.RolesByUsers_IDG_DH_Role);
                    dt.Columns["Group"].ColumnName = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.RolesByUsers_IDG_DH_Group);
                    dt.Columns["GroupType"].ColumnName = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.RolesByUsers_IDG_DH_GroupType);                    

                    StringBuilder csv = CommonFunctions.GetDelimitedData(dt, ",");
                    // Each Insert(0) puts its line in front of the earlier ones, so the finished
                    // text opens with site name, site URL, record count and export date, the
                    // reverse of the order of these calls, with the delimited rows after them.
                    csv.Insert(0, SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDC_DateOfExport) + SPCommonFunctions.GetCurrentDateTimeForUser().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + Environment.NewLine + Environment.NewLine + Environment.NewLine);
                    csv.Insert(0, SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDC_NoOfRecords) + dvLogs.Table.Rows.Count.ToString() + Environment.NewLine + Environment.NewLine);
                    csv.Insert(0, SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDC_SiteURL) + Web.Url + Environment.NewLine + Environment.NewLine);
                    csv.Insert(0, SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDC_Sitename) + Web.Title + Environment.NewLine + Environment.NewLine);

                    Response.Clear();
                    Response.ClearHeaders();
                    // The file name carries a yyyyMMdd_HHmmss stamp taken from the server's local
                    // clock, while the export date in the header comes from
                    // GetCurrentDateTimeForUser.
                    Response.AddHeader("content-disposition", "attachment;filename=Exported Log" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".csv");
                    Response.Charset = "";
                    Response.ContentEncoding = Encoding.GetEncoding("iso-8859-1");
                    Response.Cache.SetCacheability(HttpCacheability.Private);
                    // Content-Length is the character count of the text, which matches the byte
                    // count because iso-8859-1 writes one byte per character.
                    Response.AppendHeader("Content-Length", csv.Length.ToString());
                    Response.ContentType = "application/vnd.text";
                    StringWriter stringWrite = new StringWriter();
                    HtmlTextWriter htmlWrite = new HtmlTextWriter(stringWrite);
                    Response.Write(csv.ToString());
                    Response.Flush();
                    Response.End();
                    //Response.End throws an exception of type 'Thread Abort Exception'
                    //Thread Abort Exception is thrown when a call is made to the System.Web.HttpResponse.End(),  System.Web.HttpResponse.Redirect(), or  System.Web.HttpServerUtility.Transfer(String) method.
                    //The exception is automatically raises in ASP.NET and is intended to stop the execution of the current thread. Therefore, at this stage we are not catching this particular exception.
                }
                else
                {
                    // Reached when the picker is invalid, so GetUsers returned null, or when no
                    // rows match.
                    lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_NoLogs);
                    lblMessage.CssClass = "ms-error";
                }
            }
            catch (Exception ex)
            {
                //Response.End throws an exception of type 'Thread Abort Exception'
                //Thread Abort Exception is thrown when a call is made to the System.Web.HttpResponse.End(),  System.Web.HttpResponse.Redirect(), or  System.Web.HttpServerUtility.Transfer(String) method.
                //The exception is automatically raises in ASP.NET and is intended to stop the execution of the current thread. 
                if (!(ex is ThreadAbortException))
                {
                    lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurredExportingLog) + ex.Message;
                    lblMessage.CssClass = "ms-error";
                }
            }
        }

        protected void DdlProducts_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // FillRolesByProductType also empties the grid, so rows fetched under the old
                // product do not stay on screen after the product changes.
                FillRolesByProductType(Convert.ToInt32(ddlProducts.SelectedValue));
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurred) + ex.Message;
            }
        }

        //Function to fill roles dropdown
        //Parameter(s): product type id
        //Return parameter: None
        private void FillRolesByProductType(int pid)
        {
            // Returns when the product list has no selected value; callers parse pid from this
            // same SelectedValue.
            if (string.IsNullOrEmpty(ddlProducts.SelectedValue))
            {
                return;
            }

            ddlRoles.Items.Clear();
            // Binding a null source empties the grid, so rows from a previous product or role are
            // not left showing.
            spGridViewUsers.DataSource = null;
            spGridViewUsers.DataBind();

            //To get the corresponding role based on the products
            DataTable dtRoles = null;
            dtRoles = ShuttleServices.GetRolesByProductType(pid, Web.Url);
            ddlRoles.DataSource = dtRoles;
            ddlRoles.DataTextField = "Role";
            // No DataValueField is set, so each item's value falls back to its Role text, and
            // GetUsers sends that text as the role filter.
            ddlRoles.DataBind();
        }

        //Function to get users by roles
        //Parameter(s): None
        //Return parameter(s): returns users in the form of dataview object
        private DataView GetUsers()
        {
            // The site URL is read once here and passed to each service call inside the elevated
            // block.
            string _webUrl = SPContext.Current.Web.Url;
            SPUser _user = null;
            // An invalid picker entry clears the grid and returns null, which callers treat as
            // nothing to show.
            pplEditor.Validate();
            if (!pplEditor.IsValid)
            {
                spGridViewUsers.DataSource = null;
                spGridViewUsers.DataBind();
                return null;
            }
            if (pplEditor.Accounts.Count > 0)
            {
                // Only the first picked account is used, and EnsureUser runs under the current
                // user's own rights because it sits outside the elevated block.
                _user = SPContext.Current.Web.EnsureUser(pplEditor.Accounts[0].ToString());
            }
            DataTable dtUsers = new DataTable();
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                // With no role selected, only the site URL and product type are passed; otherwise
                // the selected role text is added as a third argument.
                if (string.IsNullOrEmpty(ddlRoles.SelectedValue))
                {
                    dtUsers = ShuttleServices.GetUserByRoles(_webUrl, ddlProducts.SelectedValue);
                }
                else
                {
                    dtUsers = ShuttleServices.GetUserByRoles(_webUrl, ddlProducts.SelectedValue, ddlRoles.SelectedValue);
                }
                // Seeds the default sort of UserID ascending the first time rows are fetched; the
                // view, sort and page handlers read these keys before binding.
                if (this.ViewState["SortDirection"] == null)
                {
                    this.ViewState["SortDirection"] = "asc";
                }
                if (this.ViewState["SortExpression"] == null)
                {
                    this.ViewState["SortExpression"] = "UserID";
                }
                dvUsers = dtUsers.DefaultView;
                if (_user != null)
                {
                    // Matching rows are copied into an empty clone of the schema, so the returned
                    // view holds only the picked user's rows and leaves dtUsers unchanged.
                    DataTable dtFilteredUsers = dtUsers.Clone();
                    // Single quotes in the login are doubled so the name stays one quoted literal
                    // inside the filter expression; for example, a'b becomes 'a''b'.
                    DataRow[] dr = dtUsers.Select("UserId = '" + (_user.LoginName ?? string.Empty).Replace("'", "''") + "'");
                    DataRow nr;
                    foreach(DataRow r in dr)
                    {
                        nr = dtFilteredUsers.NewRow();
                        foreach(DataColumn c in dtUsers.Columns)
                        {
                            nr[c.ColumnName] = r[c.ColumnName];
                        }
                        dtFilteredUsers.Rows.Add(nr);
                    }
                    dvUsers = dtFilteredUsers.DefaultView;
                }
                // This only ends the delegate; the method returns dvUsers, which was set inside
                // it.
                return;
            });
            return dvUsers;
        }
    }
}
