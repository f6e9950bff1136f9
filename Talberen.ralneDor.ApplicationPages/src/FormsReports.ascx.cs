/*
 * Lists the server activity log for either the transaction or the query web services, and exports
 * it as an Excel download, for users with the reports-viewer role. OnLoad reads the product from
 * the PID query string, checks the role and, on the first request, fills the product dropdown.
 * Viewing, paging and exporting all go through Gridbind. Gridbind takes the product from the
 * dropdown index rather than the query string, then fetches and sorts the log, drops its ID column
 * and gives the remaining columns localized headers for that product. The export renders a fresh
 * grid into an emptied form and writes that HTML straight into the response.
 */
namespace Talberen.ralneDor.ApplicationPages
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.IO;
    using Talberen.ralneDor.Logging;
    using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
    using Talberen.ralneDor.ApplicationPages.Common;
    using Microsoft.SharePoint;
    using System.Globalization;
    using System.Web.UI;
    using Talberen.ralneDor.Localization;
    using Talberen.ralneDor.Localization.Resources;

    /// <summary>
    /// Code behind of FormsReports.ascx.cs.
    /// </summary>
    public class FormsReports : CentralLayoutsPageBase
    {
        protected GridView dgvLog;
        protected Label lblMsg;
        protected DropDownList ddlProduct;
        protected Panel pnlExpressionBuilder;
        protected Button btnViewLog;
        protected Button btnExportToExcel;
        /// <summary>
        /// Product type ID. It is first set from the PID query string, and Gridbind later
        /// overwrites it from the dropdown selection.
        /// </summary>
        protected int pintProductID;
        /// <summary>
        /// Log table from the most recent Gridbind call; each call replaces it.
        /// </summary>
        private DataTable mdtblLog;

        /// <summary>
        /// Handles the Load event of the Page object.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            // Convert.ToInt32 turns a missing PID into 0.
            pintProductID = Convert.ToInt32(Request.QueryString["PID"]);
            BusinessAccessLayer.Roles objRoles = null;
            lblMsg.Text = string.Empty;
            using (SPSite site = new SPSite(SPContext.Current.Web.Url))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    try
                    {
                        string strWebId = web.ID.ToString().ToUpper();

                        objRoles = new BusinessAccessLayer.Roles();

                        bool isReportsViewer = objRoles.CheckeReportsViewerRole(web);
                        if (!isReportsViewer)
                        {
                            string securityErrorMsg = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_Unauthorised);
                            // The ThreadAbortException thrown by this transfer is rethrown by the
                            // outer handler, so the page stops here for users without the role.
                            Server.Transfer(CommonFunctions.GetExceptionURL(securityErrorMsg));
                        }
                        if (!IsPostBack)
                        {
                            try
                            {
                                Logger.Debug("Page load started.");

                                btnViewLog.Focus();

                                DdlProductBind();

                                Logger.Debug("Page load ended.");
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("Error occured: ", ex);
                                string errorName = ex.Message.ToString();
                                string errorURL = CommonFunctions.GetExceptionURL(errorName);
                                // Failures while filling the dropdown go to the error page from
                                // this inner handler. The transfer's ThreadAbortException then
                                // reaches the outer catch, which rethrows it.
                                Server.Transfer(errorURL);
                            }
                        }
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception except)
                    {
                        Logger.Error("Error in Page Load.", except);
                        Server.Transfer(CommonFunctions.GetExceptionURL(except.Message));
                    }
                    finally
                    {
                        objRoles = null;
                    }
                }
            }
        }
        /// <summary>
        /// Provide the Dll source for Selecttion 
        /// </summary>
        protected void DdlProductBind()
        {
            Logger.Debug("Entering...");


            // Items go in at fixed positions 0 and 1. Gridbind treats index 0 as the transaction
            // log and any other index as the query log, so this order must stay in step with
            // Gridbind and with its column-renaming switch.
            ddlProduct.Items.Insert(0, "TRANSACTION Web Services");
            ddlProduct.Items.Insert(1, "QUERY Web Services");
            // Any PID other than the TransactionShuttle value, including a missing one, preselects
            // the query option.
            ddlProduct.SelectedValue = pintProductID == Convert.ToInt32(EnuProductType.TransactionShuttle) ? "TRANSACTION Web Services" : "QUERY Web Services";

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Sorting based on Go Live Date.
        /// </summary>
        /// <param name="table">DataTable</param>
        /// <returns>DataTable</returns>
        protected DataTable SortTable(DataTable table)
        {
            DataTable outputTable = null;

            // The copy leaves the caller's table untouched. Only the DefaultView sort is set, and
            // it takes effect when the copy is bound, because a DataTable binds through its
            // DefaultView. Rows are ordered descending by the first column: for example, values 1,
            // 3, 2 display as 3, 2, 1.
            outputTable = table.Copy();
            outputTable.DefaultView.Sort = outputTable.Columns[0].ColumnName + " desc";

            return outputTable;
        }

        /// <summary>
        /// Handles the Click event of the btnViewLog control.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void BtnViewLog_Click(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Button Click: ");

                Gridbind(ref dgvLog);
                // Shows the export button once a log has been bound.
                btnExportToExcel.Visible = true;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strerrorname = ex.Message.ToString();
                string strerrorURL = CommonFunctions.GetExceptionURL(strerrorname);
                Server.Transfer(strerrorURL);
            }
        }
        /// <summary>
        /// Bind data to the grid with Number of Records Successful , On the basis of the time Taken, LOG ,. Time & Date  
        /// </summary>
        /// <param name="pdgvToBind"></param>
        protected void Gridbind(ref GridView pdgvToBind)
        {
            Logger.Debug("Entering...");
            mdtblLog = new DataTable();

            // Index 0 selects TransactionShuttle and every other index selects Query. This choice,
            // not the PID query string, decides which log is fetched.
            pintProductID = ddlProduct.SelectedIndex == 0 ? Convert.ToInt32(EnuProductType.TransactionShuttle) : Convert.ToInt32(EnuProductType.Query);

            TalberenServerLogManager objLogs = new TalberenServerLogManager();
            mdtblLog = objLogs.GetLogByProductType(pintProductID);
            mdtblLog = SortTable(mdtblLog);
            //removes primary key column

            mdtblLog.Columns.Remove("ID");
            // Assigning the source before the blank row is added still works. The grid holds a
            // reference to this same table and reads nothing from it until DataBind.
            pdgvToBind.DataSource = mdtblLog;

            //To show header Row for empty grid
            if (mdtblLog.Rows.Count == 0)
            {
                // The blank row keeps the header visible when the product has no log entries. It
                // is added before the columns are renamed, so the header still gets its localized
                // names.
                DataRow dr = mdtblLog.NewRow();
                mdtblLog.Rows.Add(dr);
            }

            // Columns are renamed by position after ID has been removed. The transaction log
            // therefore needs at least 13 remaining columns and the query log at least 10; a
            // shorter table throws, and every caller turns that into a transfer to the error page.
            // The new names become the grid's header text, and in the export, the spreadsheet's
            // headers.
            switch (ddlProduct.SelectedIndex)
            {
                case 0:
                    mdtblLog.Columns[0].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () =>Talberen_Reports.IDG_TxFileTitle);
                    mdtblLog.Columns[1].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () =>Talberen_Reports.IDG_ActivityDateTime);
                    mdtblLog.Columns[2].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () =>Talberen_Reports.IDG_SAPSystem);
                    mdtblLog.Columns[3].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () => Talberen_Reports.IDG_SAPUser);
                    mdtblLog.Columns[4].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () =>Talberen_Reports.IDG_SAPClient);
                    mdtblLog.Columns[5].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () =>Talberen_Reports.IDG_NumberOfRecs);
                    mdtblLog.Columns[6].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () =>Talberen_Reports.IDG_RunErrors);
                    mdtblLog.Columns[7].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () => Talberen_Reports.IDG_RunReason);
                    mdtblLog.Columns[8].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () =>Talberen_Reports.IDG_ManualUploadTime);
                    mdtblLog.Columns[9].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () =>Talberen_Reports.IDG_ShuttleUploadTime);
                    mdtblLog.Columns[10].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () =>Talberen_Reports.IDG_TimeSaved);
                    mdtblLog.Columns[11].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () =>Talberen_Reports.IDG_TotalTimeSaved);
                    mdtblLog.Columns[12].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () => Talberen_Reports.IDG_RecMode);
                    break;

                case 1:
                    mdtblLog.Columns[0].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () =>Talberen_Reports.IDG_QsFileName);
                    mdtblLog.Columns[1].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () =>Talberen_Reports.IDG_DateTimeOfRun);
                    mdtblLog.Columns[2].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () =>Talberen_Reports.IDG_SAPSystem);
                    mdtblLog.Columns[3].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () => Talberen_Reports.IDG_SAPUser);
                    mdtblLog.Columns[4].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () =>Talberen_Reports.IDG_SAPClient);
                    mdtblLog.Columns[5].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () =>Talberen_Reports.IDG_CentralUser);
                    mdtblLog.Columns[6].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () =>Talberen_Reports.IDG_NoOfRecs);
                    mdtblLog.Columns[7].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () =>Talberen_Reports.IDG_TimeToExecute);
                    mdtblLog.Columns[8].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () => Talberen_Reports.IDG_RunReason);
                    mdtblLog.Columns[9].ColumnName = SPResources.GetLocalizedString(Talberen_Reports.ResourceManager.BaseName, () =>Talberen_Reports.IDG_TablesUsed);
                    break;
            }
            // Binding happens only after the renaming, so the header shows the localized names and
            // not the raw column names.
            pdgvToBind.DataBind();
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Paging rebuilds the whole table from the log manager, since nothing is kept between
        /// postbacks. The index is set first so that DataBind renders the chosen page.
        /// </summary>
        protected void DgvLog_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            try
            {
                Logger.Debug("Entering...");
                //Set New Page Index
                dgvLog.PageIndex = e.NewPageIndex;
                //Bind Data to Grid View
                Gridbind(ref dgvLog);

                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strerrorname = ex.Message.ToString();
                string strerrorURL = CommonFunctions.GetExceptionURL(strerrorname);
                Server.Transfer(strerrorURL);
            }
        }
        protected void BtnExportToExcel_Click(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Button Click: ");

                // A new GridView has paging off by default, so the export holds every log row, not
                // just the page shown in dgvLog.
                GridView grdExcel = new GridView();

                //It basically also removes all the server controls that were previously placed in it before remopval it clears thecontrol and render the data table that was shown on control before..
                HtmlForm form = (HtmlForm)(Page.Form);
                // Clearing the form leaves the export grid as its only control, so the rendered
                // output is just that table.
                form.Controls.Clear();

                Label lbl = new Label();
                lbl.Text = "<BR><BR>";
                // Gridbind uses the current dropdown selection, so the export matches the product
                // the user last chose.
                Gridbind(ref grdExcel);
                form.Controls.Add(grdExcel);

                // Clearing both content and headers drops anything already buffered for the normal
                // page before the file is written.
                HttpContext.Current.Response.ClearContent();
                HttpContext.Current.Response.ClearHeaders();
                StringWriter stringWrite = new StringWriter();
                // The timestamp uses the invariant culture in yyyyMMdd_HHmmss form, so exports
                // made in different seconds get different file names.
                string file = "attachment; filename=Exported Log" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".xls";
                HttpContext.Current.Response.AddHeader("content-disposition", file);
                HttpContext.Current.Response.Charset = string.Empty;

                HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.Private);
                // The body is the grid's HTML table, sent with an Excel content type and a .xls
                // file name.
                HttpContext.Current.Response.ContentType = "application/excel";

                HtmlTextWriter htmlWrite = new HtmlTextWriter(stringWrite);
                // The form is rendered into a string first, and that string is then written as the
                // whole response body.
                form.RenderControl(htmlWrite);
                HttpContext.Current.Response.Write(stringWrite.ToString());
                HttpContext.Current.Response.Flush();
                HttpContext.Current.Response.Close();

                // CompleteRequest skips the remaining pipeline steps, so no normal page markup
                // follows the file.
                HttpContext.Current.ApplicationInstance.CompleteRequest();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strerrorname = ex.Message.ToString();
                string strerrorURL = CommonFunctions.GetExceptionURL(strerrorname);
                // A failure before the response is flushed sends the user to the error page, just
                // as viewing does.
                Server.Transfer(strerrorURL);
            }
        }
    }
}
