/*
 * Shows the history of timer jobs on a SharePoint application page in a paged, sortable grid,
 * filtered by product, operation, creator and file name. On the first request OnLoad fills both
 * drop-downs, each with an "All" entry of value "0", and localizes the labels. If the FileURL
 * query string holds a job id, OnLoad also looks up that job's file URL, puts it in the file name
 * box and shows its history at once. BtnViewLog_Click and DisplayHistoryByFileUrl read the filters
 * through GetTimerJobHistoryDataView, add the grid columns when the grid has none, and bind. The
 * paging and sorting handlers fetch the rows again, and keep the sort column and direction in
 * ViewState so paging keeps the chosen order.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.Localization.Resources;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// Page code-behind whose controls are declared as protected fields so the markup can wire them
    /// up. Every event handler catches its own exceptions and writes a localized prefix plus the
    /// exception message into lblMessage, so failures show on the page and do not escape the
    /// request.
    /// </summary>
    public class TimerJobHistory : CentralLayoutsPageBase
    {
        protected string pageTitle;
        protected string pageTitleInArea;
        protected string pageDescription;
        protected Label lblMessage;
        protected Label lblProduct;
        protected Label lblErrorCode;
        protected Label lblCreatedBy;
        protected Label lblFileName;
        protected Button btnViewLog;
        protected SPGridView grdJobItems;
        /// <summary>
        /// Rows for the grid, filled within a single request only; a new page instance starts with
        /// null here on each postback, which is why the paging and sorting handlers fetch the data
        /// again when it is null.
        /// </summary>
        protected DataView dvTimerJobHistory;
        protected HyperLink hlnkManageTimerJobs;
        protected DropDownList ddlProduct;
        protected DropDownList ddlErrorCode;
        protected PeopleEditor pplEditor;
        protected TextBox txtFileName;
        protected Panel pnlSortingTimerJobHistory;
        /// <summary>
        /// Holds the file URL read for the job id on the first request, or otherwise the file name
        /// box text.
        /// </summary>
        private string strFileURL = string.Empty;
        /// <summary>
        /// Job id parsed from the FileURL query string; it is set only when that parameter is
        /// present on the first request.
        /// </summary>
        private int intJobId;
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                base.OnLoad(e);
                Logger.Debug("Page load started.");
                // The link back to the job management page is built from the current raw URL, so
                // it carries over whatever path and query the request came in with.
                this.hlnkManageTimerJobs.NavigateUrl = CommonFunctions.ReplaceURL(Request.RawUrl, "ManageTimerJobs.aspx");
                Roles objRoles = new Roles();
                objRoles.CheckralneDorSiteAdmin(Web);

                // Grid settings are applied on every request, before the postback check, so they
                // hold for first loads and postbacks alike; with a page size of 20, 45 rows give
                // three pages, with 5 rows on the last.
                this.grdJobItems.GridLines = GridLines.Both;
                this.grdJobItems.PageSize = 20;
                this.grdJobItems.PagerTemplate = null;

                this.grdJobItems.HeaderStyle.Font.Bold = true;

                // Binding and labelling happen only on the first request. Rebinding on a postback
                // would rebuild the drop-down items and reset each selection to the "All" entry at
                // index 0, losing the user's filter choices.
                if (!Page.IsPostBack)
                {
                    BindProductsDropDown();
                    BindErrorCodesDropDown();

                    lblProduct.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName,
                                                    () => Talberen_Products.IDC_Product);
                    lblErrorCode.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName,
                                                    () => Talberen_Products.IDC_Operation);
                    lblCreatedBy.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName,
                                                    () => Talberen_Products.IDC_CreatedBy);
                    lblFileName.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName,
                                                    () => Talberen_Products.TimerJobHistory_IDC_FileName);

                    this.btnViewLog.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName,
                                                    () => Talberen_Products.TimerJobHistory_IDC_ViewHistory);
                    this.pnlSortingTimerJobHistory.GroupingText = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName,
                                                    () => Talberen_Products.TimerJobHistory_IDC_PanelGroupingText);

                    // The FileURL parameter carries a numeric job id, not a URL. A non-numeric
                    // value makes Convert.ToInt32 throw, and a job with no detail rows makes
                    // Rows[0] throw; either way the catch below shows the error and the grid stays
                    // empty.
                    if (!string.IsNullOrEmpty(Request.QueryString["FileURL"]))
                    {
                        Logger.Debug("Query String not null. Entering page after file hyperlink click on Scheduled jobs page.");
                        Logger.Debug("Query String = " + Request.QueryString["FileURL"]);
                        intJobId = Convert.ToInt32(Request.QueryString["FileURL"]);

                        ScheduledJobService objScheduledJobService = new ScheduledJobService();
                        DataTable dtScheduledJobDetail = objScheduledJobService.GetScheduledJobDetails(intJobId);

                        strFileURL = dtScheduledJobDetail.Rows[0]["FileURL"].ToString();
                        Logger.Debug("FileName = " + strFileURL);

                        txtFileName.Text = strFileURL;
                        // On this path the history is shown without the user clicking View. The
                        // drop-downs were bound just above and are still on "All", so only the
                        // file name acts as a filter.
                        DisplayHistoryByFileUrl(strFileURL);
                    }
                    else
                    {
                        // Without a job id the field takes whatever text the file name box holds
                        // on the first request.
                        strFileURL = txtFileName.Text;
                    }
                }
                Logger.Debug("Page load ended.");
            }
            catch (Exception objExp)
            {
                Logger.Error("Error occured: ", objExp);
                lblMessage.CssClass = "ms-error";
                // The raw exception message is appended to the localized text, so the user sees
                // the underlying error detail.
                lblMessage.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName,
                                                    () => Talberen_Products.TimerJobHistory_IDM_ErrorLoading) + objExp.Message.ToString();
            }
        }
        /// <summary>
        /// Runs a search with the current filter controls and binds the result. No stored sort is
        /// applied here, so a new search shows rows in the order the data layer returns them, even
        /// if the user sorted earlier.
        /// </summary>
        protected void BtnViewLog_Click(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");
                this.dvTimerJobHistory = GetTimerJobHistoryDataView();
                if (this.dvTimerJobHistory == null)
                    return;

                // The columns are added only while the grid has none, so later calls do not add
                // duplicates. Each DataField must match a column name in the table from
                // GetTimerJobHistoryView exactly, including the spaced upper-case names such as
                // "CREATED BY", or binding fails and the catch reports it.
                if (this.grdJobItems.Columns.Count <= 0)
                {
                    Logger.Debug("ManageTimerJobHistory - Creating GridView Columns");
                    SPBoundField boundField = new SPBoundField();
                    boundField.HeaderText = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.TimerJobHistory_IDG_Filename);
                    boundField.DataField = "FileName";
                    boundField.SortExpression = "FileName";
                    grdJobItems.Columns.Add(boundField);

                    boundField = new SPBoundField();
                    boundField.HeaderText = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.IDG_UserName);
                    boundField.DataField = "UserName";
                    boundField.SortExpression = "UserName";
                    grdJobItems.Columns.Add(boundField);

                    boundField = new SPBoundField();
                    boundField.HeaderText = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.TimerJobHistory_IDG_Operation);
                    boundField.DataField = "OPERATION";
                    boundField.SortExpression = "OPERATION";
                    grdJobItems.Columns.Add(boundField);

                    boundField = new SPBoundField();
                    boundField.HeaderText = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.TimerJobHistory_IDG_CreatedBy);
                    boundField.DataField = "CREATED BY";
                    boundField.SortExpression = "CREATED BY";
                    grdJobItems.Columns.Add(boundField);

                    boundField = new SPBoundField();
                    boundField.HeaderText = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.TimerJobHistory_IDG_ReviewedBy);
                    boundField.DataField = "REVIEWED BY";
                    boundField.SortExpression = "REVIEWED BY";
                    grdJobItems.Columns.Add(boundField);

                    boundField = new SPBoundField();
                    boundField.HeaderText = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.TimerJobHistory_IDG_LastActivityTime);
                    boundField.DataField = "LAST RUN TIME";
                    boundField.SortExpression = "LAST RUN TIME";
                    grdJobItems.Columns.Add(boundField);

                    boundField = new SPBoundField();
                    boundField.HeaderText = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.IDG_ErrorMsg);
                    boundField.DataField = "Message";
                    boundField.SortExpression = "Message";
                    grdJobItems.Columns.Add(boundField);
                }

                // Binding keeps the current PageIndex, so a search started while on page 3 stays
                // on page 3 if the new result is long enough.
                this.grdJobItems.DataSource = this.dvTimerJobHistory;
                this.grdJobItems.DataBind();
                Logger.Debug("Exiting...");
            }
            catch (Exception objExp)
            {
                Logger.Error("Error occured: ", objExp);
                lblMessage.CssClass = "ms-error";
                lblMessage.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName,
                                                    () => Talberen_Products.TimerJobHistory_IDM_ErrorLoading) + objExp.Message.ToString();
            }
        }

        /// <summary>
        /// Moves the grid to another page. The rows are read again from the filter controls as they
        /// were posted, so filters changed without clicking View take effect here too.
        /// </summary>
        protected void GrdJobItems_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");
                if (this.dvTimerJobHistory == null)
                {
                    this.dvTimerJobHistory = GetTimerJobHistoryDataView();
                }

                // The stored sort is applied again so every page follows the order the user chose.
                // For example, after two clicks on the UserName header, ViewState holds "UserName"
                // and "desc", so Sort becomes "UserName desc". Both keys must be present,
                // otherwise the returned order is used.
                if ((ViewState["SortDirection"] != null) && (ViewState["SortExpression"] != null))
                {
                    this.dvTimerJobHistory.Sort = ViewState["SortExpression"].ToString() + " " +
                                                    ViewState["SortDirection"].ToString();
                }

                // The new index is set before binding; GridView does not change the page on its
                // own when the PageIndexChanging event is handled in code.
                this.grdJobItems.PageIndex = e.NewPageIndex;
                this.grdJobItems.DataSource = this.dvTimerJobHistory;
                this.grdJobItems.DataBind();
                Logger.Debug("Exiting...");
            }
            catch (Exception objExp)
            {
                Logger.Error("Error occured: ", objExp);
                lblMessage.CssClass = "ms-error";
                lblMessage.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName,
                                                    () => Talberen_Products.IDM_ErrorOccurred) + objExp.Message;
            }
        }

        /// <summary>
        /// Sorts by the clicked header, flipping the direction when the same header is clicked
        /// again. For example, a first click on FileName, with nothing stored, gives "asc". A
        /// second click finds "FileName" and "asc" stored and gives "desc". A later click on
        /// UserName gives "asc" again, because the expression differs.
        /// </summary>
        protected void GrdJobItems_Sorting(object sender, GridViewSortEventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");
                if (this.dvTimerJobHistory == null)
                {
                    this.dvTimerJobHistory = GetTimerJobHistoryDataView();
                }
                string strSortExpression = string.Empty;
                if (ViewState["SortExpression"] != null)
                {
                    strSortExpression = ViewState["SortExpression"].ToString();
                }
                // The stored direction is only consulted when the clicked expression equals the
                // stored one; otherwise a new column always starts ascending.
                string strSortDirection = "asc";
                if (ViewState["SortDirection"] != null)
                {
                    strSortDirection = ViewState["SortDirection"].ToString();
                }
                string strNewSortDirection = "asc";
                if (e.SortExpression == strSortExpression)
                {
                    strNewSortDirection = (strSortDirection == "asc") ? "desc" : "asc";
                }
                // Both values are saved in ViewState before binding, so the paging handler can
                // sort the same way on later postbacks.
                ViewState["SortExpression"] = e.SortExpression;
                ViewState["SortDirection"] = strNewSortDirection;

                this.dvTimerJobHistory.Sort = e.SortExpression + " " + strNewSortDirection;
                this.grdJobItems.DataSource = this.dvTimerJobHistory;
                this.grdJobItems.DataBind();
                Logger.Debug("Exiting...");
            }
            catch (Exception objExp)
            {
                Logger.Error("Error occured: ", objExp);
                lblMessage.CssClass = "ms-error";
                lblMessage.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName,
                                                    () => Talberen_Products.IDM_ErrorOccurred) + objExp.Message;
            }
        }

        /// <summary>
        /// Fills the product filter with names shown and ids as values, for the current site URL
        /// and user login. The "All" entry is inserted after DataBind, since binding rebuilds the
        /// items and would drop an entry added earlier. Its value "0" is the sentinel
        /// GetTimerJobHistoryDataView treats as no product chosen, so a real product with id 0
        /// could not be told apart from "All".
        /// </summary>
        private void BindProductsDropDown()
        {
            Logger.Debug("Entering...");
            QueuedJobLogManager objQueuedJobLogManager = new QueuedJobLogManager();

            DataTable dtProductsList = objQueuedJobLogManager.GetProductsList(Web.Url, Web.CurrentUser.LoginName);
            this.ddlProduct.DataSource = dtProductsList;
            this.ddlProduct.DataTextField = "ProductName";
            this.ddlProduct.DataValueField = "ProductId";
            this.ddlProduct.DataBind();

            ListItem defaultItem = new ListItem(SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName,
                                                    () => Talberen_Common.IDC_All), "0");
            this.ddlProduct.Items.Insert(0, defaultItem);
            this.ddlProduct.SelectedIndex = 0;
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Fills the operation filter with OPERATION as both text and value. "All" again uses the
        /// sentinel "0", so an operation literally named "0" would be read as no filter.
        /// </summary>
        private void BindErrorCodesDropDown()
        {
            Logger.Debug("Entering...");
            QueuedJobLogManager objQueuedJobLogManager = new QueuedJobLogManager();

            DataTable dtErrorCodeList = objQueuedJobLogManager.GetErrorCodes(Web.Url, Web.CurrentUser.LoginName);
            this.ddlErrorCode.DataSource = dtErrorCodeList;
            this.ddlErrorCode.DataTextField = "OPERATION";
            this.ddlErrorCode.DataValueField = "OPERATION";
            this.ddlErrorCode.DataBind();
            ListItem defaultItem = new ListItem(SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName,
                                                    () => Talberen_Common.IDC_All), "0");
            this.ddlErrorCode.Items.Insert(0, defaultItem);
            this.ddlErrorCode.SelectedIndex = 0;
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Turns the filter controls into arguments for GetTimerJobHistoryView and returns the
        /// default view of the resulting table. Unchosen filters are passed as 0 for the product
        /// and empty strings for the others. For example, "All" products, operation "X", no person
        /// and file name "a.docx" become 0, "X", "a.docx" and "".
        /// </summary>
        private DataView GetTimerJobHistoryDataView()
        {
            Logger.Debug("Entering...");
            int intPKCompanyID = 0;
            string strFileName = string.Empty;
            string strOperation = string.Empty;
            string strCreatedBy = string.Empty;
            if (this.ddlProduct.SelectedValue != "0")
            {
                Logger.Debug("Product selected" + this.ddlProduct.SelectedValue);
                // The product value is an id bound from ProductId, so Convert.ToInt32 expects a
                // numeric value; anything else throws to the caller's catch.
                intPKCompanyID = Convert.ToInt32(this.ddlProduct.SelectedValue);
            }
            if (this.ddlErrorCode.SelectedValue != "0")
            {
                Logger.Debug("Error code selected" + this.ddlErrorCode.SelectedValue);
                strOperation = this.ddlErrorCode.SelectedValue;
            }
            // Only the first entity's Key is used as the creator filter, so picking several people
            // filters by the first one alone.
            if (this.pplEditor.Accounts.Count > 0)
            {
                strCreatedBy = ((PickerEntity)this.pplEditor.Entities[0]).Key;
            }
            Logger.Debug("UserName Selected" + strCreatedBy);
            // The file name box is read every time, which is how DisplayHistoryByFileUrl passes
            // its URL in: it writes the box before calling this method.
            strFileName = this.txtFileName.Text;

            Roles objRoles = new Roles();
            bool blnIsAdmin = objRoles.CheckralneDorSiteAdmin(Web);
            Logger.Debug("blnIsAdmin : " + blnIsAdmin);

            QueuedJobLogManager objQueuedJobLogManager = new QueuedJobLogManager();
            // The file name argument comes before the creator argument here, which is the reverse
            // of the order in which they were read above; callers of the manager must keep this
            // order.
            DataTable dtHistoryRows = objQueuedJobLogManager.GetTimerJobHistoryView(Web.Url, blnIsAdmin, Web.CurrentUser.LoginName, intPKCompanyID, strOperation, strFileName, strCreatedBy);
            Logger.Debug("Exiting...");

            // DefaultView is the view the grid sorts through; setting its Sort in the handlers
            // reorders the rows without another fetch.
            return dtHistoryRows.DefaultView;
        }

        /// <summary>
        /// Shows history for one file by placing its URL in the file name box, then running the
        /// normal filtered fetch and binding the result.
        /// </summary>
        private void DisplayHistoryByFileUrl(string pstrFileUrl)
        {
            try
            {
                Logger.Debug("Entering...");
                Roles objRoles = new Roles();
                bool blnIsAdmin = objRoles.CheckralneDorSiteAdmin(Web);
                Logger.Debug("blnIsAdmin : " + blnIsAdmin);

                // This must come before GetTimerJobHistoryDataView, which reads the file name only
                // from this text box.
                this.txtFileName.Text = pstrFileUrl;

                QueuedJobLogManager objQueuedJobLogManager = new QueuedJobLogManager();

                this.dvTimerJobHistory = GetTimerJobHistoryDataView();
                if (this.dvTimerJobHistory == null)
                    return;

                // This is the same seven-column set built in BtnViewLog_Click. Whichever path runs
                // first adds the columns, so both lists must stay identical or the grid's layout
                // will depend on how the page was reached.
                if (this.grdJobItems.Columns.Count <= 0)
                {
                    Logger.Debug("ManageTimerJobHistory - Creating GridView Columns");
                    SPBoundField boundField = new SPBoundField();
                    boundField.HeaderText = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.TimerJobHistory_IDG_Filename);
                    boundField.DataField = "FileName";
                    boundField.SortExpression = "FileName";
                    grdJobItems.Columns.Add(boundField);

                    boundField = new SPBoundField();
                    boundField.HeaderText = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.IDG_UserName);
                    boundField.DataField = "UserName";
                    boundField.SortExpression = "UserName";
                    grdJobItems.Columns.Add(boundField);

                    boundField = new SPBoundField();
                    boundField.HeaderText = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.TimerJobHistory_IDG_Operation);
                    boundField.DataField = "OPERATION";
                    boundField.SortExpression = "OPERATION";
                    grdJobItems.Columns.Add(boundField);

                    boundField = new SPBoundField();
                    boundField.HeaderText = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.TimerJobHistory_IDG_CreatedBy);
                    boundField.DataField = "CREATED BY";
                    boundField.SortExpression = "CREATED BY";
                    grdJobItems.Columns.Add(boundField);

                    boundField = new SPBoundField();
                    boundField.HeaderText = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.TimerJobHistory_IDG_ReviewedBy);
                    boundField.DataField = "REVIEWED BY";
                    boundField.SortExpression = "REVIEWED BY";
                    grdJobItems.Columns.Add(boundField);

                    boundField = new SPBoundField();
                    boundField.HeaderText = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.TimerJobHistory_IDG_LastActivityTime);
                    boundField.DataField = "LAST RUN TIME";
                    boundField.SortExpression = "LAST RUN TIME";
                    grdJobItems.Columns.Add(boundField);

                    boundField = new SPBoundField();
                    boundField.HeaderText = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName, () => Talberen_Products.IDG_ErrorMsg);
                    boundField.DataField = "Message";
                    boundField.SortExpression = "Message";
                    grdJobItems.Columns.Add(boundField);
                }

                // The grid is bound with no stored sort, matching the View button path.
                this.grdJobItems.DataSource = this.dvTimerJobHistory;
                this.grdJobItems.DataBind();
                Logger.Debug("Exiting...");
            }
            catch (Exception objExp)
            {
                Logger.Error("Error occured: ", objExp);
                lblMessage.CssClass = "ms-error";
                lblMessage.Text = SPResources.GetLocalizedString(Talberen_Products.ResourceManager.BaseName,
                                                    () => Talberen_Products.TimerJobHistory_IDM_ErrorLoading) + objExp.Message.ToString();
            }
        }
    }
}
