/*
 * Shows a site collection's audit log, filtered by user, date range and event type, in a sortable,
 * paged grid, and exports the same data as a comma-separated download. OnLoad checks the reports
 * viewer role, sets the page texts and fills the event type list on first load. The view, export,
 * paging and sorting handlers all get their rows from GetAuditLog, which reads the filter
 * controls, queries the audit log with elevated rights and builds one text row per entry whose
 * location lies under the current web. The sort column and direction are kept in ViewState between
 * postbacks, while the DataView is rebuilt on each request that needs it.
 */
using System;
using System.Data;
using System.Threading;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Xml;
using Talberen.ralneDor.ApplicationPages.Common;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.Logging;
using System.Globalization;

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// Layouts page whose protected control fields are bound by ID to the controls declared in the
    /// matching .aspx markup, so renaming a field or a control ID on only one side leaves that
    /// field null.
    /// </summary>
    public class AuditLogViewer : CentralLayoutsPageBase
    {
        /// <summary>
        /// Title and description texts are exposed as protected fields so the page markup can read
        /// them; they are set on every load, not only on the first one.
        /// </summary>
        protected string strPageTitle;
        protected string strPageTitleInArea;
        protected string strPageDescription;
        /// <summary>
        /// Runs on every request, postbacks included, so the role check guards the view, export,
        /// paging and sorting handlers as well as the first display of the page.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            Roles objRoles = null;
            try
            {
                objRoles = new Roles();
                bool result = objRoles.CheckeReportsViewerRole(Web);
                // A false result transfers the request to the page built by GetExceptionURL with
                // the localized unauthorised message, before base.OnLoad and the rest of the page
                // setup run.
                if (!result)
                {
                    var notuser = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_Unauthorised);
                    var exceptionURL = CommonFunctions.GetExceptionURL(notuser);
                    Server.Transfer(exceptionURL);
                }
                base.OnLoad(e);
                /**************************************************************
                 * Set the Page Title and Description Controls 
                 * ***********************************************************/
                strPageTitle = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDPT);
                strPageTitleInArea = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDPT_InArea);
                // The description ends with the current web's URL, so users can see which site's
                // log they are viewing.
                strPageDescription = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDPD) + Web.Url;
                /**************************************************************
                 * Add event related information to 'Event Type' control
                 * ***********************************************************/
                if (!this.Page.IsPostBack)
                {
                    drpEventType.Items.Clear();
                    // The empty first item means "no event filter": GetAuditLog adds an event
                    // restriction only when the selected value is not empty.
                    drpEventType.Items.Add(string.Empty);
                    foreach (object objSPAuditEventType in Enum.GetValues(typeof(SPAuditEventType)))
                    {
                        // The enum member names are stored as item values, so GetAuditLog can turn
                        // the selection back into an SPAuditEventType with Enum.Parse.
                        drpEventType.Items.Add(objSPAuditEventType.ToString());
                    }
                }
                /**************************************************************
                 * Set properties for the Grid
                 * ***********************************************************/
                spGridViewLog.GridLines = GridLines.Both;
                // With 20 rows per page, a result of 45 rows shows as three pages holding 20, 20
                // and 5 rows.
                spGridViewLog.PageSize = 20;
                spGridViewLog.PagerTemplate = null;
                spGridViewLog.HeaderStyle.Font.Bold = true;
                spGridViewLog.AllowSorting = true;
            }
            catch (Exception ex)
            {
                Logger.Error("Error in Page Load.", ex);
                lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurred) + ex.Message;
            }
        }
        /// <summary>
        /// Load the Audit Log based on the Event Type and User
        /// </summary>
        protected void BtnViewLog_Click(object sender, EventArgs e)
        {
            try
            {
                DataTable dtblAuditLogEntries = null;
                // Equal start and end dates pass this check, and GetAuditLog then covers that
                // whole day because it moves the range end one day forward.
                if (dtStartDate.SelectedDate <= dtEndDate.SelectedDate)
                    dtblAuditLogEntries = GetAuditLog();
                else
                {
                    lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_EndDateShouldGreaterThanStart);
                    return;
                }
                // GetAuditLog returns null when the people picker is invalid; it has already
                // cleared the grid in that case, so the handler just stops here.
                if (dtblAuditLogEntries == null)
                    return;

                // The export button is shown only when the current filter returns at least one
                // row.
                if (dtblAuditLogEntries.Rows.Count > 0)
                    btnExportToExcel.Visible = true;
                else
                    btnExportToExcel.Visible = false;

                // Columns are rebuilt on each view. Each SortExpression names a table column, so a
                // header click sorts the DataView by it. Date sorts by the DateSort column.
                spGridViewLog.Columns.Clear();
                SPBoundField spCol = new SPBoundField {                    
                    HeaderText = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_UserID),
                    DataField = "UserID",
                    SortExpression = "UserID"
                };
                spGridViewLog.Columns.Add(spCol);

                spCol = new SPBoundField { HeaderText = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDG_User), DataField = "User", SortExpression = "User" };
                spGridViewLog.Columns.Add(spCol);

                spCol = new SPBoundField { HeaderText = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDG_Date), DataField = "Date", SortExpression = "DateSort" };
                spGridViewLog.Columns.Add(spCol);

                spCol = new SPBoundField { HeaderText = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDG_Time), DataField = "Time", SortExpression = "Time" };
                spGridViewLog.Columns.Add(spCol);

                spCol = new SPBoundField
                {
                    HeaderText = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDG_GroupName),
                    DataField = "Group Name",
                    SortExpression = "Group Name"
                };
                spGridViewLog.Columns.Add(spCol);

                spCol = new SPBoundField { HeaderText = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDG_Username), DataField = "User Name", SortExpression = "User Name" };
                spGridViewLog.Columns.Add(spCol);

                spCol = new SPBoundField { HeaderText = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDG_Location), DataField = "Location", SortExpression = "Location" };
                spGridViewLog.Columns.Add(spCol);

                spCol = new SPBoundField { HeaderText = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDG_Event), DataField = "Event", SortExpression = "Event" };
                spGridViewLog.Columns.Add(spCol);

                spCol = new SPBoundField { HeaderText = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDG_ItemType), DataField = "ItemType", SortExpression = "ItemType" };
                spGridViewLog.Columns.Add(spCol);

                spCol = new SPBoundField { HeaderText = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDG_EventSource), DataField = "EventSource", SortExpression = "EventSource" };
                spGridViewLog.Columns.Add(spCol);

                spCol = new SPBoundField { HeaderText = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDG_EventData), DataField = "EventData", SortExpression = "EventData" };
                spGridViewLog.Columns.Add(spCol);

                // The view is kept in a field only for the rest of this request; on later
                // postbacks the page is a new instance and the paging and sorting handlers fetch
                // the rows again.
                dvUsers = dtblAuditLogEntries.DefaultView;
                // A sort chosen earlier survives in ViewState, so a new view keeps the last chosen
                // sort; the first view sorts by UserID ascending, giving a Sort string of "UserID
                // asc".
                if (ViewState["SortDirection"] == null)
                    ViewState["SortDirection"] = "asc";
                if (ViewState["SortExpression"] == null)
                    ViewState["SortExpression"] = "UserID";

                if (ViewState["SortDirection"] != null && ViewState["SortExpression"] != null)
                {
                    dvUsers.Sort = ViewState["SortExpression"] + " " + ViewState["SortDirection"];
                }
                spGridViewLog.DataSource = dvUsers;
                spGridViewLog.DataBind();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurred) + ex.Message;
            }
        }
        /// <summary>
        /// Builds a CSV download from a fresh GetAuditLog call, with localized column headers and a
        /// short header block, and writes it straight to the response instead of rendering the
        /// page.
        /// </summary>
        protected void BtnExportToExcel_Click(object sender, EventArgs e)
        {
            try
            {
                // Only a start date later than the end date is refused, matching the check in
                // BtnViewLog_Click.
                if (dtStartDate.SelectedDate > dtEndDate.SelectedDate)
                {
                    lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_EndDateShouldGreaterThanStart);
                    return;
                }
                // The export runs its own query with the current control values, so it can differ
                // from what the grid shows if the filters were changed without clicking View.
                DataTable dtblAuditLogEntries = GetAuditLog();
                if (dtblAuditLogEntries != null && dtblAuditLogEntries.Rows.Count > 0)
                {
                    const string columnUserId = "UserID";
                    string columnUserIdDisplayName = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDG_DH_UserID);

                    const string columnUser = "User";
                    string columnUserDisplayName = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDG_DH_User);

                    const string columnDate = "Date";
                    string columnDateDisplayName = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_DH_Date);

                    const string columnTime = "Time";
                    string columnTimeDisplayName = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDG_DH_Time);

                    const string columnGroup = "Group Name";
                    string columnGroupDisplayName = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDG_DH_GroupName);

                    const string columnUserName = "User Name";
                    string columnUserNameDisplayNameDisplayName = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDG_DH_UserName);

                    const string columnLocation = "Location";
                    string columnLocationDisplayName = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDG_DH_Location);

                    const string columnEvent = "Event";
                    string columnEventDisplayName = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDG_DH_Event);

                    const string columnItemType = "ItemType";
                    string columnItemTypeDisplayName = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDG_DH_ItemType);

                    const string columnEventSource = "EventSource";
                    string columnEventSourceDisplayName = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDG_DH_EventSource);

                    const string columnEventData = "EventData";
                    string columnEventDataDisplayName = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.AuditLogViewer_IDG_DH_EventData);
                                        
                    // Columns are renamed to their localized display names because the table's
                    // column names become the header line of the exported data.
                    dtblAuditLogEntries.Columns[columnUserId].ColumnName = columnUserIdDisplayName;
                    dtblAuditLogEntries.Columns[columnUser].ColumnName = columnUserDisplayName;
                    dtblAuditLogEntries.Columns[columnDate].ColumnName = columnDateDisplayName;
                    dtblAuditLogEntries.Columns[columnTime].ColumnName = columnTimeDisplayName;
                    dtblAuditLogEntries.Columns[columnGroup].ColumnName = columnGroupDisplayName;
                    dtblAuditLogEntries.Columns[columnUserName].ColumnName = columnUserNameDisplayNameDisplayName;
                    dtblAuditLogEntries.Columns[columnLocation].ColumnName = columnLocationDisplayName;
                    dtblAuditLogEntries.Columns[columnEvent].ColumnName = columnEventDisplayName;
                    dtblAuditLogEntries.Columns[columnItemType].ColumnName = columnItemTypeDisplayName;
                    dtblAuditLogEntries.Columns[columnEventSource].ColumnName = columnEventSourceDisplayName;
                    dtblAuditLogEntries.Columns[columnEventData].ColumnName = columnEventDataDisplayName;

                    // DateSort exists only to sort the grid by true date values; it is removed
                    // here so the file carries only the shown text columns.
                    dtblAuditLogEntries.Columns.Remove("DateSort");
                    StringBuilder sbLog = CommonFunctions.GetDelimitedData(dtblAuditLogEntries, ",");
                    // Each Insert at position 0 goes in front of the text already there, so the
                    // four inserts end up in reverse order: site name first, then site URL, number
                    // of records, export date, and then the data with its header line.
                    sbLog.Insert(0, SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDC_DateOfExport) + SPCommonFunctions.GetCurrentDateTimeForUser().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + Environment.NewLine + Environment.NewLine + Environment.NewLine);
                    sbLog.Insert(0, SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDC_NoOfRecords) + dtblAuditLogEntries.Rows.Count + Environment.NewLine + Environment.NewLine);
                    sbLog.Insert(0, SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDC_SiteURL) + Web.Url + Environment.NewLine + Environment.NewLine);
                    sbLog.Insert(0, SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDC_Sitename) + Web.Title + Environment.NewLine + Environment.NewLine);
                    
                    Response.Clear();
                    // The file name uses the server clock through DateTime.Now, so its time stamp
                    // can differ from the user-time export date written inside the file.
                    Response.AddHeader("content-disposition", "attachment;filename=Exported Log" + System.DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".csv");
                    Response.Charset = string.Empty;
                    // ISO-8859-1 writes one byte per character, so the character count used for
                    // Content-Length on the next lines matches the number of bytes sent.
                    Response.ContentEncoding = Encoding.GetEncoding("iso-8859-1"); 
                    Response.Cache.SetCacheability(HttpCacheability.Private);
                    Response.AppendHeader("Content-Length", sbLog.Length.ToString());
                    Response.ContentType = "application/vnd.text";
                    StringWriter stringWrite = new StringWriter();
                    HtmlTextWriter htmlWrite = new HtmlTextWriter(stringWrite);
                    Response.Write(sbLog.ToString());
                    // Response.End stops the request by throwing a ThreadAbortException, which the
                    // catch below skips so that a finished download is not shown as an error.
                    Response.End();
                }
                else
                {
                    lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_NoLogs);
                    lblMessage.CssClass = "ms-error";
                }
            }
            catch (Exception ex)
            {
                if (!(ex is ThreadAbortException))
                {
                    lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurredExportingLog) + ex.Message;
                    lblMessage.CssClass = "ms-error";
                }
            }
        }
        /// <summary>
        /// Dvusers is always null on a postback, so the rows are fetched again using the current
        /// filter controls, then sorted by the stored expression and direction before the new page
        /// index is bound.
        /// </summary>
        protected void SPGridViewLog_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                if (dvUsers == null)
                {
                    dvUsers = GetAuditLog().DefaultView;
                }
                if (ViewState["SortDirection"] != null && ViewState["SortExpression"] != null)
                {
                    dvUsers.Sort = ViewState["SortExpression"] + " " + ViewState["SortDirection"];
                }
                // The page index is set before DataBind so the grid renders the requested page of
                // the freshly sorted view.
                spGridViewLog.PageIndex = e.NewPageIndex;
                spGridViewLog.DataSource = dvUsers;
                spGridViewLog.DataBind();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurred) + ex.Message;
            }
        }
        /// <summary>
        /// A click on the column already sorted flips the direction; a click on any other column
        /// starts ascending. With "UserID asc" stored, clicking User ID gives "UserID desc", and
        /// then clicking Date gives "DateSort asc".
        /// </summary>
        protected void SPGridViewLog_Sorting(object sender, GridViewSortEventArgs e)
        {
            try
            {
                if (dvUsers == null)
                {
                    dvUsers = GetAuditLog().DefaultView;
                }
                // An empty stored expression never matches a column's expression, so the first
                // header click on a page always sorts ascending.
                string sortExpression = string.Empty;
                if (ViewState["SortExpression"] != null)
                {
                     sortExpression = ViewState["SortExpression"].ToString();
                }
                string direction = "asc";
                if (ViewState["SortDirection"] != null)
                {
                    direction = ViewState["SortDirection"].ToString();
                }
                string sortDirection = "asc";
                if (e.SortExpression == sortExpression)
                {
                    sortDirection = direction == "asc" ? "desc" : "asc";
                }
                // The new expression and direction are saved before binding so that paging and
                // later views keep this sort.
                ViewState["SortExpression"] = e.SortExpression;
                ViewState["SortDirection"] = sortDirection;
                dvUsers.Sort = e.SortExpression + " " + sortDirection;
                spGridViewLog.DataSource = dvUsers;
                spGridViewLog.DataBind();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                lblMessage.Text = SPResources.GetLocalizedString(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDM_ErrorOccurred) + ex.Message;
            }
        }
        /// <summary>
        /// Gets the name of the user by id.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="site">The site.</param>
        /// <returns>String</returns>
        private string GetUserNameById(int userId, SPWeb site)
        {
            SPUser user = null;

            try
            {
                // GetByID throws when no user has this id; the empty catch turns that into a null
                // user, which leads to the empty-string result below.
                user = site.AllUsers.GetByID(userId);
            }
            catch { }

            // The -1 check comes after the lookup, so a lookup for -1 is still attempted and any
            // failure from it is swallowed before the fixed name is returned.
            if (userId == -1)
                return @"SHAREPOINT\System";

            if (user != null)
                return user.Name;

            return string.Empty;
        }
        /// <summary>
        /// Gets the login name of the user by id.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="site">The site.</param>
        /// <returns>String</returns>
        private string GetUserLoginNameById(int userId, SPWeb site)
        {
            SPUser user = null;

            try
            {
                user = site.AllUsers.GetByID(userId);
            }
            catch { }

            if (userId == -1)
                return @"SHAREPOINT\System";

            if (user != null)
                return user.LoginName;

            return string.Empty;
        }
        /// <summary>
        /// Gets the Audit Log for the selected site and it its sub sites
        /// </summary>
        /// <returns>DataTable</returns>
        private DataTable GetAuditLog()
        {
            pplEditor.Validate();
            if (!pplEditor.IsValid)
            {
                spGridViewLog.DataSource = null;
                spGridViewLog.DataBind(); 
                return null;
            }
            DataTable dtbl = new DataTable();
            // Site and web are opened again inside the elevated delegate so the audit query runs
            // with elevated rights; objects taken from SPContext keep the rights of the current
            // user. The using blocks dispose both objects when the delegate ends.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(SPContext.Current.Site.ID))
                {
                    using (SPWeb web = site.OpenWeb(SPContext.Current.Web.ID))
                    {
                        // The query is scoped to the whole site collection; the filter to the
                        // current web is applied entry by entry in the loop below.
                        SPAuditQuery qry = new SPAuditQuery(site);

                        SPUser objUser;
                        // A user filter is added only when exactly one account is picked; with
                        // none or several picked, entries of all users are returned.
                        if (pplEditor.Accounts.Count == 1)
                        {
                            objUser = SPContext.Current.Web.EnsureUser(pplEditor.Accounts[0].ToString());
                            if (objUser != null)
                            {
                                qry.RestrictToUser(objUser.ID);
                            }
                        }

                        if (!dtStartDate.IsDateEmpty && dtStartDate.IsValid)
                        {
                            qry.SetRangeStart(dtStartDate.SelectedDate);
                        }

                        if (!dtEndDate.IsDateEmpty && dtEndDate.IsValid)
                        {
                            // The selected end date is taken to start at midnight, so the range
                            // end is moved to the next midnight to include the whole chosen day;
                            // an end date of day D gives a range end of day D+1 at 00:00.
                            DateTime dtEndDateTime = dtEndDate.SelectedDate;
                            DateTime setRangeEnd = dtEndDateTime.AddDays(1);
                            qry.SetRangeEnd(setRangeEnd);
                        }

                        if (!string.IsNullOrEmpty(drpEventType.SelectedValue))
                        {
                            // The selected value is an enum member name added in OnLoad, so
                            // Enum.Parse maps it straight back to the event type.
                            SPAuditEventType eventType = (SPAuditEventType)Enum.Parse(typeof(SPAuditEventType), drpEventType.SelectedValue);
                            qry.AddEventRestriction(eventType);
                        }

                        
                        SPAuditEntryCollection objAuditEntries = site.Audit.GetEntries(qry);

                        // Shown values are stored as text. DateSort holds the date as a DateTime
                        // for sorting and is removed before export. Column order here sets the
                        // order of the exported file.
                        dtbl.Columns.Add("UserID", typeof(string));
                        dtbl.Columns.Add("User", typeof(string));
                        dtbl.Columns.Add("Date", typeof(string));
                        dtbl.Columns.Add("Group Name", typeof(string));
                        dtbl.Columns.Add("User Name", typeof(string));
                        dtbl.Columns.Add("Time", typeof(string));
                        dtbl.Columns.Add("Location", typeof(string));
                        dtbl.Columns.Add("Event", typeof(string));
                        dtbl.Columns.Add("ItemType", typeof(string));
                        dtbl.Columns.Add("EventSource", typeof(string));
                        dtbl.Columns.Add("EventData", typeof(string));
                        dtbl.Columns.Add("DateSort", typeof(DateTime));
                        foreach (SPAuditEntry entry in objAuditEntries)
                        {
                            // The leading slash is removed because audit document locations are
                            // compared without it; "/sites/hr" becomes "sites/hr". For a root web
                            // "/" the result is empty, and every location starts with an empty
                            // string, so all entries of the site collection are kept.
                            string webUrl = web.ServerRelativeUrl.Substring(1,web.ServerRelativeUrl.Length-1);
                            string docLocation = string.Empty;
                            if (entry.DocLocation != null)
                            {
                                docLocation = entry.DocLocation;
                            }
                            // Entries with no document location are always kept, because their
                            // location is not compared with the web's URL.
                            if (docLocation.StartsWith(webUrl) || string.IsNullOrEmpty(docLocation))
                            {
                                DataRow row = dtbl.Rows.Add();
                                row["UserID"] = GetUserLoginNameById(entry.UserId, web);
                                row["User"] = GetUserNameById(entry.UserId, web);
                                // The occurrence time is converted by GetUserDateTimeFromUTC
                                // before being split into the shown date and time text; DateSort
                                // keeps the full converted value so the Date column can sort by
                                // real date order rather than text order.
                                row["Date"] = SPCommonFunctions.GetUserDateTimeFromUTC(entry.Occurred).ToShortDateString();
                                row["DateSort"] = SPCommonFunctions.GetUserDateTimeFromUTC(entry.Occurred);
                                row["Time"] = SPCommonFunctions.GetUserDateTimeFromUTC(entry.Occurred).ToShortTimeString();
                                row["Location"] = docLocation;
                                row["Event"] = entry.Event;
                                row["EventData"] = entry.EventData;
                                row["ItemType"] = entry.ItemType.ToString();
                                row["EventSource"] = entry.EventSource;
                                row["Event"] = entry.Event;
                                // Only user add, update, delete and remove events get the Group
                                // Name and User Name columns filled from their event data; these
                                // columns stay empty for all other events.
                                if (
                                    entry.Event == SPAuditEventType.UpdateUser ||
                                    entry.Event == SPAuditEventType.DeleteUser ||
                                    entry.Event == SPAuditEventType.AddUser ||
                                    entry.Event == SPAuditEventType.RemoveUser)
                                {
                                    XmlDocument doc = new XmlDocument();
                                    // The event data is wrapped in one <event> root element so
                                    // that a fragment with several top-level elements can be
                                    // loaded as a single XML document.
                                    doc.LoadXml("<event>" + entry.EventData + "</event>");
                                    if (doc.SelectSingleNode("/event/groupid") != null && !string.IsNullOrEmpty(doc.SelectSingleNode("/event/groupid").InnerText))
                                    {
                                        int groupId = int.Parse(doc.SelectSingleNode("/event/groupid").InnerText);
                                        // CheckSPGroupExistsOnSite is called before GetByID
                                        // because GetByID throws for an id that has no group in
                                        // this web; such entries keep an empty group name.
                                        if (web.Groups.Count > 0 && CheckSPGroupExistsOnSite(web, groupId))
                                        {
                                            if (web.Groups.GetByID(groupId) != null)
                                                row["Group Name"] = web.Groups.GetByID(groupId).Name;
                                        }
                                    }

                                    if (doc.SelectSingleNode("/event/user") != null && !string.IsNullOrEmpty(doc.SelectSingleNode("/event/user").InnerText))
                                    {
                                        // The user element holds a numeric user id, which is
                                        // turned into a login name; an id that is not found leaves
                                        // the User Name column empty.
                                        int userId = int.Parse(doc.SelectSingleNode("/event/user").InnerText);
                                        string username = GetUserLoginNameById(userId, web);
                                        if (!string.IsNullOrEmpty(username))
                                        {
                                            row["User Name"] = username;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            });
            return dtbl;
        }
        /// <summary>
        /// Check whether the group exists in site
        /// </summary>
        /// <param name="pobjSPWeb">The site to look in</param>
        /// <param name="pintGroupID">Group id to be checked</param>
        /// <returns>True/False</returns>
        private bool CheckSPGroupExistsOnSite(SPWeb pobjSPWeb, int pintGroupID)
        {
            bool blnIsBasicPrivilege = false;
            try
            {
                pobjSPWeb.Groups.GetByID(pintGroupID);
                blnIsBasicPrivilege = true;
            }
            catch
            {
            }
            return blnIsBasicPrivilege;
        }
        protected SPGridView spGridViewLog;
        protected System.Web.UI.WebControls.Button btnViewLog;
        protected System.Web.UI.WebControls.Button btnExportToExcel;
        protected DropDownList drpEventType;
        protected Microsoft.SharePoint.WebControls.PeopleEditor pplEditor;
        protected Microsoft.SharePoint.WebControls.DateTimeControl dtStartDate;
        protected Microsoft.SharePoint.WebControls.DateTimeControl dtEndDate;
        protected Label lblMessage;
        /// <summary>
        /// View over the table fetched in this request; it is not kept in view state, so every
        /// postback starts with it null.
        /// </summary>
        private DataView dvUsers;

    }

}
