/*
 * Serves a page that lists log rows from the TX_Log and QS_Log data layers, chosen by the PID
 * query-string value, and lets the user filter, sort, page, export and upload them. OnLoad checks
 * the viewer role on every request. On the first request only, it shows the controls for the
 * product and fills the filter drop-downs through the Ddl*bind methods. BtnViewLog_Click and the
 * sorting and paging handlers pass the current filters and the ViewState sort keys to GridbindTX
 * or GridbindQS, which build a WHERE plus ORDER BY string and bind the result. The export handler
 * reruns those binds with blnExcelExport set, renames the columns to localized headings and writes
 * the rendered form as an .xls attachment. The upload handler passes a posted XML file to
 * ShuttleServices and then shows the rows from that upload.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using System.Web.Services;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using System.Linq.Expressions;
using System.Web.Configuration;

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// Each request gets a new instance of the page, so pintProductID, mdtblLog, intStartReportId
    /// and the two flags last only for one request. Sort keys persist between postbacks in
    /// ViewState: "sortExpr"/"SortDirection" for dgvLog and "sortExprQS"/"SortDirectionQS" for
    /// dgvLogQS.
    /// </summary>
    public class Reports : CentralLayoutsPageBase
    {
        #region Web Controls

        /// <summary>
        /// Filled by GridbindTX or GridbindTXOnUpload from TX_Log; Dgvlog_OnSorting,
        /// DgvLog_PageIndexChanging and DgvLog_RowDataBound act on this grid.
        /// </summary>
        protected GridView dgvLog;
        /// <summary>
        /// Filled by GridbindQS from QS_Log; DgvlogQS_OnSorting, DgvLogQS_PageIndexChanging and
        /// DgvLogQS_RowDataBound act on this grid.
        /// </summary>
        protected GridView dgvLogQS;
        //Transaction controls
        protected Label lblStartDate;
        protected Label lblEndDate;
        protected Label lblShuttleUserName;
        protected Label lblSAPUser;
        protected Label lblSAPTCode;
        protected Label lblProduct;
        protected Label lblSAPSystem;

        //QuerySimplifier controls
        protected Label lblSystemUsageLevel;

        protected Label lblMsg;
        protected DropDownList ddlSAPSystem;
        protected DropDownList ddlSAPTCode;
        protected DropDownList ddlShuttleUserName;
        protected DropDownList ddlSAPUser;
        protected DropDownList ddlProduct;
        /// <summary>
        /// Item texts are localized, but the values are fixed keys ("ALL", "Low", "Medium", "High",
        /// "Not Defined"), and GridbindQS filters on the value.
        /// </summary>
        protected DropDownList ddlSystemUsageLevel;
        protected Microsoft.SharePoint.WebControls.DateTimeControl dtStartDate;
        protected Microsoft.SharePoint.WebControls.DateTimeControl dtEndDate;
        protected Panel pnlExpressionBuilder;
        protected Button btnViewLog;
        protected Button btnExportToExcel;
        protected Button btnUploadLog;
        /// <summary>
        /// Parsed from PID in OnLoad on every request, postbacks included. 1001 selects the TX_Log
        /// path and 1003 the QS_Log path. 0 selects both grids, and the drop-down lists then come
        /// from the Log class. 1002, or any value not listed, passes through the switch statements
        /// without action.
        /// </summary>
        protected int pintProductID;
        protected Label lbltxShuttle;
        protected Label lblQueryShuttle;
        protected Label lblPId;
        /// <summary>
        /// Shown only for product 0, where the transaction-code filter and the usage-level filter
        /// are both visible.
        /// </summary>
        protected Label lblSpacer;
        /// <summary>
        /// Read only by UploadLogButton_Click.
        /// </summary>
        protected FileUpload xmlFileUpload;
        protected Panel uploadLogPanel;
        protected CheckBox chkuploadLog;
        //Use this to show hide log uplaod control div tag
        protected HtmlGenericControl divuploadLog;

        #endregion
        /// <summary>
        /// Each Gridbind method sets this to the table it binds, and a later bind replaces it. Code
        /// that needs a specific result reads the grid's DataSource instead, as the export handler
        /// does.
        /// </summary>
        private DataTable mdtblLog;
        /// <summary>
        /// Stays -1 until UploadLogButton_Click sets it from the upload result in the same request.
        /// GridbindTXOnUpload uses it as the lowest ReportID to list.
        /// </summary>
        private int intStartReportId = -1;

        /// <summary>
        /// True only while BtnExportToExcel_Click runs its binds. It switches them from ViewLog to
        /// ViewLogForExport and, in GridbindTX, turns on the conversion of durations to seconds.
        /// </summary>
        private bool blnExcelExport = false;
        /// <summary>
        /// Set at the start of UploadLogButton_Click. The export handler reads it to choose
        /// GridbindTXOnUpload over GridbindTX for product 1001.
        /// </summary>
        private bool blnUploadedLog = false;
        /// <summary>
        /// Runs on every request, so the role check and the upload button's client script are
        /// applied on postbacks too. The layout and the drop-down contents are set only on the
        /// first request and rely on ViewState to survive postbacks.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // A missing PID passes a null string to Convert.ToInt32, which returns 0, so the page
            // behaves as product 0. A non-numeric value throws FormatException here, before any
            // try block.
            pintProductID = Convert.ToInt32(Request.QueryString["PID"]);

            Roles oRole = null;
            // Cleared first, so any text in lblMsg comes only from handlers of the current
            // request.
            lblMsg.Text = string.Empty;
            // The SPSite and SPWeb opened from the current web's URL supply the site ID and the
            // web for the role check. The using blocks dispose them when OnLoad ends.
            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    try
                    {
                        string strSiteId = web.ID.ToString().ToUpper();
                        oRole = new Roles();
                        // When CheckeReportsViewerRole returns false, the localized unauthorised
                        // message is made into an error-page URL. Server.Transfer then hands the
                        // request to that page, which stops this page's processing.
                        bool bIsMember = oRole.CheckeReportsViewerRole(web);
                        if (bIsMember == false)
                        {
                            string strError = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_Unauthorised);
                            string strURL = CommonFunctions.GetExceptionURL(strError);
                            Server.Transfer(strURL);
                        }

                        // The button posts back only if the page script ChkFile does not return
                        // false, because returning false from an onClick handler cancels the
                        // submit.
                        btnUploadLog.Attributes.Add("onClick", "javascript:return  ChkFile();");

                        if (!IsPostBack)
                        {
                            try
                            {

                                Logger.Debug("Page load started.");

                                btnViewLog.Focus();
                                // Shows or hides the filter controls for each product. Any value
                                // not listed, including 1002, keeps the visibility set in the page
                                // markup. For example, PID=1003 hides ddlSAPTCode and the upload
                                // panel and shows ddlSystemUsageLevel.
                                switch (pintProductID)
                                {
                                    case 1001:
                                        lblSAPTCode.Visible = true;
                                        ddlSAPTCode.Visible = true;

                                        lblSystemUsageLevel.Visible = false;
                                        ddlSystemUsageLevel.Visible = false;
                                        lblSpacer.Visible = false;
                                        // Only product 1001 shows the upload panel, and
                                        // UploadLogButton_Click also processes uploads only for
                                        // 1001.
                                        uploadLogPanel.Visible = true;
                                        chkuploadLog.Visible = true;
                                        break;
                                    case 1003:
                                        lblSAPTCode.Visible = false;
                                        ddlSAPTCode.Visible = false;

                                        lblSystemUsageLevel.Visible = true;
                                        ddlSystemUsageLevel.Visible = true;
                                        lblSpacer.Visible = false;
                                        uploadLogPanel.Visible = false;
                                        break;
                                    case 0:
                                        lblSAPTCode.Visible = true;
                                        ddlSAPTCode.Visible = true;

                                        lblSystemUsageLevel.Visible = true;
                                        ddlSystemUsageLevel.Visible = true;
                                        lblSpacer.Visible = true;
                                        uploadLogPanel.Visible = false;
                                        break;

                                    case 1002:
                                        break;
                                }
                                // Both grid headings stay hidden until BtnViewLog_Click shows the
                                // heading for each grid it binds.
                                lbltxShuttle.Visible = false;
                                lblQueryShuttle.Visible = false;
                                SiteConfiguration site_config = new SiteConfiguration();

                                // Every drop-down list below is limited to this site configuration
                                // ID, looked up from the upper-cased web ID.
                                int intSiteConfigID = site_config.GetSiteConfigIDBySiteID(strSiteId);


                                // DdlProductBind uses no data. Each remaining bind queries the
                                // data layer chosen by pintProductID.
                                DdlProductBind();

                                DdlShuttleUserNamebind(intSiteConfigID);

                                DdlSAPUserbind(intSiteConfigID);

                                DdlSAPSystemBind(intSiteConfigID);

                                // The transaction-code list comes only from TX_Log, so it is
                                // filled only when the transaction grid can appear (1001 or 0).
                                if (pintProductID == 1001 || pintProductID == 0)
                                {
                                    DdlSAPTCodeBind(intSiteConfigID);
                                }

                                // Usage levels apply only to the QS grid (1003 or 0).
                                // DdlSystemUsageLevelBind also makes those controls visible.
                                if (pintProductID == 1003 || pintProductID == 0)
                                {
                                    DdlSystemUsageLevelBind();
                                }

                                Logger.Debug("Page load ended.");


                            }
                            catch (Exception ex)
                            {
                                Logger.Error("Error occured: ", ex);
                                string strErrMessage = ex.Message.ToString();
                                string strURL = CommonFunctions.GetExceptionURL(strErrMessage);
                                Server.Transfer(strURL);

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions raised outside the first-load block, such as when opening the
                        // site or checking the role, are only logged, and the page goes on to
                        // render.
                        Logger.Error("Error in Page Load.", ex);
                    }
                    finally
                    {
                        oRole = null;
                    }
                }
            }
        }
        #region Binding Functions
        /// <summary>
        /// Fills ddlShuttleUserName from the ShuttleUserName column of the list for pintProductID,
        /// sorted ascending by the table's first column. A localized All entry sits at index 0, and
        /// the Gridbind methods treat it as no filter. The local mdtblLog hides the field of the
        /// same name, so the field is not changed here.
        /// </summary>
        protected void DdlShuttleUserNamebind(int pintSiteConfigId)
        {
            Logger.Debug("Entering...");
            // For 1002 or any value not listed, this empty table with no columns is what gets
            // bound, so the list holds only the All entry.
            DataTable mdtblLog = new DataTable();

            switch (pintProductID)
            {

                case 1001:

                    TX_Log oTxLog = new TX_Log();
                    mdtblLog = oTxLog.GetShuttleUserNamesList(pintSiteConfigId);
                    oTxLog = null;
                    break;

                case 1003:

                    QS_Log oQsLog = new QS_Log();
                    mdtblLog = oQsLog.GetShuttleUserNamesList(pintSiteConfigId);
                    oQsLog = null;
                    break;

                case 0:
                    Log oLog = new Log();
                    mdtblLog = oLog.GetShuttleUserNamesList(pintSiteConfigId);
                    oLog = null;
                    break;
                case 1002:
                    break;
            }
            // SortTable returns a sorted copy. Binding a DataTable reads its DefaultView, so the
            // sort set on that view decides the order of the items.
            mdtblLog = SortTable(mdtblLog);
            ddlShuttleUserName.DataSource = mdtblLog;
            ddlShuttleUserName.DataTextField = "ShuttleUserName";
            // Inserting after DataBind keeps All at index 0, which the SelectedIndex > 0 checks in
            // the Gridbind methods depend on.
            ddlShuttleUserName.DataBind();
            ddlShuttleUserName.Items.Insert(0, SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.IDC_All));
            ddlShuttleUserName.SelectedIndex = 0;
            // Disposing the table does not empty the list, because DataBind has already copied
            // each text into a ListItem.
            mdtblLog.Dispose();
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Follows the same steps as DdlShuttleUserNamebind, with rows from GetSAPUserList and
        /// texts from the SAPUser column.
        /// </summary>
        protected void DdlSAPUserbind(int pintSiteConfigId)
        {
            Logger.Debug("Entering...");
            DataTable mdtblLog = new DataTable();

            switch (pintProductID)
            {

                case 1001:

                    TX_Log oTxLog = new TX_Log();
                    mdtblLog = oTxLog.GetSAPUserList(pintSiteConfigId);
                    oTxLog = null;
                    break;

                case 1003:

                    QS_Log oQsLog = new QS_Log();
                    mdtblLog = oQsLog.GetSAPUserList(pintSiteConfigId);
                    oQsLog = null;
                    break;

                case 0:
                    Log oLog = new Log();
                    mdtblLog = oLog.GetSAPUserList(pintSiteConfigId);
                    oLog = null;
                    break;
                case 1002:
                    break;
            }
            mdtblLog = SortTable(mdtblLog);
            ddlSAPUser.DataSource = mdtblLog;
            ddlSAPUser.DataTextField = "SAPUser";
            ddlSAPUser.DataBind();
            ddlSAPUser.Items.Insert(0, SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.IDC_All));
            ddlSAPUser.SelectedIndex = 0;
            mdtblLog.Dispose();
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Follows the same steps as DdlShuttleUserNamebind, with rows from GetSAPSystemsList and
        /// texts from the SAPSystem column.
        /// </summary>
        protected void DdlSAPSystemBind(int pintSiteConfigId)
        {
            Logger.Debug("Entering...");
            DataTable mdtblLog = new DataTable();

            switch (pintProductID)
            {

                case 1001:

                    TX_Log oTxLog = new TX_Log();
                    mdtblLog = oTxLog.GetSAPSystemsList(pintSiteConfigId);
                    oTxLog = null;
                    break;

                case 1003:

                    QS_Log oQsLog = new QS_Log();
                    mdtblLog = oQsLog.GetSAPSystemsList(pintSiteConfigId);
                    oQsLog = null;
                    break;

                case 0:
                    Log oLog = new Log();
                    mdtblLog = oLog.GetSAPSystemsList(pintSiteConfigId);

                    oLog = null;
                    break;
                case 1002:
                    break;
            }
            mdtblLog = SortTable(mdtblLog);
            ddlSAPSystem.DataSource = mdtblLog;
            ddlSAPSystem.DataTextField = "SAPSystem";
            ddlSAPSystem.DataBind();
            ddlSAPSystem.Items.Insert(0, SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.IDC_All));
            ddlSAPSystem.SelectedIndex = 0;
            mdtblLog.Dispose();
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Always reads TX_Log, whatever pintProductID is. OnLoad calls it only for 1001 and 0.
        /// </summary>
        protected void DdlSAPTCodeBind(int pintSiteConfigId)
        {
            Logger.Debug("Entering...");
            TX_Log oTxLog = new TX_Log();

            DataTable mdtblLog = new DataTable();

            mdtblLog = oTxLog.GetSAPTCodesList(pintSiteConfigId);
            mdtblLog = SortTable(mdtblLog);
            ddlSAPTCode.DataSource = mdtblLog;
            ddlSAPTCode.DataTextField = "SAPTCode";
            ddlSAPTCode.DataBind();
            ddlSAPTCode.Items.Insert(0, SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.IDC_All));
            ddlSAPTCode.SelectedIndex = 0;
            mdtblLog.Dispose();
            oTxLog = null;
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Each item's text and value are the same. The product name returned for pintProductID
        /// must equal "TRANSACTION", "QUERY" or the localized All text to match an item.
        /// </summary>
        protected void DdlProductBind()
        {
            Logger.Debug("Entering...");
            ddlProduct.Items.Insert(0, SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.IDC_All));
            ddlProduct.Items.Insert(1, "TRANSACTION");
            ddlProduct.Items.Insert(2, "QUERY");

            Products oProduct = new Products();
            string productName = oProduct.GetProductNameById(pintProductID);


            ddlProduct.SelectedValue = productName;

            oProduct = null;
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Texts come from resources, and values are the fixed keys GridbindQS puts in its filter.
        /// For example, choosing the localized Medium item adds SystemUsageLevel = 'Medium'. Items
        /// are inserted without clearing the list, so a second call would add a second set; OnLoad
        /// calls it only on the first request.
        /// </summary>
        protected void DdlSystemUsageLevelBind()
        {
            Logger.Debug("Entering...");

            lblSystemUsageLevel.Visible = true;
            ddlSystemUsageLevel.Visible = true;
            ListItem li = new ListItem(SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.IDC_All), "ALL");
            ListItem liLow = new ListItem(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.SystemUsageLevelSettings_IDS_Low), "Low");
            ListItem liMedium = new ListItem(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.SystemUsageLevelSettings_IDS_Medium), "Medium");
            ListItem liHigh = new ListItem(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.SystemUsageLevelSettings_IDS_High), "High");
            ListItem liND = new ListItem(SPResources.GetLocalizedString<string>(Resources.Talberen_Products.ResourceManager.BaseName, () => Resources.Talberen_Products.SystemUsageLevelSettings_IDS_NotDefined), "Not Defined");
            ddlSystemUsageLevel.Items.Insert(0, li);
            ddlSystemUsageLevel.Items.Insert(1, liLow);
            ddlSystemUsageLevel.Items.Insert(2, liMedium);
            ddlSystemUsageLevel.Items.Insert(3, liHigh);
            ddlSystemUsageLevel.Items.Insert(4, liND);
            Logger.Debug("Exiting...");

        }

        /// <summary>
        /// Works on a copy, so the table from the data layer stays unsorted. The copy's DefaultView
        /// is sorted ascending on its first column; a ShuttleUserName table, for example, gets
        /// "ShuttleUserName asc". A table with no columns, as for product 1002, is returned without
        /// a sort.
        /// </summary>
        protected DataTable SortTable(DataTable table)
        {
            DataTable dtblSortList = null;

            dtblSortList = table.Copy();

            if (dtblSortList.Columns.Count > 0)
            {
                dtblSortList.DefaultView.Sort = dtblSortList.Columns[0].ColumnName + " asc";
            }

            return dtblSortList;
        }
        #endregion
        #region Events
        /// <summary>
        /// Binds the grid or grids for pintProductID with the current filters and shows the
        /// matching headings. The export button is made visible after every click, including for
        /// 1002, where nothing is bound.
        /// </summary>
        protected void BtnViewLog_Click(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Button Click: ");

                switch (pintProductID)
                {
                    case 1001:

                        GridbindTX(ref dgvLog);
                        lbltxShuttle.Visible = true;
                        lblQueryShuttle.Visible = false;

                        break;
                    case 1003:

                        GridbindQS(ref dgvLogQS);
                        lbltxShuttle.Visible = false;
                        lblQueryShuttle.Visible = true;

                        break;
                    case 0:

                        GridbindTX(ref dgvLog);
                        GridbindQS(ref dgvLogQS);

                        lbltxShuttle.Visible = true;
                        lblQueryShuttle.Visible = true;

                        break;
                    case 1002:
                        break;

                }

                btnExportToExcel.Visible = true;

            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrMessage = ex.Message.ToString();
                string strURL = CommonFunctions.GetExceptionURL(strErrMessage);
                Server.Transfer(strURL);
            }
        }

        //TRANSACTION Gridview binding
        protected void GridbindTX(ref GridView pdgvToBind)
        {
            Logger.Debug("Entering...");

            // Builds one string holding both the WHERE and ORDER BY clauses for TX_Log. For
            // example, site configuration 7 with shuttle user ab'c selected and no dates gives
            // "WHERE SITECONFIGID = '7'  AND SHUTTLEUSERNAME = 'ab''c' order by UploadDate desc".
            string strWhereClause = string.Empty;
            string strSortColumn;
            string strSortOrder;
            string strReportID = "TRANSACTION";
            TX_Log log = new TX_Log();
            string strSiteId = Web.ID.ToString();
            int intSiteConfigID = new SiteConfiguration().GetSiteConfigIDBySiteID(strSiteId);
            strWhereClause = string.Empty;
            mdtblLog = new DataTable();


            strWhereClause = "WHERE SITECONFIGID = '" + intSiteConfigID + "' ";

            // A filter is added only when a date was picked and the control is valid. The quoted
            // separators keep '/' and ':' literal in any thread culture, and the month-first text
            // matches SQL Server style 101.
            if (!this.dtStartDate.IsDateEmpty && this.dtStartDate.IsValid)
            {
                strWhereClause += " AND ActivityDateTime >= convert(datetime,'" + this.dtStartDate.SelectedDate.ToString("MM'/'dd'/'yyyy HH':'mm':'ss") + "',101)";
            }

            if (!this.dtEndDate.IsDateEmpty && this.dtEndDate.IsValid)
            {
                // A chosen end date at 00:00 of the 15th becomes "<= 00:00:00 of the 16th". This
                // includes all of the 15th, plus any row stamped exactly at midnight of the 16th.
                double EndDateAdder = 1;
                ////If the end date is the same day, ADD one day to include the  entire day ***
                strWhereClause += " AND ActivityDateTime <= convert(datetime,'" + (this.dtEndDate.SelectedDate.AddDays(EndDateAdder)).ToString("MM'/'dd'/'yyyy HH':'mm':'ss") + "',101)";
            }

            // Only a real selection adds a condition, because index 0 is the All entry. Doubling
            // single quotes turns a value such as ab'c into 'ab''c' inside the SQL string literal.
            if (ddlShuttleUserName.SelectedIndex > 0)
            {
                strWhereClause += " AND SHUTTLEUSERNAME = '" + ddlShuttleUserName.SelectedValue.ToString().Replace("'", "''") + "'";
            }

            if (ddlSAPUser.SelectedIndex > 0)
            {
                strWhereClause += " AND SAPUser = '" + ddlSAPUser.SelectedValue.ToString().Replace("'", "''") + "'";
            }

            if (ddlSAPSystem.SelectedIndex > 0)
            {
                strWhereClause += " AND SAPSystem = '" + ddlSAPSystem.SelectedValue.ToString().Replace("'", "''") + "'";
            }
            if (ddlSAPTCode.SelectedIndex > 0)
            {
                strWhereClause += " AND SAPTCode = '" + ddlSAPTCode.SelectedValue.ToString().Replace("'", "''") + "'";
            }

            // The default order is newest UploadDate first. A stored sort replaces it only when
            // both ViewState keys are set. Dgvlog_OnSorting stores only expressions that
            // IsGridSortExpression finds on dgvLog's columns.
            strSortColumn = "UploadDate";
            strSortOrder = "desc";

            if (this.ViewState["sortExpr"] != null && this.ViewState["SortDirection"] != null)
            {
                strSortOrder = this.ViewState["SortDirection"].ToString();
                strSortColumn = this.ViewState["sortExpr"].ToString();
            }
            strWhereClause += " order by " + strSortColumn + " " + strSortOrder;

            // Export asks ViewLogForExport instead and converts its duration columns from TimeSpan
            // text to seconds. This must happen before GetLocalizedLogTx renames those columns.
            if (!blnExcelExport)
            {
                mdtblLog = log.ViewLog(strWhereClause, strReportID);
            }
            else
            {
                mdtblLog = log.ViewLogForExport(strWhereClause, strReportID);
                ConvertTimespanToSeconds(ref mdtblLog);
            }

            pdgvToBind.DataSource = mdtblLog;

            // An empty result gets one blank row, so the grid shows a row instead of its empty
            // state. DgvLog_RowDataBound hides a cell of that row because its lblReportID is
            // empty. During export, the blank row is exported as well.
            if (mdtblLog.Rows.Count == 0)
            {
                DataRow emptyRow = mdtblLog.NewRow();
                mdtblLog.Rows.Add(emptyRow);
            }
            pdgvToBind.DataBind();

            Logger.Debug("Exiting...");
        }

        //TRANSACTION Gridview binding on Log Upload
        protected void GridbindTXOnUpload(ref GridView pdgvToBind)
        {
            Logger.Debug("Entering...");

            // Lists this site's TX_Log rows with ReportID at or above intStartReportId and ignores
            // the date and drop-down filters. If the upload gave 120, the string is "WHERE
            // SITECONFIGID = '7'  AND ReportID >=120 order by UploadDate desc". Its export path
            // keeps durations as returned.
            string strWhereClause = string.Empty;
            string strSortColumn;
            string strSortOrder;
            string strReportID = "TRANSACTION";
            TX_Log log = new TX_Log();
            string strSiteId = Web.ID.ToString();
            int intSiteConfigID = new SiteConfiguration().GetSiteConfigIDBySiteID(strSiteId);

            strWhereClause = string.Empty;
            mdtblLog = new DataTable();


            strWhereClause = "WHERE SITECONFIGID = '" + intSiteConfigID + "' ";

            // Added whenever pintProductID is not -1. While intStartReportId is still -1, the
            // condition is ReportID >=-1.
            if (pintProductID != -1)
            {
                strWhereClause += " AND ReportID >=" + intStartReportId;
            }

            strSortColumn = "UploadDate";
            strSortOrder = "desc";

            if (this.ViewState["sortExpr"] != null && this.ViewState["SortDirection"] != null)
            {
                strSortOrder = this.ViewState["SortDirection"].ToString();
                strSortColumn = this.ViewState["sortExpr"].ToString();
            }
            strWhereClause += " order by " + strSortColumn + " " + strSortOrder;

            if (!blnExcelExport)
            {
                mdtblLog = log.ViewLog(strWhereClause, strReportID);
            }
            else
            {
                mdtblLog = log.ViewLogForExport(strWhereClause, strReportID);
            }

            pdgvToBind.DataSource = mdtblLog;

            // Uses the same blank-row rule as GridbindTX.
            if (mdtblLog.Rows.Count == 0)
            {
                DataRow emptyRow = mdtblLog.NewRow();
                mdtblLog.Rows.Add(emptyRow);
            }
            pdgvToBind.DataBind();

            Logger.Debug("Exiting...");
        }

        //QUERY Gridview Binding
        protected void GridbindQS(ref GridView pdgvToBind)
        {
            Logger.Debug("Entering...");

            // Built like GridbindTX but against QS_Log. Dates filter DateTimeofRun, and the
            // usage-level drop-down adds a SystemUsageLevel condition; there is no
            // transaction-code filter. The sort comes from the QS ViewState keys, with
            // DateTimeOfRun desc as the default, and the export path keeps durations as returned.
            string strWhereClause = string.Empty;
            string strSortColumn;
            string strSortOrder;
            string strReportID = "QUERY";
            QS_Log log = new QS_Log();
            SiteConfiguration site_config = new SiteConfiguration();
            string strSiteId = Web.ID.ToString();

            int intSiteConfigID = site_config.GetSiteConfigIDBySiteID(strSiteId);

            strWhereClause = string.Empty;
            mdtblLog = new DataTable();


            strWhereClause = "WHERE SITECONFIGID = '" + intSiteConfigID + "' ";

            if (!this.dtStartDate.IsDateEmpty && this.dtStartDate.IsValid)
            {
                strWhereClause += " AND DateTimeofRun >= convert(datetime,'" + this.dtStartDate.SelectedDate.ToString("MM'/'dd'/'yyyy HH':'mm':'ss") + "',101)";
            }

            if (!this.dtEndDate.IsDateEmpty && this.dtEndDate.IsValid)
            {
                //If the end date is the same day, ADD one day to include the  entire day ***
                double EndDateAdder = 1;
                strWhereClause += " AND DateTimeofRun <= convert(datetime,'" + (this.dtEndDate.SelectedDate.AddDays(EndDateAdder)).ToString("MM'/'dd'/'yyyy HH':'mm':'ss") + "',101)";
            }

            if (ddlShuttleUserName.SelectedIndex > 0)
            {
                strWhereClause += " AND SHUTTLEUSERNAME = '" + ddlShuttleUserName.SelectedValue.ToString().Replace("'", "''") + "'";
            }

            if (ddlSAPUser.SelectedIndex > 0)
            {
                strWhereClause += " AND SAPUser = '" + ddlSAPUser.SelectedValue.ToString().Replace("'", "''") + "'";
            }

            if (ddlSAPSystem.SelectedIndex > 0)
            {
                strWhereClause += " AND SAPSystem = '" + ddlSAPSystem.SelectedValue.ToString().Replace("'", "''") + "'";
            }

            // The ALL item at index 0 never reaches the query. Other items add their fixed value,
            // such as 'Not Defined'.
            if (ddlSystemUsageLevel.SelectedIndex > 0)
            {
                strWhereClause += " AND SystemUsageLevel = '" + ddlSystemUsageLevel.SelectedValue.ToString().Replace("'", "''") + "'";
            }

            strSortColumn = "DateTimeOfRun";
            strSortOrder = "desc";

            if (this.ViewState["sortExprQS"] != null && this.ViewState["SortDirectionQS"] != null)
            {
                strSortOrder = this.ViewState["SortDirectionQS"].ToString();
                strSortColumn = this.ViewState["sortExprQS"].ToString();
            }
            strWhereClause += " order by " + strSortColumn + " " + strSortOrder;
            if (!blnExcelExport)
            {
                mdtblLog = log.ViewLog(strWhereClause, strReportID);
            }
            else
            {
                mdtblLog = log.ViewLogForExport(strWhereClause, strReportID);
            }

            pdgvToBind.DataSource = mdtblLog;

            // The blank row keeps the grid visible, and DgvLogQS_RowDataBound hides cell 11 for
            // it.
            if (mdtblLog.Rows.Count == 0)
            {
                DataRow emptyRow = mdtblLog.NewRow();
                mdtblLog.Rows.Add(emptyRow);
            }
            pdgvToBind.DataBind();

            Logger.Debug("Exiting...");
        }

        //Transaction Sorting
        protected void Dgvlog_OnSorting(Object sender, GridViewSortEventArgs e)
        {
            try
            {
                // Any expression not declared on a dgvLog column is ignored, leaving the stored
                // sort and the grid as they were.
                if (!IsGridSortExpression(dgvLog, e.SortExpression))
                {
                    return;
                }
                ViewState["sortExpr"] = e.SortExpression;
                // On the first click SortDirection is null and is set to desc, then the check
                // below flips it to asc, so the first sort is ascending. Each later click flips
                // the direction again. All columns share this one direction, so moving to a new
                // column after an ascending sort gives descending.
                if (ViewState["SortDirection"] == null)
                {
                    ViewState["SortDirection"] = "desc";
                }
                if (ViewState["SortDirection"].ToString().Equals("asc", StringComparison.InvariantCultureIgnoreCase))
                {
                    ViewState["SortDirection"] = "desc";
                }
                else
                {
                    ViewState["SortDirection"] = "asc";
                }
                // Rebinds with the filters as they stand now and keeps the grid's current page
                // index.
                GridbindTX(ref dgvLog);
            }

            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrMessage = ex.Message.ToString();
                string strURL = CommonFunctions.GetExceptionURL(strErrMessage);
                Server.Transfer(strURL);
            }

        }

        //Transaction
        protected void SortedDataGridbindTx(ref GridView pdgvToBind)
        {
            try
            {
                // Binds from a table stored in ViewState under "LogTable" instead of querying. A
                // DataView over that table takes the stored sort, for example "UploadDate asc".
                DataTable dt = new DataTable();
                dt = (DataTable)ViewState["LogTable"];
                DataView dv = new DataView(dt);
                if (ViewState["sortExpr"] != null && ViewState["SortDirection"] != null)
                {
                    string strSortOrder = ViewState["SortDirection"].ToString();
                    string strSortColumn = ViewState["sortExpr"].ToString();
                    dv.Sort = strSortColumn + " " + strSortOrder;
                }

                pdgvToBind.DataSource = dv;
                pdgvToBind.DataBind();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrMessage = ex.Message.ToString();
                string strURL = CommonFunctions.GetExceptionURL(strErrMessage);
                Server.Transfer(strURL);
            }
        }

        //Transaction Paging
        protected void DgvLog_PageIndexChanging(Object sender, GridViewPageEventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");
                // Sets the page index and then reruns the query. The filters therefore come from
                // the date and drop-down controls as they are at this postback, not from the
                // earlier View click.
                dgvLog.PageIndex = e.NewPageIndex;
                GridbindTX(ref dgvLog);
                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrMessage = ex.Message.ToString();
                string strURL = CommonFunctions.GetExceptionURL(strErrMessage);
                Server.Transfer(strURL);
            }
        }

        //QueryDataSimplifier Sorting
        protected void DgvlogQS_OnSorting(Object sender, GridViewSortEventArgs e)
        {
            try
            {
                // Follows the same steps as Dgvlog_OnSorting, but uses dgvLogQS's columns and the
                // QS keys, so the two grids sort independently.
                if (!IsGridSortExpression(dgvLogQS, e.SortExpression))
                {
                    return;
                }
                ViewState["sortExprQS"] = e.SortExpression;
                if (ViewState["SortDirectionQS"] == null)
                {
                    ViewState["SortDirectionQS"] = "desc";
                }
                if (ViewState["SortDirectionQS"].ToString().Equals("asc", StringComparison.InvariantCultureIgnoreCase))
                {
                    ViewState["SortDirectionQS"] = "desc";
                }
                else
                {
                    ViewState["SortDirectionQS"] = "asc";
                }
                GridbindQS(ref dgvLogQS);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrMessage = ex.Message.ToString();
                string strURL = CommonFunctions.GetExceptionURL(strErrMessage);
                Server.Transfer(strURL);
            }

        }

        //QueryDataSimplifier
        protected void SortedDataGridbindQS(ref GridView pdgvToBind)
        {
            try
            {
                DataTable dt = new DataTable();
                // Uses the same approach as SortedDataGridbindTx, with the "LogTableQS" ViewState
                // table and the QS sort keys.
                dt = (DataTable)ViewState["LogTableQS"];
                DataView dv = new DataView(dt);
                if (ViewState["sortExprQS"] != null && ViewState["SortDirectionQS"] != null)
                {
                    string strSortOrder = ViewState["SortDirectionQS"].ToString();
                    string strSortColumn = ViewState["sortExprQS"].ToString();
                    dv.Sort = strSortColumn + " " + strSortOrder;
                }

                pdgvToBind.DataSource = dv;
                pdgvToBind.DataBind();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrMessage = ex.Message.ToString();
                string strURL = CommonFunctions.GetExceptionURL(strErrMessage);
                Server.Transfer(strURL);
            }
        }

        //QueryDataSimplifier Paging
        protected void DgvLogQS_PageIndexChanging(Object sender, GridViewPageEventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");
                // Uses the same rebind-with-current-filters rule as DgvLog_PageIndexChanging.
                dgvLogQS.PageIndex = e.NewPageIndex;
                GridbindQS(ref dgvLogQS);
                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrMessage = ex.Message.ToString();
                string strURL = CommonFunctions.GetExceptionURL(strErrMessage);
                Server.Transfer(strURL);
            }
        }

        protected void ChkuploadLog_ShowHideDiv(object sender, EventArgs e)
        {
            // Shows the upload area whenever the checkbox is checked. UploadLogButton_Click
            // unchecks the box and hides the area after each upload attempt.
            divuploadLog.Visible = chkuploadLog.Checked;
        }
        //Uploading Log
        protected void UploadLogButton_Click(object sender, EventArgs e)
        {
            Logger.Debug("Button Click: UploadLogButton_Click");
            // Stays null unless a 1001 upload runs, and the success message below depends on it.
            // Elements 1 and 2 feed the message, and element 3 gives the first ReportID to list.
            ArrayList oAL = null;
            blnUploadedLog = true;
            try
            {
                // With no file posted, the page shows the same no-logs message as for a file that
                // produced no tables.
                if (xmlFileUpload.HasFile)
                {
                    string ext = Path.GetExtension(xmlFileUpload.FileName);

                    // Only the extension is checked, ignoring case: "log.XML" passes and
                    // "log.xml.txt" does not.
                    if (ext.Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
                    {
                        DataSet logDS = new DataSet();

                        // If reading throws, the exception is discarded, and the table-count check
                        // below decides whether anything is uploaded.
                        try
                        {
                            // A schema inside the file is skipped: its columns are read as text and no type it names is loaded.
                            logDS.ReadXml(xmlFileUpload.PostedFile.InputStream, XmlReadMode.InferSchema);
                        }
                        catch
                        {
                        }

                        switch (pintProductID)
                        {
                            case 1001:
                               

                                // logDS is never null here, so the table count alone decides
                                // between an upload and the error message.
                                if (logDS != null && logDS.Tables.Count > 0)
                                {
                                    // The data set, product ID, web URL and current login go to
                                    // ShuttleServices.UploadLog. Element 3 of the result becomes
                                    // the lower ReportID bound that GridbindTXOnUpload uses to
                                    // show the new rows.
                                    oAL = ShuttleServices.UploadLog(logDS, pintProductID, Web.Url, Web.CurrentUser.LoginName);
                                    intStartReportId = Convert.ToInt32(oAL[3]);
                                    dgvLog.Visible = true;
                                    GridbindTXOnUpload(ref dgvLog);
                                }
                                else
                                {
                                    lblMsg.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_NoLogsToSynchronize);
                                    lblMsg.CssClass = "ms-error";
                                }
                                break;
                            case 1002:
                                break;
                            case 1003:
                                break;
                        }

                        if (oAL != null)
                        {
                            // The percentage is element 2 divided by element 1 in double
                            // arithmetic. For example, 45 of 60 gives 75, and 2 of 3 gives
                            // 66.666..., rounded to 66.67. A zero element 1 gives NaN or infinity
                            // rather than an exception.
                            double PercentUploaded = (Convert.ToDouble(oAL[2]) / Convert.ToDouble(oAL[1])) * 100;
                            PercentUploaded = Math.Round(PercentUploaded, 2);
                            // The localized template receives element 1, element 2 and the rounded
                            // percentage as its first three arguments.
                            lblMsg.Text = string.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_LogUploadSuccess), oAL[1].ToString(), oAL[2].ToString(), PercentUploaded.ToString());
                            lblMsg.CssClass = "ms-successcolor";
                        }

                    }
                    else
                    {
                        Logger.Debug("File is not xml.");

                        lblMsg.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.IDM_Error) + SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_SelectValidLogFile);
                        lblMsg.CssClass = "ms-error";
                    }
                }
                else
                {

                    lblMsg.Text = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.Messages_IDM_NoLogsToSynchronize);
                    lblMsg.CssClass = "ms-error";
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrMessage = ex.Message.ToString();
                string strURL = CommonFunctions.GetExceptionURL(strErrMessage);
                Server.Transfer(strURL);
            }
            finally
            {
                // Runs on every path, including after the catch block's transfer, so the upload
                // area always ends up unchecked and hidden.
                chkuploadLog.Checked = false;
                divuploadLog.Visible = false;
            }
        }


        //Export to Excel
        protected void BtnExportToExcel_Click(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Button Click: ");

                // The data goes into new GridView objects, so the page's own grids are not
                // rebound. Only their DataSource tables are used, through GetLocalizedLogTx and
                // GetLocalizedLogQs.
                GridView pdgvToBind = new GridView();
                GridView pdgvToBindQS = new GridView();



                // Set before the binds so they fetch the export variant, and cleared again after
                // them.
                blnExcelExport = true;
                HtmlForm Form = this.Form;
                // Emptying the form leaves only the headings and tables added below, so the
                // rendered markup holds just the report. Adding an existing label moves it into
                // the form.
                Form.Controls.Clear();
                Label lbl = new Label();
                // Separates the two tables in the product 0 export.
                lbl.Text = "<BR><BR>";

                switch (pintProductID)
                {
                    case 1001:
                        if (!blnUploadedLog)
                        {
                            GridbindTX(ref pdgvToBind);
                        }
                        else
                        {
                            GridbindTXOnUpload(ref pdgvToBind);
                        }
                        Form.Controls.Add(lbltxShuttle);
                        // The cast works because each Gridbind method sets a DataTable as the
                        // grid's DataSource.
                        Form.Controls.Add(GetLocalizedLogTx((DataTable)pdgvToBind.DataSource));
                        break;
                    case 1003:
                        GridbindQS(ref pdgvToBindQS);
                        Form.Controls.Add(lblQueryShuttle);
                        Form.Controls.Add(GetLocalizedLogQs((DataTable)pdgvToBindQS.DataSource));
                        break;
                    case 0:
                        GridbindTX(ref pdgvToBind);
                        GridbindQS(ref pdgvToBindQS);


                        Form.Controls.Add(lbltxShuttle);
                        Form.Controls.Add(GetLocalizedLogTx((DataTable)pdgvToBind.DataSource));
                        Form.Controls.Add(lbl);
                        Form.Controls.Add(lblQueryShuttle);
                        Form.Controls.Add(GetLocalizedLogQs((DataTable)pdgvToBindQS.DataSource));
                        break;
                    case 1002:
                        break;
                }

                blnExcelExport = false;
                // Drops any output and headers buffered so far before the attachment is written.
                HttpContext.Current.Response.ClearContent();
                HttpContext.Current.Response.ClearHeaders();
                System.IO.StringWriter sw = new System.IO.StringWriter();

                string format = "yyyyMMdd_HHmmss";
                // The name is "Exported Log", then the current local time as yyyyMMdd_HHmmss in
                // invariant culture, then ".xls".
                string exportFileName = "attachment; filename=Exported Log" + DateTime.Now.ToString(format,
                        System.Globalization.CultureInfo.InvariantCulture) + ".xls";

                HttpContext.Current.Response.AddHeader("content-disposition", exportFileName);
                HttpContext.Current.Response.Charset = string.Empty;
                HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.Private);
                // The body is the form's HTML markup, sent with an Excel content type and an
                // attachment disposition so that browsers offer a download.
                HttpContext.Current.Response.ContentType = "application/excel";
                HtmlTextWriter hw = new HtmlTextWriter(sw);

                // Renders the form into the StringWriter instead of the response. Rendering the
                // whole form places the grids inside the server form while they are written.
                Form.RenderControl(hw);

                HttpContext.Current.Response.Write(sw.ToString());
                HttpContext.Current.Response.Flush();
                // Flush sends the markup and Close ends the response. CompleteRequest then lets
                // ASP.NET skip the remaining pipeline events for this request.
                HttpContext.Current.Response.Close();
                HttpContext.Current.ApplicationInstance.CompleteRequest();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrMessage = ex.Message.ToString();
                string strURL = CommonFunctions.GetExceptionURL(strErrMessage);
                Server.Transfer(strURL);
            }
        }

        //Transaction: Identifying a row with empty report id
        protected void DgvLog_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                // Only data rows are checked; header, footer and pager rows pass through. The
                // blank row added by GridbindTX has an empty lblReportID, so its cell 10 is
                // hidden. That index follows the column order in the page markup, and a template
                // without lblReportID makes FindControl return null, which ends in the catch.
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    Label lblReportID = ((Label)e.Row.FindControl("lblReportID"));
                    if (lblReportID.Text == string.Empty)
                    {
                        e.Row.Cells[10].Visible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrMessage = ex.Message.ToString();
                string strURL = CommonFunctions.GetExceptionURL(strErrMessage);
                Server.Transfer(strURL);
            }
        }
        //QueryDataSimplifier: Identifying a row with empty report id
        protected void DgvLogQS_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    Label lblReportID = ((Label)e.Row.FindControl("lblReportID"));

                    //Getting Attended/Unattended status, and apply class name with matching css style
                    Label lblUnAttGUID = ((Label)e.Row.FindControl("lblUnattendedLogID"));

                    // The && skips the conversion when the text is empty. Text that parses to a
                    // positive integer, such as "5", applies the highlight class, while "0" does
                    // not. Non-numeric text throws and goes to the catch.
                    if (lblUnAttGUID.Text != string.Empty && Convert.ToInt32(lblUnAttGUID.Text) > 0)
                    {
                        e.Row.CssClass = "ms-WPAddButtonHover";
                    }

                    // The blank row from GridbindQS gets cell 11 hidden. As in the TX grid, the
                    // index follows the markup's column order.
                    if (lblReportID.Text == string.Empty)
                    {
                        //Cell number shoud be swith with ReportID column
                        e.Row.Cells[11].Visible = false;

                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrMessage = ex.Message.ToString();
                string strURL = CommonFunctions.GetExceptionURL(strErrMessage);
                Server.Transfer(strURL);
            }




        }
        #endregion
        private static bool IsGridSortExpression(GridView grid, string sortExpression)
        {
            if (grid == null || string.IsNullOrEmpty(sortExpression))
            {
                return false;
            }
            foreach (DataControlField field in grid.Columns)
            {
                if (string.Equals(field.SortExpression, sortExpression, StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rewrites five duration columns in place from TimeSpan text to total seconds. For
        /// example, "00:01:30" becomes 90 and "1.02:00:00" becomes 93600. Text that TimeSpan.Parse
        /// rejects, such as the empty string from DBNull, stops the loop and leaves the later rows
        /// unchanged. The error is only logged, so the export still continues.
        /// </summary>
        private void ConvertTimespanToSeconds(ref DataTable pdtblLog)
        {
            try
            {
                // A null or empty table is left alone, so an export with no results passes through
                // without parsing.
                if (pdtblLog != null && pdtblLog.Rows.Count > 0)
                {
                    for (int i = 0; i < pdtblLog.Rows.Count; i++)
                    {
                        pdtblLog.Rows[i]["Manual Upload Time"] = TimeSpan.Parse(pdtblLog.Rows[i]["Manual Upload Time"].ToString()).TotalSeconds;
                        pdtblLog.Rows[i]["Shuttle Upload Time"] = TimeSpan.Parse(pdtblLog.Rows[i]["Shuttle Upload Time"].ToString()).TotalSeconds;
                        pdtblLog.Rows[i]["Total Time Saved"] = TimeSpan.Parse(pdtblLog.Rows[i]["Total Time Saved"].ToString()).TotalSeconds;
                        pdtblLog.Rows[i]["Time Saved"] = TimeSpan.Parse(pdtblLog.Rows[i]["Time Saved"].ToString()).TotalSeconds;
                        pdtblLog.Rows[i]["Run Time"] = TimeSpan.Parse(pdtblLog.Rows[i]["Run Time"].ToString()).TotalSeconds;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
            }
        }

        private GridView GetLocalizedLogTx(DataTable pdtblLog)
        {

            // Renames columns 0 to 18 by position, so ViewLogForExport must return at least 19
            // columns in this order; any extra columns keep their names. The change applies to the
            // table passed in, which is the export grid's DataSource. If two headings resolve to
            // the same text, the rename throws DuplicateNameException.
            pdtblLog.Columns[0].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_TalberenUsername);
            pdtblLog.Columns[1].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_TxScriptTitle);
            pdtblLog.Columns[2].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_DataFile);
            pdtblLog.Columns[3].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_SAPSystemname);
            pdtblLog.Columns[4].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_SAPUsername);
            pdtblLog.Columns[5].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_SAPClient);
            pdtblLog.Columns[6].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_SAPTxCode);
            pdtblLog.Columns[7].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_UploadDate);
            pdtblLog.Columns[8].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_UploadTime);
            pdtblLog.Columns[9].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_RecordsUploaded);
            pdtblLog.Columns[10].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_ErrorRecords);
            pdtblLog.Columns[11].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_ReasonForRun);
            pdtblLog.Columns[12].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_ModeOfRecording);
            pdtblLog.Columns[13].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_ManualUploadTime);
            pdtblLog.Columns[14].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_ShuttleUploadTime);
            pdtblLog.Columns[15].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_TimeSaved);
            pdtblLog.Columns[16].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_TotalTimeSaved);
            pdtblLog.Columns[17].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_RunFailReason);
            pdtblLog.Columns[18].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_RunTime);

            // On DataBind this grid generates one column per table column, because
            // AutoGenerateColumns is true by default. The caller adds the grid to the form.
            GridView dgv = new GridView();
            dgv.DataSource = pdtblLog;
            dgv.DataBind();

            return dgv;

        }
        private GridView GetLocalizedLogQs(DataTable pdtblLog)
        {

            // Follows the same positional renaming as GetLocalizedLogTx, for columns 0 to 19. The
            // QS export table must therefore have at least 20 columns in this order.
            pdtblLog.Columns[0].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_QsScriptName);
            pdtblLog.Columns[1].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_SAPUser);
            pdtblLog.Columns[2].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_DateTimeRun);
            pdtblLog.Columns[3].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_SAPSystem);
            pdtblLog.Columns[4].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_NoOfRecs);
            pdtblLog.Columns[5].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_TimeToExecute);
            pdtblLog.Columns[6].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_ResultFileName);
            pdtblLog.Columns[7].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_SAPClient);
            pdtblLog.Columns[8].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_ReasonForRun);
            pdtblLog.Columns[9].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_DownloadDate);
            pdtblLog.Columns[10].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_DownloadTime);
            pdtblLog.Columns[11].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_TalberenUsername);
            pdtblLog.Columns[12].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_ServerQueryIP);
            pdtblLog.Columns[13].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_SystemUsageLevel);
            pdtblLog.Columns[14].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_ErrorMsg);
            pdtblLog.Columns[15].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_OccuranceDate);
            pdtblLog.Columns[16].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_OccuranceTime);
            pdtblLog.Columns[17].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_TablesUsed);
            pdtblLog.Columns[18].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_OutputFields);
            pdtblLog.Columns[19].ColumnName = SPResources.GetLocalizedString<string>(Resources.Talberen_Reports.ResourceManager.BaseName, () => Resources.Talberen_Reports.IDG_SelectionFields);
            GridView dgv = new GridView();
            dgv.DataSource = pdtblLog;
            dgv.DataBind();

            return dgv;

        }
    }
}
