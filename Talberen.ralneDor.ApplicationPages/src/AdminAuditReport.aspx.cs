/*
 * Builds an audit log report page for users who hold the reports-viewer role. OnLoad checks that
 * role, fills the user and configuration-type filters on the first request and sets up the grid.
 * View Log, sorting and paging each call GetAuditLogDataView again, which turns the date, user and
 * configuration-type selections into AuditLogManager queries for the current site's configuration
 * ID. The chosen sort column and direction persist across postbacks in ViewState under
 * "SortExpression" and "SortDirection", while the loaded data view lasts only for one request.
 * Before display, document library configuration values get their library titles and the table is
 * localized; the export writes a tab-delimited text file with a summary header instead.
 */
namespace Talberen.ralneDor.ApplicationPages
{
    using ApplicationPages.Common;
    using BusinessAccessLayer;
    using DataAccessLayer;
    using Logging;
    using Localization;
    using Localization.Resources;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Linq.Expressions;
    using System.Threading;
    using Configuration;
    using Microsoft.SharePoint.WebControls;
    using Newtonsoft.Json;
    using System.IO;

    /// <summary>
    /// AdminAuditReport Class
    /// </summary>
    public class AdminAuditReport : CentralLayoutsPageBase
    {
        /// <summary>
        /// These three strings are assigned in OnLoad on every request, postbacks included, before
        /// the first-load check, so each rendering of the page gets them again.
        /// </summary>
        protected string strPageTitle;
        protected string strPageTitleInArea;
        protected string strPageDescription;

        protected SPGridView spGridViewAuditLog;
        protected System.Web.UI.WebControls.Button btnViewLog;
        protected System.Web.UI.WebControls.Button btnExport;
        protected DateTimeControl dtStartDate;
        protected DateTimeControl dtEndDate;
        protected System.Web.UI.WebControls.Label lblMessage;
        protected System.Web.UI.WebControls.DropDownList ddlShuttleUserName;
        protected System.Web.UI.WebControls.DropDownList ddlConfigurationType;
        protected System.Web.UI.WebControls.Label lblStartDate;
        protected System.Web.UI.WebControls.Label lblEndDate;
        protected System.Web.UI.WebControls.Label lblShuttleUserName;
        protected System.Web.UI.WebControls.Label lblConfigurationType;
        protected System.Web.UI.WebControls.Panel pnlExpressionBuilder;

        /// <summary>
        /// stores new keys
        /// </summary>
        private static Dictionary<int, string> dictNewKeys = new Dictionary<int, string>();

        /// <summary>
        /// stores old keys
        /// </summary>
        private static Dictionary<int, string> dictOldValues = new Dictionary<int, string>();
        
        /// <summary>
        /// Audit Log Dataview stores the audit records generated
        /// </summary>
        private DataView dvAuditLog;

        /// <summary>
        /// Raises the System.Web.UI.Control.Load event.
        /// </summary>
        /// <param name="e">The System.EventArgs object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            // The role check runs before base.OnLoad, so a user without the reports-viewer role is
            // handed to the exception page by Server.Transfer before the Load event is raised for
            // this page.
            Roles objRole = null;
            try
            {
                // Checks the Reports Viewer role for current user
                // If Current user is not in this role redirects to Error Page.
                objRole = new Roles();
                bool roleStatus = objRole.CheckeReportsViewerRole(this.Web);
                if (roleStatus == false)
                {
                    string unauthorisedURL;
                    // The localized unauthorised message comes from the common resources and is
                    // passed to GetExceptionURL, whose result is the address the request is
                    // transferred to.
                    unauthorisedURL = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_Unauthorised);//"You are not authorized to access this page";
                    string strExceptionUrl = CommonFunctions.GetExceptionURL(unauthorisedURL);
                    Server.Transfer(strExceptionUrl);
                }

                // base.OnLoad raises the Load event; it runs only after the role check has passed.
                base.OnLoad(e);

                this.strPageTitle = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AdminAuditReport_IDPT); //"Admin Log"
                this.strPageTitleInArea =Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AdminAuditReport_IDPT_InArea); //Administration Reports
                // The site URL is appended directly to the localized description text, and no
                // separator is added here.
                this.strPageDescription = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AdminAuditReport_IDPD) + this.Web.Url; // "View audit log information." + this.Web.Url;

                // Labels, button texts, the panel caption and both drop-downs are set only on the
                // first request. On postbacks these controls keep their state, and rebinding the
                // drop-downs would reset the user's selections to the "All" item at index 0.
                if (!this.Page.IsPostBack)
                {
                    // Both drop-downs get an "All" item with value "0" at index 0, and
                    // GetAuditLogDataView treats "0" as no filter for that field.
                    this.BindShuttleUserDropDown();
                    this.BindConfigurationTypeDropDown();

                    this.lblStartDate.Text = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDC_StartDate); // "Start Date"
                    this.lblEndDate.Text = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDC_EndDate);// "End Date"
                    this.lblShuttleUserName.Text = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AdminAuditReport_IDC_Username);// "Username"
                    this.lblConfigurationType.Text = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AdminAuditReport_IDC_Configuration);//"Configuration"
                    this.btnViewLog.Text = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDC_ViewLog); //"View Log";
                    this.btnExport.Text = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AdminAuditReport_IDC_ExportLog); // "Export Log";
                    this.pnlExpressionBuilder.GroupingText = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AdminAuditReport_IDC_PanelGroupingText);// "Select Options";
                    // Each click inside the grid sets SharePoint's client-side
                    // _spFormOnSubmitCalled flag back to false. This keeps an earlier submit on
                    // the page from blocking the grid's own sort and paging postbacks.
                    this.spGridViewAuditLog.Attributes.Add("onClick", "_spFormOnSubmitCalled = false;");
                }

                // These grid settings sit outside the first-load block, so they are applied on
                // every request; each page shows 20 rows.
                this.spGridViewAuditLog.GridLines = System.Web.UI.WebControls.GridLines.Both;
                this.spGridViewAuditLog.PageSize = 20;
                // Clearing the pager template lets the grid render its built-in pager, which
                // raises PageIndexChanging.
                this.spGridViewAuditLog.PagerTemplate = null;
                this.spGridViewAuditLog.HeaderStyle.Font.Bold = true;
            }
            catch (Exception ex)
            {
                // Any failure in the role check, resource lookup or drop-down binding is logged
                // and shown in lblMessage with the exception text, and the page still renders.
                Logger.Error("Error in Page Load.", ex);
                this.lblMessage.Text = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurred) + ex.Message;
            }
        }       


        /// <summary>
        /// Event handler for view log button click
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event EventArgs</param>
        protected void BtnViewLog_Click(object sender, EventArgs e)
        {
            try
            {
                // Queries the log again from the current filter controls. The same call also shows
                // or hides the export button, depending on whether any rows came back.
                this.dvAuditLog = this.GetAuditLogDataView();

                // When no view is returned, nothing is bound and the grid keeps what it showed
                // before.
                if (this.dvAuditLog == null)
                {
                    return;
                }

                // Columns are created only while the grid has none. The grid restores its column
                // collection on postback, so adding the columns on every click would duplicate all
                // six.
                if (this.spGridViewAuditLog.Columns.Count <= 0)
                {
                    SPBoundField dateField = new SPBoundField();
                    dateField.HeaderText = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AdminAuditReport_IDG_Date); ;
                    // Each DataField and SortExpression must match a column name in the table from
                    // AuditLogManager.GetAuditLog. The sorting handler writes the sort expression
                    // directly into DataView.Sort.
                    dateField.DataField = "DATE";
                    dateField.SortExpression = "DATE";
                    this.spGridViewAuditLog.Columns.Add(dateField);

                    SPBoundField userNameField = new SPBoundField();
                    userNameField.HeaderText = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AdminAuditReport_IDG_Username);
                    userNameField.DataField = "USER NAME";
                    userNameField.SortExpression = "USER NAME";
                    this.spGridViewAuditLog.Columns.Add(userNameField);

                    SPBoundField configTypeField = new SPBoundField();
                    configTypeField.HeaderText = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AdminAuditReport_IDG_ConfigType);
                    configTypeField.DataField = "CONFIGURATION TYPE";
                    configTypeField.SortExpression = "CONFIGURATION TYPE";
                    this.spGridViewAuditLog.Columns.Add(configTypeField);

                    SPBoundField actionField = new SPBoundField();
                    actionField.HeaderText = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AdminAuditReport_IDG_Action);
                    actionField.DataField = "ACTION";
                    actionField.SortExpression = "ACTION";
                    this.spGridViewAuditLog.Columns.Add(actionField);

                    SPBoundField newValueField = new SPBoundField();
                    newValueField.HeaderText = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AdminAuditReport_IDG_NewValues);
                    newValueField.DataField = "NEW VALUES";
                    newValueField.SortExpression = "NEW VALUES";
                    this.spGridViewAuditLog.Columns.Add(newValueField);

                    SPBoundField oldValue = new SPBoundField();
                    oldValue.HeaderText = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AdminAuditReport_IDG_OldValues);
                    oldValue.DataField = "OLD VALUES";
                    oldValue.SortExpression = "OLD VALUES";
                    this.spGridViewAuditLog.Columns.Add(oldValue);
                }

                // Reapplies the last header sort so that a new View Log click keeps the user's
                // ordering. The sorting handler always writes both keys together.
                if (this.ViewState["SortDirection"] != null && this.ViewState["SortExpression"] != null)
                {
                    this.dvAuditLog.Sort = this.ViewState["SortExpression"].ToString() + " " + this.ViewState["SortDirection"].ToString();
                }
                DataView dv = new DataView();
                // Document library rows are rewritten in place on the raw table first. The
                // method's row filter compares against the raw key
                // "_AD_IDS_DocLibConfiguration__", so it runs before the table is passed to
                // GetLocalizedTable.
                ReplaceDocumentLibraryNameWithContentType(this.dvAuditLog.Table);
                dv.Table = SPResources.GetLocalizedTable(this.dvAuditLog.Table);
                // A new DataView starts unsorted, so the sort string is copied from the query view
                // onto the view over the localized table.
                dv.Sort = this.dvAuditLog.Sort;
                this.spGridViewAuditLog.DataSource = dv;
                this.spGridViewAuditLog.DataBind();
            }
            catch (Exception ex)
            {
                // Query, localization or binding errors are logged and shown in lblMessage, and
                // the grid is left as it was.
                Logger.Error("Error occured: ", ex);
                this.lblMessage.Text = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurred) + ex.Message;
            }
        }

        /// <summary>
        /// Event handler for export to excel button click
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">Event EventArgs</param>
        protected void BtnExportToExcel_Click(object sender, EventArgs e)
        {
            try
            {
                // The export queries the log again from the current filter controls instead of
                // reusing the grid's data, so filters changed since the last View Log take effect
                // here. The document library title substitution is not applied to exported rows.
                DataView dv = new DataView();

                dv.Table = SPResources.GetLocalizedTable(this.GetAuditLogDataView().Table);
                // The row count decides the outcome: with rows, a file is streamed; with none, the
                // page shows the "No Logs" message.
                if (dv != null && dv.Table.Rows.Count > 0)
                {
                    string dThDate = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_DH_Date); // Date
                    string dThUsername = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_DH_Username);  //Username
                    string dThConfigType = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AdminAuditReport_IDG_DH_ConfigType); // ConfigurationType
                    string dThAction = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AdminAuditReport_IDG_DH_Action); //Action
                    string dThNewVal = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AdminAuditReport_IDG_DH_NewVal); //New Values
                    string dThOldVal = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AdminAuditReport_IDG_DH_OldVal); //Old Values
                    DataTable dt = dv.Table;
                    // Columns are renamed by their upper-case names to the localized header texts.
                    // Indexing by a name the table lacks returns null, so every one of these six
                    // names must exist in the localized table.
                    dt.Columns["DATE"].ColumnName = dThDate;
                    dt.Columns["USER NAME"].ColumnName = dThUsername;
                    dt.Columns["CONFIGURATION TYPE"].ColumnName = dThConfigType;
                    dt.Columns["ACTION"].ColumnName = dThAction;
                    dt.Columns["NEW VALUES"].ColumnName = dThNewVal;
                    dt.Columns["OLD VALUES"].ColumnName = dThOldVal;

                    // GetDelimitedData builds the body from the renamed table, using a tab as the
                    // field separator.
                    StringBuilder sbBuilder = CommonFunctions.GetDelimitedData(dt, "\t");

                    // Each Insert goes to position 0, so the blocks end up in reverse order of
                    // these calls: site name, site URL, number of records, date of export, then
                    // the data. The export date is the user's current time in invariant
                    // "yyyy-MM-dd HH:mm:ss" form, followed by three line breaks.
                    sbBuilder.Insert(0, Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDC_DateOfExport) + SPCommonFunctions.GetCurrentDateTimeForUser().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + System.Environment.NewLine + System.Environment.NewLine + System.Environment.NewLine);
                    // The record count is taken from the localized table. When a configuration
                    // type is selected, it therefore includes the rows of both merged queries.
                    sbBuilder.Insert(0, Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDC_NoOfRecords) + dv.Table.Rows.Count.ToString() + System.Environment.NewLine + System.Environment.NewLine);
                    // The site URL and the site title in the next line come from the current
                    // SPWeb, and each is followed by two line breaks.
                    sbBuilder.Insert(0, Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDC_SiteURL) + this.Web.Url + System.Environment.NewLine + System.Environment.NewLine);
                    sbBuilder.Insert(0, Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDC_Sitename) + this.Web.Title + System.Environment.NewLine + System.Environment.NewLine);

                    // Clearing content and headers discards any page output buffered so far, so
                    // the download contains only the text written below.
                    Response.Clear();
                    Response.ClearHeaders();
                    // The file name is "Exported Admin Log" followed directly by the server's
                    // local time as yyyyMMdd_HHmmss and ".txt", with no space. It uses a different
                    // clock from the export date inside the file, which comes from the user's
                    // current time.
                    Response.AddHeader("content-disposition", "attachment;filename=Exported Admin Log" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".txt");
                    // With an empty charset, no charset parameter is added to the Content-Type
                    // header.
                    Response.Charset = string.Empty;
                    // Private cacheability keeps shared caches from storing the exported file.
                    Response.Cache.SetCacheability(HttpCacheability.Private);
                    // Content-Length is the encoded byte count of the text in the response
                    // encoding.
                    Response.AppendHeader("Content-Length", Response.ContentEncoding.GetByteCount(sbBuilder.ToString()).ToString());
                    Response.ContentType = "application/vnd.text";
                    System.IO.StringWriter stringWrite = new System.IO.StringWriter();
                    HtmlTextWriter htmlWrite = new HtmlTextWriter(stringWrite);
                    // Write and Flush send the text to the client. Response.End then stops the
                    // page lifecycle by raising ThreadAbortException, which the catch below
                    // ignores, so a successful download shows no error.
                    Response.Write(sbBuilder.ToString());
                    Response.Flush();
                    Response.End();
                }
                else
                {
                    // With no rows, no file is sent; the page renders again with the message
                    // styled by the ms-error class.
                    this.lblMessage.Text = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_NoLogs); // "No Logs to export..."
                    this.lblMessage.CssClass = "ms-error";
                }
            }
            catch (Exception ex)
            {
                // ThreadAbortException is expected after Response.End. Any other exception is
                // shown in lblMessage with the export error text.
                if (!(ex is ThreadAbortException))
                {
                    this.lblMessage.Text =Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurredExportingLog) + ex.Message;  // "Error occurred when exporting log :"
                    this.lblMessage.CssClass = "ms-error";
                }
            }
        }

        /// <summary>
        /// Sort GridView Event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">GridView sort event arguments</param>
        protected void SpGridViewAuditLog_Sorting(object sender, GridViewSortEventArgs e)
        {
            try
            {
                // dvAuditLog is an instance field and a new page object serves each request, so on
                // a sorting postback it starts empty and the log is queried again from the filter
                // controls.
                if (this.dvAuditLog == null)
                {
                    this.dvAuditLog = this.GetAuditLogDataView();
                }

                // get the current sort expression and direction
                string strSortExpression = string.Empty;
                if (ViewState["SortExpression"] != null)
                {
                    strSortExpression = ViewState["SortExpression"].ToString();
                }

                // When no direction is stored, "asc" is assumed, which only matters when the
                // clicked column equals the stored one.
                string strSortDirection = "asc";
                if (ViewState["SortDirection"] != null)
                {
                    strSortDirection = ViewState["SortDirection"].ToString();
                }

                // use the current sort expression and direction to determine what the new sort expression and direction should be
                string newDirection = "asc";
                // For example, the first click on DATE finds an empty stored expression and gives
                // "asc". A second click on DATE finds DATE with "asc" and gives "desc", and a
                // third gives "asc" again. A click on USER NAME after that starts at "asc"
                // whatever the stored direction was.
                if (e.SortExpression == strSortExpression)
                {
                    if (strSortDirection == "asc")
                    {
                        newDirection = "desc";
                    }
                    else
                    {
                        newDirection = "asc";
                    }
                }

                // save the new sort expression and direction back to the viewstate
                ViewState["SortExpression"] = e.SortExpression;
                ViewState["SortDirection"] = newDirection;
                // The sort string is the column name plus the direction, for example "DATE desc".
                this.dvAuditLog.Sort = e.SortExpression + " " + newDirection;

                // Same preparation as in the View Log handler: rewrite the library rows on the raw
                // table, localize it, and copy the sort onto the new view.
                ReplaceDocumentLibraryNameWithContentType(this.dvAuditLog.Table);
                DataView dv = new DataView();
                dv.Table = SPResources.GetLocalizedTable(this.dvAuditLog.Table);
                dv.Sort = this.dvAuditLog.Sort;

                // rebind the gridview
                this.spGridViewAuditLog.DataSource = dv;
                this.spGridViewAuditLog.DataBind();
            }
            catch (Exception ex)
            {
                // Errors are logged and shown in lblMessage, and the ViewState sort keys have
                // already been updated at this point.
                Logger.Error("Error occured: ", ex);
                this.lblMessage.Text = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurred) + ex.Message;
            }
        }

        /// <summary>
        /// Event Handler for page indexing in gridview Page index changing event        
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">GridView Page index changing event arguments</param>
        protected void SpGridViewAuditLog_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                // As with sorting, the data view does not survive the postback, so the log is
                // loaded again from the current filter controls.
                if (this.dvAuditLog == null)
                {
                    this.dvAuditLog = this.GetAuditLogDataView();
                }

                // Reapplying the stored sort means each page is cut from the ordering the user
                // last chose; without it, pages would follow the order the query returned.
                if (this.ViewState["SortDirection"] != null && this.ViewState["SortExpression"] != null)
                {
                    this.dvAuditLog.Sort = this.ViewState["SortExpression"].ToString() + " " + this.ViewState["SortDirection"].ToString();
                }

                // The new page index is set before DataBind so that the bind renders that page of
                // the sorted view.
                this.spGridViewAuditLog.PageIndex = e.NewPageIndex;
                ReplaceDocumentLibraryNameWithContentType(this.dvAuditLog.Table);
                DataView dv = new DataView();
                dv.Table = SPResources.GetLocalizedTable(this.dvAuditLog.Table);
                dv.Sort = this.dvAuditLog.Sort;
                this.spGridViewAuditLog.DataSource = dv;
                this.spGridViewAuditLog.DataBind();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                this.lblMessage.Text = Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurred) + ex.Message;
            }
        }

        /// <summary>
        /// Replaces the Document Library Names with Content Types if item is Document Library Configuration
        /// </summary>
        /// <param name="dt">Auditlog Datatable</param>
        /// <returns>Modified Datatable</returns>
        private DataTable ReplaceDocumentLibraryNameWithContentType(DataTable dt)
        {
            // Works on this.dvAuditLog.Table rather than on dt, so dvAuditLog must be set before
            // the call. The callers pass that same table, so the effect is an in-place edit, and
            // dt is returned as given.
            try
            {
                // Only rows whose configuration type equals the raw document library configuration
                // key are selected; all other rows are left untouched.
                DataRow[] sites = this.dvAuditLog.Table.Select("[Configuration Type] = '_AD_IDS_DocLibConfiguration__'");

                if (sites != null && sites.Length > 0)
                {
                    for (int i = 0; i < sites.Length; i++)
                    {
                        string oldValue = string.Empty;
                        string newValue = string.Empty;
                        string documentLibraryXMLStr = string.Empty;
                        string documentLibraryTitle = string.Empty;

                        // For example, an old value of "_AD_IDS_Value__=Lib; " loses the prefix
                        // and becomes "Lib; ", then has trailing semicolons and spaces trimmed to
                        // "Lib". "Lib" is sent with the web URL to GetDocumentLibraryTitle. If
                        // that returns "Shared Docs", the cell becomes "_AD_IDS_Value__=Shared
                        // Docs; ".
                        oldValue = sites[i]["Old Values"].ToString();

                        if (!string.IsNullOrEmpty(oldValue))
                        {
                            documentLibraryXMLStr = oldValue.Replace("_AD_IDS_Value__=", string.Empty);
                            documentLibraryXMLStr = documentLibraryXMLStr.TrimEnd(';', ' ');
                            documentLibraryTitle = SPCommonFunctions.GetDocumentLibraryTitle(this.Web.Url, documentLibraryXMLStr);

                            // A null or empty title leaves the cell unchanged, so the stored text
                            // is shown as it is.
                            if (!string.IsNullOrEmpty(documentLibraryTitle))
                            {
                                sites[i]["Old Values"] = oldValue.Replace(documentLibraryXMLStr, documentLibraryTitle);
                            }
                        }

                        // The new value goes through the same steps independently, so one column
                        // can be rewritten while the other stays unchanged.
                        newValue = sites[i]["New Values"].ToString();

                        if (!string.IsNullOrEmpty(newValue))
                        {
                            documentLibraryXMLStr = newValue.Replace("_AD_IDS_Value__=", string.Empty);
                            documentLibraryXMLStr = documentLibraryXMLStr.TrimEnd(';', ' ');
                            documentLibraryTitle = SPCommonFunctions.GetDocumentLibraryTitle(this.Web.Url, documentLibraryXMLStr);

                            if (!string.IsNullOrEmpty(documentLibraryTitle))
                            {
                                sites[i]["New Values"] = newValue.Replace(documentLibraryXMLStr, documentLibraryTitle);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed. Rows updated before the failure keep their new
                // text, and the caller goes on to display the table.
                Logger.Error("Error occured: ", ex);
            }

            return dt;
        }

        /// <summary>
        /// Gets Audit Log Data View.
        /// </summary>
        /// <returns>A data view of audit log information</returns>
        private DataView GetAuditLogDataView()
        {
            // Each filter starts as an empty string, which is passed to
            // AuditLogManager.GetAuditLog when the control is unset or set to "All".
            string strStartDate = string.Empty;
            string strEndDate = string.Empty;
            string strShuttleUserName = string.Empty;
            string strConfigurationType = string.Empty;
            int selectedIndex = 0;
            string strOldValue = string.Empty;
            string strNewValue = string.Empty;

            SiteConfiguration objSiteConfig = new SiteConfiguration();
            // All queries are scoped to the site configuration ID looked up from the current web's
            // ID.
            int intSiteConfigurationID = objSiteConfig.GetSiteConfigIDBySiteID(this.Web.ID.ToString());

            // Empty or invalid dates leave the string empty. A set date is treated as server local
            // time, converted with ToUniversalTime, and formatted as month/day/year with a 24-hour
            // time. The quoted separators keep the culture's own separators out of the result.
            if (!this.dtStartDate.IsDateEmpty && this.dtStartDate.IsValid)
            {
                DateTime startDT = this.dtStartDate.SelectedDate;
                DateTime universalStartDT = startDT.ToUniversalTime();
                strStartDate = universalStartDT.ToString("MM'/'dd'/'yyyy HH':'mm':'ss");
            }

            if (!this.dtEndDate.IsDateEmpty && this.dtEndDate.IsValid)
            {
                DateTime endDT = this.dtEndDate.SelectedDate;
                strEndDate = endDT.ToUniversalTime().ToString("MM'/'dd'/'yyyy HH':'mm':'ss");
            }

            // "0" is the value of the "All" item, so it sends an empty user filter; any other
            // value is the user name itself.
            if (this.ddlShuttleUserName.SelectedValue != "0")
            {
                strShuttleUserName = this.ddlShuttleUserName.SelectedValue;
            }

            if (ddlConfigurationType.SelectedValue != "0")
            {
                // The index is used, not the value, because the list shows localized upper-case
                // text. Index i matches dictionary key i because "All" sits at index 0 and the
                // rows were added for keys 1 to 28 in order. For example, index 3 gives
                // "_AD_IDS_AuthFields__" and "AUTHORIZATION FIELDS".
                selectedIndex = ddlConfigurationType.SelectedIndex;
                dictOldValues.TryGetValue(selectedIndex, out strOldValue);
                dictNewKeys.TryGetValue(selectedIndex, out strNewValue);
            }


            // With "All" selected, one query runs with an empty configuration type.
            if (ddlConfigurationType.SelectedValue.Equals("0"))
            {
                DataTable dt = AuditLogManager.GetAuditLog(strStartDate, strEndDate, strShuttleUserName, strConfigurationType, intSiteConfigurationID);

                // Export button visibility is set here, so viewing, sorting, paging and exporting
                // all update it from the latest query.
                if (dt.Rows.Count > 0)
                {
                    this.btnExport.Visible = true;
                }
                else
                {
                    this.btnExport.Visible = false;
                }

                return dt.DefaultView;
            }
            else
            {
                // With a configuration type selected, the log is queried once with each form of
                // the type name, both with the same date and user filters.
                DataTable dtnewKeys = AuditLogManager.GetAuditLog(strStartDate, strEndDate, strShuttleUserName, strNewValue, intSiteConfigurationID);
                DataTable dtOldValues = AuditLogManager.GetAuditLog(strStartDate, strEndDate, strShuttleUserName, strOldValue, intSiteConfigurationID);

                // ImportRow copies each row's values into dtnewKeys, so the rows from the second
                // query follow those from the first until a sort is applied.
                foreach (DataRow dr in dtOldValues.Rows)
                {
                    dtnewKeys.ImportRow(dr);
                }

                if (dtnewKeys.Rows.Count > 0)
                {
                    this.btnExport.Visible = true;
                }
                else
                {
                    this.btnExport.Visible = false;
                }

                return dtnewKeys.DefaultView;
            }
        }

        /// <summary>
        /// Binds the Shuttle user drop down with the user names found in the audit log
        /// </summary>
        private void BindShuttleUserDropDown()
        {
            SiteConfiguration siteConfig = new SiteConfiguration();
            // The list of user names is scoped to the same site configuration ID that the report
            // queries use.
            int intSiteConfigurationID = siteConfig.GetSiteConfigIDBySiteID(this.Web.ID.ToString());
            DataTable dtShuttleUsername = AuditLogManager.GetShuttleUserNamesList( intSiteConfigurationID);
            // SortTable sorts only through DefaultView. Binding a DataTable reads its DefaultView,
            // so the names appear in ascending order of the first column.
            dtShuttleUsername = SortTable(dtShuttleUsername, 0);
            this.ddlShuttleUserName.DataSource = dtShuttleUsername;
            // Text and value are both the user name, which GetAuditLogDataView passes unchanged as
            // the user filter.
            this.ddlShuttleUserName.DataTextField = "UserName";
            this.ddlShuttleUserName.DataValueField = "UserName";
            this.ddlShuttleUserName.DataBind();

            ListItem li = new ListItem(Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(
                        Talberen.ralneDor.Localization.Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.IDC_All), "0"); // --All---
            // "All" is inserted after DataBind, because binding replaces the item list, and is
            // then selected.
            this.ddlShuttleUserName.Items.Insert(0, li);
            this.ddlShuttleUserName.SelectedIndex = 0;
        }

        /// <summary>
        /// Binds the Configuration type dropdown with the known configuration types
        /// </summary>
        private void BindConfigurationTypeDropDown()
        {
            SiteConfiguration siteConfig = new SiteConfiguration();
            int intSiteConfigurationID = siteConfig.GetSiteConfigIDBySiteID(this.Web.ID.ToString());
            DataTable dtConfigurationType = new DataTable();
            dtConfigurationType.Columns.Add("ConfigurationType", typeof(string));
            // Both dictionaries are filled first because the loop below reads dictNewKeys keys
            // from 1 to Count in order, and GetAuditLogDataView maps SelectedIndex back to these
            // keys.
            FillNewValuesDictionary();
            FillOldvaluesDictinoary();
            
            // Keys start at 1, so row k-1 of this table becomes list index k once "All" is
            // inserted at index 0.
            for (int i = 1; i <= dictNewKeys.Keys.Count; i++)
            {
                string configuration = string.Empty;
                dictNewKeys.TryGetValue(i, out configuration);
                dtConfigurationType.Rows.Add(configuration);                
            }
            // GetLocalizedTable turns the raw keys into display text, and the loop below then
            // upper-cases it with the current culture.
            dtConfigurationType = SPResources.GetLocalizedTable(dtConfigurationType);

            foreach (DataRow dr in dtConfigurationType.Rows)
            {
                dr[0] = dr[0].ToString().ToUpper();
            }

            // Text and value are the same localized text. The query does not use this value, only
            // the selected index.
            this.ddlConfigurationType.DataSource = dtConfigurationType;
            this.ddlConfigurationType.DataTextField = "ConfigurationType";
            this.ddlConfigurationType.DataValueField = "ConfigurationType";
            this.ddlConfigurationType.DataBind();

            ListItem li = new ListItem(Talberen.ralneDor.Localization.SPResources.GetLocalizedString<string>(
                        Talberen.ralneDor.Localization.Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.IDC_All), "0"); // --All---
            // The "All" item is added after binding so it ends up at index 0, which shifts each
            // type to the index equal to its dictionary key.
            this.ddlConfigurationType.Items.Insert(0, li);
            this.ddlConfigurationType.SelectedIndex = 0;
        }

        /// <summary>
        /// Fills the old values dictionary with old values.
        /// </summary>
        private void FillOldvaluesDictinoary()
        {            
            // The dictionary is static, so it is shared by every request and page instance in the
            // application domain. The first bind fills it, and later binds skip the fill once it
            // holds 28 entries.
            if (dictOldValues.Keys.Count != 28)
            {
                // Key k here and key k in dictNewKeys name the same configuration type in two
                // forms. The order must stay parallel, since drop-down index k selects both.
                dictOldValues.Add(1, "APPLICATION CONFIGURATION");
                dictOldValues.Add(2, "APPLICATION SERVERS");
                dictOldValues.Add(3, "AUTHORIZATION FIELDS");
                dictOldValues.Add(4, "CONTROLLED CLIENT FEATURES");
                dictOldValues.Add(5, "DEVELOPER PROFICIENCY LEVEL");
                dictOldValues.Add(6, "LDAP CONNECTION");
                dictOldValues.Add(7, "LICENSE ACTIVATION");
                dictOldValues.Add(8, "LICENSE ASSIGNMENT");
                dictOldValues.Add(9, "LICENSE RECLAIM");
                dictOldValues.Add(10, "LOG SETTINGS");
                dictOldValues.Add(11, "QUERY DEVELOPER SCENARIOS");
                dictOldValues.Add(12, "QUERY POLICY");
                dictOldValues.Add(13, "QUERY SITE PREFERENCES");
                dictOldValues.Add(14, "SAP CREDENTIALS");
                dictOldValues.Add(15, "SYSTEM USAGE LEVELS");
                dictOldValues.Add(16, "TIMER JOB CONFIGURATION");
                dictOldValues.Add(17, "TRANSACTION DEVELOPER SCENARIOS");
                dictOldValues.Add(18, "TRANSACTION POLICY");
                dictOldValues.Add(19, "TRANSACTION SITE PREFERENCES");
                dictOldValues.Add(20, "USE DOMAIN GROUP");
                dictOldValues.Add(21, "TALBEREN SERVER CONFIGURATION");
                dictOldValues.Add(22, "TALBEREN SERVER for QUERY CONFIGURATION");
                dictOldValues.Add(23, "TALBEREN SERVER QUERY CONFIG");
                dictOldValues.Add(24, "Talberen CENTRAL Workflows Remove/Restore");
                dictOldValues.Add(25, "Master Pages Configuration");
                dictOldValues.Add(26, "Active Users");
                dictOldValues.Add(27, "WORKFLOW CONFIGURATION");
                dictOldValues.Add(28, "DOCUMENT LIBRARY CONFIGURATION");
            }
        }

        /// <summary>
        /// Fills the new values dictionary with new values.
        /// </summary>
        private void FillNewValuesDictionary()
        {
            // Holds the raw configuration-type keys, and its key order also sets the order of the
            // configuration drop-down rows.
            if (dictNewKeys.Keys.Count != 28)
            {
                dictNewKeys.Add(1, "_AD_IDS_AppConfig__");
                dictNewKeys.Add(2, "_AD_IDS_ApplicationServers__");
                dictNewKeys.Add(3, "_AD_IDS_AuthFields__");
                dictNewKeys.Add(4, "_AD_IDS_ClientControlledFeatures__");
                dictNewKeys.Add(5, "_AD_IDS_DevProficiencyLevelConfig__");
                dictNewKeys.Add(6, "_AD_IDS_LDAPConn__");
                dictNewKeys.Add(7, "_AD_IDS_LicActivation__");
                dictNewKeys.Add(8, "_AD_IDS_LicAssignment__");
                dictNewKeys.Add(9, "_AD_IDS_LicReclaim__");
                dictNewKeys.Add(10, "_AD_IDS_LogSettings__");
                dictNewKeys.Add(11, "_AD_IDS_QsDevScenarios__");
                dictNewKeys.Add(12, "_AD_IDS_QsPolicy__");
                dictNewKeys.Add(13, "_AD_IDS_QuerySitePrefs__");
                dictNewKeys.Add(14, "_AD_IDS_SAPCredentials__");
                dictNewKeys.Add(15, "_AD_IDS_SystemUsageLevels__");
                dictNewKeys.Add(16, "_AD_IDS_TimerJobConfig__");
                dictNewKeys.Add(17, "_AD_IDS_TxDevScenarios__");
                dictNewKeys.Add(18, "_AD_IDS_TxPolicy__");
                dictNewKeys.Add(19, "_AD_IDS_TxSitePreferences__");
                dictNewKeys.Add(20, "_AD_IDS_UseDomainGrp__");
                dictNewKeys.Add(21, "_AD_IDS_TalberenServerConfig__");
                dictNewKeys.Add(22, "_AD_IDS_TalberenServerQs__");
                dictNewKeys.Add(23, "_AD_IDS_SQLshuttleConfig__");
                dictNewKeys.Add(24, "_AD_IDS_CentralWorkflows__");
                dictNewKeys.Add(25, "_AD_IDS_ManageMasterPages__");
                dictNewKeys.Add(26, "_AD_IDS_ActiveUsers__");
                dictNewKeys.Add(27, "_AD_IDS_WorkflowAdminSiteConfigurationType__");
                // Key 28 is the raw key that ReplaceDocumentLibraryNameWithContentType filters
                // rows on.
                dictNewKeys.Add(28, "_AD_IDS_DocLibConfiguration__");
            }
        }
        /// <summary>
        /// Returns a copy of the table whose DefaultView is sorted ascending on the column at index
        /// col. The copy's rows stay in their original order, so only code that reads DefaultView,
        /// such as data binding, sees the sort. col must be a valid column index.
        /// </summary>
        private DataTable SortTable(DataTable table, int col)
        {
            DataTable returnTable = null;
            // Copy takes schema and data, so the caller's table keeps its own DefaultView sort.
            returnTable = table.Copy();
            returnTable.DefaultView.Sort = returnTable.Columns[col].ColumnName + " asc"; 
            return returnTable;
        }
    }
}
